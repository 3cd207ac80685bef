// Stand-in for the maker's DentalConfig assembly, type DentalConfig.SolverenMessageBox: shows a WinForms message box; a caller or test sets AutomaticResult when no one is there to answer.
using System.Windows;
using WinForms = System.Windows.Forms;

namespace DentalConfig;

public partial class SolverenMessageBox
{
    public static MessageBoxResult? AutomaticResult { get; set; }

    public static MessageBoxResult Show(string messageBoxText, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        System.Diagnostics.Trace.WriteLine((caption ?? "") + ": " + messageBoxText, "SolverenMessageBox");
        if (AutomaticResult.HasValue)
            return AutomaticResult.Value;
        var result = WinForms.MessageBox.Show(messageBoxText ?? string.Empty, caption ?? string.Empty, ToWinForms(button), ToWinForms(icon));
        return FromWinForms(result);
    }

    private static WinForms.MessageBoxButtons ToWinForms(MessageBoxButton button) => button switch
    {
        MessageBoxButton.OKCancel => WinForms.MessageBoxButtons.OKCancel,
        MessageBoxButton.YesNo => WinForms.MessageBoxButtons.YesNo,
        MessageBoxButton.YesNoCancel => WinForms.MessageBoxButtons.YesNoCancel,
        _ => WinForms.MessageBoxButtons.OK,
    };

    private static WinForms.MessageBoxIcon ToWinForms(MessageBoxImage icon) => icon switch
    {
        MessageBoxImage.Error => WinForms.MessageBoxIcon.Error,
        MessageBoxImage.Warning => WinForms.MessageBoxIcon.Warning,
        MessageBoxImage.Question => WinForms.MessageBoxIcon.Question,
        MessageBoxImage.Information => WinForms.MessageBoxIcon.Information,
        _ => WinForms.MessageBoxIcon.None,
    };

    private static MessageBoxResult FromWinForms(WinForms.DialogResult result) => result switch
    {
        WinForms.DialogResult.OK => MessageBoxResult.OK,
        WinForms.DialogResult.Cancel => MessageBoxResult.Cancel,
        WinForms.DialogResult.Yes => MessageBoxResult.Yes,
        WinForms.DialogResult.No => MessageBoxResult.No,
        _ => MessageBoxResult.None,
    };
}
