// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.SolverenNotification: non-modal notifications in the
// lower right corner of the screen; notifications with the same consolidation key are merged into one.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalGUIHelper;

public partial class SolverenNotification
{
    public enum ConsolidationMode
    {
        ConcatenateMessagesWithNewLine,
        // The messages are items (e.g. file names) collected per day, shown sorted and without repeats.
        AllFilesPerDayWithCollectionSorted,
    }

    private sealed class Consolidated
    {
        public readonly List<string> Messages = new();
        public DateTime Day;
        public ConsolidationMode Mode;
        // object-typed so that the type loads where WPF is missing (Mono): a Window and its TextBlock.
        public object Window;
        public object Text;
    }

    private static readonly Dictionary<string, Consolidated> _consolidated = new();

    // How long a notification stays unless it is to be kept open.
    public static TimeSpan DisplayDuration { get; set; } = TimeSpan.FromSeconds(8);

    // Every notification shown, for hosts without a UI (and for logs): caption, text.
    private static event Action<string, string> NotificationShown;

    public static void Show(string text, string caption, MessageBoxImage image, bool keepOpenUntilClosed = false)
        => ShowCore(null, text, caption, image.ToString(), keepOpenUntilClosed);

    public static void Show(string text, string caption, string iconName, bool keepOpenUntilClosed = false)
        => ShowCore(null, text, caption, iconName, keepOpenUntilClosed);

    // Without an icon.
    public static void Show(string text, string caption, bool keepOpenUntilClosed)
        => ShowCore(null, text, caption, MessageBoxImage.None.ToString(), keepOpenUntilClosed);

    // Shows the message, or adds it to the open notification with the same consolidation key.
    public static void ShowOrConsolidate(string text, string caption, MessageBoxImage image, string consolidationKey,
        ConsolidationMode mode = ConsolidationMode.ConcatenateMessagesWithNewLine, string iconName = null)
    {
        if (string.IsNullOrEmpty(consolidationKey))
        {
            ShowCore(null, text, caption, iconName ?? image.ToString(), false);
            return;
        }
        string combined;
        lock (_consolidated)
        {
            if (!_consolidated.TryGetValue(consolidationKey, out var entry) || (mode == ConsolidationMode.AllFilesPerDayWithCollectionSorted && entry.Day != DateTime.Today))
                _consolidated[consolidationKey] = entry = new Consolidated { Day = DateTime.Today, Mode = mode };
            var message = (text ?? "").TrimEnd('\r', '\n');
            if (mode == ConsolidationMode.AllFilesPerDayWithCollectionSorted)
            {
                if (!entry.Messages.Contains(message))
                    entry.Messages.Add(message);
                entry.Messages.Sort(StringComparer.CurrentCultureIgnoreCase);
            }
            else
                entry.Messages.Add(message);
            combined = string.Join(Environment.NewLine, entry.Messages);
        }
        ShowCore(consolidationKey, combined, caption, iconName ?? image.ToString(), false);
    }

    private static void ShowCore(string consolidationKey, string text, string caption, string iconName, bool keepOpen)
    {
        System.Diagnostics.Trace.WriteLine($"Notification [{iconName}] {caption}: {text}");
        NotificationShown?.Invoke(caption, text);
        try
        {
            PostWindow(consolidationKey, text, caption, keepOpen);
        }
        catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
        {
            // No WPF on this platform: the trace line above is the notification.
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PostWindow(string consolidationKey, string text, string caption, bool keepOpen)
    {
        var app = Application.Current;
        if (app == null)
            return;
        app.Dispatcher.BeginInvoke(new Action(() => ShowWindow(consolidationKey, text, caption, keepOpen)));
    }

    private static void ShowWindow(string consolidationKey, string text, string caption, bool keepOpen)
    {
        Consolidated entry = null;
        if (consolidationKey != null)
        {
            lock (_consolidated)
                _consolidated.TryGetValue(consolidationKey, out entry);
            if (entry?.Window is Window open && open.IsVisible && entry.Text is TextBlock openText)
            {
                openText.Text = text;
                return;
            }
        }
        var body = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        var close = new Button { Content = "×", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(6, 0, 6, 0) };
        var header = new DockPanel();
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        header.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.Bold, TextTrimming = TextTrimming.CharacterEllipsis });
        var panel = new StackPanel { Margin = new Thickness(10) };
        panel.Children.Add(header);
        panel.Children.Add(new ScrollViewer { Content = body, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        var window = new Window
        {
            Content = new Border { Child = panel, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray },
            Width = 360, SizeToContent = SizeToContent.Height, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false, Topmost = true, ShowActivated = false, Title = caption,
        };
        close.Click += (_, _) => window.Close();
        window.Loaded += (_, _) =>
        {
            var area = SystemParameters.WorkArea;
            window.Left = area.Right - window.ActualWidth - 12;
            window.Top = area.Bottom - window.ActualHeight - 12;
        };
        if (entry != null)
        {
            entry.Window = window;
            entry.Text = body;
            window.Closed += (_, _) =>
            {
                lock (_consolidated)
                {
                    // Closing ends the collection unless it is collected per day.
                    if (_consolidated.TryGetValue(consolidationKey, out var current) && current == entry && entry.Mode == ConsolidationMode.ConcatenateMessagesWithNewLine)
                        _consolidated.Remove(consolidationKey);
                    entry.Window = null;
                }
            };
        }
        if (!keepOpen)
        {
            var timer = new DispatcherTimer { Interval = DisplayDuration };
            timer.Tick += (_, _) => { timer.Stop(); window.Close(); };
            timer.Start();
        }
        window.Show();
    }
}
