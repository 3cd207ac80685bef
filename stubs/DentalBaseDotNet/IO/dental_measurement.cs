// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.dental_measurement: a measurement file of a study
// ("projection.dent", XML) as its document.
using System.Xml.Linq;

namespace DentalBaseDotNet.IO;

public partial class dental_measurement
{
    public string FileName { get; set; }
    public XElement Root { get; set; }

    public static dental_measurement Load(string fileName) => new dental_measurement { FileName = fileName, Root = XDocument.Load(fileName).Root };
}
