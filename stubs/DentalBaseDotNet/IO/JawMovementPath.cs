// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.JawMovementPath: a recorded track of one point (time stamped positions).
namespace DentalBaseDotNet.IO;

[Serializable]
public partial class JawMovementPath
{
    public string Name { get; set; }
    public List<double> Times { get; } = new List<double>();
    public List<Vec3> Points { get; } = new List<Vec3>();

    public JawMovementPath() { }
    public JawMovementPath(string name) { Name = name; }
    public void Add(double time, Vec3 p) { Times.Add(time); Points.Add(p); }
    public int Count => Points.Count;
}
