// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ApplicationMonitoring: tells how long the user has been idle.
namespace DentalConfig;

public static partial class ApplicationMonitoring
{
    public sealed class IdleMonitor
    {
        private long _lastActivityTicks = DateTime.UtcNow.Ticks;

        public void ForceUserUnidleNow() => Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);
    }

    public static IdleMonitor ApplicationIdleMonitor { get; } = new IdleMonitor();
}
