// Stand-in for the maker's DentalConfig assembly, type DentalConfig.DicomWindow: a grey value window given by centre and width.
namespace DentalConfig;

[Serializable]
public partial class DicomWindow
{
    public double Center { get; set; }
    public double Width { get; set; }
    public string Explanation { get; set; }

    public DicomWindow() { }
    public DicomWindow(double center, double width, string explanation = null) { Center = center; Width = width; Explanation = explanation; }
    public static DicomWindow FromRange(double min, double max, string explanation = null) => new DicomWindow((min + max) * 0.5, max - min, explanation);

    public double Min => Center - Width * 0.5;
    public double Max => Center + Width * 0.5;
    // Value at fraction t of the window (0 = Min, 1 = Max).
    public double Lerp(double t) => Min + Width * t;
    public override string ToString() => $"[{Min}, {Max}] {Explanation}";
}
