// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.TextObject: a 3D text label; keeps text, font size, alignment,
// position and colour as set (nothing is drawn; its mesh is the text's layout rectangle).
namespace DentalBaseDotNet;

[Serializable]
public partial class TextObject : ViewerObject
{
    private string _text = "";
    private double _fontSize = 1;

    public TextObject(Viewer viewer, string text, double fontSize) : base(viewer)
    {
        Type = ViewerObjectType.Text;
        _text = text ?? ""; _fontSize = fontSize;
        UpdateLayout();
    }

    [field: NonSerialized] public event EventHandler OnTextChanged;
    [field: NonSerialized] public event EventHandler OnFontSizeChanged;
    [field: NonSerialized] public event DentalConfig.OnVisibilityChangedEvent OnAddObjectToViewer;

    public string Text
    {
        get => _text;
        set { value ??= ""; if (_text == value) return; _text = value; UpdateLayout(); OnTextChanged?.Invoke(this, EventArgs.Empty); OnPropertyChanged(nameof(Text)); }
    }
    public double FontSize
    {
        get => _fontSize;
        set { if (_fontSize == value) return; _fontSize = value; UpdateLayout(); OnFontSizeChanged?.Invoke(this, EventArgs.Empty); OnPropertyChanged(nameof(FontSize)); }
    }
    // Anchor as a fraction of the text box: 0 left/top, 0.5 centre, 1 right/bottom.
    public double HorizontalAlignment { get => _hAlign; set { _hAlign = value; UpdateLayout(); } }
    public double VerticalAlignment { get => _vAlign; set { _vAlign = value; UpdateLayout(); } }
    private double _hAlign, _vAlign;
    public bool Selected { get; set; }
    protected override void OnIsAddedToViewerChanged(bool added) { if (added) OnAddObjectToViewer?.Invoke(this); }

    // Layout rectangle: each line is FontSize high, characters 0.6 * FontSize wide, anchored by the alignment.
    private void UpdateLayout()
    {
        var lines = _text.Split('\n');
        double w = lines.Max(l => l.TrimEnd('\r').Length) * 0.6 * _fontSize, h = lines.Length * _fontSize;
        double x0 = -w * _hAlign, y0 = -h + h * _vAlign;
        if (w <= 0 || h <= 0) { ClearMesh(); return; }
        SetMesh(new[] { new Vec3(x0, y0, 0), new Vec3(x0 + w, y0, 0), new Vec3(x0 + w, y0 + h, 0), new Vec3(x0, y0 + h, 0) }, new[] { 0, 1, 2, 0, 2, 3 });
    }
}
