// Stand-in for the maker's DentalConfig assembly, type DentalConfig.OpResult.
namespace DentalConfig;

// Outcome of an operation: success, or the exceptions that describe why it failed.
public partial class OpResult
{
    protected OpResult(bool success, IEnumerable<Exception> errors)
    {
        Success = success;
        Errors = errors == null ? new List<Exception>() : errors.Where(e => e != null).ToList();
    }

    public bool Success { get; }
    public IReadOnlyList<Exception> Errors { get; }

    public string GetErrorMessage() => string.Join(Environment.NewLine, Errors.Select(e => e.Message));

    // Messages with exception types, inner exceptions and stack traces.
    public string GetFullErrorDetails() => string.Join(Environment.NewLine, Errors.Select(e => e.ToString()));

    public override string ToString() => Success ? "Success" : "Error: " + GetErrorMessage();

    public static OpResult FromSuccess() => new OpResult(true, null);
    public static OpResult FromError(Exception error) => new OpResult(false, new[] { error ?? new Exception() });
    public static OpResult FromError(IEnumerable<Exception> errors) => new OpResult(false, errors);
    public static OpResult FromError(string message) => FromError(new Exception(message));

    public static OpResult<T> FromSuccess<T>(T result) => new OpResult<T>(true, result, null);
    public static OpResult<T> FromError<T>(Exception error) => new OpResult<T>(false, default, new[] { error ?? new Exception() });
    public static OpResult<T> FromError<T>(IEnumerable<Exception> errors) => new OpResult<T>(false, default, errors);
}
