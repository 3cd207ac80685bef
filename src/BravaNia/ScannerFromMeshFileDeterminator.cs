/*
 * Works out which program wrote a mesh file by reading the comment lines of its header. Each line
 * has its leading prefix characters stripped, and lines that are blank or hold only format or
 * boilerplate text are dropped; if nothing is left, the result is NoVendorInfo. The remaining
 * lines are tried against a fixed, ordered rule table, and the first predicate that accepts any
 * line decides the result, with that rule's name, confidence and Id. If no rule matches,
 * GenericClassifier is given the same lines, and Unknown is the last resort. The rule table and
 * the prefix character set are static readonly data built once and shared by every call.
 */
namespace BravaNia;

/// <summary>
/// Identifies the scanner/CAD vendor that produced a tooth mesh file given that file's
/// textual header comments.
/// </summary>
/// <remarks>
/// <para>
/// All matching is case-insensitive and operates on a single header line at a time.
/// Each line first loses its leading comment prefix characters (space, tab, <c>#</c>,
/// <c>;</c>, <c>_</c>); lines that carry no vendor information are then ignored.
/// </para>
/// <para>
/// <see cref="ScannerFromMeshFileDeterminator.Identify(IReadOnlyList{string})"/> walks the
/// ordered rule list and returns the first rule whose predicate returns
/// <see langword="true"/> for any of the remaining lines. When no rule matches, the
/// generic classifier reads the producer from the wording of the header.
/// </para>
/// </remarks>
public sealed partial class ScannerFromMeshFileDeterminator
{
    /// <summary>
    /// Never returns null: the result is NoVendorInfo, a rule match, a generic classifier result or
    /// Unknown, with the fixed rules always tried before the generic classifier.
    /// </summary>
    public Result Identify(IReadOnlyList<string> headerLines) =>
        Identify(headerLines, useFixedRules: true, useGenericClassifier: true);

    /// <summary>
    /// Identifies the producer of a header, optionally restricted to just the fixed rule
    /// table or just the generic classifier. The production path
    /// <see cref="Identify(IReadOnlyList{string})"/> always runs both, with the fixed rules
    /// first.
    /// </summary>
    public Result Identify(IReadOnlyList<string> headerLines, bool useFixedRules, bool useGenericClassifier)
    {
        // Only the list itself is checked here; each element is passed straight to
        // TrimCommentPrefix, which calls a string method on it.
        ArgumentNullException.ThrowIfNull(headerLines);

        // The capacity is the input count because at most every line survives the filter below.
        var normalisedLines = new List<string>(headerLines.Count);
        for (int index = 0; index < headerLines.Count; index += 1)
        {
            // Stripping happens before the ignore test, so "# format binary" is trimmed to "format
            // binary" and then dropped like a bare "format binary".
            string normalised = TrimCommentPrefix(headerLines[index]);
            if (IsIgnoredLine(normalised))
            {
                continue;
            }
            normalisedLines.Add(normalised);
        }

        // This check runs before either flag is read, so a header made only of ignorable lines
        // reports NoVendorInfo even when both stages are disabled. For example, ["solid ascii", ";
        // COLOR=0.5,0.5,0.5"] leaves no lines and returns NoVendorInfo rather than Unknown.
        if (normalisedLines.Count == 0)
        {
            return Result.NoVendorInfo;
        }

        if (useFixedRules)
        {
            // Rules form the outer loop and lines the inner one, so rule order alone decides
            // precedence. A later line that matches an earlier rule beats an earlier line that
            // matches a later rule. For example, the lines ["Medit export", "3Shape"] report
            // 3Shape, because the 3shape rule is listed before the medit rule. The exocad and OEM
            // rules sit ahead of broad single-word rules such as briviNor and Carestream, so "briviNor
            // DentalCAD" reports exocadSW rather than briviNor.
            foreach (var rule in Rules)
            {
                // Each surviving line is offered to the current rule in header order, but a hit on
                // any line ends the whole search.
                foreach (string line in normalisedLines)
                {
                    if (rule.Predicate(line))
                    {
                        // MatchedRule receives the rule's Id, not its Name, so the many rules that
                        // report "exocadSW" can still be told apart, for example
                        // "exocad-oem-brandings" against "fraunhofer-igd".
                        return new Result(rule.Name, rule.Confidence, rule.Id);
                    }
                }
            }
        }

        // Reached only when the fixed rules are disabled or none of them matched any line.
        if (useGenericClassifier)
        {
            // Producers not covered by a fixed rule are read off the wording of the headers.
            Result? generic = GenericClassifier.Identify(normalisedLines);
            // A null result means the classifier found nothing, so control falls through to
            // Unknown.
            if (generic is not null)
            {
                return generic;
            }
        }

        // Also the result when lines survive but both flags are false.
        return Result.Unknown;
    }

