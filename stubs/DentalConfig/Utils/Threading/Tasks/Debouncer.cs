// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.Threading.Tasks.Debouncer.
namespace DentalConfig.Utils.Threading.Tasks;

// Runs the action once the delay has passed after the last Fire; Flush runs a pending action at once on the calling thread.
public partial class Debouncer : IDisposable
{
    private readonly object _lock = new object();
    private readonly Action _action;
    private readonly System.Threading.Timer _timer;
    private bool _pending;

    private Debouncer(TimeSpan delay, Action action)
    {
        Delay = delay;
        _action = action ?? throw new ArgumentNullException(nameof(action));
        _timer = new System.Threading.Timer(_ => Elapsed(), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
    }

    public Debouncer(int delayMilliseconds, Action action) : this(TimeSpan.FromMilliseconds(delayMilliseconds), action)
    {
    }

    private TimeSpan Delay { get; }

    public void Fire()
    {
        lock (_lock)
        {
            _pending = true;
            _timer.Change(Delay, System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    public void Flush()
    {
        lock (_lock)
        {
            if (!_pending)
                return;
            _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _pending = false;
        }
        _action();
    }

    private void Elapsed()
    {
        lock (_lock)
        {
            if (!_pending)
                return;
            _pending = false;
        }
        _action();
    }

    public void Dispose() => _timer.Dispose();
}
