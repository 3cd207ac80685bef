// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ConstructionParamCollection.
// Holds construction parameters (values of the caller's ConstructionParam enum, kept boxed so that (int)item works).
namespace DentalConfig;

[Serializable]
public partial class ConstructionParamCollection : System.Collections.ObjectModel.Collection<object>
{
    public ConstructionParamCollection()
    {
    }

    private ConstructionParamCollection(IEnumerable<object> items)
    {
        if (items != null)
            foreach (var item in items)
                Add(item);
    }

    public ConstructionParamCollection(ConstructionParamCollection other) : this((IEnumerable<object>)other)
    {
    }

    protected override void InsertItem(int index, object item)
    {
        if (item != null && !item.GetType().IsEnum)
            throw new ArgumentException("Construction parameters are enum values.", nameof(item));
        base.InsertItem(index, item);
    }

    protected override void SetItem(int index, object item)
    {
        if (item != null && !item.GetType().IsEnum)
            throw new ArgumentException("Construction parameters are enum values.", nameof(item));
        base.SetItem(index, item);
    }
}
