// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ModelBuilderEvreNorHelper+ToProductionCoordinateSystemType.
namespace DentalConfig;

public partial class ModelBuilderEvreNorHelper
{
    public enum ToProductionCoordinateSystemType
    {
        InSceneCoordinates,
        RelativeToBase,
        RelatveToOriginalScans,
    }
}
