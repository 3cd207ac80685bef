// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ToothLibrary: registry of tooth libraries (one folder of tooth
// model files per library under LibraryRootDirectories). Locked (licensed) libraries stay locked: this stand-in never unlocks one.
namespace DentalBaseDotNet;

public partial class ToothLibrary
{
    private static readonly object _lock = new object();
    private static readonly List<ToothLibrary> _registered = new List<ToothLibrary>();

    // Folders searched by Find: each sub folder is one library.
    public static List<string> LibraryRootDirectories { get; } = new List<string>();

    // Mirror on the sagittal (YZ) plane; maps a right tooth model onto the left side.
    public static Matrix4 ToothMirrorStandardMatrix => Matrix4.Scaling(new Vec3(-1, 1, 1));

    public string Name { get; set; }
    public string Directory { get; set; }
    // Locked when the library folder holds a ".locked" marker or protected (encrypted) model files; such a library is never unlocked here.
    public bool IsLocked { get; set; }
    public bool? IsUnlocked => IsLocked ? false : (bool?)true;
    private bool IsComplete => ToothModelFiles.Count > 0;
    public bool CanBeUsedAsDefault => IsComplete && IsUnlocked == true;

    public List<string> ToothModelFiles
    {
        get
        {
            if (string.IsNullOrEmpty(Directory) || !System.IO.Directory.Exists(Directory)) return new List<string>();
            return System.IO.Directory.EnumerateFiles(Directory)
                .Where(f => MeshFactoryDotNet.MeshFiles.FormatFromExtension(f, out var known) != MeshFileFormat.Undefined && known).ToList();
        }
    }

    public ToothLibrary() { }
    private ToothLibrary(string name, string directory)
    {
        Name = name; Directory = directory;
        IsLocked = !string.IsNullOrEmpty(directory) && (File.Exists(Path.Combine(directory, ".locked"))
            || (System.IO.Directory.Exists(directory) && System.IO.Directory.EnumerateFiles(directory).Any(DentalConfig.GenericLibrary.NotEncryptedByDefaultAttribute.IsConsideredEncrypted)));
    }

    public static List<ToothLibrary> All
    {
        get
        {
            var result = new List<ToothLibrary>();
            lock (_lock) result.AddRange(_registered);
            foreach (var root in LibraryRootDirectories.Where(System.IO.Directory.Exists))
                foreach (var dir in System.IO.Directory.EnumerateDirectories(root))
                {
                    var name = Path.GetFileName(dir);
                    if (!result.Any(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase))) result.Add(new ToothLibrary(name, dir));
                }
            return result;
        }
    }

    public static ToothLibrary Find(string name)
        => string.IsNullOrEmpty(name) ? null : All.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

    // The library a tooth's model was taken from: the tooth's (or its jaw's) library name, looked up with Find.
    public static ToothLibrary FindToothLibraryByTooth(object tooth)
    {
        if (tooth == null) return null;
        foreach (var name in new[] { "ToothLibrary", "ToothLibraryName" })
        {
            var p = tooth.GetType().GetProperty(name);
            if (p?.GetValue(tooth) is string s && Find(s) is ToothLibrary l) return l;
        }
        var jaw = tooth.GetType().GetProperty("Jaw")?.GetValue(tooth);
        return jaw?.GetType().GetProperty("ToothLibrary")?.GetValue(jaw) is string js ? Find(js) : null;
    }
}
