// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnMouseUpObjectEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnMouseUpObjectEvent(ViewerMouseEventArgs argsMayBeNull);
