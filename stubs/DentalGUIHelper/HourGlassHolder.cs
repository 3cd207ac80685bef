// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.HourGlassHolder: shows the wait cursor while it is alive (using block).
using System.Runtime.CompilerServices;

namespace DentalGUIHelper;

public partial class HourGlassHolder : IDisposable
{
    [ThreadStatic] private static int _depth;
    // object-typed so that the type loads where WPF is missing (Mono).
    [ThreadStatic] private static object _wpfCursorBefore;
    [ThreadStatic] private static System.Windows.Forms.Cursor _formsCursorBefore;
    private bool _disposed;

    public HourGlassHolder()
    {
        if (_depth++ > 0)
            return;
        TryWpf(() => SetWpfWaitCursor());
        TryForms(() =>
        {
            _formsCursorBefore = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        });
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        if (--_depth > 0)
            return;
        TryWpf(() => RestoreWpfCursor());
        TryForms(() => System.Windows.Forms.Cursor.Current = _formsCursorBefore ?? System.Windows.Forms.Cursors.Default);
        _formsCursorBefore = null;
    }

    private static void TryWpf(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
        {
            // No WPF on this platform.
        }
    }

    private static void TryForms(Action action)
    {
        try
        {
            action();
        }
        catch (TypeInitializationException)
        {
            // No display (Windows Forms on Mono without an X server).
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SetWpfWaitCursor()
    {
        var app = System.Windows.Application.Current;
        if (app == null || !app.Dispatcher.CheckAccess())
            return;
        _wpfCursorBefore = System.Windows.Input.Mouse.OverrideCursor;
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RestoreWpfCursor()
    {
        var app = System.Windows.Application.Current;
        if (app != null && app.Dispatcher.CheckAccess())
            System.Windows.Input.Mouse.OverrideCursor = _wpfCursorBefore as System.Windows.Input.Cursor;
        _wpfCursorBefore = null;
    }
}
