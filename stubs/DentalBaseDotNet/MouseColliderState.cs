// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MouseColliderState: how an object takes part in mouse picking (an enum: src uses it in [DefaultValue]).
namespace DentalBaseDotNet;

public enum MouseColliderState
{
    None = 0, NoCollider = None, Disabled = None, off = None,
    EntireObject = 1, Always = EntireObject, Collider = EntireObject, Searchable = EntireObject,
    Mesh = 2, CheckTriangle = Mesh, Shape = Mesh,
    CheckPipeline = 3,
    ColliderOverlay = 4,
    CanMoveAndRotate = 5,
    CanMoveRotateAndScale = 6,
    NotSelectable = 7,
}
