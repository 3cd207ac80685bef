// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FilteredLibraryBase`1.
namespace DentalConfig.GenericLibrary;

// A filtered view on a library whose entries are chosen level by level (e.g. library, type, subtype).
// Subclasses give the keyword and display text of each level; a level without one (null) is not offered for that entry.
public abstract partial class FilteredLibraryBase<T> : FilteredLibraryCore<T> where T : class
{
    private readonly KeywordAndDisplayInformation?[] _selected;

    // maxLevel is the index of the deepest level: 0 gives a one-level view, 2 gives library/type/subtype.
    protected FilteredLibraryBase(IGenericLibrary<T> libraryToFilter, int maxLevel = 0) : base(libraryToFilter)
    {
        NumberOfLevels = Math.Max(0, maxLevel) + 1;
        _selected = new KeywordAndDisplayInformation?[NumberOfLevels];
    }

    public int NumberOfLevels { get; }

    protected abstract KeywordAndDisplayInformation? DisplayInformationOfLevel(T entry, int level);

    // Values offered at a level: those of the filtered entries that match the selection of all levels above.
    private IEnumerable<KeywordAndDisplayInformation> ValuesOfLevel(int level)
    {
        if (level < 0 || level >= NumberOfLevels)
            return Enumerable.Empty<KeywordAndDisplayInformation>();
        return FilteredEntries
            .Where(e => MatchesSelection(e, level))
            .Select(e => DisplayInformationOfLevel(e, level))
            .Where(v => v.HasValue)
            .Select(v => v.Value)
            .GroupBy(v => v.Keyword ?? v.DisplayInformation)
            .Select(g => g.First())
            .ToList();
    }

    private IEnumerable<KeywordAndDisplayInformation> CurrentLibraries => ValuesOfLevel(0);
    public IEnumerable<KeywordAndDisplayInformation> CurrentTypes => ValuesOfLevel(1);
    public IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes => ValuesOfLevel(2);

    public KeywordAndDisplayInformation? SelectedLibrary
    {
        get => GetSelectedValue(0);
        set => SetSelectedValue(value, 0);
    }

    public KeywordAndDisplayInformation? SelectedType
    {
        get => GetSelectedValue(1);
        set => SetSelectedValue(value, 1);
    }

    public KeywordAndDisplayInformation? SelectedSubType
    {
        get => GetSelectedValue(2);
        set => SetSelectedValue(value, 2);
    }

    private KeywordAndDisplayInformation? GetSelectedValue(int level) => level >= 0 && level < NumberOfLevels ? _selected[level] : null;

    protected override IEnumerable<T> CurrentSelection => SelectedObjects;

    // The filtered entries that match every selected level (levels without selection match all).
    public IEnumerable<T> SelectedObjects
    {
        get
        {
            if (_selected.All(s => s == null))
                return null;
            return FilteredEntries.Where(e => MatchesSelection(e, NumberOfLevels)).ToList();
        }
    }

    // The entry whose every defined level is selected; null while the selection is incomplete.
    public override T SelectedObject
    {
        get
        {
            var candidates = SelectedObjects;
            if (candidates == null)
                return null;
            return candidates.FirstOrDefault(e => Enumerable.Range(0, NumberOfLevels).All(l => DisplayInformationOfLevel(e, l) == null || _selected[l] != null));
        }
        set
        {
            for (int level = 0; level < NumberOfLevels; level++)
                SetSelectedValueInternal(value == null ? null : DisplayInformationOfLevel(value, level), level);
            RaiseAllSelectionProperties();
            RaiseSelectionChanged();
        }
    }

    // Sets one level and clears the levels below it; raises nothing.
    protected void SetSelectedValueInternal(KeywordAndDisplayInformation? value, int level)
    {
        if (level < 0 || level >= NumberOfLevels)
            return;
        _selected[level] = value;
        for (int deeper = level + 1; deeper < NumberOfLevels; deeper++)
            _selected[deeper] = null;
    }

    // Sets one level; a deeper level with a single choice is selected at once.
    private void SetSelectedValue(KeywordAndDisplayInformation? value, int level)
    {
        if (level < 0 || level >= NumberOfLevels)
            return;
        SetSelectedValueInternal(value, level);
        if (value != null)
        {
            for (int deeper = level + 1; deeper < NumberOfLevels; deeper++)
            {
                var values = ValuesOfLevel(deeper).ToList();
                if (values.Count != 1)
                    break;
                _selected[deeper] = values[0];
            }
        }
        RaiseAllSelectionProperties();
        RaiseSelectionChanged();
    }

    private bool MatchesSelection(T entry, int levelsToCompare)
    {
        for (int level = 0; level < Math.Min(levelsToCompare, NumberOfLevels); level++)
        {
            var selected = _selected[level];
            if (selected == null)
                continue;
            var value = DisplayInformationOfLevel(entry, level);
            if (value == null || !SameValue(value.Value, selected.Value))
                return false;
        }
        return true;
    }

    private static bool SameValue(KeywordAndDisplayInformation a, KeywordAndDisplayInformation b)
        => a.Keyword != null || b.Keyword != null ? a.Keyword == b.Keyword : a.DisplayInformation == b.DisplayInformation;

    // Drops selections that the filters no longer offer.
    protected override void OnFiltersChanged()
    {
        bool selectionChanged = false;
        for (int level = 0; level < NumberOfLevels; level++)
        {
            var selected = _selected[level];
            if (selected != null && !ValuesOfLevel(level).Any(v => SameValue(v, selected.Value)))
            {
                SetSelectedValueInternal(null, level);
                selectionChanged = true;
                break;
            }
        }
        RaisePropertyChanged(nameof(FilteredEntries));
        RaiseAllSelectionProperties();
        if (selectionChanged)
            RaiseSelectionChanged();
    }

    private void RaiseAllSelectionProperties()
    {
        RaisePropertyChanged(nameof(CurrentLibraries));
        RaisePropertyChanged(nameof(CurrentTypes));
        RaisePropertyChanged(nameof(CurrentSubtypes));
        RaisePropertyChanged(nameof(SelectedLibrary));
        RaisePropertyChanged(nameof(SelectedType));
        RaisePropertyChanged(nameof(SelectedSubType));
    }
}
