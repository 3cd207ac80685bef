// One chosen scanner image and how it is currently placed in the 3D scene.
using System.Windows.Media;
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common;

public partial class ChosenImage
{
    /// <summary>
    /// Records how the image was picked; hovering in the 3D view is the only way listed.
    /// </summary>
    public enum Chooser
    {
        HoverIn3D,
    }

    /// <summary>
    /// Supplied by the owner, so the image's placement is worked out at call time rather than
    /// stored here.
    /// </summary>
    private readonly Func<ScanDataAdditionalImageIn3D, Matrix4> _getCurrentTransformation;

    public ChosenImage(ImageInfo img, Func<RotateTransform> getCurrentRotation, Func<ScanDataAdditionalImageIn3D, Matrix4> getCurrentTransformation, Chooser chooser)
    {
        Img = img;
        _getCurrentTransformation = getCurrentTransformation;
        ChosenBy = chooser;
    }

    public ImageInfo Img { get; }

    public string ImagePath => Img?.Path;

    public Chooser ChosenBy { get; }

    /// <summary>
    /// Falls back to the identity matrix when no transformation delegate was given.
    /// </summary>
    public Matrix4 GetMatrixToWorld(ScanDataAdditionalImageIn3D imageIn3D) => _getCurrentTransformation?.Invoke(imageIn3D) ?? Matrix4.Identity;
}
