/*
 * These tests check that a viewer's camera and input settings survive a `BinaryFormatter` round
 * trip, and that a closed spline set as the left tuber gives the analysis a centre point.
 */
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using DentalBaseDotNet;
using Xunit;

namespace EvreNor.Tests;

public class ViewerStateTests
{
    [Fact]
    public void SavedViewerStateComesBackThroughTheSerializationConstructor()
    {
        // Scene.GetObjectData starts with the viewer's entries and Scene(info, context) hands them to the viewer's constructor.
        using var saved = new Viewer { Size = new Size(200, 100) };
        // Centres the view on (5,6,7) with radius 10, so the view matrix and centre differ from
        // the defaults.
        saved.ZoomToSphere(new Vec3(5, 6, 7), 10, Vec3.AxisX, Vec3.AxisZ);
        saved.MouseViewRotate = ViewerMouseButtons.Right;
        saved.KeyboardViewMoveSpeedFactor = 2.5f;
        var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(stream, saved);
        stream.Position = 0;
        using var loaded = (Viewer)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011

        Assert.True(loaded.ViewMatrix.isEqual(saved.ViewMatrix, 1e-9));
        Assert.True(loaded.ViewCenter.isEqual(new Vec3(5, 6, 7), 1e-9));
        // The view height is compared to 9 decimal places.
        Assert.Equal(saved.ViewHeight, loaded.ViewHeight, 9);
        Assert.Equal(ViewerMouseButtons.Right, loaded.MouseViewRotate);
        Assert.Equal(2.5f, loaded.KeyboardViewMoveSpeedFactor);
    }

    [Fact]
    public void SplineTuberIsLocatedAtTheCentreOfItsPoints()
    {
        using var viewer = new Viewer();
        var tuber = new SplineCurveDrawingInterface(viewer, false, true, 3) { ClosedSpline = true };
        // The four points lie one unit around (10,20,5). Their mean is x=(11+10+9+10)/4=10 and
        // y=(20+21+20+19)/4=20, which is the expected centre.
        foreach (var p in new[] { new Vec3(11, 20, 5), new Vec3(10, 21, 5), new Vec3(9, 20, 5), new Vec3(10, 19, 5) })
            tuber.AddControlPoint(p, Vec3.AxisZ);
        var analysis = new ProstheticModelAnalysisData(viewer, null, null) { TuberLeft = tuber };

        Assert.True(analysis.TuberLeftCenterOrNull.Value.isEqual(new Vec3(10, 20, 5), 1e-9));
    }
}
