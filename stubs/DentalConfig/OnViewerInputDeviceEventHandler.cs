// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.OnViewerInputDeviceEventHandler (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void OnViewerInputDeviceEventHandler(Viewer viewer, InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier, ref bool ignoreFurtherEvents);
