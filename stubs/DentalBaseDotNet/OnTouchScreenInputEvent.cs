// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnTouchScreenInputEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnTouchScreenInputEvent(Viewer viewer, int fingersOnScreenCount);
