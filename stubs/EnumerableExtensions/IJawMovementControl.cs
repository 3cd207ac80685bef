// Stand-in for the maker's EnumerableExtensions assembly, type EnumerableExtensions.IJawMovementControl.
// Reverting a jaw movement changes the jaw, which lives in the program itself: the program's jaw-movement control registers the
// revert with RegisterRevertExistingJawMovement; without one, RevertExistingJawMovement throws (callers log that).
namespace EnumerableExtensions;

public static partial class IJawMovementControl
{
    private static Action<object> _revertExistingJawMovement;

    public static void RegisterRevertExistingJawMovement(Action<object> revert) => _revertExistingJawMovement = revert;

    // Undoes a jaw movement transformation that is still applied to the jaw (e.g. one stored with a scene file).
    public static void RevertExistingJawMovement(object jaw)
    {
        if (jaw == null)
            throw new ArgumentNullException(nameof(jaw));
        var revert = _revertExistingJawMovement ?? throw new InvalidOperationException("No jaw movement control is registered to revert the jaw movement.");
        revert(jaw);
    }
}