    /// <summary>
    /// Receives lines already stripped of their prefix characters. The prefix tests below use
    /// ordinal comparison and are therefore case-sensitive, so "Format ascii" is kept; only the
    /// whole-line label tests further down ignore case.
    /// </summary>
    private static bool IsIgnoredLine(string normalised)
    {
        // Blank and whitespace-only lines, including a line that held nothing but prefix
        // characters, are dropped first.
        if (string.IsNullOrWhiteSpace(normalised))
        {
            return true;
        }

        // Structured format declarations.
        if (normalised.StartsWith("format ascii", StringComparison.Ordinal)) return true;
        // A prefix test, so any text after the declaration, such as a version number, is dropped
        // with it.
        if (normalised.StartsWith("format binary", StringComparison.Ordinal)) return true;
        // Matches only this exact casing and spacing; "FileType: ASCII" is not dropped here.
        if (normalised.StartsWith("FileType: Binary", StringComparison.Ordinal)) return true;

        // A colour definition (`COLOR=...`) carries no vendor information.
        if (normalised.StartsWith("COLOR=", StringComparison.Ordinal)) return true;

        // Structured material library reference for an OBJ file.
        if (normalised.StartsWith("mtllib ", StringComparison.Ordinal)) return true;

        // The bounding box line, e.g. `MESH-MESH 0 0 0 2.26 38.46 19.872 20.247`.
        if (normalised.StartsWith("MESH-MESH", StringComparison.Ordinal)) return true;

        // Header lines written by demo programs rather than by a vendor.
        if (normalised.StartsWith("Hin-stl", StringComparison.Ordinal)) return true;
        // Like the other prefix tests, this drops the whole line whatever follows the prefix.
        if (normalised.StartsWith("orca-demo-app", StringComparison.Ordinal)) return true;

        // A bare absolute Windows path is a source path, not a producer.
        if (normalised.Length >= 3 && normalised[0] >= 'A' && normalised[0] <= 'Z'
            && normalised[1] == ':' && (normalised[2] == '\\' || normalised[2] == '/'))
        {
            return true;
        }

        // Plain format labels with no vendor information.
        ReadOnlySpan<char> trimmed = normalised.AsSpan().TrimEnd();
        // These labels must fill the whole line after trailing whitespace is removed: "Solid ASCII
        // " is dropped, but "solid ascii part1" is kept and passed to the rules.
        if (trimmed.Equals("solid binary", StringComparison.OrdinalIgnoreCase)) return true;
        if (trimmed.Equals("solid ascii", StringComparison.OrdinalIgnoreCase)) return true;
        if (trimmed.Equals("STL File", StringComparison.OrdinalIgnoreCase)) return true;
        if (trimmed.Equals("binary stl file", StringComparison.OrdinalIgnoreCase)) return true;

        // Everything else is kept, including text that no rule recognises, so the generic
        // classifier still sees it.
        return false;
    }

    /// <summary>
    /// Only leading characters from the set are removed, in any mix and count: "## ;_3Shape Dental"
    /// becomes "3Shape Dental", while the same characters later in the line stay.
    /// </summary>
    private static string TrimCommentPrefix(string line) => line.TrimStart(CommentPrefixChars);

