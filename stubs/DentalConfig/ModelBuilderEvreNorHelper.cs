// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ModelBuilderEvreNorHelper.
namespace DentalConfig;

public partial class ModelBuilderEvreNorHelper
{
}
