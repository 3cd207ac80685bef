// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnBeginFrameEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnBeginFrameEvent(Viewer viewer);
