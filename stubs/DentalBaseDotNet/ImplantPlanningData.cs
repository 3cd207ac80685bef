// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImplantPlanningData: implant planning state of a jaw.
// The jaw, DICOM scan, prosthesis info and curve objects are types of the calling assembly and are kept as object/dynamic here.
namespace DentalBaseDotNet;

[Serializable]
public partial class ImplantPlanningData
{
    public ImplantPlanningData(object jaw) { Jaw = jaw; }
    public ImplantPlanningData(object patientDicomScan, object jaw) { Jaw = jaw; PatientDicomScan = patientDicomScan; }

    private object Jaw { get; set; }
    private dynamic PatientDicomScan { get; set; }

    // Dual scan (prosthesis) DICOM information for the static and the moving jaw; null when there is none.
    public dynamic ProsthesisDICOMInfoForStaticJaw { get; set; }
    public dynamic ProsthesisDICOMInfoForMovingJaw { get; set; }
    public bool HasProsthesisDICOMInfoForStaticJaw => (object)ProsthesisDICOMInfoForStaticJaw != null;
    public bool HasProsthesisDICOMInfoForMovingJaw => (object)ProsthesisDICOMInfoForMovingJaw != null;

    // The jaw type planned on (value of the caller's JawType enum) and the user's explicit choice, if any.
    public dynamic SelectedJawForPlanning { get; set; }
    public bool? UserDecidedToPlanOnUpperJaw { get; set; }
    public bool IsDualJawPlanning => SelectedJawForPlanning != null && string.Equals(((object)SelectedJawForPlanning).ToString(), "Both", StringComparison.OrdinalIgnoreCase);

    public Vec3 JawAxisFront { get; set; } = Vec3.AxisY;
    public dynamic ImplantJawRidgeSplineCurve { get; set; }
    private bool JawRidgeSplineCurveIsUsable { get; set; }

    public List<object> GeneralReferencePlaneObjects { get; } = new List<object>();
    public List<object> ReferenceDirectionObjects { get; } = new List<object>();

    // The gingiva surface of a base part: a live gingiva (or extracted prosthesis bottom) part of the jaw that shares a tooth with it; null when there is none.
    public dynamic GetExtractedGingivaSurfaceFromBasePartIfExisting(object basePart)
    {
        if (basePart == null || Jaw == null) return null;
        foreach (dynamic part in ((dynamic)Jaw).AllParts)
        {
            string type = part.PartType.ToString();
            if ((type == "Gingiva" || type == "DualScanExtractedProsthesisBottom") && !ReferenceEquals(part, basePart) && !part.IsDisposedViewerObject && part.ToothSharedWith((dynamic)basePart) != null) return part;
        }
        return null;
    }

    // Re-evaluates whether the jaw ridge curve can be used (it exists and has at least two control points).
    public void UpdateJawRidgeSplineCurveState()
    {
        object curve = ImplantJawRidgeSplineCurve;
        int count = 0;
        if (curve != null)
        {
            var cp = curve.GetType().GetProperty("ControlPoints")?.GetValue(curve) as System.Collections.ICollection;
            count = cp?.Count ?? 0;
        }
        JawRidgeSplineCurveIsUsable = curve != null && count >= 2;
    }

    public static bool AreTwoMatricesEqual(Matrix4 a, Matrix4 b) => a.isEqual(b, 1e-6 * Math.Max(1.0, Math.Max(MaxAbs(a), MaxAbs(b))));
    private static double MaxAbs(Matrix4 m) => m.ToArray().Select(Math.Abs).Max();

    // Inverse of everything applied to the object since it was loaded: (LoadToothPartMatrix * MatrixToWorld)^-1.
    public static Matrix4 GetAllTransformationsOfViewerObjectAfterLoadToothPartMatrix_Inverse(ViewerObject vo)
    {
        if (vo == null) return Matrix4.Identity;
        return ((vo.GetMeshData_Matrix4("LoadToothPartMatrix") ?? Matrix4.Identity) * vo.MatrixToWorld).Inverse();
    }
}
