/*
 * Bundles what loading scanner files yields: the scanner program version, image pair lists for the
 * upper and lower jaw, and the radial and tangential distortion coefficients, held in public
 * fields of a struct set by one constructor.
 */
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Encapsulates results of loading data from individual scanner files.
/// </summary>
public struct ScanDataLoadResult
{
    public ScannerProgramVersion ScannerProgramVersion;
    public IList<ImagePair> UpperJawImages;
    public IList<ImagePair> LowerJawImages;
    public IReadOnlyList<double> RadialDistortionCoefficients;
    public IReadOnlyList<double> TangentialDistortionCoefficients;

    /// <summary>
    /// The parameters share the field names, so each assignment needs this. to reach the field;
    /// copying this struct copies only the list references, so every copy shares the same lists.
    /// </summary>
    public ScanDataLoadResult(ScannerProgramVersion ScannerProgramVersion, IList<ImagePair> UpperJawImages, IList<ImagePair> LowerJawImages, IReadOnlyList<double> RadialDistortionCoefficients, IReadOnlyList<double> TangentialDistortionCoefficients)
    {
        this.ScannerProgramVersion = ScannerProgramVersion;
        this.UpperJawImages = UpperJawImages;
        this.LowerJawImages = LowerJawImages;
        this.RadialDistortionCoefficients = RadialDistortionCoefficients;
        this.TangentialDistortionCoefficients = TangentialDistortionCoefficients;
    }
}
