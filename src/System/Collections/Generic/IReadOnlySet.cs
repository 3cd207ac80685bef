namespace System.Collections.Generic
{
    /// <summary>
    /// Stands in for IReadOnlySet of .NET 5 and later, which .NET Framework 4.8 lacks: a read-only
    /// view of a set. A HashSet converts to it, as it does where HashSet implements the interface.
    /// </summary>
    public sealed class IReadOnlySet<T> : IReadOnlyCollection<T>
    {
        private readonly HashSet<T> _set;

        private IReadOnlySet(HashSet<T> set)
        {
            _set = set;
        }

        public static implicit operator IReadOnlySet<T>(HashSet<T> set) => set == null ? null : new IReadOnlySet<T>(set);

        public int Count => _set.Count;

        public bool Contains(T item) => _set.Contains(item);

        public IEnumerator<T> GetEnumerator() => _set.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
