/*
 * Draws a line strip through a list of points as one viewer object that is kept out of
 * serialization, lighting, mouse picking and the context menu. Every change to the points rebuilds
 * the whole mesh from the list; a closed line repeats the first point at the end. Colour, width,
 * visibility, opacity, depth offsets and location pass straight through to the viewer object.
 * Disposing removes the object from the viewer before releasing it.
 */
using DentalBaseDotNet;
using System.Collections.Generic;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Missing class of this assembly: a helper polyline (points in the local coordinates of one viewer object placed at Location).
/// </summary>
public class PolyLine : IDisposable, IAllMyHelperViewerObjects
{
    private readonly ViewerObject _object;
    private readonly List<Vec3> _points = new();
    private ColorHSL _color;
    private double _width;

    public PolyLine(Viewer viewer, System.Drawing.Color color, double width, bool closed = false)
    {
        Closed = closed;
        // Colour and width are set through their setters before IsAddedToViewer, so the object is
        // styled before it is shown.
        _object = new ViewerObject(viewer) { NameShort = "PolyLine", SerializationDisabled = true, Lighting = false, IsMouseCollider = MouseColliderState.None, DontCreateContextMenuEntry = true };
        Color = color;
        Width = width;
        _object.IsAddedToViewer = true;
    }

    public bool Closed { get; }
    /// <summary>
    /// Each read builds a new list holding the single viewer object.
    /// </summary>
    public List<ViewerObject> AllMyHelperViewerObjects => new() { _object };

    public void AddPoint(Vec3 p) { _points.Add(p); Rebuild(); }
    /// <summary>
    /// Sets point i; missing points up to i are added at the same position.
    /// </summary>
    public void SetPoint(int index, Vec3 p)
    {
        while (_points.Count <= index) _points.Add(p);
        // After the loop the index is in range. For example, SetPoint(3, p) on a one-point line
        // adds three copies of p, giving four points, and then sets the last one. A negative index
        // skips the loop and throws from the list indexer.
        _points[index] = p;
        Rebuild();
    }
    private void Rebuild()
    {
        var pts = new List<Vec3>(_points);
        // Closing needs at least three points, because with two the segment back would only
        // retrace the first one. For example, A, B, C becomes A, B, C, A.
        if (Closed && pts.Count > 2) pts.Add(pts[0]);
        _object.SetMesh(pts, new int[0]);
    }

    public Vec3 Location { get => _object.Location; set => _object.Location = value; }
    public void TransformWithWorld(Matrix4 m) => _object.Transform(m);
    public ColorHSL Color { get => _color; set { _color = value; _object.SetColorDiffuseAndSpecular(value); } }
    public double Width { get => _width; set { _width = value; _object.LineThickness = value; } }
    public bool Visible { get => _object.Visible; set => _object.Visible = value; }
    public double Opacity { get => _object.Opacity; set => _object.Opacity = value; }
    public double MouseColliderDepthOffset { get => _object.MouseColliderDepthOffset; set => _object.MouseColliderDepthOffset = value; }
    public double RenderDepthOffsetInWorldUnits { get => _object.RenderDepthOffsetInWorldUnits; set => _object.RenderDepthOffsetInWorldUnits = value; }

    public void Dispose()
    {
        // The object is taken out of the viewer before it is disposed.
        _object.IsAddedToViewer = false;
        _object.Dispose();
    }
}
