// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.UIWindowsMessagingService: message boxes through SolverenMessageBox / MultiMessageBox
// (which take a preset answer when no one is there); notifications are traced and shown as a small non-modal window only when the application has an open form.
using System.Diagnostics;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace DentalConfig.Services.UI;

public partial class UIWindowsMessagingService : IUIMessagingService
{
    private const int NotificationDisplayMilliseconds = 6000;

    public static bool TraceAssertEnabled { get; set; }

    public PromptResult ShowMessageBox(string message, string title = null, PromptOption promptOption = PromptOption.Ok, PromptImage promptImage = PromptImage.None)
        => ShowMessageBoxWpfTypes(message, title, promptOption, promptImage) switch
        {
            1 => PromptResult.Ok,
            2 => PromptResult.Cancel,
            6 => PromptResult.Yes,
            7 => PromptResult.No,
            _ => PromptResult.None,
        };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int ShowMessageBoxWpfTypes(string message, string title, PromptOption promptOption, PromptImage promptImage)
    {
        var button = promptOption switch
        {
            PromptOption.OkCancel => MessageBoxButton.OKCancel,
            PromptOption.YesNo => MessageBoxButton.YesNo,
            PromptOption.YesNoCancel => MessageBoxButton.YesNoCancel,
            _ => MessageBoxButton.OK,
        };
        return (int)SolverenMessageBox.Show(message, title, button, ToMessageBoxImage(promptImage));
    }

    public int MultiMessageBoxShow(PromptImage promptImage, string title, string message, IList<MultiMessageBoxItemData> items)
        => MultiMessageBox.Show(title, message, promptImage, items);

    public void SolverenNotificationShow(string title, string message, PromptImage promptImage, bool stayOpen = false)
    {
        Trace.WriteLine(promptImage + ": " + title + ": " + message, "Notification");
        var owner = WinForms.Application.OpenForms.Cast<WinForms.Form>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
        if (owner == null)
            return;
        owner.BeginInvoke(new Action(() => ShowNotificationWindow(owner, title, message, promptImage, stayOpen)));
    }

    public void TraceAssert(string message)
    {
        Trace.WriteLine("Assert: " + message, "UIWindowsMessagingService");
        if (TraceAssertEnabled)
            ErrorReporting.AddSessionEvent("TraceAssert(" + message + ")");
    }

    internal static MessageBoxImage ToMessageBoxImage(PromptImage promptImage) => promptImage switch
    {
        PromptImage.Error => MessageBoxImage.Error,
        PromptImage.Warning or PromptImage.WarningIcon => MessageBoxImage.Warning,
        PromptImage.InfoIcon => MessageBoxImage.Information,
        _ => MessageBoxImage.None,
    };

    private static void ShowNotificationWindow(WinForms.Form owner, string title, string message, PromptImage promptImage, bool stayOpen)
    {
        var form = new WinForms.Form
        {
            Text = title ?? string.Empty,
            FormBorderStyle = WinForms.FormBorderStyle.FixedToolWindow,
            StartPosition = WinForms.FormStartPosition.Manual,
            ShowInTaskbar = false,
            AutoSize = true,
            AutoSizeMode = WinForms.AutoSizeMode.GrowAndShrink,
        };
        form.Controls.Add(new WinForms.Label { Text = message ?? string.Empty, AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0), Padding = new WinForms.Padding(10) });
        var area = WinForms.Screen.FromControl(owner).WorkingArea;
        form.Load += (_, _) => form.Location = new System.Drawing.Point(area.Right - form.Width - 10, area.Bottom - form.Height - 10);
        if (!stayOpen)
        {
            var timer = new WinForms.Timer { Interval = NotificationDisplayMilliseconds };
            timer.Tick += (_, _) => { timer.Dispose(); form.Close(); };
            timer.Start();
        }
        form.Show(owner);
    }
}
