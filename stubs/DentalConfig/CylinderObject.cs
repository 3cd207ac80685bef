// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CylinderObject: a closed cylinder from Start to End with Radius.
using DentalBaseDotNet;

namespace DentalConfig;

public partial class CylinderObject : ViewerObject
{
    private Vec3 _start, _end; private double _radius;
    public CylinderObject(Viewer viewer, Vec3 start, Vec3 end, double radius) : base(viewer)
    {
        Type = ViewerObjectType.Cylinder; _start = start; _end = end; _radius = radius; Rebuild();
    }
    private void Rebuild()
    {
        var d = _end - _start;
        if (d.Length <= 0 || d.isNaN_Or_Infinity) { ClearMesh(); return; }
        MatrixToWorld = Matrix4.Identity;
        MeshFactoryDotNet.SetMesh(this, MeshFactoryDotNet.CylinderMesh((_start + _end) * 0.5, d, _radius, d.Length));
    }
}
