// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.TemporaryExternal3DMouseEventBlockedCheckerEventHandler (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void TemporaryExternal3DMouseEventBlockedCheckerEventHandler(Viewer viewer, ref bool blocked);
