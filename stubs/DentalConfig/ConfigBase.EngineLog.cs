// Part H. Stand-in for the maker's DentalConfig assembly: the queue of error messages the native engine reports, as ConfigBase exposes it.
namespace DentalConfig;

public partial class ConfigBase
{
    public sealed class EngineLog
    {
        private readonly object _lock = new();
        private readonly List<Tuple<ulong, int, string>> _entries = new();
        private ulong _nextTimeValue = 1;

        public int MaxEntries { get; set; } = 1000;

        // Called by the engine (or its stand-in) for each error message; higher levels are more severe.
        public ulong AddErrorMessage(int errorLevel, string message)
        {
            lock (_lock)
            {
                var timeValue = _nextTimeValue++;
                _entries.Add(Tuple.Create(timeValue, errorLevel, message ?? ""));
                if (_entries.Count > MaxEntries)
                    _entries.RemoveRange(0, _entries.Count - MaxEntries);
                return timeValue;
            }
        }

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
