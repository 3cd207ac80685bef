// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DentalBaseNatives: helpers of the native kernel.
// LoadCryptoBlob (decryption of protected files) is not available: it always returns null.
namespace DentalBaseDotNet;

public static partial class DentalBaseNatives
{
    // Format from the file extension; isKnownExtension tells whether the extension was recognised.
    public static MeshFileFormat DeduceMeshFileFormat(string fileName, bool forWriting, out bool isKnownExtension)
        => MeshFactoryDotNet.MeshFiles.FormatFromExtension(fileName, out isKnownExtension);

    // Rainbow colour for value in [min, max]: blue (min) - cyan - green - yellow - red (max).
    public static System.Drawing.Color FalseColor(double value, double min, double max)
    {
        double t = max > min ? Math.Max(0, Math.Min(1, (value - min) / (max - min))) : 0;
        return new ColorHSL(240 * (1 - t), 1, 0.5).ToColor();
    }
    // Colour on the full hue circle for value in [min, max] (distinct colours for distinct values).
    public static System.Drawing.Color FalseColorHSL(double value, double min, double max)
    {
        double t = max > min ? Math.Max(0, Math.Min(1, (value - min) / (max - min))) : 0;
        return new ColorHSL(360 * t, 1, 0.5).ToColor();
    }

    // Protected (encrypted) files cannot be opened by this stand-in.
    public static byte[] LoadCryptoBlob(string fileName) => null;
}
