/*
 * Keeps a list of matcher factories, each keyed by an integer priority, and acts as a single
 * factory that tries them from highest to lowest priority. Adding or replacing first drops entries
 * with the same priorities without notifying, then adds and sorts, so listeners get one
 * OnFactoriesChanged per call. Reset and all public removals also raise the event, even when
 * nothing changed.
 */
using DentalBaseDotNet;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public class PrioritizedImageMatcherFactory : IImageMatcherFactory
	{
		public event EventHandler OnFactoriesChanged;

		private readonly List<Entry> _sortedEntries = new List<Entry>();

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
			AddEntriesImpl(initialEntries, true);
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
			// Clearing matching priorities first leaves only one entry per replaced priority, and
			// skipping the event here avoids a second notification.
			RemoveEntriesImpl(entries.Select(entry => entry.PriorityValue).ToHashSet(), false);
			AddEntriesImpl(entries, true);
		}

		private void AddEntriesImpl(IEnumerable<Entry> entries, bool invokeEvent)
		{
			_sortedEntries.AddRange(entries);
			// Negating the comparison sorts in descending order, so priorities 1, 10, 5 become 10,
			// 5, 1. List.Sort is not stable, so entries with equal priority have no fixed order.
			_sortedEntries.Sort((a, b) => -a.PriorityValue.CompareTo(b.PriorityValue));
			ConditionalInvokeEvent(invokeEvent);
		}

		public void RemoveEntry(IImageMatcherFactory factory)
		{
			// Collects the priorities held by this factory and removes every entry with any of
			// those priorities.
			RemoveEntriesImpl(
				_sortedEntries
					.FindAll(entry => entry.Factory == factory)
					.Select(entry => entry.PriorityValue)
					.ToHashSet(),
				true);
		}

		public void RemoveEntry(int priority)
		{
			RemoveEntries(new HashSet<int> { priority });
		}

		public void RemoveEntries(HashSet<int> priorities)
		{
			RemoveEntriesImpl(priorities, true);
		}

		private void RemoveEntriesImpl(HashSet<int> priorities, bool invokeEvent)
		{
			_sortedEntries.RemoveAll(entry => priorities.Contains(entry.PriorityValue));
			ConditionalInvokeEvent(invokeEvent);
		}

		public Entry GetEntry(int priority)
		{
			// Returns null when no entry has this priority.
			return _sortedEntries.FirstOrDefault(entry => entry.PriorityValue == priority);
		}

		private void ConditionalInvokeEvent(bool invokeEvent)
		{
			if (invokeEvent)
			{
				OnFactoriesChanged?.Invoke(this, null);
			}
		}

		private IEnumerable<IImageMatcherFactory> PrioritizedFactories => _sortedEntries.Select(entry => entry.Factory);

		public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
		{
			return CreateModuleWithFactory(jaw, additionalMeshTransform).Item1;
		}

		public (IImageMatcherModule matcher, IImageMatcherFactory factory) CreateModuleWithFactory(IJaw jaw, Matrix4 additionalMeshTransform)
		{
			// Select is lazy, so factories are called in priority order only until one returns a
			// module. Null factories are skipped, and if none succeeds the result is (null, null).
			return PrioritizedFactories
				.Select(factory => (factory?.CreateModule(jaw, additionalMeshTransform), factory))
				.FirstOrDefault(tuple => tuple.Item1 != null);
		}

		public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
		{
			// Stops at the first factory that reports data.
			return PrioritizedFactories.Any(factory => factory.IsDataAvailable(jaw, depth));
		}

		public string DescribeDataLocation(IJaw jaw)
		{
			return string.Empty;
		}

		/// <summary>
		/// Immutable pair of a priority and the factory it ranks.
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
