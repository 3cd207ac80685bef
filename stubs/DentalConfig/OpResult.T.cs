// Stand-in for the maker's DentalConfig assembly, type DentalConfig.OpResult`1.
namespace DentalConfig;

// Outcome of an operation that yields a result when it succeeds.
public partial class OpResult<T> : OpResult
{
    internal OpResult(bool success, T result, IEnumerable<Exception> errors)
        : base(success, errors)
    {
        Result = result;
    }

    public T Result { get; }
}