    /// <summary>
    /// Case-insensitive word-boundary containment test: a match counts only when it is
    /// neither preceded nor followed by a letter or digit, so <c>medit</c> is not found
    /// inside <c>meditLabTest</c>.
    /// </summary>
    private static bool ContainsAsWord(string line, string needle)
    {
        // The search position only moves forward, so each call ends either at a word-bounded hit
        // or when IndexOf finds no further occurrence.
        int start = 0;
        while (true)
        {
            // The comparison is ordinal but ignores case, so "3SHAPE" and "3shape" both match the
            // needle "3shape".
            int index = line.IndexOf(needle, start, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return false;
            }
            // Anything that is not a letter or digit counts as a boundary, including space,
            // underscore, hyphen and dot, so "3Shape_TRIOS" and "medit-i500" both contain their
            // needles as words.
            bool leftBoundary = index == 0 || !char.IsLetterOrDigit(line[index - 1]);
            int end = index + needle.Length;
            // The right edge is checked at the character just past the match, or at the end of the
            // line when the match ends there.
            bool rightBoundary = end == line.Length || !char.IsLetterOrDigit(line[end]);
            if (leftBoundary && rightBoundary)
            {
                return true;
            }
            // The search restarts one character past the rejected hit rather than past its end. In
            // "xmedit medit", the hit at index 1 fails the left test because of the 'x', and the
            // next search finds the bounded hit at index 7.
            start = index + 1;
        }
    }

    /// <summary>
    /// The underscore is included, so a line such as "__exocad GmbH" still starts with "exocad
    /// GmbH" after trimming and can meet that rule's StartsWith test.
    /// </summary>
    private static readonly char[] CommentPrefixChars = [' ', '\t', '#', ';', '_'];

    /// <summary>
    /// The immutable, ordered, data-driven rule table. Rules are evaluated strictly in the
    /// order they appear here; the first match wins.
    /// </summary>
    private static readonly Rule[] Rules =
    [
        new Rule(
            Id: "exocad-gmbh",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line => line.StartsWith("exocad GmbH", StringComparison.Ordinal)),

        new Rule(
            Id: "exocad-dentalcad",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("exocad", StringComparison.OrdinalIgnoreCase)
                && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase)),

