/*
 * Holds the geometry, adjustable motion parameters and display options of a dental articulator as
 * public fields, and is serialized to XML. A static constructor scans the class by reflection once
 * and pairs each field of type Parameter (named with a trailing "Param") with its plain double
 * value field and its Collapse flag; Left and Right share one flag. The ConstructionParam lookups
 * and UpdateValueFieldsFromParams use that table. setFrom and the copy constructor copy another
 * instance, deep-copying Parameter objects and override lists. The ApplyOverrideParam overloads
 * patch existing Parameter objects in place, matched by their Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using welnodor;
using DentalBaseDotNet;
using ProjectFileXML;
using DentalConfig;

namespace EvreNor
{
    /// <summary>
    /// Reflection relies on a naming rule: a Parameter field XParam is paired with a double field X
    /// and a bool field CollapseX, where X has any trailing Left or Right removed before the
    /// Collapse prefix is applied. Renaming any of these fields silently changes that pairing.
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ArticulatorSettings
    {
        /// <summary>
        /// The default constructor sets every distance and angle to zero and every Collapse flag to
        /// true. It leaves every Parameter field null, so lookups that read a Parameter's Value
        /// need those fields assigned first, for example by XML deserialization.
        /// </summary>
        public ArticulatorSettings()
        {
            AnteriorPosteriorDistance = 0;
            IntercondylarDistance = 0;
            HeightUpperArticulatorPart = 0;
            HeightFrontPlate = 0;
            HeightIncisalNeedle = 0;
            ArticulatorPosition = new Vec3(0,0,0);
            FrontplateAdjustablePivotPoint = new Vec3(0,0,0);
            FrontplateAdjustablePivotPointOffsetLeft = new Vec3(0, 0, 0);
            FrontplateAdjustablePivotPointOffsetRight = new Vec3(0, 0, 0);
            ArticulationPlaneLegRight = new Vec3(0, 0, 0);
            ArticulationPlaneLegLeft = new Vec3(0, 0, 0);
            ArticulationPlaneIncisalNeedle = new Vec3(0, 0, 0);
            ArticulationPlaneIncisalNeedleMarkerLengthY = 0;
            ArticulatorOnlyShowDecorationMeshes = false;
            RotationAngleFor2DImageBasedRegistration = 0;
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
            // With all Collapse flags true, UpdateValueFieldsFromParams writes 0 into each value
            // field that has a Collapse partner, whatever its Parameter holds.
            CollapseBennettAngle = true;
            CollapseHeightIncisalNeedleOffset = true;
            CollapseTiltCondylarGuide = true;
            CollapseRotationAxis = true;
            CollapseRotationFrontplateY = true;
            CollapseRotationFrontplateZ = true;
            CollapseTiltFrontplate = true;
            CollapseImmediateSideshift = true;
            CollapseBennettInsert = true;
            CollapseCondylarInsert = true;
            IncisalNeedleRotation = false;
            // NaN rather than 0 marks the factor as not configured, since 0 would be a real
            // factor.
            IncisalNeedleRotationFactorUnitToDegree = double.NaN;
            IncisalNeedleScaleUnit = "mm";
            FrontplateAdjustable = false;
            FrontplateAdjustableLeftRightFrontSeparately = false;
            FrontplateAdjustableAngleLeft = 0;
            FrontplateAdjustableAngleRight = 0;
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

            // Only the incisal needle and front plate meshes get defaults, each named by its file.
            // Other parts of ArticulatorParts and ArticulatorDecorations stay unset here.
            ArticulatorMainParts = new ArticulatorParts();
            ArticulatorMainParts.Incisalneedle = new ArticulatorDecorationMesh();
            ArticulatorMainParts.Incisalneedle.Filename = "needle.stl";
            
            ArticulatorMainParts.Frontplate = new ArticulatorDecorationMesh();
            ArticulatorMainParts.Frontplate.Filename = "table_scan.stl";

            ExecuteRetrusionWithZeroBennettAngle = true;

            FrontPlateMountedOnArticulatorUpperPart = false;
        }

        /// <summary>
        /// The table is shared by all instances and built once in the static constructor. It is
        /// private, so type.GetFields() in InitFieldInfoMembers does not return it and does not
        /// treat it as a parameter.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private static List<FieldInfos> _ParameterFields;

        public double AnteriorPosteriorDistance;
        public double IntercondylarDistance;
        public double HeightUpperArticulatorPart;
        /// <summary>
        /// A value field whose name equals a Parameter field's name without "Param" is overwritten
        /// by UpdateValueFieldsFromParams. For example, BennettAngleLeft takes its value from
        /// BennettAngleLeftParam.
        /// </summary>
        public double BennettAngleLeft;
        public double BennettAngleRight;
        public double HeightIncisalNeedle;
        public double HeightIncisalNeedleOffset;
        public double TiltCondylarGuideRight;
        public double TiltCondylarGuideLeft;
        public double RotationAxisRight;
        public double RotationAxisLeft;
        public double HeightFrontPlate;
        public double RotationFrontplateYRight;
        public double RotationFrontplateYLeft;
        public double RotationFrontplateZ;
        public double TiltFrontplate;
        public double ImmediateSideshiftRight;
        public double ImmediateSideshiftLeft;
        public double Retrusion;
        public Vec3 ArticulatorPosition;
        /// <summary>
        /// These pivot points get their default only from the field initializer, because the
        /// default constructor does not assign them.
        /// </summary>
        public Vec3 ImmediateSideShiftRightPivotPoint = Vec3.Zero;
        public Vec3 ImmediateSideShiftLeftPivotPoint = Vec3.Zero;

        public bool ImmediateSideShiftRotates;
        public bool ImmediateSideshiftAlsoShiftsBennetInsert;

        public Vec3 FrontplateAdjustablePivotPoint;
        public Vec3 FrontplateAdjustablePivotPointOffsetLeft;
        public Vec3 FrontplateAdjustablePivotPointOffsetRight;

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
        public bool FrontplateAdjustableLeftRightFrontSeparately;
        public double FrontplateAdjustableAngleLeft;
        public double FrontplateAdjustableAngleRight;

        //old single values for adjustable constructions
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

        //new values for node adjustable constructions
        public Parameter ProtrusionParam;
        /// <summary>
        /// RetrusionParam pairs with the Retrusion value field but has no CollapseRetrusion flag.
        /// UpdateValueFieldsFromParams therefore always copies its Value and never writes zero.
        /// </summary>
        public Parameter RetrusionParam; // from MOTION register
        /// <summary>
        /// For ProtrusionParam and the two laterotrusion params, no value or Collapse field matches
        /// by name. Their table entries hold nulls for both, so UpdateValueFieldsFromParams skips
        /// them and IsCollapsedParameter returns false.
        /// </summary>
        public Parameter LaterotrusionRightParam;
        public Parameter LaterotrusionLeftParam;

        public double RotationPointShift;

        public bool ShowArticulatorMeshes;
        public bool ArticulatorOnlyShowDecorationMeshes;

        public string CurrentBennettInsertColorLeft;
        public string CurrentBennettInsertColorRight;
        public string CurrentCondylarInsertColorLeft;
        public string CurrentCondylarInsertColorRight;

        //replacing the whole "custom coded" SVGs with something more easily adaptable:
        public ArticulatorDecorations ArticulatorDecorations;

        public ArticulatorParts ArticulatorMainParts;
        

        /// <summary>
        /// These start as Vec3.NaN from their initializers. The constructor does not touch them,
        /// and setFrom copies them unchanged.
        /// </summary>
        public Vec3 CondylarGuideCenterLeft = Vec3.NaN;
        public Vec3 CondylarGuideCenterRight = Vec3.NaN;

        public bool ShowProtrusion = true;
        public bool ShowRetrusion = true;
        public bool ShowLaterotrusionLeft = true;
        public bool ShowLaterotrusionRight = true;

        /// <summary>
        /// The Use flags get true only from their initializers. The Show flags are also reset to
        /// true in the constructor.
        /// </summary>
        public bool UseProtrusion = true;
        public bool UseRetrusion = true;
        public bool UseLaterotrusionLeft = true;
        public bool UseLaterotrusionRight = true;

        public bool ExecuteRetrusionWithZeroBennettAngle = true;

        // this field is important to remember the z-translation we always add for registering a registration file for an welnodor articulator
        // where the centers of the registration (PBGL, IBGL, SBGL) are assumed to be -14.13 below the articulator base frame (placed at the center of the detent of the semi-adjustable articulator)
        public Matrix4? MovementregisterToArticulatorTransformation;

        /// <summary>
        /// This is nullable, so "not set" differs from false. In setFrom, an application setting of
        /// true takes precedence over the source value.
        /// </summary>
        public bool? MoveLowerJawByDefault;
        public bool AllowSwitchBetweenLowerAndUpperJawMovementByDefault = true;

        public bool FrontPlateMountedOnArticulatorUpperPart;
        /// <summary>
        /// XmlArrayItem makes each list entry serialize as an element named Param instead of the
        /// default element name.
        /// </summary>
        [XmlArrayItem("Param")]
        public OverrideParamList FullDentureParamOverride = new OverrideParamList();
        [XmlArrayItem("Param")]
        public OverrideParamList FullDentureSingleArchParamOverride = new OverrideParamList();

        /// <summary>
        /// These are the texture and material options for drawing the articulation plane. setFrom
        /// copies the reference to this object, so source and copy share one instance.
        /// </summary>
        [Serializable]
        [GenerateXmlSerializerInclude]
        public class ArticulationPlaneVisualizationSettings
        {
            public string TextureFileName;
            public ColorDefinition Material;
            public bool? StippleTransparency;
        }

        public ArticulationPlaneVisualizationSettings ArticulationPlaneVisualization;

        public Vec3 ArticulationPlaneLegRight;
        public Vec3 ArticulationPlaneLegLeft;
        public Vec3 ArticulationPlaneIncisalNeedle;
        public double ArticulationPlaneIncisalNeedleMarkerLengthY;

        public double RotationAngleFor2DImageBasedRegistration;

        /// <summary>
        /// This is one row of the reflection table. Parameter is always set. Value and
        /// CollapseParameter are null when no field of the derived name exists.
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
        /// The static constructor runs before any instance or lookup is used, so _ParameterFields
        /// is always built when the methods below read it.
        /// </summary>
        static ArticulatorSettings()
        {
            InitFieldInfoMembers();
        }
        /// <summary>
        /// The table is built from the public fields of type Parameter. For each, the value field
        /// name is found by cutting at the last "Param", and the Collapse name by prefixing
        /// "Collapse" and dropping a trailing Left or Right.
        /// </summary>
        private static void InitFieldInfoMembers()
        {
            var type = typeof (ArticulatorSettings);

            _ParameterFields = new List<FieldInfos>();

            // Type.GetFields() with no flags returns public fields only. A Parameter field made
            // private would drop out of the table.
            foreach (var field in type.GetFields())
            {
                if (field.FieldType != typeof (Parameter))
                    continue;

                var name = field.Name;
                FieldInfo valueField = null;
                FieldInfo collapseField = null;

                // For example, "TiltCondylarGuideLeftParam" is cut at its last "Param" to give
                // "TiltCondylarGuideLeft". GetField returns that double field, or null when none
                // has the name.
                string fieldName = name.Substring(0, name.LastIndexOf("Param", StringComparison.Ordinal));
                valueField = type.GetField(fieldName);

                var collapseFieldName = "Collapse" + fieldName;
                // For example, "CollapseTiltCondylarGuideLeft" becomes
                // "CollapseTiltCondylarGuide", so the left and right parameters share one flag.
                // "CollapseHeightIncisalNeedleOffset" ends in neither and stays as it is.
                if (collapseFieldName.EndsWith("Left"))
                {
                    collapseFieldName = collapseFieldName.Substring(0,
                        collapseFieldName.LastIndexOf("Left", StringComparison.Ordinal));
                }
                if (collapseFieldName.EndsWith("Right"))
                {
                    collapseFieldName = collapseFieldName.Substring(0,
                        collapseFieldName.LastIndexOf("Right", StringComparison.Ordinal));
                }
                // GetField returns null for names such as "CollapseRetrusion". The entry still
                // gets added, and later code checks for the null.
                collapseField = type.GetField(collapseFieldName);

                _ParameterFields.Add(new FieldInfos(field, valueField, collapseField));
            }
        }

        /// <summary>
        /// This is a list of Parameter overrides kept for full-denture cases. It derives from
        /// List&lt;Parameter&gt;, so it can be passed directly to
        /// ApplyOverrideParam(List&lt;Parameter&gt;).
        /// </summary>
        [Serializable]
        [GenerateXmlSerializerInclude]
        [XmlRoot("OverrideParamList")]
        public class OverrideParamList : List<Parameter>
        {
            /// <summary>
            /// Each element is copied through Parameter.DeepCopy, so editing the copy's entries
            /// leaves the source list unchanged.
            /// </summary>
            public OverrideParamList DeepCopy()
            {
                OverrideParamList res = new OverrideParamList();
                foreach (var param in this)
                    res.Add(param.DeepCopy());
                return res;
            }
        }
        
        /// <summary>
        /// The enum member's name plus "Param" gives the field to read. For example, a member named
        /// RotationAxisLeft reads RotationAxisLeftParam. If no field matches, FirstOrDefault yields
        /// null and the member access throws. A matching field that is still unset returns null.
        /// </summary>
        public Parameter GetParameterForConstructionParam(ConstructionParam cp)
        {
            return
                _ParameterFields.FirstOrDefault(
                    fis => fis.Parameter.Name == System.Enum.GetName(typeof (ConstructionParam), cp) + "Param").
                    Parameter.GetValue(this) as Parameter;
        }
        /// <summary>
        /// This uses the same name mapping as GetParameterForConstructionParam and replaces the
        /// field's Parameter reference instead of changing its Value. An enum name with no matching
        /// field throws on the null lookup result.
        /// </summary>
        public void SetParameterForConstructionParam(ConstructionParam cp, Parameter param)
        {
             _ParameterFields.FirstOrDefault(fis => fis.Parameter.Name == System.Enum.GetName(typeof(ConstructionParam), cp) + "Param").Parameter.SetValue(this, param);
        }
        /// <summary>
        /// This reports whether the shared Collapse flag for the parameter is set. Parameters
        /// without a Collapse field always report false.
        /// </summary>
        public bool IsCollapsedParameter(ConstructionParam cp)
        {
            var fieldInfos =
                _ParameterFields.FirstOrDefault(
                    fis => fis.Parameter.Name == System.Enum.GetName(typeof (ConstructionParam), cp) + "Param");

            // The cast assumes the Collapse field is a bool, which the naming rule gives for every
            // Collapse field declared here.
            return fieldInfos.CollapseParameter != null && (bool) fieldInfos.CollapseParameter.GetValue(this);
        }
        /// <summary>
        /// This copies each Parameter's Value into its paired double field, or writes zero when the
        /// paired Collapse flag is set. Call it after Parameters or Collapse flags change, so code
        /// reading the plain fields sees current values.
        /// </summary>
        public void UpdateValueFieldsFromParams()
        {
            foreach (var fieldInfos in _ParameterFields)
            {
                // Entries without a value field, such as ProtrusionParam, have nowhere to write
                // and are skipped.
                if(fieldInfos.Value == null)
                    continue;

                var param = fieldInfos.Parameter.GetValue(this) as Parameter;

                // For example, with CollapseBennettAngle true, both BennettAngleLeft and
                // BennettAngleRight become 0, even if their Parameters hold other values.
                if(fieldInfos.CollapseParameter != null && (bool)fieldInfos.CollapseParameter.GetValue(this))
                {                    
                    fieldInfos.Value.SetValue(this, 0f);
                }
                else
                {                    
                    // Here the Parameter field must be non-null, because its Value is read
                    // directly.
                    fieldInfos.Value.SetValue(this, param.Value);
                }
            }
        }

        /// <summary>
        /// This copies another instance's settings into this one. Parameter fields and override
        /// lists are deep-copied, keeping null as null, so later ApplyOverrideParam calls on the
        /// copy leave the source alone. The assignments only copy references for
        /// ArticulatorMainParts, ArticulatorDecorations and ArticulationPlaneVisualization, so
        /// those objects are shared.
        /// </summary>
        public void setFrom(ArticulatorSettings settings)
        {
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
            ArticulationPlaneVisualization = settings.ArticulationPlaneVisualization;
            RotationAngleFor2DImageBasedRegistration = settings.RotationAngleFor2DImageBasedRegistration;
            BennettAngleLeft = settings.BennettAngleLeft;
            BennettAngleRight = settings.BennettAngleRight;
            // The null-conditional DeepCopy keeps a missing Parameter missing instead of throwing.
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
            FrontplateAdjustableLeftRightFrontSeparately = settings.FrontplateAdjustableLeftRightFrontSeparately;
            FrontplateAdjustableAngleLeft = settings.FrontplateAdjustableAngleLeft;
            FrontplateAdjustableAngleRight = settings.FrontplateAdjustableAngleRight;
            RotationPointShift = settings.RotationPointShift;
            ShowArticulatorMeshes = settings.ShowArticulatorMeshes;
            ArticulatorOnlyShowDecorationMeshes = settings.ArticulatorOnlyShowDecorationMeshes;
            // This is a reference assignment, so changing a part's file name through the copy also
            // changes it in the source.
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
            FullDentureParamOverride = settings.FullDentureParamOverride?.DeepCopy();
            FullDentureSingleArchParamOverride = settings.FullDentureSingleArchParamOverride?.DeepCopy();
            // For example, if the application setting is true, the copy gets true. If the setting
            // is false or unset, the copy takes the source's value, which may be null.
            MoveLowerJawByDefault = Config.ApplicationSettings.ArticulatorSettingsMoveLowerJawByDefault.GetValueOrDefault()
                ? Config.ApplicationSettings.ArticulatorSettingsMoveLowerJawByDefault
                : settings.MoveLowerJawByDefault;
            AllowSwitchBetweenLowerAndUpperJawMovementByDefault = settings.AllowSwitchBetweenLowerAndUpperJawMovementByDefault;
            FrontPlateMountedOnArticulatorUpperPart = settings.FrontPlateMountedOnArticulatorUpperPart;
        }

        /// <summary>
        /// This constructor does not chain to the default constructor. Only field initializers run
        /// before setFrom overwrites the fields, and a null source throws inside setFrom.
        /// </summary>
        public ArticulatorSettings(ArticulatorSettings settings)
        {
            setFrom(settings);
        }

        /// <summary>
        /// The XML item is applied only when both its left and right entries are present. Otherwise
        /// this instance is left untouched.
        /// </summary>
        public void ApplyOverrideParam(ArticulatorSettingsXML.articulator item)
        {
            if (item != null)
            {
                if (item.left != null && item.right != null)
                    item.OverrideSettings(this);
            }
        }

        /// <summary>
        /// This patches the existing Parameter whose Type matches, changing only the MinValue,
        /// MaxValue and Value that are not NaN in the override. It returns true on a match and
        /// throws when nothing matches, so it never returns false.
        /// </summary>
        public bool ApplyOverrideParam(Parameter param)
        {
            // An override with an undefined type is rejected at once instead of being matched or
            // skipped.
            if (param.Type == ConstructionParam.UnknownParameter) // throw hard, otherwise it would disappear in the global params
                throw new Exception("ArticulatorSettings.ApplyOverrideParam error because Param.Type is not defined");
            

            // The scan uses public fields by name suffix. OverrideParamList fields end in
            // "Override" and are not visited, and a Parameter field that is still null is skipped.
            FieldInfo[] fields = GetType().GetFields();
            foreach (FieldInfo fieldInfo in fields)
            {
                if(fieldInfo.Name.EndsWith("Param"))
                {
                    Parameter p = fieldInfo.GetValue(this) as Parameter;
                    // The first field in reflection order whose Parameter has the same Type wins.
                    // The Parameter object is changed in place, not replaced.
                    if (p != null && p.Type == param.Type)
                    {
                        // NaN means "leave as is". For example, an override with MinValue NaN,
                        // MaxValue 20 and Value NaN changes only MaxValue to 20.
                        if (!double.IsNaN(param.MinValue))
                            p.MinValue = param.MinValue;
                        if (!double.IsNaN(param.MaxValue))
                            p.MaxValue = param.MaxValue;
                        if (!double.IsNaN(param.Value))
                            p.Value = param.Value;

                        return true;
                    }
                }
            }

            // unknown param type
            throw new Exception("ArticulatorSettings.ApplyOverrideParam error because this type is Unknown in the articulator Param.Type= " + param.Type);
        }
        /// <summary>
        /// This applies each override in order and counts the matches. A null or empty list returns
        /// 0. Because the single-parameter overload throws rather than returning false, any
        /// exception stops the loop part way, and the overrides applied before it stay in effect.
        /// </summary>
        public int ApplyOverrideParam(List<Parameter> paramList)
        {
            if (paramList == null || paramList.Count == 0)
                return 0;

            int count = 0;
            foreach (Parameter param in paramList)
            {
                // For a list that completes without an exception, count ends equal to the list's
                // length.
                if (ApplyOverrideParam(param))
                    count++;
            }

            return count;
        }
    }
}
