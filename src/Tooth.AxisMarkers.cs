// Axis visualization helpers of Tooth that src calls and no piece of the class holds: the deferred re-run of
// UpdateAxisVisualization (Tooth.AxisVisualization.cs), arrow marker parts with optional 3D legend, the insertion directions they show,
// and re-running the visualization when a part's visibility changes.
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using Mesh = DentalBaseDotNet.MeshFactoryDotNet.Mesh;

namespace EvreNor;

public partial class Tooth
{
    public bool IsAxisVisualizationTypeVisible(AxisVisualizationType type) => (AxisVisualization & type) != 0;

    /// <summary>
    /// Schedules one UpdateAxisVisualization on the dispatcher; while one is pending, a call only reschedules it at a higher priority.
    /// </summary>
    public void UpdateAxisVisualizationDeferred(DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (_updateAxisVisualizationDeferredPending && _updateAxisVisualizationDeferredPendingWithPriority >= priority)
            return;
        _updateAxisVisualizationDeferredPending = true;
        _updateAxisVisualizationDeferredPendingWithPriority = priority;
        Dispatcher.BeginInvoke(priority, new Action(UpdateAxisVisualizationDeferredInvoke));
    }

    /// <summary>
    /// The redraw that waited for running async tasks is scheduled once they have finished.
    /// </summary>
    private void UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished(object sender, EventArgs e)
    {
        AsyncAwaitHelperBase.AsyncTasksFinished -= UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished;
        _updateAxisVisualizationDeferredPendingAsyncAwait = false;
        UpdateAxisVisualizationDeferred(DispatcherPriority.Input);
    }

    internal void RaiseOnToothAxesChanged() => OnToothAxesChanged?.Invoke(this);

    /// <summary>
    /// Arrow shaft radius relative to the arrow length when the caller gives none.
    /// </summary>
    private const double DefaultAxisMarkerBodyRatio = 0.025;

    private Scene SceneOfParts => GetPartsOfTypes(ToothPartTypeCollection.All).Select(p => p?.Scene).FirstOrDefault(s => s != null) ?? Jaw?.SceneOfFirstPart;

    /// <summary>
    /// Centre of the tooth's non-marker parts, or NaN without any.
    /// </summary>
    private Vec3 CenterOfNonMarkerParts()
    {
        var parts = GetPartsOfTypes(ToothPartTypeCollection.All.Minus(ToothPartTypeCollection.Marker)).Where(p => p != null && p.TriangleCount > 0).ToList();
        if (parts.Count == 0)
            return Vec3.NaN;
        var sum = Vec3.Zero;
        foreach (var part in parts)
            sum += part.BoundingBoxO.Center;
        return sum * (1.0 / parts.Count);
    }

    /// <summary>
    /// Puts an arrow marker of the given type on the tooth (replacing one of that type). The arrow starts at markerPositionAbs
    /// (the centre of the tooth when NaN; the start used is written back) and points along direction; a negative length makes
    /// it end at markerPositionAbs instead. bodyRatio is the shaft radius relative to the length (NaN: default). Returns null
    /// (and removes the marker) for an invalid direction or length.
    /// </summary>
    public ToothPart CreateAxisMarker(Vec3 direction, ToothPartType partType, ref Vec3 markerPositionAbs, double length, double bodyRatio, string legendText)
    {
        var scene = SceneOfParts;
        if (scene == null || direction.isNaN_Or_Infinity || direction.isZeroVector || double.IsNaN(length) || length == 0)
        {
            RemoveMarkerParts(new ToothPartTypeCollection(partType));
            return null;
        }
        if (markerPositionAbs.isNaN_Or_Infinity)
            markerPositionAbs = CenterOfNonMarkerParts();
        if (markerPositionAbs.isNaN_Or_Infinity)
        {
            RemoveMarkerParts(new ToothPartTypeCollection(partType));
            return null;
        }

        var dir = direction.GetNormalized();
        double total = Math.Abs(length);
        Vec3 start = length > 0 ? markerPositionAbs : markerPositionAbs - dir * total;
        double radius = total * (double.IsNaN(bodyRatio) || bodyRatio <= 0 ? DefaultAxisMarkerBodyRatio : bodyRatio);

        RemoveMarkerParts(new ToothPartTypeCollection(partType));
        var marker = new ToothPart(partType, scene);
        MeshFactoryDotNet.SetMesh(marker, ArrowMesh(start, dir, total, radius));
        marker.SerializationDisabled = true;
        marker.NameShort = legendText ?? partType.ToString();
        try
        {
            marker.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor(partType.ToString()));
        }
        catch (Exception)
        {
            // No colour defined for this marker type: the default colour stays.
        }
        AddPart(marker);

