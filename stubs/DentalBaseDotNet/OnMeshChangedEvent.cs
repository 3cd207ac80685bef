// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.OnMeshChangedEvent (signature from src handlers and the Viewer stand-in that raises it).
namespace DentalBaseDotNet;

public delegate void OnMeshChangedEvent(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease);
