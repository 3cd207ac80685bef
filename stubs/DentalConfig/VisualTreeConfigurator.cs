// Stand-in for the maker's DentalConfig assembly, type DentalConfig.VisualTreeConfigurator: lets WPF (and WinForms) process pending work so the screen is redrawn.
using System.Windows.Threading;

namespace DentalConfig;

public partial class VisualTreeConfigurator
{
    public static void DoWPFRedrawEvents(DispatcherPriority priority = DispatcherPriority.Background, bool alsoWinFormsEvents = false)
    {
        var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        if (dispatcher != null && !dispatcher.HasShutdownStarted)
        {
            var frame = new DispatcherFrame();
            dispatcher.BeginInvoke(priority, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
        if (alsoWinFormsEvents && System.Windows.Forms.Application.MessageLoop)
            System.Windows.Forms.Application.DoEvents();
    }
}
