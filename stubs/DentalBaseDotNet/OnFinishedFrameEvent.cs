// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnFinishedFrameEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnFinishedFrameEvent(Viewer viewer);