        // OEM-branded DentalCAD products: the same engine shipped under another company's
        // name. They carry no "exocad" token, so they need a rule of their own.
        new Rule(
            Id: "exocad-oem-brandings",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line =>
                (line.Contains("Hint-ELs", StringComparison.OrdinalIgnoreCase)
                 && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (ContainsAsWord(line, "ZFX") && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (ContainsAsWord(line, "KaVo") && line.Contains("multiCAD", StringComparison.OrdinalIgnoreCase))
                || (ContainsAsWord(line, "Carestream") && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (ContainsAsWord(line, "Bego") && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (line.Contains("Nobel Biocare", StringComparison.OrdinalIgnoreCase)
                    && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (ContainsAsWord(line, "briviNor") && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))
                || (line.Contains("artncare", StringComparison.OrdinalIgnoreCase)
                    && line.Contains("ADRES CAD", StringComparison.OrdinalIgnoreCase))
                || line.Contains("Preciso CAD", StringComparison.OrdinalIgnoreCase)
                || (ContainsAsWord(line, "Jensen") && line.Contains("DentalCAD", StringComparison.OrdinalIgnoreCase))),

        new Rule(
            Id: "fraunhofer-igd",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Fraunhofer IGD")),

        new Rule(
            Id: "schuetz-igd",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Schuetz") && ContainsAsWord(line, "IGD")),

        new Rule(
            Id: "amann-girrbach-ceramill",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("Amann Girrbach", StringComparison.OrdinalIgnoreCase)
                && line.Contains("ceramill mind", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "zfx-dentalcad",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line =>
                ContainsAsWord(line, "ZFX") && line.Contains("DentalCAD", StringComparison.Ordinal)),

        new Rule(
            Id: "zirkonzahn-modellier",
            Name: "exocadZirkonzahnSW",
            Confidence: 1.0,
            Predicate: line =>
                ContainsAsWord(line, "Zirkonzahn") && line.Contains("Modellier", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "kavo-multicad",
            Name: "exocadKavoSW",
            Confidence: 1.0,
            Predicate: line =>
                ContainsAsWord(line, "Kavo") && line.Contains("multiCAD", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "medentis-denta5",
            Name: "exocadSW",
            Confidence: 1.0,
            Predicate: line =>
                ContainsAsWord(line, "Medentis") && ContainsAsWord(line, "Denta5")),

        new Rule(
            Id: "3shape-substring",
            Name: "3Shape",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "3shape")),

        new Rule(
            Id: "geomagic",
            Name: "Geomagic",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "geomagic")),

        new Rule(
            Id: "brivinor",
            Name: "briviNor",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "briviNor") || ContainsAsWord(line, "Cadent")),

        new Rule(
            Id: "delcam",
            Name: "Delcam",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Delcam")),

        new Rule(
            Id: "autodesk",
            Name: "Autodesk",
            Confidence: 1.0,
            Predicate: line => line.Contains("Autodesk", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "medit",
            Name: "Medit",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "medit")),

        new Rule(
            Id: "rhinoceros",
            Name: "Rhinoceros",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("Rhinoceros", StringComparison.OrdinalIgnoreCase)
                || ContainsAsWord(line, "Rhino")),

        new Rule(
            Id: "vcg",
            Name: "VCGLib",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "VCG")),

        new Rule(
            Id: "stlb-a",
            Name: "STLB-A",
            Confidence: 1.0,
            Predicate: line => line.Contains("STLB A", StringComparison.Ordinal)),

        new Rule(
            Id: "trimesh",
            Name: "trimesh",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "trimesh")),

        new Rule(
            Id: "meshmixer",
            Name: "MeshMixer",
            Confidence: 1.0,
            Predicate: line => line.Contains("MESHMIXER", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "meshlab",
            Name: "MeshLab",
            Confidence: 1.0,
            Predicate: line => line.Contains("MeshLab", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "vtk",
            Name: "VTK",
            Confidence: 1.0,
            // Upper-case VTK only.
            Predicate: line =>
                line.Contains("Visualization Toolkit", StringComparison.OrdinalIgnoreCase)
                || line.Contains("VTK ", StringComparison.Ordinal)),

        new Rule(
            Id: "pagoda",
            Name: "Pagoda",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Pagoda")),

        new Rule(
            Id: "netfabb",
            Name: "netfabb",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "netfabb")),

        new Rule(
            Id: "optocat",
            Name: "OPTOCAT",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "OPTOCAT")),

        new Rule(
            Id: "e4d",
            Name: "E4D",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "E4D")),

        new Rule(
            Id: "blender",
            Name: "Blender",
            Confidence: 1.0,
            Predicate: line => line.Contains("Blender", StringComparison.OrdinalIgnoreCase) || ContainsAsWord(line, "Blend")),

        new Rule(
            Id: "smart-optics",
            Name: "SmartOptics",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("smart optics", StringComparison.OrdinalIgnoreCase)
                || ContainsAsWord(line, "smartoptics")),

        new Rule(
            Id: "dental-wings",
            Name: "DentalWings",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("DentalWings", StringComparison.OrdinalIgnoreCase)
                || line.Contains("Dental-Wings", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "imetric",
            Name: "Imetric",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Imetric")),

        new Rule(
            Id: "autocad",
            Name: "AutoCAD",
            Confidence: 1.0,
            Predicate: line => line.Contains("AutoCAD", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "egs",
            Name: "EGS",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "EGS")),

        new Rule(
            Id: "rayface",
            Name: "RayFace",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "RayFace")),

        new Rule(
            Id: "polymetric",
            Name: "Polymetric",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Polymetric") || line.Contains("Polygon Technology GmbH", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "3dreshaper",
            Name: "3DReshaper",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "3DReshaper")),

        new Rule(
            Id: "carestream",
            Name: "Carestream",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Carestream")),

        new Rule(
            Id: "tucker-innovations",
            Name: "TuckerInnovations",
            Confidence: 1.0,
            Predicate: line => line.Contains("Tucker Innovations", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "open-technologies",
            Name: "OpenTechnologies",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("Open Technologies", StringComparison.OrdinalIgnoreCase)
                || line.Contains("OpenTechnologies", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "brontes",
            Name: "Brontes",
            Confidence: 1.0,
            Predicate: line => line.Contains("Brontes 3D Scan", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "lythos",
            Name: "Lythos",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Lythos")),

        new Rule(
            Id: "dentsply-sirona",
            Name: "DentsplySirona",
            Confidence: 1.0,
            Predicate: line =>
                ContainsAsWord(line, "Sirona")
                || ContainsAsWord(line, "Dentsply")
                || ContainsAsWord(line, "CEREC")),

        new Rule(
            Id: "catia",
            Name: "CATIA",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "CATIA")),

        new Rule(
            Id: "3dsystems",
            Name: "3DSystems",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("3D Systems", StringComparison.OrdinalIgnoreCase)
                || ContainsAsWord(line, "3DSystems")
                || line.Contains("3D Sprint", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "is-scanflow",
            Name: "ISScanFlow",
            Confidence: 1.0,
            Predicate: line => line.Contains("IS ScanFlow", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "prepassistant",
            Name: "PREPassist",
            Confidence: 1.0,
            Predicate: line => line.Contains("PREPassistant", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "axios-3d-services",
            Name: "AXIOS3DServices",
            Confidence: 1.0,
            Predicate: line => line.Contains("AXIOS 3D Services GmbH", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "zfx-evolution",
            Name: "ZfxEvolution",
            Confidence: 1.0,
            Predicate: line => line.Contains("Zfx Evolution", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "3dmd",
            Name: "3DMD",
            Confidence: 1.0,
            Predicate: line => line.Contains("3dMD.com", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "condor",
            Name: "Condor",
            Confidence: 1.0,
            Predicate: line => line.Contains("CondorScan", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "freqty",
            Name: "Freqty",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Freqty")),

        new Rule(
            Id: "3disc",
            Name: "3Disc",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "HeronClinic") || ContainsAsWord(line, "3Disc")),

        new Rule(
            Id: "dolphin3d",
            Name: "Dolphin3D",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "Dolphin3D")),

        new Rule(
            Id: "3d-slicer",
            Name: "3D Slicer",
            Confidence: 1.0,
            Predicate: line => line.Contains("3D Slicer", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "openmind",
            Name: "OpenMind",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "OPENMIND")),

        new Rule(
            Id: "isycam",
            Name: "IsyCAM",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "IsyCAM")),

        new Rule(
            Id: "solidworks",
            Name: "SOLIDWORKS",
            Confidence: 1.0,
            Predicate: line => ContainsAsWord(line, "SOLIDWORKS")),

        new Rule(
            Id: "dtx-studio",
            Name: "DTXStudio",
            Confidence: 1.0,
            Predicate: line =>
                line.Contains("DTX Studio", StringComparison.OrdinalIgnoreCase)
                || ContainsAsWord(line, "DTXStudio")),

        new Rule(
            Id: "alliedstar-exported-by",
            Name: "Alliedstar",
            Confidence: 1.0,
            Predicate: line => line.Contains("Exported by Alliedstar", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "fussen-generated-by",
            Name: "Fussen",
            Confidence: 1.0,
            Predicate: line => line.Contains("Generated by Fussen", StringComparison.OrdinalIgnoreCase)),

        new Rule(
            Id: "runyes-3ds-generated",
            Name: "Runyes",
            Confidence: 1.0,
            Predicate: line => line.Contains("3ds generated", StringComparison.OrdinalIgnoreCase)),
    ];

    /// <summary>
    /// The identified producer, the confidence of the identification and the rule that
    /// produced it.
    /// </summary>
    public sealed record Result(string Name, double Confidence, string MatchedRule)
    {
        /// <summary>
        /// Confidence 0 and an empty MatchedRule mark the case where some lines survived filtering
        /// but neither stage named a producer.
        /// </summary>
        public static readonly Result Unknown = new("Unknown", 0d, string.Empty);

        /// <summary>
        /// Returned before any rule runs, whatever the flags. Its MatchedRule is a fixed marker
        /// that no Id in the rule table uses, so callers can tell it apart from a rule match.
        /// </summary>
        public static readonly Result NoVendorInfo = new("NoVendorInfo", 1d, "all-lines-ignored");
    }

    /// <summary>
    /// Name is the producer that is reported and Id is the value copied into MatchedRule. Predicate
    /// is always given one prefix-stripped, non-ignored line and decides on that line alone, so a
    /// rule cannot combine tokens that sit on different header lines.
    /// </summary>
    private sealed record Rule(string Id, string Name, double Confidence, Func<string, bool> Predicate);
}
