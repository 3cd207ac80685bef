// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult+Issue.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
    // One finding: the entry it belongs to, an optional file, the message, its severity and the verbosity it is shown at.
    public partial class Issue
    {
        public Issue()
        {
        }

        public Issue(object entry, string message, Severity severity = Severity.Error, VerbosityLevel verbosity = VerbosityLevel.Standard, bool showIssueAsStandaloneErrorMessage = false)
        {
            Entry = entry;
            Message = message;
            Severity = severity;
            Verbosity = verbosity;
            ShowIssueAsStandaloneErrorMessage = showIssueAsStandaloneErrorMessage;
        }

        public Issue(object entry, string filename, string message, Severity severity = Severity.Error, VerbosityLevel verbosity = VerbosityLevel.Standard, bool showIssueAsStandaloneErrorMessage = false)
            : this(entry, message, severity, verbosity, showIssueAsStandaloneErrorMessage)
        {
            Filename = filename;
        }

        public object Entry { get; set; }
        public string Filename { get; set; }
        public string Message { get; set; }
        public Severity Severity { get; set; } = Severity.Error;
        public VerbosityLevel Verbosity { get; set; } = VerbosityLevel.Standard;
        // Shown on its own (e.g. at the root entry) rather than within the list of the entry's issues.
        public bool ShowIssueAsStandaloneErrorMessage { get; set; }

        public override string ToString()
        {
            var text = Severity.ToString().ToUpperInvariant() + ": ";
            if (Entry != null)
                text += Entry + ": ";
            if (!string.IsNullOrEmpty(Filename))
                text += Filename + ": ";
            return text + Message;
        }
    }
}
