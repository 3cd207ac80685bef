// Stand-in for the maker's DentalConfig assembly, type DentalConfig.BuildInfo: build day of this assembly (days since 2000-01-01 taken from the assembly
// version's build number, as Visual Studio's automatic versions count them); 0 for a developer build whose version carries none.
namespace DentalConfig;

public static partial class BuildInfo
{
    public static int BuildNumberDay { get; } = typeof(BuildInfo).Assembly.GetName().Version?.Build is int build && build > 0 ? build : 0;
}
