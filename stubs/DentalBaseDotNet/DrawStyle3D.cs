// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DrawStyle3D: how a viewer object is drawn (solid, wireframe, edges, box), compared by value.
namespace DentalBaseDotNet;

[Serializable]
public sealed partial class DrawStyle3D : IEquatable<DrawStyle3D>
{
    [Flags]
    public enum Flags { Solid = 1, Wireframe = 2, Edges = 4, ColorInterpolation = 8, BoundingBox = 16, Transparent = 32 }

    private DrawStyle3D(Flags flags) { StyleFlags = flags; }
    private Flags StyleFlags { get; }

    public static DrawStyle3D NoEdges => new(Flags.Solid);
    public static DrawStyle3D Wireframe => new(Flags.Wireframe);
    public static DrawStyle3D wireframe => Wireframe;
    public static DrawStyle3D SolidWireframe => new(Flags.Solid | Flags.Wireframe);
    public static DrawStyle3D WireframeColorInterpolation => new(Flags.Wireframe | Flags.ColorInterpolation);
    public static DrawStyle3D BoundingBoxTransparent => new(Flags.BoundingBox | Flags.Transparent);

    public bool Equals(DrawStyle3D other) => other is not null && other.StyleFlags == StyleFlags;
    public override bool Equals(object obj) => Equals(obj as DrawStyle3D);
    public override int GetHashCode() => (int)StyleFlags;
    public static bool operator ==(DrawStyle3D a, DrawStyle3D b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(DrawStyle3D a, DrawStyle3D b) => !(a == b);
    public override string ToString() => StyleFlags.ToString();
}
