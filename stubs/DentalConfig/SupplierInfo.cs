// Stand-in for the maker's DentalConfig assembly, type DentalConfig.SupplierInfo: shows who supplies a library (logo, name, description, signature state)
// as a small WPF window or tooltip.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalConfig;

public partial class SupplierInfo
{
    public static Window Show(Window parentWindow, bool allowUserToClose, int closeDelay_ms, ImageSource logo, string supplierName, string description, bool? signatureValid)
    {
        var window = new Window
        {
            Content = BuildContent(logo, supplierName, description, signatureValid),
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStyle = allowUserToClose ? WindowStyle.ToolWindow : WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = parentWindow == null,
            WindowStartupLocation = parentWindow != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
        };
        if (parentWindow != null)
            window.Owner = parentWindow;
        if (closeDelay_ms > 0)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(closeDelay_ms) };
            timer.Tick += (_, _) => { timer.Stop(); window.Close(); };
            timer.Start();
        }
        window.Show();
        return window;
    }

    public static ToolTip GetAsToolTip(ImageSource logo, string supplierName, string description, bool isSigned)
        => new ToolTip { Content = BuildContent(logo, supplierName, description, isSigned) };

    private static FrameworkElement BuildContent(ImageSource logo, string supplierName, string description, bool? signatureValid)
    {
        var panel = new StackPanel { Margin = new Thickness(8), MaxWidth = 400 };
        if (logo != null)
            panel.Children.Add(new Image { Source = logo, MaxHeight = 64, HorizontalAlignment = HorizontalAlignment.Left });
        if (!string.IsNullOrEmpty(supplierName))
            panel.Children.Add(new TextBlock { Text = supplierName, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
        if (!string.IsNullOrEmpty(description))
            panel.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap });
        if (signatureValid.HasValue)
        {
            var t = I18nProvider.Current;
            panel.Children.Add(new TextBlock { Text = signatureValid.Value ? t["SupplierInfo.Signed"] : t["SupplierInfo.NotSigned"], Foreground = signatureValid.Value ? Brushes.DarkGreen : Brushes.DarkRed });
        }
        return panel;
    }
}
