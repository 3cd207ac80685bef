// Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.EngineBuildInterval: the engine builds a library entry accepts
// (XML: MinEngineBuild/MaxEngineBuild, each optional).
using System.Xml.Serialization;

namespace welnodor.Maintenance;

[Serializable]
public partial struct EngineBuildInterval
{
    public int MinEngineBuild { get; set; }

    [XmlIgnore]
    public bool MinEngineBuildSpecified { get; set; }

    public int MaxEngineBuild { get; set; }

    [XmlIgnore]
    public bool MaxEngineBuildSpecified { get; set; }

    [XmlIgnore]
    public bool HasMin => MinEngineBuildSpecified;

    [XmlIgnore]
    public bool HasMax => MaxEngineBuildSpecified;

    // null when the interval has no bound; otherwise whether engineBuild lies within the bounds (both inclusive).
    public bool? IsEngineBuild(int engineBuild)
    {
        string reason = null;
        return IsEngineBuild(engineBuild, ref reason);
    }

    // As above; on a mismatch failedReason tells which bound failed.
    public bool? IsEngineBuild(int engineBuild, ref string failedReason)
    {
        if (!HasMin && !HasMax)
            return null;
        if (HasMin && engineBuild < MinEngineBuild)
        {
            failedReason = $"Requires engine build {MinEngineBuild} or later (running build {engineBuild}).";
            return false;
        }
        if (HasMax && engineBuild > MaxEngineBuild)
        {
            failedReason = $"Requires engine build {MaxEngineBuild} or earlier (running build {engineBuild}).";
            return false;
        }
        return true;
    }

    public EngineBuildInterval CloneDeep(DentalConfig.TypeExtensions.ReflectionCache rcache = null) => this;

    public override string ToString() => (HasMin ? MinEngineBuild.ToString() : "") + ".." + (HasMax ? MaxEngineBuild.ToString() : "");
}
