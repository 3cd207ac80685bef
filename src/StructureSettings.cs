/*
 * Holds the editable parameters of a structure: its shape and add/subtract mode, length and
 * thickness, four handle points, error state and two guide membership flags. The base class holds
 * the common fields, and text and mount-connector subclasses add their own. The base Clone builds
 * its copy through the virtual CreateInstanceForClone, so each subclass's Clone can cast that
 * result to its own type and then copy its extra fields. Flags such as IsWindowStructure,
 * IsSupportStructure and HasMeasures are worked out from the stored fields on every read. A
 * separate class gathers string constants used for guide file names and descriptions.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public class StructureSettings
    {
        // constants
        public const double StructureMinLength = 10;
        public const double StructureMaxLength = 70;
        public const double StructureMinThickness = 2;
        public const double StructureMaxThickness = 20;
        public const double StructureLengthDefault = 10;
        public const double StructureWindowThicknessDefault = 7;
        public const double StructureSupportThicknessDefault = 4;
        public const double StructureTextThicknessDefault = 1;
        /// <summary>
        /// Distance that handle points are set back from the structure's ends; UpdateMovingPoints
        /// in the structure class pulls each ray hit along the occlusal axis back by this amount.
        /// </summary>
        public const double HandleOffsetFromStructureSides = 2.5;

        #region Public Enums
        /// <summary>
        /// ObjectType and CompoundType together select the kind of structure;
        /// StructureCompoundIdentifier joins their names into one string.
        /// </summary>
        public enum ObjectType { None, Cube, Cylinder, Text, MountConnector }
        public enum CompoundType { None, Additive, Subtract }

        public enum ErrorStates
        {
            None,                               // no error in structure
            Colliding,                          // structure is colliding with object
            InvalidTextAttachment,              // attachment point invalid
            FailedMerge,                        // merging structure to surgical guide not successful
        }

        #endregion

        #region Private Settings / Members

        /// <summary>
        /// Nullable so an unset value can be told apart: IsAddedToSurgicalGuide reads null as true,
        /// while the fixation flag is a plain bool that starts false.
        /// </summary>
        private bool? _isAddedToSurgicalGuide;
        private bool _isAddedToFixationGuide;

        /// <summary>
        /// With these defaults a freshly built settings object is a subtractive cube, which
        /// IsWindowStructure reports as a window.
        /// </summary>
        private ObjectType _structureObjectType = ObjectType.Cube;
        private CompoundType _structureCompoundType = CompoundType.Subtract;

        /// <summary>
        /// moving point 01
        /// </summary>
        private Vec3 _movingPoint01 = Vec3.NaN;
        /// <summary>
        /// moving point 02
        /// </summary>
        private Vec3 _movingPoint02 = Vec3.NaN;
        /// <summary>
        /// static point 01
        /// </summary>
        private Vec3 _staticPoint01 = Vec3.NaN;
        /// <summary>
        /// static point 02
        /// </summary>
        private Vec3 _staticPoint02 = Vec3.NaN;

        /// <summary>
        /// ID of structure as in Viewer ObjectDict
        /// </summary>
        private int _structureID = -1;
        /// <summary>
        /// -1 marks length and thickness as unset; HasMeasures stays false until both are given
        /// values above zero.
        /// </summary>
        private double _length = -1;
        private double _thickness = -1;

        /// <summary>
        /// Starting at None makes a new settings object report IsValid as true.
        /// </summary>
        private ErrorStates _errorState = ErrorStates.None;

        #endregion

        #region Constructor

        public StructureSettings() { }

        #endregion


        #region Public Getters / Setters
        public ObjectType StructureObjectType
        {
            get
            {
                return _structureObjectType;
            }
            set
            {
                _structureObjectType = value;
            }
        }

        public CompoundType StructureCompoundType
        {
            get
            {
                return _structureCompoundType;
            }
            set
            {
                _structureCompoundType = value;
            }
        }

        public string StructureCompoundIdentifier
        {
            get
            {
                // Enum names are joined with no separator, e.g. Cube with Subtract gives
                // "CubeSubtract" and Text with Additive gives "TextAdditive".
                return StructureObjectType.ToString() + StructureCompoundType.ToString();
            }
        }

        public Vec3 MovingPoint01
        {
            get
            {
                return _movingPoint01;
            }
            set
            {
                _movingPoint01 = value;
            }
        }
        public Vec3 MovingPoint02
        {
            get
            {
                return _movingPoint02;
            }
            set
            {
                _movingPoint02 = value;
            }
        }
        public Vec3 StaticPoint01
        {
            get
            {
                return _staticPoint01;
            }
            set
            {
                _staticPoint01 = value;
            }
        }
        public Vec3 StaticPoint02
        {
            get
            {
                return _staticPoint02;
            }
            set
            {
                _staticPoint02 = value;
            }
        }

        public bool IsTextLabel
        {
            get
            {
                return StructureObjectType == ObjectType.Text;
            }
        }

        public bool IsAdditive
        {
            get
            {
                return StructureCompoundType == CompoundType.Additive;
            }
        }

        public bool IsValid
        {
            get
            {
                // True only while ErrorState is None; Colliding, InvalidTextAttachment or
                // FailedMerge each make it false.
                return ErrorState == ErrorStates.None;
            }
        }

        public int StructureID
        {
            get
            {
                return _structureID;
            }

            set
            {
                _structureID = value;
            }
        }

        public double Length
        {
            get
            {
                return _length;
            }

            set
            {
                _length = value;
            }
        }
        public double Thickness
        {
            get
            {
                return _thickness;
            }

            set
            {
                _thickness = value;
            }
        }
        public bool HasMeasures
        {
            get
            {
                // Both values must be strictly positive; a zero, a negative value or the -1
                // default in either one makes this false.
                return Length > 0 && Thickness > 0;
            }
        }
        public bool IsWindowStructure
        {
            get
            {
                // Window and support are decided only by compound type and the text check, so a
                // mount connector counts as a window when subtractive and as a support when
                // additive, and a text label is neither.
                return !IsAdditive && !IsTextLabel;
            }
        }
        public bool IsSupportStructure
        {
            get
            {
                return IsAdditive && !IsTextLabel;
            }
        }
        public bool IsAddedToSurgicalGuide
        {
            // Returns true while the flag has never been assigned; after any assignment the stored
            // value is used.
            get { return _isAddedToSurgicalGuide ?? true; }
            set { _isAddedToSurgicalGuide = value; }
        }
        public bool IsAddedToFixationGuide
        {
            get { return _isAddedToFixationGuide; }
            set { _isAddedToFixationGuide = value; }
        }

        /// <summary>
        /// Structure is only used for surgical guide (no fixation guide)
        /// </summary>
        public bool IsOnlyUsedForSurgicalGuide
        {
            // With the default flags (surgical unset, fixation false) this is true and
            // IsOnlyUsedForFixationGuide is false; when both flags are true, both properties are
            // false.
            get { return IsAddedToSurgicalGuide && !IsAddedToFixationGuide; }
        }
        public bool IsOnlyUsedForFixationGuide
        {
            get { return !IsAddedToSurgicalGuide && IsAddedToFixationGuide; }
        }

        public ErrorStates ErrorState
        {
            get
            {
                return _errorState;
            }

            set
            {
                _errorState = value;
            }
        }

        #endregion Getters / Setters

        #region Functions
        /// <summary>
        /// Copies every base field into an instance made by CreateInstanceForClone, so a subclass
        /// clone already has the right runtime type before its own fields are copied.
        /// </summary>
        public virtual StructureSettings Clone()
        {
            StructureSettings clone = CreateInstanceForClone();

            clone.StructureObjectType = StructureObjectType;
            clone.StructureCompoundType = StructureCompoundType;
            clone.Length = Length;
            clone.Thickness = Thickness;
            clone.StructureID = StructureID;

            clone.StaticPoint01   = StaticPoint01;
            clone.StaticPoint02   = StaticPoint02;
            clone.MovingPoint01   = MovingPoint01;
            clone.MovingPoint02   = MovingPoint02;

            clone.ErrorState = ErrorState;

            // The getter's value is copied, so an unset surgical flag becomes an explicit true in
            // the clone.
            clone.IsAddedToSurgicalGuide    = IsAddedToSurgicalGuide;
            clone.IsAddedToFixationGuide    = IsAddedToFixationGuide;

            return clone;
        }

        /// <summary>
        /// Subclasses must override this to return their own type; their Clone overrides cast the
        /// base result with as and would get null otherwise.
        /// </summary>
        protected virtual StructureSettings CreateInstanceForClone()
        {
            return new StructureSettings();
        }

        public bool IsConnector
        {
            get
            {
                return StructureObjectType == ObjectType.MountConnector;
            }
        }

        #endregion
    }

    [Serializable]
    public class TextStructureSettings : StructureSettings
    {
        #region Private Settings / Members

        /// <summary>
        /// Public fields rather than properties; Clone copies each one by name, so a new field must
        /// also be added there to be carried into clones.
        /// </summary>
        public String Text;
        public String FontName;
        public bool IsBold;
        public bool IsItalic;

        public ObjectPartInfo AnchorPoint;
        public Vec3 Alignment;
        public int AlignmentCharacter;

        public Vec3 TextDir;
        public Vec3 TextUp;

        #endregion

        #region Constructor

        public TextStructureSettings() { }

        #endregion

        #region Public Methods
        public override StructureSettings Clone()
        {
            // base.Clone creates the instance through the overridden CreateInstanceForClone, so
            // this cast yields a TextStructureSettings.
            TextStructureSettings clone = base.Clone() as TextStructureSettings;

            clone.Text = Text;
            clone.FontName = FontName;
            clone.IsBold = IsBold;
            clone.IsItalic = IsItalic;

            clone.AnchorPoint = AnchorPoint;
            clone.Alignment = Alignment;
            clone.AlignmentCharacter = AlignmentCharacter;

            clone.TextDir = TextDir;
            clone.TextUp = TextUp;

            return clone;
        }

        protected override StructureSettings CreateInstanceForClone()
        {
            return new TextStructureSettings();
        }

        #endregion
    }

    [Serializable]
    public class MountConnectorStructureSettings : StructureSettings
    {
        #region ConnectorThicknessAndContactSizeDefault
        /// <summary>
        /// Per-instance upper limit, unlike the constants below; it starts at 100 and is copied by
        /// Clone.
        /// </summary>
        public double ConnectorThicknessAndContactSizeMax = 100;

        public const double ConnectorMinimumThicknessDefault = 1.5;
        public const double ConnectorContactSizeDefault = 10;

        /// <summary>
        /// The minimum thickness and contact size valid for all connectors must be greater or equal
        /// this constant.
        /// </summary>
        public const double ConnectorThicknessAndContactSizeMinDefault = 0.5;
        public const double ConnectorThicknessAndContactSizeMaxDefault = 100;
        #endregion ConnectorThicknessAndContactSizeDefault

        #region additional Private Settings / Members

        /// <summary>
        /// True if the connector was activated by the drag&amp;drop/connectmode based 
        /// feature. It is false if the connector was activated by the checkbox feature.
        /// Long distance connectors are an exception. They are not "disguised" as mounts
        /// (by setting a prefix), but are rather used as usual, but with a big thicknes
        /// without "overshoot".
        /// </summary>
        public bool IsLongDistanceConnector;

        /// <summary>
        /// References to the two joined mounts; Clone assigns the same ToothPart objects, so a
        /// clone and its original select and deselect the same mounts.
        /// </summary>
        public ToothPart Mount01;
        public ToothPart Mount02;

        public Vec3 CenterMount01;
        public Vec3 CenterMount02;

        #endregion

        #region Constructor

        public MountConnectorStructureSettings() { }

        #endregion

        #region Public Methods
        public override StructureSettings Clone()
        {
            // The cast succeeds because CreateInstanceForClone is overridden below to build this
            // type.
            MountConnectorStructureSettings clone = base.Clone() as MountConnectorStructureSettings;

            clone.Mount01 = Mount01;
            clone.Mount02 = Mount02;
            clone.CenterMount01 = CenterMount01;
            clone.CenterMount02 = CenterMount02;
            clone.IsLongDistanceConnector = IsLongDistanceConnector;

            clone.ConnectorThicknessAndContactSizeMax = ConnectorThicknessAndContactSizeMax;

            return clone;
        }

        protected override StructureSettings CreateInstanceForClone()
        {
            return new MountConnectorStructureSettings();
        }

        public void DeselectConnectedMounts()
        {
            // Each mount is checked separately, so a connector with one or no mount attached can
            // still be deselected without error.
            if (Mount01 != null)
            {
                Mount01.IsSelected = false;
            }

            if (Mount02 != null)
            {
                Mount02.IsSelected = false;
            }
        }

        public void SelectConnectedMounts()
        {
            // Mirrors DeselectConnectedMounts, setting the selection flag on whichever mounts are
            // present.
            if (Mount01 != null)
            {
                Mount01.IsSelected = true;
            }

            if (Mount02 != null)
            {
                Mount02.IsSelected = true;
            }

        }

        public bool HasValidMounts()
        {
            // Both mounts must exist and each must contain at least one tooth; a single missing or
            // empty mount makes the connector invalid.
            return (Mount01 != null && Mount01.Teeth.Count > 0
                    && Mount02 != null && Mount02.Teeth.Count > 0);
        }

        #endregion
    }

    /// <summary>
    /// File name markers and descriptions for guide output; the merged surgical and fixation names
    /// share one value, so they cannot be told apart by that string alone.
    /// </summary>
    [Serializable]
    public class SurgicalGuideNaming
    {
        public const string SurgicalGuideReportFileDescription = "surgicalGuideReport";
        

        public const string SurgicalGuideFilenameMarkerDeprecated = "-SurgicalGuidePart";
        public const string SurgicalGuideFilenameMarker = "_surgicalguide";
        public const string FixationGuideFilenameMarker = "_fixationguide";
        public const string SurgicalGuideSceneFilename = "surgicalGuideScene";
        public const string MergedSurgicalGuideFilename = "merged";
        public const string MergedFixationGuideFilename = "merged";
        public const string SurgicalGuideOutputErrorLogFileMarker = "-outputError";
        public const string SurgicalGuideExtractedProsthesisBottomMeshDescription = "dualScanExtractedProsthesisBottom";
        public const string SurgicalGuideModifiedBaseMeshForBottomDesignFilenameMarker = "modifiedBaseMesh";
        
    }
   


}
