// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.WeightFunctionShapeObject.
namespace DentalConfig;

public partial class WeightFunctionShapeObject
{
}
