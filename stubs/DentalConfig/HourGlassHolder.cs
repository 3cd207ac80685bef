// Stand-in for the maker's DentalConfig assembly, type DentalConfig.HourGlassHolder: shows the wait cursor while held (nested holders keep it until the last is disposed).
namespace DentalConfig;

public partial class HourGlassHolder : IDisposable
{
    private static int _held;
    private bool _disposed;

    public HourGlassHolder()
    {
        if (Interlocked.Increment(ref _held) == 1)
            SetCursor(true);
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        if (Interlocked.Decrement(ref _held) == 0)
            SetCursor(false);
    }

    private static void SetCursor(bool wait)
    {
        try
        {
            System.Windows.Forms.Cursor.Current = wait ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default;
        }
        catch (Exception)
        {
            // no cursor without a display
        }
    }
}
