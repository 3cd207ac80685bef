/*
 * Combines several image matcher factories into one, keyed by an integer priority and kept sorted
 * from highest to lowest. Each query walks the factories in that order. Module creation takes the
 * first non-null module, availability is true if any factory has data, and copying uses the first
 * factory whose metadata exists. Reset, add, replace and remove all change the shared sorted list
 * and then raise OnFactoriesChanged.
 */
#nullable enable

using DentalBaseDotNet;

using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class PrioritizedImageMatcherFactory : IImageMatcherFactory
    {
        /// <summary>
        /// Raised with null event args once per public change call, even when several entries
        /// change or a removal matches nothing.
        /// </summary>
        public event EventHandler? OnFactoriesChanged;

        /// <summary>
        /// Kept in descending PriorityValue order. List.Sort is not stable, so the order of entries
        /// with equal priorities is not guaranteed.
        /// </summary>
        private readonly List<Entry> _sortedEntries = new List<Entry>();
        private IEnumerable<IImageMatcherFactory> PrioritizedFactories => _sortedEntries.Select(entry => entry.Factory);

        public PrioritizedImageMatcherFactory()
        {
        }
        
        public PrioritizedImageMatcherFactory(IReadOnlyCollection<Entry> initialEntries)
        {
            Reset(initialEntries);
        }

        public void Reset(IReadOnlyCollection<Entry> initialEntries)
        {
            _sortedEntries.Clear();
            AddEntriesImpl(initialEntries, invokeEvent: true);
        }

        public void AddOrReplaceEntry(int priority, IImageMatcherFactory factory)
        {
            AddOrReplaceEntry(new Entry(priority, factory));
        }

        public void AddOrReplaceEntry(Entry entry)
        {
            AddOrReplaceEntries(new[] { entry });
        }

        public void AddOrReplaceEntries(IReadOnlyCollection<Entry> entries)
        {
            // Replacement goes by priority: existing entries that share a priority with a new one
            // are dropped first without an event, so only one event fires. Duplicate priorities
            // within entries are all kept.
            var removedPriorities = entries.Select(entry => entry.PriorityValue).ToHashSet();
            RemoveEntriesImpl(removedPriorities, invokeEvent: false);
            AddEntriesImpl(entries, invokeEvent: true);
        }

        private void AddEntriesImpl(IEnumerable<Entry> entries, bool invokeEvent)
        {
            _sortedEntries.AddRange(entries);
            // Negating the comparison sorts in descending order, so priorities 1, 5, 3 become 5,
            // 3, 1.
            _sortedEntries.Sort((a, b) => -a.PriorityValue.CompareTo(b.PriorityValue));
            ConditionalInvokeEvent(invokeEvent);
        }

        public void RemoveEntry(IImageMatcherFactory factory)
        {
            // Removal uses the matched entries' priorities, so any other entry at the same
            // priority is removed as well. An unknown factory gives an empty set, and only the
            // event fires.
            var removedPriorities = _sortedEntries
                .FindAll(entry => ReferenceEquals(entry.Factory, factory))
                .Select(entry => entry.PriorityValue)
                .ToHashSet();
            RemoveEntriesImpl(removedPriorities, invokeEvent: true);
        }

        public void RemoveEntry(int priority)
        {
            RemoveEntries(new HashSet<int>() { priority });
        }

        public void RemoveEntries(HashSet<int> priorities)
        {
            RemoveEntriesImpl(priorities, invokeEvent: true);
        }

        private void RemoveEntriesImpl(HashSet<int> priorities, bool invokeEvent)
        {
            _sortedEntries.RemoveAll(entry => priorities.Contains(entry.PriorityValue));
            ConditionalInvokeEvent(invokeEvent);
        }

        public Entry? GetEntry(int priority)
        {
            // Returns the first entry with that priority in sorted order, or null when there is
            // none.
            return _sortedEntries.FirstOrDefault(entry => entry.PriorityValue == priority);
        }

        private void ConditionalInvokeEvent(bool invokeEvent)
        {
            if (invokeEvent)
            {
                OnFactoriesChanged?.Invoke(this, null);
            }
        }

        public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
        {
            return CreateModuleWithFactory(jaw, additionalMeshTransform).Item1;
        }

        public (IImageMatcherModule, IImageMatcherFactory) CreateModuleWithFactory(IJaw jaw, Matrix4 additionalMeshTransform)
        {
            // Modules are created lazily in priority order, and the scan stops at the first
            // non-null module. If none succeeds, the default tuple holds two nulls, and
            // CreateModule passes that null on.
            return PrioritizedFactories
                .Select(factory => (factory?.CreateModule(jaw, additionalMeshTransform), factory))
                .FirstOrDefault(tuple => tuple.Item1 != null);
        }

        public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
        {
            // Any stops at the first factory that reports data, so lower-priority factories may
            // never be asked.
            return PrioritizedFactories.Any(factory => factory.IsDataAvailable(jaw, depth));
        }

        public string DescribeDataLocation(IJaw jaw)
        {
            // ambiguous what to show to user here - just returning empty string
            return string.Empty;
        }

        public void CopyData(IJaw jaw, IImageMatcherFactoryDataCopyTarget target)
        {
            // The cheaper metadata-existence check picks the source. If no factory qualifies,
            // nothing is copied and no error is raised.
            PrioritizedFactories
                .FirstOrDefault(factory => factory.IsDataAvailable(jaw, ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence))
                ?.CopyData(jaw, target);
        }

        /// <summary>
        /// Pairs a priority with a factory; both are set once in the constructor.
        /// </summary>
        public class Entry
        {
            public readonly int PriorityValue;
            public readonly IImageMatcherFactory Factory;

            public Entry(int priorityValue, IImageMatcherFactory factory)
            {
                PriorityValue = priorityValue;
                Factory = factory;
            }
        }
    }
}
