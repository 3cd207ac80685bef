// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FreeformSettings: the freeform (drag/deform) mode the viewer applies to objects.
using ModelAttachmentsDotNet;

namespace DentalBaseDotNet;

[Serializable]
public partial class FreeformSettings
{
    public FreeformType type { get; set; }
    public FreeformDirectionType DirectionType { get; set; }
    public Vec3 Direction { get; set; }
    public bool MoveRotateScaleAll { get; set; }
    public bool FixedToFirstObject { get; set; }

    public static FreeformSettings GetDefaultSettings() => new()
    {
        type = FreeformType.NO_FREEFORM,
        DirectionType = FreeformDirectionType.Free,
        Direction = Vec3.AxisZ,
        MoveRotateScaleAll = true,
        FixedToFirstObject = false,
    };
}
