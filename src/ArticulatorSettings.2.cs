/*
 * Holds an articulator's geometry, motion values and display options as public fields that XML
 * serialization reads and writes, where many motion values exist twice: as a plain double and as a
 * Parameter object whose field name adds "Param". The static constructor uses reflection once to
 * pair each Parameter field with its double field and a matching Collapse flag by name, and caches
 * the pairs in _ParameterFields. The ConstructionParam accessors and UpdateValueFieldsFromParams
 * work from that cache, while the ApplyOverrideParam overloads merge outside Parameters into the
 * Param fields by their Type. setFrom and the copy constructor duplicate an instance, deep-copying
 * Parameters and override lists but sharing other references.
 */
using DentalBaseDotNet;
using ProjectFileXML;
using welnodor;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Reflection in InitFieldInfoMembers pairs fields by name, so renaming a Parameter field, its
    /// double field or its Collapse flag silently changes which values get linked.
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ArticulatorSettings
    {
        public double AnteriorPosteriorDistance;
        public double IntercondylarDistance;
        public double HeightUpperArticulatorPart;

        public double BennettAngleLeft;
        public double BennettAngleRight;

        public double HeightIncisalNeedle;
        public double HeightIncisalNeedleOffset;

        public double TiltCondylarGuideRight;
        public double TiltCondylarGuideLeft;

        public double RotationAxisRight;
        public double RotationAxisLeft;

        public double HeightFrontPlate;

        public Vec3 ArticulatorPosition;

        public Vec3 FrontplateAdjustablePivotPoint;
        public Vec3 FrontplateAdjustablePivotPointOffsetLeft;
        public Vec3 FrontplateAdjustablePivotPointOffsetRight;

        public Vec3 ArticulationPlaneLegRight;
        public Vec3 ArticulationPlaneLegLeft;
        public Vec3 ArticulationPlaneIncisalNeedle;
        public double ArticulationPlaneIncisalNeedleMarkerLengthY;
        // this property is stored in the dataset 
        public bool ArticulatorOnlyShowDecorationMeshes;

        /// <summary>
        /// Display options for the articulation plane; setFrom shares this object between copies,
        /// so a change to it through one copy shows in the other.
        /// </summary>
        [GenerateXmlSerializerInclude]
        [Serializable]
        public class ArticulationPlaneVisualizationSettings
        {
            public string TextureFileName;
            public DentalConfig.ColorDefinition Material;
            /// <summary>
            /// Nullable so a saved file can leave the choice unset, which is distinct from an
            /// explicit true or false.
            /// </summary>
            public bool? StippleTransparency;
        }
        public ArticulationPlaneVisualizationSettings ArticulationPlaneVisualization;

        public double RotationFrontplateYRight;
        public double RotationFrontplateYLeft;
        public double RotationFrontplateZ;
        public double TiltFrontplate;

        public double ImmediateSideshiftRight;
        public double ImmediateSideshiftLeft;
        public double Retrusion;

        public bool ImmediateSideShiftRotates;
        public bool ImmediateSideshiftAlsoShiftsBennetInsert;

        public Vec3 ImmediateSideShiftRightPivotPoint = Vec3.Zero;        // set by some (not all) generators
        public Vec3 ImmediateSideShiftLeftPivotPoint = Vec3.Zero;

        public double ImmediateSideShiftMaxRotationAngle;

        public bool CollapseBennettAngle;
        public bool CollapseHeightIncisalNeedleOffset;
        public bool CollapseTiltCondylarGuide;
        public bool CollapseRotationAxis;
        public bool CollapseRotationFrontplateY;
        public bool CollapseRotationFrontplateZ;
        public bool CollapseTiltFrontplate;
        public bool CollapseImmediateSideshift;
        public bool CollapseBennettInsert;
        public bool CollapseCondylarInsert;

        public bool CondylarAngleDoesNotRotateBennetInsert;

        public bool IncisalNeedleRotation;
        public double IncisalNeedleRotationFactorUnitToDegree;
        public string IncisalNeedleScaleUnit;

        public bool FrontplateAdjustable;

        /// <summary>
        /// A Parameter list with its own XML root name, used for the two full-denture override
        /// lists below.
        /// </summary>
        [GenerateXmlSerializerInclude]
        [Serializable]
        [XmlRoot("OverrideParamList")]
        public class OverrideParamList : List<Parameter>
        {
            /// <summary>
            /// Builds a new list holding a DeepCopy of each element in the same order, so editing
            /// the copy's Parameters leaves the source list untouched.
            /// </summary>
            public OverrideParamList DeepCopy()
            {
                OverrideParamList res = new OverrideParamList();
                foreach(Parameter param in this)
                {
                    res.Add(param.DeepCopy());
                }
                return res;
            }
        }

        /// <summary>
        /// Each element is written as a Param XML element; the initializer gives an empty list,
        /// which a copy made by setFrom replaces, and that replacement is null when the source list
        /// is null.
        /// </summary>
        [XmlArrayItem("Param")]
        public OverrideParamList FullDentureParamOverride = new OverrideParamList();
        [XmlArrayItem("Param")]
        public OverrideParamList FullDentureSingleArchParamOverride = new OverrideParamList();

        /// <summary>
        /// Each Param field below is linked by name to a double field and a Collapse flag:
        /// BennettAngleLeftParam maps to BennettAngleLeft and, after dropping "Left", to
        /// CollapseBennettAngle. Protrusion and both Laterotrusion fields have no double field, and
        /// Retrusion has no Collapse flag, so those links stay null.
        /// </summary>
        public Parameter BennettAngleLeftParam;
        public Parameter BennettAngleRightParam;
        public Parameter HeightIncisalNeedleOffsetParam;
        public Parameter TiltCondylarGuideRightParam;
        public Parameter TiltCondylarGuideLeftParam;
        public Parameter RotationAxisRightParam;
        public Parameter RotationAxisLeftParam;
        public Parameter RotationFrontplateYRightParam;
        public Parameter RotationFrontplateYLeftParam;
        public Parameter RotationFrontplateZParam;
        public Parameter TiltFrontplateParam;
        public Parameter ImmediateSideshiftRightParam;
        public Parameter ImmediateSideshiftLeftParam;
        public Parameter ProtrusionParam;
        public Parameter RetrusionParam;
        public Parameter LaterotrusionRightParam;
        public Parameter LaterotrusionLeftParam;

        public double RotationPointShift;

        /// <summary>
        /// NaN stays in place after the parameterless constructor, so readers can tell an unset
        /// center from one that was set.
        /// </summary>
        public Vec3 CondylarGuideCenterLeft = Vec3.NaN;
        public Vec3 CondylarGuideCenterRight = Vec3.NaN;

        public bool ShowArticulatorMeshes;
        public string CurrentBennettInsertColorLeft;
        public string CurrentBennettInsertColorRight;
        public string CurrentCondylarInsertColorLeft;
        public string CurrentCondylarInsertColorRight;

        /// <summary>
        /// These initializers are the only place the Use flags get their defaults, since the
        /// parameterless constructor does not assign them.
        /// </summary>
        public bool UseProtrusion = true;
        public bool UseRetrusion = true;
        public bool UseLaterotrusionLeft = true;
        public bool UseLaterotrusionRight = true;

        public ArticulatorParts ArticulatorMainParts;
        public ArticulatorDecorations ArticulatorDecorations;

        public bool ShowProtrusion;
        public bool ShowRetrusion;
        public bool ShowLaterotrusionLeft;
        public bool ShowLaterotrusionRight;

        public bool ExecuteRetrusionWithZeroBennettAngle;

        /// <summary>
        /// Null when no transformation has been given; setFrom copies the same value across.
        /// </summary>
        public Matrix4? MovementregisterToArticulatorTransformation;

        public bool MoveLowerJawByDefault;
        public bool FrontPlateMountedOnArticulatorUpperPart;

        // Caching availability of param and value fields for cases where Getter/Setter are too slow due to reflection
        [NonSerialized]
        [XmlIgnore]
        private static List<FieldInfos> _ParameterFields = null;

        /// <summary>
        /// One cached entry per Parameter field: the Param field itself, its double field, and its
        /// Collapse flag; either of the last two is null when no field of that name exists.
        /// </summary>
        private class FieldInfos
        {
            public FieldInfos(FieldInfo parameter, FieldInfo value, FieldInfo collapseParameter)
            {
                Parameter = parameter;
                Value = value;
                CollapseParameter = collapseParameter;
            }

            public FieldInfo Parameter { get; private set; }
            public FieldInfo Value { get; private set; }
            public FieldInfo CollapseParameter { get; private set; }
        }

        /// <summary>
        /// Zeroes the geometry, turns on every Collapse flag and every Show flag, and leaves all
        /// Param fields null, so Param-based methods need those fields set first.
        /// ArticulatorDecorations also stays null.
        /// </summary>
        public ArticulatorSettings()
        {
            AnteriorPosteriorDistance = 0;
            IntercondylarDistance = 0;
            HeightUpperArticulatorPart = 0;
            HeightFrontPlate = 0;
            HeightIncisalNeedle = 0;
            ArticulatorPosition = new Vec3(0, 0, 0);
            FrontplateAdjustablePivotPoint = new Vec3(0, 0, 0);
            FrontplateAdjustablePivotPointOffsetLeft = new Vec3(0, 0, 0);
            FrontplateAdjustablePivotPointOffsetRight = new Vec3(0, 0, 0);

            ArticulationPlaneLegRight = new Vec3(0, 0, 0);
            ArticulationPlaneLegLeft = new Vec3(0, 0, 0);
            ArticulationPlaneIncisalNeedle = new Vec3(0, 0, 0);
            ArticulationPlaneIncisalNeedleMarkerLengthY = 0;
            ArticulatorOnlyShowDecorationMeshes = false;

            BennettAngleLeft = 0;
            BennettAngleRight = 0;
            HeightIncisalNeedleOffset = 0;
            TiltCondylarGuideRight = 0;
            TiltCondylarGuideLeft = 0;
            RotationAxisRight = 0;
            RotationAxisLeft = 0;
            RotationFrontplateYRight = 0;
            RotationFrontplateYLeft = 0;
            RotationFrontplateZ = 0;
            TiltFrontplate = 0;
            ImmediateSideshiftRight = 0;
            ImmediateSideshiftLeft = 0;
            Retrusion = 0;

            CollapseBennettAngle = true;               // By default, motions are collapsed
            CollapseHeightIncisalNeedleOffset = true;  // By default, motions are collapsed
            CollapseTiltCondylarGuide = true;          // By default, motions are collapsed
            CollapseRotationAxis = true;               // By default, motions are collapsed
            CollapseRotationFrontplateY = true;        // By default, motions are collapsed
            CollapseRotationFrontplateZ = true;        // By default, motions are collapsed
            CollapseTiltFrontplate = true;             // By default, motions are collapsed
            CollapseImmediateSideshift = true;         // By default, motions are collapsed
            CollapseBennettInsert = true;              // By default, motions are collapsed
            CollapseCondylarInsert = true;             // By default, motions are collapsed

            IncisalNeedleRotation = false;
            // NaN marks the unit-to-degree factor as not yet given, unlike zero, which would be a
            // real factor.
            IncisalNeedleRotationFactorUnitToDegree = double.NaN;
            IncisalNeedleScaleUnit = "mm";

            FrontplateAdjustable = false;
            RotationPointShift = 0;

            ShowProtrusion = true;
            ShowRetrusion = true;
            ShowLaterotrusionLeft = true;
            ShowLaterotrusionRight = true;

            ShowArticulatorMeshes = false;

            CurrentBennettInsertColorLeft = null;
            CurrentBennettInsertColorRight = null;
            CurrentCondylarInsertColorLeft = null;
            CurrentCondylarInsertColorRight = null;

            // Gives the main parts default incisal-needle and front-plate meshes by file name, so
            // a new instance has both parts present.
            ArticulatorMainParts = new ArticulatorParts();
            ArticulatorMainParts.Incisalneedle = new ArticulatorDecorationMesh();
            ArticulatorMainParts.Incisalneedle.Filename = "needle.stl";
            ArticulatorMainParts.Frontplate = new ArticulatorDecorationMesh();
            ArticulatorMainParts.Frontplate.Filename = "table_scan.stl";

            ExecuteRetrusionWithZeroBennettAngle = true;

            MoveLowerJawByDefault = false;
            FrontPlateMountedOnArticulatorUpperPart = false;
        }

        /// Copy all settings from another object
        /// Object reference fields are also copied (no deep cloning!)
        public void setFrom(ArticulatorSettings settings)
        {
            // The parameterless constructor does not run here, so a copy starts from field
            // initializers only and then takes each value from the source.
            AnteriorPosteriorDistance = settings.AnteriorPosteriorDistance;
            IntercondylarDistance = settings.IntercondylarDistance;
            HeightUpperArticulatorPart = settings.HeightUpperArticulatorPart;
            HeightFrontPlate = settings.HeightFrontPlate;

            ArticulatorPosition = settings.ArticulatorPosition;
            HeightIncisalNeedle = settings.HeightIncisalNeedle;
            FrontplateAdjustablePivotPoint = settings.FrontplateAdjustablePivotPoint;
            FrontplateAdjustablePivotPointOffsetLeft = settings.FrontplateAdjustablePivotPointOffsetLeft;
            FrontplateAdjustablePivotPointOffsetRight = settings.FrontplateAdjustablePivotPointOffsetRight;

            ArticulationPlaneLegRight = settings.ArticulationPlaneLegRight;
            ArticulationPlaneLegLeft = settings.ArticulationPlaneLegLeft;
            ArticulationPlaneIncisalNeedle = settings.ArticulationPlaneIncisalNeedle;
            ArticulationPlaneIncisalNeedleMarkerLengthY = settings.ArticulationPlaneIncisalNeedleMarkerLengthY;

            // Reference fields such as this are shared rather than cloned, unlike the Param fields
            // below, which are deep-copied.
            ArticulationPlaneVisualization = settings.ArticulationPlaneVisualization;

            BennettAngleLeft = settings.BennettAngleLeft;
            BennettAngleRight = settings.BennettAngleRight;
            // The null-conditional DeepCopy keeps a null Param as null and otherwise gives the
            // copy its own Parameter, so later edits to one copy's Min, Max or Value do not reach
            // the other.
            BennettAngleLeftParam = settings.BennettAngleLeftParam?.DeepCopy();
            BennettAngleRightParam = settings.BennettAngleRightParam?.DeepCopy();
            HeightIncisalNeedleOffset = settings.HeightIncisalNeedleOffset;
            HeightIncisalNeedleOffsetParam = settings.HeightIncisalNeedleOffsetParam?.DeepCopy();
            TiltCondylarGuideRight = settings.TiltCondylarGuideRight;
            TiltCondylarGuideLeft = settings.TiltCondylarGuideLeft;
            TiltCondylarGuideRightParam = settings.TiltCondylarGuideRightParam?.DeepCopy();
            TiltCondylarGuideLeftParam = settings.TiltCondylarGuideLeftParam?.DeepCopy();
            RotationAxisRight = settings.RotationAxisRight;
            RotationAxisLeft = settings.RotationAxisLeft;
            RotationAxisRightParam = settings.RotationAxisRightParam?.DeepCopy();
            RotationAxisLeftParam = settings.RotationAxisLeftParam?.DeepCopy();
            RotationFrontplateYRight = settings.RotationFrontplateYRight;
            RotationFrontplateYLeft = settings.RotationFrontplateYLeft;
            RotationFrontplateYRightParam = settings.RotationFrontplateYRightParam?.DeepCopy();
            RotationFrontplateYLeftParam = settings.RotationFrontplateYLeftParam?.DeepCopy();
            RotationFrontplateZ = settings.RotationFrontplateZ;
            RotationFrontplateZParam = settings.RotationFrontplateZParam?.DeepCopy();
            TiltFrontplate = settings.TiltFrontplate;
            TiltFrontplateParam = settings.TiltFrontplateParam?.DeepCopy();
            ImmediateSideshiftRight = settings.ImmediateSideshiftRight;
            ImmediateSideshiftLeft = settings.ImmediateSideshiftLeft;
            ImmediateSideShiftRotates = settings.ImmediateSideShiftRotates;
            ImmediateSideShiftRightPivotPoint = settings.ImmediateSideShiftRightPivotPoint;
            ImmediateSideShiftLeftPivotPoint = settings.ImmediateSideShiftLeftPivotPoint;
            ImmediateSideShiftMaxRotationAngle = settings.ImmediateSideShiftMaxRotationAngle;
            ImmediateSideshiftLeftParam = settings.ImmediateSideshiftLeftParam?.DeepCopy();
            ImmediateSideshiftRightParam = settings.ImmediateSideshiftRightParam?.DeepCopy();
            ImmediateSideshiftAlsoShiftsBennetInsert = settings.ImmediateSideshiftAlsoShiftsBennetInsert;
            Retrusion = settings.Retrusion;
            ProtrusionParam = settings.ProtrusionParam?.DeepCopy();
            RetrusionParam = settings.RetrusionParam?.DeepCopy();
            LaterotrusionRightParam = settings.LaterotrusionRightParam?.DeepCopy();
            LaterotrusionLeftParam = settings.LaterotrusionLeftParam?.DeepCopy();
            CollapseBennettAngle = settings.CollapseBennettAngle;
            CollapseHeightIncisalNeedleOffset = settings.CollapseHeightIncisalNeedleOffset;
            CollapseTiltCondylarGuide = settings.CollapseTiltCondylarGuide;
            CollapseRotationAxis = settings.CollapseRotationAxis;
            CollapseRotationFrontplateY = settings.CollapseRotationFrontplateY;
            CollapseRotationFrontplateZ = settings.CollapseRotationFrontplateZ;
            CollapseTiltFrontplate = settings.CollapseTiltFrontplate;
            CollapseImmediateSideshift = settings.CollapseImmediateSideshift;
            CollapseBennettInsert = settings.CollapseBennettInsert;
            CollapseCondylarInsert = settings.CollapseCondylarInsert;
            CondylarAngleDoesNotRotateBennetInsert = settings.CondylarAngleDoesNotRotateBennetInsert;

            IncisalNeedleRotation = settings.IncisalNeedleRotation;
            IncisalNeedleRotationFactorUnitToDegree = settings.IncisalNeedleRotationFactorUnitToDegree;
            IncisalNeedleScaleUnit = settings.IncisalNeedleScaleUnit;

            FrontplateAdjustable = settings.FrontplateAdjustable;
            RotationPointShift = settings.RotationPointShift;

            ShowArticulatorMeshes = settings.ShowArticulatorMeshes;
            ArticulatorOnlyShowDecorationMeshes = settings.ArticulatorOnlyShowDecorationMeshes;

            // Both part collections are shared references, so mesh changes made through either
            // copy affect both.
            ArticulatorMainParts = settings.ArticulatorMainParts;
            ArticulatorDecorations = settings.ArticulatorDecorations;

            CondylarGuideCenterLeft = settings.CondylarGuideCenterLeft;
            CondylarGuideCenterRight = settings.CondylarGuideCenterRight;

            CurrentCondylarInsertColorLeft = settings.CurrentCondylarInsertColorLeft;
            CurrentCondylarInsertColorRight = settings.CurrentCondylarInsertColorRight;
            CurrentBennettInsertColorLeft = settings.CurrentBennettInsertColorLeft;
            CurrentBennettInsertColorRight = settings.CurrentBennettInsertColorRight;

            ExecuteRetrusionWithZeroBennettAngle = settings.ExecuteRetrusionWithZeroBennettAngle;

            ShowProtrusion = settings.ShowProtrusion;
            ShowRetrusion = settings.ShowRetrusion;
            ShowLaterotrusionLeft = settings.ShowLaterotrusionLeft;
            ShowLaterotrusionRight = settings.ShowLaterotrusionRight;

            UseProtrusion = settings.UseProtrusion;
            UseRetrusion = settings.UseRetrusion;
            UseLaterotrusionLeft = settings.UseLaterotrusionLeft;
            UseLaterotrusionRight = settings.UseLaterotrusionRight;

            MovementregisterToArticulatorTransformation = settings.MovementregisterToArticulatorTransformation;


            // Override lists are deep-copied element by element, and a null source list leaves
            // this field null rather than empty.
            FullDentureParamOverride = settings.FullDentureParamOverride?.DeepCopy();
            FullDentureSingleArchParamOverride = settings.FullDentureSingleArchParamOverride?.DeepCopy();

            MoveLowerJawByDefault = settings.MoveLowerJawByDefault;

            FrontPlateMountedOnArticulatorUpperPart = settings.FrontPlateMountedOnArticulatorUpperPart;
        }

        /// <summary>
        /// Builds an independent instance entirely through setFrom, so any new field must be added
        /// to setFrom to survive copying.
        /// </summary>
        public ArticulatorSettings(ArticulatorSettings settings)
        {
            setFrom(settings);
        }

        /// <summary>
        /// Runs once per process before any member is used, so every instance reads the same cached
        /// field links.
        /// </summary>
        static ArticulatorSettings()
        {
            InitFieldInfoMembers();
        }

        /// <summary>
        /// Scans the public fields of exactly type Parameter; each such field's name has to contain
        /// "Param", since a name without it makes LastIndexOf return -1, Substring throw, and the
        /// type fail to initialise.
        /// </summary>
        private static void InitFieldInfoMembers()
        {
            var type = typeof(ArticulatorSettings);

            _ParameterFields = new List<FieldInfos>();

            foreach (var pi in type.GetFields())
            {
                if (pi.FieldType == typeof(Parameter))
                {
                    var piName = pi.Name;

                    FieldInfo fi = null;
                    FieldInfo fiCollapsed = null;

                    // Drops the "Param" ending to get the double field's name, for example
                    // RotationFrontplateZParam becomes RotationFrontplateZ; GetField returns null
                    // if no such public field exists.
                    var shortName = piName.Substring(0, piName.LastIndexOf("Param"));
                    fi = type.GetField(shortName);

                    // Left and right motions share one Collapse flag, so the side ending is
                    // removed: CollapseTiltCondylarGuideRight becomes CollapseTiltCondylarGuide,
                    // while CollapseRotationFrontplateZ has no side ending and stays as it is.
                    var shortColapseName = "Collapse" + shortName;
                    if (shortColapseName.EndsWith("Left"))
                        shortColapseName = shortColapseName.Substring(0, shortColapseName.LastIndexOf("Left"));
                    if (shortColapseName.EndsWith("Right"))
                        shortColapseName = shortColapseName.Substring(0, shortColapseName.LastIndexOf("Right"));

                    fiCollapsed = type.GetField(shortColapseName);

                    // An entry is added even when both links are null, so the cache holds one
                    // entry for each Parameter field.
                    _ParameterFields.Add(new FieldInfos(pi, fi, fiCollapsed));
                }
            }
        }

        /// <summary>
        /// Access the Param-Field of the ArticulatorSettings using a ConstructionParam enum value
        /// </summary>
        /// <param name="cp">Which parameter</param>
        /// <returns>The parameter object value</returns>
        public Parameter GetParameterForConstructionParam(ConstructionParam cp)
        {
            // Finds the cached entry whose field name is the enum member's name plus "Param", then
            // reads that field from this instance. The name must match a Parameter field, because
            // an unmatched name gives a null entry from FirstOrDefault and the member access then
            // throws.
            return (from fis in _ParameterFields
                    where fis.Parameter.Name == Enum.GetName(typeof(ConstructionParam), cp) + "Param"
                    select fis).FirstOrDefault().Parameter.GetValue(this) as Parameter;
        }

        /// <summary>
        /// Set the Param-Field of the ArticulatorSettings using a ConstructionParam enum value
        /// </summary>
        /// <param name="cp">Which parameter should be set</param>
        /// <param name="param">The parameter value object</param>
        public void SetParameterForConstructionParam(ConstructionParam cp, Parameter param)
        {
            (from fis in _ParameterFields
             where fis.Parameter.Name == Enum.GetName(typeof(ConstructionParam), cp) + "Param"
             select fis).FirstOrDefault().Parameter.SetValue(this, param);
        }

        /// <summary>
        /// Ask whether given parameter is collapsed
        /// Will always return false if parameter is not collapseable
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        public bool IsCollapsedParameter(ConstructionParam cp)
        {
            // The lookup is the same name match as in GetParameterForConstructionParam, so a value
            // with no matching Param field throws here instead of returning false.
            var fis = (from fis1 in _ParameterFields
                       where fis1.Parameter.Name == Enum.GetName(typeof(ConstructionParam), cp) + "Param"
                       select fis1).FirstOrDefault();

            // With no linked Collapse flag, as for Retrusion, the answer is false; otherwise the
            // shared side-independent flag is read, so a left and a right parameter always report
            // the same value.
            return fis.CollapseParameter != null ? (bool)fis.CollapseParameter.GetValue(this) : false;
        }

        /// <summary>
        /// When using the new Parameter Value-Fields, the values must be copied from from Param.Value to the old Value-Fields
        /// </summary>
        public void UpdateValueFieldsFromParams()
        {
            // Walks the cached entries in cache order and writes each linked double field from its
            // Parameter, using only the field links and never the enum.
            foreach (var fis in _ParameterFields)
            {
                // Entries with no double field, such as Protrusion and the Laterotrusion ones, are
                // skipped entirely.
                if (fis.Value != null) // Not all Parameters are implemented yet
                {
                    var param = fis.Parameter.GetValue(this) as Parameter;
                    // A set Collapse flag forces the double to zero whatever the Parameter holds,
                    // so with CollapseBennettAngle true both BennettAngleLeft and
                    // BennettAngleRight become 0.
                    if ((fis.CollapseParameter != null) && (bool)fis.CollapseParameter.GetValue(this))
                    {
                        fis.Value.SetValue(this, 0f);
                    }
                    else
                    {
                        // Here the Parameter is dereferenced, so each linked Param field that is
                        // not collapsed must be non-null. On a fresh instance, RetrusionParam has
                        // no Collapse flag and must be set before this call.
                        fis.Value.SetValue(this, param.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns with nothing changed when the entry is null or lacks either side; otherwise the
        /// entry itself applies its values to this instance.
        /// </summary>
        public void ApplyOverrideParam(ArticulatorSettingsXML.articulator item)
        {
            if (item == null)
                return;
            if (item.left == null || item.right == null)
                return;
            item.OverrideSettings(this);
        }


        /// <summary>
        /// Overrides the current Param.Value, Param.MinValue and Param.MaxValue (if specified as not NaN) of Param in the current ArticulatorSettings by the 
        /// Value, MinValue and MaxValue (if specified) in param but only if the Param.Type is the same!
        /// 
        /// If Param.Type is not defined (=Parameter.ParamType.Unknown), the ArticulatorSettings object will remain unchanged and an Exception will be thrown!
        /// </summary>
        /// <param name="param"></param>
        /// <returns>true if Param with given type was found</returns>
        /// <exception cref="Exception"></exception>
        public bool ApplyOverrideParam(Parameter param)
        {
            // The parameter's Type is the only key used for matching, so an undefined Type is
            // rejected before any field is touched.
            if (param.Type == Parameter.ParamType.Unknown)
            {
                throw new Exception("ArticulatorSettings.ApplyOverrideParam error because Param.Type is not defined");
            }

            // Scans the public fields of the runtime type and stops at the first match in the
            // order GetFields returns them, so at most one Param field is updated per call.
            foreach (var fields in GetType().GetFields())
            {
                // The name test lets in only fields ending in "Param"; the override lists end in
                // "Override" and are passed over, and a null or non-Parameter value gives null
                // from the cast and is skipped.
                if (fields.Name.EndsWith("Param"))
                {
                    var articulatorParam = fields.GetValue(this) as Parameter;
                    if (articulatorParam != null && articulatorParam.Type == param.Type)
                    {
                        // Each of Min, Max and Value is copied only when it is not NaN, so an
                        // override carrying only a Value of 3 and NaN bounds keeps the old
                        // MinValue and MaxValue.
                        if (!double.IsNaN(param.MinValue))
                        {
                            articulatorParam.MinValue = param.MinValue;
                        }
                        if (!double.IsNaN(param.MaxValue))
                        {
                            articulatorParam.MaxValue = param.MaxValue;
                        }
                        if (!double.IsNaN(param.Value))
                        {
                            articulatorParam.Value = param.Value;
                        }
                        // Success is the only way out other than an exception, so this overload
                        // never returns false.
                        return true;
                    }
                }
            }
            // Reached when no non-null Param field has the requested Type, which also happens when
            // the matching Param field is still null.
            throw new Exception("ArticulatorSettings.ApplyOverrideParam error because this type is Unknown in the articulator Param.Type= " + param.Type);
        }

        /// <summary>
        /// Overrides the current Param.Value, Param.MinValue and Param.MaxValue (if specified as not NaN) of Param in the current ArticulatorSettings by the 
        /// Value, MinValue and MaxValue (if specified) in paramList
        /// using ArticulatorSettings.ApplyOverrideParam(Parameter param)
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns>The number of entries in the given Param List that overrode settings</returns>        
        public int ApplyOverrideParam(List<Parameter> paramList)
        {
            // A null or empty list counts as zero overrides without any field being examined.
            if (paramList == null || paramList.Count == 0)
                return 0;
            int nbOverrides = 0;
            foreach (var param in paramList)
            {
                // Entries are applied in list order, so a later entry with the same Type
                // overwrites what an earlier one set; an exception stops the loop but keeps the
                // overrides already made.
                if (ApplyOverrideParam(param))
                    nbOverrides++;
            }
            // Since the single-parameter overload either returns true or throws, a completed call
            // returns the list's full count.
            return nbOverrides;
        }
    }
}
