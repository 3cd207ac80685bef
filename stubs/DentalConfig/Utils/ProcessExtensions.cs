// Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.Utils for processes.
using System.Diagnostics;

namespace DentalConfig.Utils;

public static partial class ProcessExtensions
{
    // Waits for the process to end while the calling UI thread keeps handling its messages; never throws.
    // Gives false when the timeout (milliseconds, negative = none) passed first or the process could not be waited for.
    public static bool WaitForExit_SafeWithoutMessageStallAndException(this Process process, int timeoutMilliseconds = -1)
    {
        if (process == null)
            return false;
        try
        {
            var watch = Stopwatch.StartNew();
            while (!process.WaitForExit(50))
            {
                if (System.Windows.Application.Current?.Dispatcher?.CheckAccess() == true)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                else if (System.Windows.Forms.Application.MessageLoop)
                    System.Windows.Forms.Application.DoEvents();
                if (timeoutMilliseconds >= 0 && watch.ElapsedMilliseconds > timeoutMilliseconds)
                    return false;
            }
            process.WaitForExit();
            return true;
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception || ex is SystemException)
        {
            Trace.WriteLine("WaitForExit failed: " + ex.Message);
            return false;
        }
    }
}
