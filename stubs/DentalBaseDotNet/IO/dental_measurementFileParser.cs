// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.dental_measurementFileParser: reads a study's
// measurement file ("projection.dent") into a dental_measurement.
namespace DentalBaseDotNet.IO;

public static partial class dental_measurementFileParser
{
    public static dental_measurement CreateDentalMeasurementFile(string fileName) => dental_measurement.Load(fileName);
}
