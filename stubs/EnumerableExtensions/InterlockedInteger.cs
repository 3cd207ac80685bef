// Stand-in for the maker's EnumerableExtensions assembly, type EnumerableExtensions.InterlockedInteger.
namespace EnumerableExtensions;

// A counter changed atomically; ++ and -- change it in place and give the object for the new value.
public partial class InterlockedInteger
{
    private int _value;

    public InterlockedInteger(int value = 0)
    {
        _value = value;
    }

    private int Value => System.Threading.Volatile.Read(ref _value);

    private int Increment() => System.Threading.Interlocked.Increment(ref _value);
    private int Decrement() => System.Threading.Interlocked.Decrement(ref _value);

    public static InterlockedInteger operator ++(InterlockedInteger counter)
    {
        counter.Increment();
        return counter;
    }

    public static InterlockedInteger operator --(InterlockedInteger counter)
    {
        counter.Decrement();
        return counter;
    }

    public static implicit operator int(InterlockedInteger counter) => counter?.Value ?? 0;
    public static explicit operator InterlockedInteger(int value) => new InterlockedInteger(value);

    public override string ToString() => Value.ToString();
}
