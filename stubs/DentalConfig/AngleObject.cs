// Stand-in for the maker's DentalConfig assembly, type DentalConfig.AngleObject: shows the angle between a reference direction and a test
// direction at Location: two arrows (mesh) and the angle text (kept in Text).
using System.Drawing;
using DentalBaseDotNet;

namespace DentalConfig;

public partial class AngleObject : ViewerObject
{
    public enum CalculateAngleTestModeType { CalculateInnerAngle = 0, CalculateSignedAngleInPlane = 1, CalculateAngleToPlane = 2 }

    private Vec3 _direction = Vec3.AxisZ, _planeAxis = Vec3.AxisX;
    public AngleObject(Viewer viewer) : base(viewer) { Type = ViewerObjectType.Angle; }

    public Vec3 TestDirection { get; set; } = Vec3.AxisZ;
    public double _ArrowLength { get; set; } = 5;
    public Color _ColorArrow1 { get; set; } = Color.Yellow;
    public Color _ColorArrowTestDir { get; set; } = Color.Blue;
    public Color _ColorText { get; set; } = Color.Yellow;
    // > 0: the text colour runs from green to red up to this angle (degrees); 0 uses _ColorText.
    public double _ColorTextByMaxAngleFalseColor { get; set; }
    public bool _TestDirectionInverted { get; set; }
    public double _TextSize { get; set; } = 3;
    public int _AngleTestMode { get; set; }
    public int _AngleDrawMode { get; set; }
    public double LengthArrow1 => _ArrowLength;
    public double LengthArrowTest => _ArrowLength;
    private double AngleInDegree { get; set; } = double.NaN;
    private string Text { get; set; } = "";
    private Color TextColor { get; set; }

    // Reference direction and the in-plane axis used for signed angles.
    public void SetOrientation(Vec3 direction, Vec3 planeAxis) { _direction = direction.GetNormalizedOrDefault(Vec3.AxisZ); _planeAxis = planeAxis.GetNormalizedOrDefault(Vec3.AxisX); }

    // Computes the angle and rebuilds the arrows around Location.
    public void UpdateGUI()
    {
        var test = (_TestDirectionInverted ? -TestDirection : TestDirection).GetNormalizedOrDefault(_direction);
        AngleInDegree = (CalculateAngleTestModeType)_AngleTestMode switch
        {
            CalculateAngleTestModeType.CalculateSignedAngleInPlane => _planeAxis.CalculateInnerAngleRightHandedSigned(test, _direction) * 180 / Math.PI,
            CalculateAngleTestModeType.CalculateAngleToPlane => 90 - _direction.CalculateInnerAngleInDegree(test),
            _ => _direction.CalculateInnerAngleInDegree(test),
        };
        Text = AngleInDegree.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "°";
        TextColor = _ColorTextByMaxAngleFalseColor > 0
            ? Color.FromArgb(255, (int)(255 * Math.Min(1, Math.Abs(AngleInDegree) / _ColorTextByMaxAngleFalseColor)), (int)(255 * (1 - Math.Min(1, Math.Abs(AngleInDegree) / _ColorTextByMaxAngleFalseColor))), 0)
            : _ColorText;
        var loc = Location;
        MatrixToWorld = Matrix4.Translation(loc);
        ClearMesh();
        ArrowObject.AppendArrow(this, Vec3.Zero, _direction * LengthArrow1, LengthArrow1 * 0.02, 0.8);
        ArrowObject.AppendArrow(this, Vec3.Zero, test * LengthArrowTest, LengthArrowTest * 0.02, 0.8);
        ColorDiffuse = _ColorArrow1;
    }
}
