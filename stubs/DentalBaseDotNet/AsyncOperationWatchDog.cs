// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.AsyncOperationWatchDog: cancellation and progress channel of a long operation.
namespace DentalBaseDotNet;

public partial class AsyncOperationWatchDog
{
    public AsyncOperationWatchDog() { }

    // Nothing in this tree asks for a cancel (the host's cancel button is not part of it).
    public bool CancellationPending => false;

    private double Progress { get; set; }
    private string ProgressText { get; set; }
    private event Action<double, string> ProgressChanged;
    public void ReportProgress(double fraction, string text = null)
    {
        Progress = fraction; ProgressText = text;
        ProgressChanged?.Invoke(fraction, text);
    }
}
