// Stand-in for the maker's DentalConfig assembly, type DentalConfig.AsyncAwaitHelperBase: runs work off the calling thread and counts the tasks still running;
// AsyncTasksFinished is raised when the count drops to zero.
namespace DentalConfig;

public partial class AsyncAwaitHelperBase
{
    private static int _running;

    public static int CustomerID { get; set; }

    public static int TotalAsyncTasksRunning => Volatile.Read(ref _running);

    public static event EventHandler AsyncTasksFinished;

    public virtual async Task<T> callFuncAsync<T>(Func<T> func)
    {
        Interlocked.Increment(ref _running);
        try
        {
            return await Task.Run(func);
        }
        finally
        {
            Finished();
        }
    }

    public virtual async Task callFuncAsync(Action action)
    {
        Interlocked.Increment(ref _running);
        try
        {
            await Task.Run(action);
        }
        finally
        {
            Finished();
        }
    }

    private static void Finished()
    {
        if (Interlocked.Decrement(ref _running) == 0)
            AsyncTasksFinished?.Invoke(null, EventArgs.Empty);
    }
}
