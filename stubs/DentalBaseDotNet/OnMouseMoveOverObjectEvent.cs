// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnMouseMoveOverObjectEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnMouseMoveOverObjectEvent(ViewerMouseEventArgs argsMayBeNull);
