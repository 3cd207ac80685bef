// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.ADFile: content of an AD jaw movement recording
// ([sections] with key: value pairs, calibration lines and position lines "index left.xyz right.xyz ant.xyz").
namespace DentalBaseDotNet.IO;

[Serializable]
public partial class ADFile
{
    [Serializable]
    public class Sample
    {
        public double Time { get; set; }
        public Vec3 Left { get; set; }
        public Vec3 Right { get; set; }
        public Vec3 Anterior { get; set; }
    }

    public string FileName { get; set; }
    // Section name -> (key -> value); key/value pairs before the first section are under "".
    public Dictionary<string, Dictionary<string, string>> Sections { get; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
    // Each calibration line has nine numbers.
    public List<double[]> Calibrations { get; } = new List<double[]>();
    public List<string> ColumnNames { get; } = new List<string>();
    public List<Sample> Samples { get; } = new List<Sample>();
}
