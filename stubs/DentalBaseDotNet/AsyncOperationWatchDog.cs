// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.AsyncOperationWatchDog: cancellation and progress channel of a long operation.
namespace DentalBaseDotNet;

public partial class AsyncOperationWatchDog
{
    private volatile bool _cancel;

    public AsyncOperationWatchDog() { }

    public bool CancellationPending => _cancel;
    public void Cancel() => _cancel = true;

    private double Progress { get; set; }
    private string ProgressText { get; set; }
    private event Action<double, string> ProgressChanged;
    public void ReportProgress(double fraction, string text = null)
    {
        Progress = fraction; ProgressText = text;
        ProgressChanged?.Invoke(fraction, text);
    }
}