        if (!string.IsNullOrEmpty(legendText) && Config.ApplicationSettings.ShowAxisAllowLegendIn3D)
        {
            var legend = new LegendToothPart(partType, scene) { NameShort = legendText, Name = legendText };
            legend.MatrixToWorld = Matrix4.Translation(start + dir * total);
            AddPart(legend);
        }
        return marker;
    }

    /// <summary>
    /// A legend text at a point of the screw channel angle display.
    /// </summary>
    public LegendToothPart CreateAxisScrewChannelLegendMarker(AngleObject angleObject, Scene scene, Vec3 position, string text, System.Drawing.Color color)
    {
        if (scene == null || position.isNaN_Or_Infinity || string.IsNullOrEmpty(text) || !Config.ApplicationSettings.ShowAxisAllowLegendIn3D)
            return null;
        var legend = new LegendToothPart(ToothPartType.Marker_AxisScrewChannel, scene) { NameShort = text, Name = text };
        legend.MatrixToWorld = Matrix4.Translation(position);
        legend.SetColorDiffuseAndSpecular(color);
        AddPart(legend);
        return legend;
    }

    /// <summary>
    /// Shaft (cylinder) plus head (cone) from start along dir.
    /// </summary>
    private static Mesh ArrowMesh(Vec3 start, Vec3 dir, double length, double radius)
    {
        const int slices = 16;
        double headLength = Math.Min(length * 0.35, radius * 6);
        double shaftLength = length - headLength;
        var mesh = MeshFactoryDotNet.CylinderMesh(start + dir * (shaftLength / 2), dir, radius, shaftLength, slices);
        var plane = new CPlane(dir, 0.0);
        Vec3 u = plane.BasisVector0, v = dir.Cross(u);
        double headRadius = radius * 2.2;
        var baseCenter = start + dir * shaftLength;
        int tip = mesh.AddVertex(start + dir * length);
        int center = mesh.AddVertex(baseCenter);
        var ring = new int[slices];
        for (int j = 0; j < slices; j++)
        {
            double th = 2 * Math.PI * j / slices;
            ring[j] = mesh.AddVertex(baseCenter + u * (headRadius * Math.Cos(th)) + v * (headRadius * Math.Sin(th)));
        }
        for (int j = 0; j < slices; j++)
        {
            int j1 = (j + 1) % slices;
            mesh.AddTriangle(ring[j], ring[j1], tip);
            mesh.AddTriangle(center, ring[j1], ring[j]);
        }
        if (mesh.VertexLabels != null)
            while (mesh.VertexLabels.Count < mesh.Vertices.Count)
                mesh.VertexLabels.Add(default);
        return mesh;
    }

    /// <summary>
    /// Re-runs the axis visualization (deferred) when a part the markers depend on is shown or hidden.
    /// </summary>
    public void TriggerAxisVisualizationFromVisibility(ViewerObject obj)
    {
        if (m_AxisVisualizationType == AxisVisualizationType.None)
            return;
        UpdateAxisVisualizationDeferred(DispatcherPriority.Normal);
    }

    /// <summary>
    /// The insertion direction of the tooth (of its bridge when forBridge) and the part it belongs to.
    /// </summary>
    public Vec3 GetInsertionDirection(out ToothPart partObjectForShow, bool forBridge)
    {
        partObjectForShow = GetPartByType(ToothPartTypeCollection.PreparationsOrAbutmentSupports)
                            ?? GetPartByType(ToothPartTypeCollection.Reconstructions)
                            ?? GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
        var direction = forBridge ? AxisInsertionForBridge(true) : AxisInsertion;
        if ((direction.isNaN_Or_Infinity || direction.isZeroVector) && forBridge)
            direction = AxisInsertion;
        return direction.isNaN_Or_Infinity || direction.isZeroVector ? Vec3.NaN : direction.GetNormalized();
    }

    /// <summary>
    /// The primary insertion direction of a part with a secondary insertion axis (telescope, hybrid or thimble crown bottom,
    /// attachment) and that part.
    /// </summary>
    public Vec3 GetPrimaryInsertionDirection(out ToothPart partObjectForShow)
    {
        partObjectForShow = GetPartByType(ToothPartTypeCollection.PartsWithSecondaryInsertionAxis);
        if (partObjectForShow == null)
            return Vec3.NaN;
        Vec3 direction;
        switch (partObjectForShow.PartType)
        {
            case ToothPartType.PrimaryTelescope:
                direction = AxisTelescope;
                break;
            case ToothPartType.HybridCrownBottom:
            case ToothPartType.ThimbleCrownBottom:
                direction = AxisHybridCrownBottom;
                break;
            default:
                direction = AxisInsertion;
                break;
        }
        return direction.isNaN_Or_Infinity || direction.isZeroVector ? Vec3.NaN : direction.GetNormalized();
    }

    /// <summary>
    /// Direction in which a virtual preparation is inserted: the tooth's insertion axis, else its occlusal axis.
    /// </summary>
    public Vec3 GetVirtualPreparationInsertionDirection(ToothPart virtualPreparation)
    {
        if (virtualPreparation == null)
            return Vec3.NaN;
        var direction = AxisInsertion;
        if (direction.isNaN_Or_Infinity || direction.isZeroVector)
            direction = AxisOcclusal;
        return direction.isNaN_Or_Infinity || direction.isZeroVector ? Vec3.NaN : direction.GetNormalized();
    }
}
