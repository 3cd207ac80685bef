// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.SaveFileDialog: the program's save dialog (Windows Forms dialog, also on Mono, that remembers the last folder).
namespace DentalGUIHelper;

public partial class SaveFileDialog
{
    private readonly System.Windows.Forms.SaveFileDialog _dialog = new() { AddExtension = true, OverwritePrompt = true };

    // Folder of the last file chosen in any of these dialogs.
    public static string LastSelectedDirectory { get; set; }

    public string FileName { get => _dialog.FileName; set => _dialog.FileName = value; }

    public string DefaultExt { get => _dialog.DefaultExt; set => _dialog.DefaultExt = value; }

    public void AddCustomPlace(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
            return;
        _dialog.CustomPlaces.Add(directory);
        if (string.IsNullOrEmpty(_dialog.InitialDirectory))
            _dialog.InitialDirectory = directory;
    }

    public bool ShowDialog()
    {
        if (string.IsNullOrEmpty(_dialog.InitialDirectory) && !string.IsNullOrEmpty(LastSelectedDirectory) && Directory.Exists(LastSelectedDirectory))
            _dialog.InitialDirectory = LastSelectedDirectory;
        bool ok = _dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
        if (ok)
            LastSelectedDirectory = Path.GetDirectoryName(_dialog.FileName);
        return ok;
    }
}
