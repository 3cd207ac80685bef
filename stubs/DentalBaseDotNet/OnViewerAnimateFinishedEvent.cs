// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnViewerAnimateFinishedEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnViewerAnimateFinishedEvent(Viewer viewer, bool forcedStop);
