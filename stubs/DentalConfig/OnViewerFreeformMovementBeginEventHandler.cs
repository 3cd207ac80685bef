// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.OnViewerFreeformMovementBeginEventHandler (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void OnViewerFreeformMovementBeginEventHandler(ViewerObject vobj, ref bool cancelFreeform, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
