// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MathUtils.JawMovementLock: a counted lock that freezes jaw movement while held
// (using (new JawMovementLock()) { ... }).
namespace DentalConfig.MathUtils;

public partial class JawMovementLock : IDisposable
{
    private static int _count;
    private bool _disposed;

    public JawMovementLock() { Interlocked.Increment(ref _count); }

    public static bool IsJawMovementLocked => Volatile.Read(ref _count) > 0;

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Interlocked.Decrement(ref _count);
    }
}
