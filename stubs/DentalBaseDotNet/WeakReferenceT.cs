// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.WeakReferenceT<T>: a typed weak reference.
namespace DentalBaseDotNet;

[Serializable]
public partial class WeakReferenceT<T> where T : class
{
    [NonSerialized] private WeakReference<T> _ref;

    public WeakReferenceT(T target) { _ref = new WeakReference<T>(target); }

    public T Target
    {
        get => _ref != null && _ref.TryGetTarget(out var t) ? t : null;
        set => _ref = new WeakReference<T>(value);
    }
    public static explicit operator T(WeakReferenceT<T> reference) => reference?.Target;
}
