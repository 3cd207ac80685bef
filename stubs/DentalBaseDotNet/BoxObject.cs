// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.BoxObject: an oriented box (world); its mesh is the closed box.
namespace DentalBaseDotNet;

public partial class BoxObject : ViewerObject
{
    private OBox3 _box = OBox3.EmptyBox;
    public BoxObject(Viewer viewer) : base(viewer) { Type = ViewerObjectType.Box; }
    public BoxObject(Viewer viewer, OBox3 box) : this(viewer) { Box = box; }

    public OBox3 Box
    {
        get => _box;
        set { _box = value; MatrixToWorld = Matrix4.Identity; MeshFactoryDotNet.SetMesh(this, MeshFactoryDotNet.BoxMesh(value)); }
    }
    public bool Wireframe { get; set; }
}
