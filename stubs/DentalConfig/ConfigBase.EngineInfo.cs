// Stand-in for the maker's DentalConfig assembly: version information of the native engine (DentalBaseDotNet) as ConfigBase reports it.
namespace DentalConfig;

public partial class ConfigBase
{
    public sealed class EngineInfo
    {
        // The engine stand-ins are built for the program build of day 8820 (2024-02-24, days since 2000-01-01); the program checks the two agree.
        public const int StandInBuildNumberDay = 8820;

        public int BuildNumberDay { get; set; } = StandInBuildNumberDay;

        // 1 is a customer build, as Viewer.CustomerID; 0 would be the maker's internal build.
        public int CustomerID { get; set; } = 1;
    }
}
