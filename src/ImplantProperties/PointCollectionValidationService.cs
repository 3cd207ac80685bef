// Part G. Missing class of this assembly.
namespace EvreNor.ImplantProperties;

public partial class PointCollectionValidationService
{
}
