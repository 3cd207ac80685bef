// Stand-in for the maker's DentalConfig assembly, type DentalConfig.IJawMovementControl: the process-wide jaw-movement state (which control moves the jaw, and whether it is locked).
namespace DentalConfig;

public partial class IJawMovementControl
{
    // The control that currently moves a jaw, or null when no jaw movement is active.
    public static IJawMovementControl JawMovementActive { get; set; }
    public static bool IsJawMovementLocked { get; set; }
}
