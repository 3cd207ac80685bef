// Stand-in for the maker's DentalConfig assembly: the queue of error messages the native engine reports, as ConfigBase exposes it.
namespace DentalConfig;

public partial class ConfigBase
{
    public sealed class EngineLog
    {
        private readonly object _lock = new();
        private readonly List<Tuple<ulong, int, string>> _entries = new();

        // Entries with a time value of at least fromTimeValue and a level of at least minErrorLevel, oldest first.
        public Tuple<ulong, int, string>[] GetLastErrorMessageQueueInformation(ulong fromTimeValue, int minErrorLevel)
        {
            lock (_lock)
                return _entries.Where(e => e.Item1 >= fromTimeValue && e.Item2 >= minErrorLevel).ToArray();
        }

        public void ClearLastErrorMessageQueueInformation()
        {
            lock (_lock)
                _entries.Clear();
        }
    }
}
