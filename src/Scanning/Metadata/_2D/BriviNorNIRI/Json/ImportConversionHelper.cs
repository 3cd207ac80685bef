// Parses the number lists and flattened matrices of briviNor scan metadata JSON into doubles and Matrix4.
using System.Globalization;
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public static partial class ImportConversionHelper
{
    private static readonly char[] Separators = { ',', ';', ' ', '\t', '\r', '\n', '[', ']', '(', ')' };

    // "1.5, 2, -3e-2" or "[1.5 2 -0.03]"; throws ArgumentException for anything that is not a number.
    public static List<double> ParseListOfDoubles(string text)
    {
        if (text == null)
            throw new ArgumentException("No number list given.");
        var result = new List<double>();
        foreach (var token in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentException("'" + token + "' is not a number.");
            result.Add(value);
        }
        return result;
    }

    // A 4x4 (16 values) or 3x4 (12 values, [R|t]) matrix written row by row for column vectors, as the scanner writes it,
    // turned into Matrix4's row-vector layout (translation in row 3).
    public static Matrix4 ToMatrix4FromFlattened(string text)
    {
        var v = ParseListOfDoubles(text);
        if (v.Count == 12)
            v.AddRange(new[] { 0.0, 0.0, 0.0, 1.0 });
        if (v.Count != 16)
            throw new ArgumentException("A flattened matrix needs 12 or 16 values, not " + v.Count + ".");
        return new Matrix4(
            v[0], v[4], v[8], v[12],
            v[1], v[5], v[9], v[13],
            v[2], v[6], v[10], v[14],
            v[3], v[7], v[11], v[15]);
    }

    // Camera intrinsics: 9 values (3x3 K, row by row: fx s cx / 0 fy cy / 0 0 1), 4 values (fx fy cx cy) or a full
    // flattened 4x4. The result maps normalized image coordinates (x/z, y/z, 0) to pixels.
    public static Matrix4 ToCameraToPixelMatrixFromFlattened(string text)
    {
        var v = ParseListOfDoubles(text);
        switch (v.Count)
        {
            case 4:
                return new Matrix4(v[0], 0, 0, 0, 0, v[1], 0, 0, 0, 0, 1, 0, v[2], v[3], 0, 1);
            case 9:
                if (v[6] != 0 || v[7] != 0 || v[8] == 0)
                    throw new ArgumentException("The last row of a camera matrix must be 0 0 f with f not 0.");
                return new Matrix4(
                    v[0] / v[8], v[3] / v[8], 0, 0,
                    v[1] / v[8], v[4] / v[8], 0, 0,
                    0, 0, 1, 0,
                    v[2] / v[8], v[5] / v[8], 0, 1);
            case 12:
            case 16:
                return ToMatrix4FromFlattened(text);
            default:
                throw new ArgumentException("A camera matrix needs 4, 9, 12 or 16 values, not " + v.Count + ".");
        }
    }
}
