// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnViewerFreeformMovementEventHandler (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnViewerFreeformMovementEventHandler(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
