// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ISecondarySceneViewControl: a control that shows objects of a scene in a second viewer.
namespace DentalConfig;

public partial interface ISecondarySceneViewControl
{
    DentalBaseDotNet.Viewer GetViewer();
}
