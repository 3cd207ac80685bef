using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvreNor
{
    /// <summary>
    /// Measurement relevant data collected while doing measurements with the measurement tool.
    /// </summary>

    [Serializable]
    public class AngleMeasurementInformation : DistanceMeasurementInformation
    {
        public AngleMeasurementInformation()
        {
            // Empty Contructor for serialization
        }

        /// <summary>
        /// Creates a new angle measerument information object from a base measurement and an angle.
        /// </summary>
        public AngleMeasurementInformation(DistanceMeasurementInformation baseMeasurement, Vec3 angleCenterPoint, double angle)
            : base(baseMeasurement)
        {
            this.AngleCenterPoint = angleCenterPoint;
            this.Angle = angle;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        public AngleMeasurementInformation(AngleMeasurementInformation info)
            : this(info, info.AngleCenterPoint, info.Angle)
        {
        }

        /// <summary>
        /// The angle's center point.
        /// </summary>
        public Vec3 AngleCenterPoint { get; set; }

        /// <summary>
        /// The measured angle.
        /// </summary>
        public double Angle { get; set; }

        public override string DefaultDescription
        {
            get
            {
                return "Measurements.Angle";
            }
        }

        public override string MeasureAndUnits
        {
            get
            {
                // Shown with one decimal place, using the user input float format.
                return DentalConfig.UserInputFloat.ToString(this.Angle, 1, true) + "°";
            }
        }
    }

    [Serializable]
    public class DensityMeasurementInformation : BaseMeasurementInformation
    {
        public DensityMeasurementInformation() { }

        /// <summary>
        /// Creates a new density measurement information object from a base measurement, an average density and a diameter.
        /// </summary>
        public DensityMeasurementInformation(BaseMeasurementInformation baseMeasurement, float averageDensity, double densityMeasurementDiameter)
            : base(baseMeasurement)
        {
            this.AverageDensity = averageDensity;
            this.DensityMeasurementDiameter = densityMeasurementDiameter;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        public DensityMeasurementInformation(DensityMeasurementInformation info)
            : this(info, info.AverageDensity, info.DensityMeasurementDiameter)
        {
        }

        /// <summary>
        /// The density measurement result.
        /// </summary>
        public float AverageDensity { get; set; }

        /// <summary>
        /// The density measurement diameter.
        /// </summary>
        public double DensityMeasurementDiameter { get; set; }

        public override string DefaultDescription
        {
            get
            {
                return "Measurements.Density";
            }
        }

        public override string MeasureAndUnits
        {
            get
            {
                // NaN marks a failed or missing density reading and is shown as "NA"; other values
                // are truncated toward zero, e.g. 812.9 is shown as 812.
                if (!float.IsNaN(this.AverageDensity))
                {
                    return ((int)this.AverageDensity).ToString();
                }
                return "NA";
            }
        }
    }


    /// <summary>
    /// Data related to the types of camera view setups used for the measurement tool (and possibly other views).
    /// </summary>

    [Serializable]
    public class BaseMeasurementViewInformation
    {
        /// <summary>
        /// Base constructor with view type and view name.
        /// </summary>
        public BaseMeasurementViewInformation(int viewType, string viewName)
        {
            this.ViewType = viewType;
            this.ViewName = viewName;
        }

        public int ViewType { get; set; }

        public string ViewName { get; set; } = string.Empty;
    }

    [Serializable]
    public class MeasurementMainViewInformation : BaseMeasurementViewInformation
    {
        /// <summary>
        /// Ctor for the main and original measurement view created by the measurement tool,
        /// has no dependencies.
        /// </summary>
        public MeasurementMainViewInformation(Vec3 viewCenter, double zoomFactor, params Vec3[] viewAxes)
            : base(-1, DentalConfig.ConfigBase.Translation["MainView"])
        {
            this.ViewCenter = viewCenter;
            this.ZoomFactor = zoomFactor;
            this.ViewAxisX = viewAxes[0];
            this.ViewAxisY = viewAxes[1];
            this.ViewAxisZ = viewAxes[2];
        }

        public Vec3 ViewCenter { get; set; }

        public double ZoomFactor { get; set; }

        public Vec3 ViewAxisX { get; set; }

        public Vec3 ViewAxisY { get; set; }

        public Vec3 ViewAxisZ { get; set; }
    }

    [Serializable]
    public class ImplantDependentMeasurementViewInformation : BaseMeasurementViewInformation
    {
        /// <summary>
        /// Ctor for the views dependent on implants using their tooth numbers as an extra argument.
        /// </summary>
        public ImplantDependentMeasurementViewInformation(int viewType, string viewName, int toothNumber)
            : base(viewType, viewName)
        {
            this.ToothNumber = toothNumber;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public ImplantDependentMeasurementViewInformation(BaseMeasurementViewInformation info, int toothNumber)
            : this(info.ViewType, info.ViewName, toothNumber)

        {
        }

        public int ToothNumber { get; set; }
    }

    [Serializable]
    public class AnchorPinDependentMeasurementViewInformation : BaseMeasurementViewInformation
    {
        /// <summary>
        /// Ctor for the views dependent on anchor pins using their pin indices as an extra argument.
        /// </summary>
        public AnchorPinDependentMeasurementViewInformation(int viewType, string viewName, string pinIndex)
            : base(viewType, viewName)
        {
            this.PinIndex = pinIndex;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AnchorPinDependentMeasurementViewInformation(BaseMeasurementViewInformation info, string pinIndex)
            : this(info.ViewType, info.ViewName, pinIndex)
        {
        }

        public string PinIndex { get; set; }
    }

    [Serializable]
    public class MeasurementCustomViewInformation : BaseMeasurementViewInformation
    {
        /// <summary>
        /// Ctor for user-defined views (using the up and normal directions as arguments).
        /// </summary>
        public MeasurementCustomViewInformation(int viewType, string viewName, Vec3 secondaryDirectionUp, Vec3 secondaryNormal)
            : base(viewType, viewName)
        {
            this.SecondaryDirectionUp = secondaryDirectionUp;
            this.SecondaryNormal = secondaryNormal;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public MeasurementCustomViewInformation(BaseMeasurementViewInformation info, Vec3 secondaryDirectionUp, Vec3 secondaryNormal)
            : this(info.ViewType, info.ViewName, secondaryDirectionUp, secondaryNormal)
        {
        }

        public Vec3 SecondaryDirectionUp { get; set; }

        public Vec3 SecondaryNormal { get; set; }
    }

    /// <summary>
    /// Legacy class. Before ModelTypes were introduced, this was used to describe the parts of a model (model type, plate types), that
    /// and some others things.
    /// </summary>
    [Serializable]
    public class ModelBuilderSettings
    {
        [Serializable]
        public class GingivaMargin
        {
            [Serializable]
            public struct GingivaMarginPoint
            {
                public Vec3 point;
                public Vec3 direction;
                public int type;
            }

            public List<GingivaMarginPoint> margin = new List<GingivaMarginPoint>();
            public bool closed_curve;
            public int spline_type;
            public Matrix4 placement_matrix;
        }

        [Serializable]
        public class Attachment
        {
            public string library_keyword;
            public Attachment peer;
            public bool initially_on_upper_jaw;
            public ModelType.Attachment model_type_attachment_def;
            public Matrix4 location;
            public Dictionary<string, double> parameters;
        }
        [Serializable]
        public class MeshAttachmentGroup
        {
            [Serializable]
            public class Attachment
            {
                [Serializable]
                public struct AttachmentPart
                {
                    public Matrix4 MatrixToWorld;
                    public int meshFile;
                }
                public List<AttachmentPart> parts = new List<AttachmentPart>();
            }
            public string libraryEntryKeyword;
            public List<Attachment> attachments = new List<Attachment>();
        }
        [Serializable]
        public class TextAttachment
        {
            public string Text;
            public bool IsSubtractive;
            public double Size;
            public double Thickness;
            /// <summary>
            /// AlignmentCharacter is only the fallback for a text model that has Alignment but no
            /// AlignmentCharacter of its own.
            /// </summary>
            public string Font;
            public Vec3 AnchorPoint;   // optional, overrides all anchor point or other positioning mechanisms
            public Vec3 Alignment;     // if no anchor point exists yet, move the stl so that its bounding box is aligned with this alignment vector in the x-y-z plane

            public int AlignmentCharacter;  // if 'Alignment' exist, align model at a point a portion of the length of the text model (in terms of characters)
            // Nota bene: a model part cannot have both 'Alignment' and 'AlignmentCharacter',
            // as 'AlignmentCharacter' is used as a default for models with 'Alignment' but no 'Alignment Character'
            public Vec3 textDir;       // optional, aligns the text with the Y axis (unless otherwise stated by 'MeshAlignmentAxis')
            public Vec3 textUp;        // optional, aligns the text with the Z axis (unless otherwise stated by 'MeshAlignmentAxis')
        }
        [Serializable]
        public class LabAnalogInfo
        {
            public int toothId;
            public ModelLabAnalogEntry entry;

            public LabAnalogInfo()
            {
            }

            public LabAnalogInfo(int toothNumber, ModelLabAnalogEntry implant)
            {
                this.toothId = toothNumber;
                this.entry = implant;
            }
        }

        [Serializable]
        public class DrillInfo
        {
            public string Keyword;

            public Vec3 Start;
            public Vec3 End;
            public float Diameter;

            public List<int> Teeth;

            /// <summary>
            /// Start and End are already in world coordinates when built through FromDrillInfo, so
            /// no transform is applied here.
            /// </summary>
            public LineSegment InSceneCoords()
            {
                return new LineSegment(this.Start, this.End);
            }

            /// <summary>
            /// Teeth is left null; callers must fill it if they need it.
            /// </summary>
            public static DrillInfo FromDrillInfo(ModelType.DrillInfo.DrillHole di, Matrix4 transformToWorldCoordinates)
            {
                return new DrillInfo()
                {
                    Keyword = di.Keyword,
                    Start = transformToWorldCoordinates * di.Start,
                    End = transformToWorldCoordinates * di.End,
                    Diameter = di.Diameter
                };
            }
        }

        [Serializable]
        public class Arc
        {
            public List<Vec3> Points;
        }

        [Serializable]
        public class ModelImplantBoundaries
        {
            public List<Vec3> Top;
            public List<Vec3> Bottom;
            public List<Vec3> Retention;

            private void Transform(Matrix4 m, List<Vec3> input)
            {
                // Null boundary lists are skipped, so partly filled boundaries can still be
                // transformed.
                if (input == null) return;
                // The list entries are replaced in place, so calling Transform twice applies the
                // matrix twice.
                for (int i = 0; i < input.Count; i++) input[i] = m * input[i];
            }

            public void Transform(Matrix4 m)
            {
                this.Transform(m, this.Top);
                this.Transform(m, this.Bottom);
                this.Transform(m, this.Retention);
            }
        }

        public enum ModelImplantMode
        {
            Undefined,
            Preconditioned,
            Unconditioned,
            AbutmentDie,
            ProvisionalTopDie,
            ProvisionalBottomDie,
            StockAbutment,
        }

        private Matrix4? _postAlignmentTransform;

        public ModelBuilderLibraryEntry ModelBuilderLibraryEntry;
        public ModelType ModelType;
        public string KeywordOfModelTypeLibraryEntry;
        /// <summary>
        /// Used only in the special case where the upper jaw is modeled alone.
        /// </summary>
        public Matrix4 RotationSpecialCaseOnlyUpperJaw; // there are special cases where upper and lower jaw are far away and optimal collision planes could be far as well...
        public bool SpecialCaseOnlyUpperJaw = false;    // if selected, only the upper jaw is modeled
        public Dictionary<string, double> ParameterDictionary; // this should always be loaded

        public Dictionary<ToothPart, ModelType.MeshResource> MeshResourceDictionary;

        private bool? bottom_plane_is_upper_and_top_plane_is_lower_jaw;
        private CPlane? bottom_plane;
        private CPlane? top_plane;
        public Matrix4? PostAlignmentTransform
        {
            // A stored transform is required before anything is returned; only then does an
            // articulator-space library entry replace it with identity, so an unset transform
            // stays null even for such entries.
            get
            {
                if (!_postAlignmentTransform.HasValue)
                    return null;

                // for intraoral scan data
                if (ModelBuilderLibraryEntry is not null && ModelBuilderLibraryEntry.ModelIsInArticulatorCoordinateSystem)
                    return Matrix4.Identity;

                return _postAlignmentTransform;
            }
            set { _postAlignmentTransform = value; }
        }

        // plane skewing,
        public Vec3? SkewDirectionUpper;
        public Vec3? SkewDirectionLower;

        public double? plated_model_height;

        // if alignment planes from a previous alignment are re-used, plane information is missing
        public bool? alignment_is_invalid;

        // processed list of teeth and additionally created dies
        public List<int> TeethWithDies;
        public Dictionary<int, DieInfo> TeethWithDiesExt;
        public List<int> PreparationsAsStumps;
        public List<Tuple<int, ModelImplantMode>> ModelImplantModes;

        public List<Cut> lower_jaw_cuts;
        public List<Cut> upper_jaw_cuts;
        public List<HCut> lower_jaw_gingiva_masks;
        public List<HCut> upper_jaw_gingiva_masks;
        public List<GingivaMargin> lower_gingiva_margins;
        public List<GingivaMargin> upper_gingiva_margins;

        public ToothPartTypeCollection waxup_parts;
        public bool waxup_omit_antagonist = true;

        public List<Vec3> pin_attachments;
        public List<Attachment> attachments;
        public List<MeshAttachmentGroup> MeshAttachmentGroups;
        public List<TextAttachment> TextAttachments;

        public List<LabAnalogInfo> LabAnalogs;

        public List<DrillInfo> DrillInfoList;

        public bool? lowerJawWasAligned;
        public bool? upperJawWasAligned;

        /// <summary>
        /// Computed from ModelType or the stored keyword, so it is excluded from XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string KeywordOfModelType => this.ModelType?.Keyword ?? this.KeywordOfModelTypeLibraryEntry;

        public Dictionary<string, double> GetParameterDictionary()
        {
            return this.ParameterDictionary;
        }

        public double? GetParameterValue(string param)
        {
            double value;
            // A named parameter takes precedence; otherwise the key itself is parsed as a number,
            // so "2.5" gives 2.5 and an unknown name gives null. This throws if
            // ParameterDictionary is null.
            if (this.ParameterDictionary.TryGetValue(param, out value))
                return value;

            // invariant format because strings may be dependend on language
            try { return Convert.ToDouble(param, System.Globalization.CultureInfo.InvariantCulture); }
            catch (FormatException) { return null; }
        }

        public void SetParameterDictionary(Dictionary<string, double> newParameter)
        {
            this.ParameterDictionary = newParameter;
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void ConvertLegacyModelBuilderLibraryEntry(System.Runtime.Serialization.StreamingContext context)
        {
            // Runs only for records that have a library entry but no ModelType, so records already
            // carrying a ModelType are left unchanged on every later load.
            if (this.ModelType == null && this.ModelBuilderLibraryEntry != null)
            {
                if (this.ModelBuilderLibraryEntry.Keyword.Contains("plates/"))
                {
                    // forward compatibility fix:
                    // plates are sorted into their respective proper parent folders if they lie in a subfolder
                    // in this case a new entry with bare entry with no attachment section needs to be created
                    // in order to load the attachment section
                    this.ModelBuilderLibraryEntry.Keyword = this.ModelBuilderLibraryEntry.Keyword.Replace("plates/", string.Empty);
                    this.ModelType = new ModelType(this.ModelBuilderLibraryEntry);

                    // Appends the Id only when it is non-empty, e.g. keyword "a/b" with Id "x"
                    // becomes "a/b/x".
                    if (this.ModelType.Id != string.Empty && this.ModelType.Id != null)
                        this.ModelType.Keyword += "/" + this.ModelType.Id;
                }
                else
                {
                    this.ModelType = new ModelType(this.ModelBuilderLibraryEntry);
                }

                // Height is read before ParameterDictionary is replaced, and GetModelHeight does
                // not use that dictionary, so the order is safe; any existing parameters are
                // discarded.
                var v = this.GetModelHeight();
                this.ParameterDictionary = new Dictionary<string, double>();
                // model height is the true model height here (here the height was a height change: this is the new expectation)
                this.ParameterDictionary.Add("modelheight", v);

                // Kept so KeywordOfModelType and the debug reload can still find the library entry
                // by its original keyword.
                this.KeywordOfModelTypeLibraryEntry = this.ModelBuilderLibraryEntry.Keyword;
            }
        }

        public Vec3 CalculateDisplacementVector(ModelType.Translation[] translations)
        {
            // Returns zero rather than throwing when either input is missing, including before
            // ParameterDictionary has been loaded.
            if (translations == null || this.ParameterDictionary == null)
                return Vec3.Zero;

            return CalculateDisplacementVector(translations, ParameterDictionary);
        }

        public static Vec3 CalculateDisplacementVector(ModelType.Translation[] translations, Dictionary<string, double> parameterDictionary)
        {
            if (translations == null || parameterDictionary == null)
                return Vec3.Zero;

            var d = Vec3.Zero;
            var factorFromRef = 1.0;

            // Each translation adds Direction scaled by its referenced parameter, or by 1 when it
            // has no reference; e.g. directions (0,0,1) with ref "modelheight"=20 and (1,0,0)
            // without ref give (1,0,20).
            for (int i = 0; i < translations.Length; i++)
            {
                // try to find ref
                if (translations[i].ParameterRef != null)
                {
                    // A reference missing from the dictionary throws rather than being skipped, so
                    // an incomplete dictionary fails loudly.
                    if (!parameterDictionary.TryGetValue(translations[i].ParameterRef, out factorFromRef))
                        throw new Exception("Undefined parameter ref: " + translations[i].ParameterRef);
                }

                d = d + translations[i].Direction * factorFromRef;
                // Reset after every step so a factor from one translation never leaks into the
                // next one that has no reference.
                factorFromRef = 1.0;
            }

            return d;
        }

        /// <summary>
        /// Very hackish development method, legacy hacking for slot direction
        /// (only intended to be used to test plate and model type customization refactoring).
        /// </summary>
        public void DebugReloadModelTypeFromLibraryFileThrowing()
        {
            // Needs both a current ModelType and the library keyword; otherwise nothing changes.
            if (ModelType == null || KeywordOfModelTypeLibraryEntry == null)
                return;

            // this is the only way to convert a model type to a library entry
            var libraryEntry = ModelTypeLibrary.SingleInstance[this.KeywordOfModelTypeLibraryEntry];

            // hack for legacy slot direction -------
            if (this.ModelType.Keyword.Contains("plates/"))
                this.ModelType.Keyword = this.ModelType.Keyword.Replace("plates/", string.Empty);
            // -------

            ModelType type = null;
            // Keywords of library entries are stripped of the prefix in place, which changes the
            // shared library instance. When several entries match, the last match wins.
            foreach (var entry in libraryEntry.ModelTypes)
            {
                // hack for legacy slot direction -------
                if (entry.Keyword.Contains("plates/"))
                    entry.Keyword = entry.Keyword.Replace("plates/", string.Empty);
                // -------

                if (entry.Keyword == this.ModelType.Keyword)
                {
                    type = entry;
                }
            }
            // Throws when no entry matches, and ModelType is left as it was.
            if (type == null)
                throw new Exception("Model Type missing:" + this.ModelType.Keyword);

            this.ModelType = type;
        }

        // This is a bit hackish and should be tested.
        public static System.Text.RegularExpressions.Regex RegexFromKey(string key)
        {
            // Escapes the key, then turns the escaped wildcards back into regex: '*' matches any
            // run and '?' one character, anchored at both ends; e.g. "ab*" matches "abc" but not
            // "xabc".
            return new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(key).Replace("\\*", ".*").Replace("\\?", ".") + "$");
        }

        /// <summary>
        /// Resolution order: distance between the two alignment planes when both are set, then the
        /// stored plated height, then the library entry's height, else a fixed 40.
        /// </summary>
        public double GetModelHeight()
        {
            if (this.bottom_plane != null && this.top_plane != null)
                return this.bottom_plane.Value.distanceTo(this.top_plane.Value.Point);

            if (plated_model_height != null)
                return plated_model_height.Value;

            if (ModelBuilderLibraryEntry != null)
                return ModelBuilderLibraryEntry.ModelHeight;

            return 40;
        }

        public bool? BottomPlaneIsUpper => this.bottom_plane_is_upper_and_top_plane_is_lower_jaw;

        public CPlane? GetCurrentAlignmentPlane(bool isUpper)
        {
            CPlane? plane = null;

            // complex case: use the two additional planes
            if (this.bottom_plane_is_upper_and_top_plane_is_lower_jaw == null)
            {
                // With no mapping flag, two planes map upper to top and lower to bottom; a single
                // plane is returned for both jaws whichever one is set.
                if (this.bottom_plane != null)
                {
                    // direct mapping
                    if (this.top_plane != null)
                        plane = isUpper ? this.top_plane : this.bottom_plane;
                    // exactly one article affected
                    else
                        plane = this.bottom_plane;
                }
                else if (this.top_plane != null)
                {
                    plane = this.top_plane;
                }
            }
            // simple case, direct mapping without additional planes
            else
            {
                // XOR picks the plane: with the flag true, isUpper true gives false and so
                // bottom_plane; with the flag false, isUpper true gives top_plane. Either plane
                // may still be null here.
                plane = (this.bottom_plane_is_upper_and_top_plane_is_lower_jaw.Value ^ isUpper) ? this.top_plane : this.bottom_plane;
            }

            // The post-alignment transform is applied to whichever plane was chosen, so callers
            // always get planes in post-alignment space; null planes pass through untouched.
            if (this.PostAlignmentTransform != null && plane != null)
                return plane.Value.GetTransformed(this.PostAlignmentTransform.Value);

            return plane;
        }

        public CPlane? GetCurrentAlignmentPlane(Tooth t)
        {
            if (t == null)
                return null;

            // Throws if the tooth's IsUpper has no value.
            return this.GetCurrentAlignmentPlane(t.IsUpper.Value);
        }

        public CPlane? GetCurrentAlignmentPlane(ToothPart tp)
        {
            if (tp == null || tp.Tooth == null)
                return null;

            return this.GetCurrentAlignmentPlane(tp.Tooth);
        }

        public void SetCurrentAlignmentPlanes(CPlane? bottom_plane, CPlane? top_plane, bool? bottom_plane_is_upper_and_top_plane_is_lower_jaw)
        {
            this.bottom_plane = bottom_plane;
            this.top_plane = top_plane;
            this.bottom_plane_is_upper_and_top_plane_is_lower_jaw = bottom_plane_is_upper_and_top_plane_is_lower_jaw;
        }

        public void GetCurrentAlignmentPlanes(out CPlane? bottom_plane, out CPlane? top_plane, out bool? bottom_plane_is_upper_and_top_plane_is_lower_jaw)
        {
            bottom_plane = this.bottom_plane;
            top_plane = this.top_plane;
            bottom_plane_is_upper_and_top_plane_is_lower_jaw = this.bottom_plane_is_upper_and_top_plane_is_lower_jaw;
        }

        public bool IsPlatedType => this.ModelType != null && this.ModelType.IsPlatedType;

        public void ResetImplantInfo()
        {
            this.LabAnalogs = null;
        }

        public void AddImplantInfo(LabAnalogInfo newInfo)
        {
            if (this.LabAnalogs == null)
                this.LabAnalogs = new List<LabAnalogInfo>();

            // At most one lab analog per tooth: a new entry for an existing tooth replaces the old
            // one in the same position.
            var idx = this.LabAnalogs.FindIndex(x => x.toothId == newInfo.toothId);
            if (idx >= 0)
                this.LabAnalogs[idx] = newInfo;
            else
                this.LabAnalogs.Add(newInfo);
        }

        public void RemoveImplantInfos(List<Tooth> teeth)
        {
            if (this.LabAnalogs == null || teeth == null)
                return;

            // Null teeth are skipped; the list is rebuilt rather than changed in place.
            var ids = teeth.Where(x => x != null).Select(x => x.ToothNumber).ToList();
            this.LabAnalogs = this.LabAnalogs.Where(x => !ids.Contains(x.toothId)).ToList();
        }


        public LabAnalogInfo GetImplantInfo(int toothId)
        {
            if (this.LabAnalogs == null)
                return null;
            var idx = this.LabAnalogs.FindIndex(x => x.toothId == toothId);
            // Returns null both when nothing has been stored and when no entry matches this tooth.
            return (idx < 0) ? null : this.LabAnalogs[idx];
        }

        [Serializable]
        public struct DieInfo
        {
            public int toothno;
            public bool extradie;
        }
        [Serializable]
        public struct Cut
        {
            public int tooth_a;
            public int tooth_b;
            public Vec3 normal;
            public float t;
            public float? height;
            public bool? tAtBottom;
        }

        [Serializable]
        public struct HCut
        {
            public List<int> teeth;
            public float height;
            public float tilt;
        }
    }
}
