// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult.
namespace DentalConfig.GenericLibrary;

// Collects the issues that library validators find. Valid while no issue has severity Error.
public partial class ValidateResult
{
    public ValidateResult()
    {
        Issues = new List<Issue>();
    }

    public ValidateResult(IEnumerable<Issue> issues)
    {
        Issues = issues == null ? new List<Issue>() : new List<Issue>(issues.Where(i => i != null));
    }

    public List<Issue> Issues { get; }

    private bool IsValid => !HasErrors;
    private bool HasErrors => Issues.Any(i => i.Severity == Severity.Error);

    public override string ToString() => string.Join(Environment.NewLine, Issues.Select(i => i.ToString()));

    // Merges both sides into a new result; neither operand changes.
    public static ValidateResult operator +(ValidateResult a, ValidateResult b)
    {
        var result = new ValidateResult();
        if (a != null)
            result.Issues.AddRange(a.Issues);
        if (b != null)
            result.Issues.AddRange(b.Issues);
        return result;
    }

    public static implicit operator bool(ValidateResult result) => result == null || result.IsValid;
}
