// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.PlanmecaJawTrackingModel.
namespace DentalBaseDotNet.IO;

public partial class PlanmecaJawTrackingModel
{
}
