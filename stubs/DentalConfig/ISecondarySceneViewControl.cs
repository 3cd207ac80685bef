// Part B. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ISecondarySceneViewControl.
namespace DentalConfig;

public partial interface ISecondarySceneViewControl
{
}
