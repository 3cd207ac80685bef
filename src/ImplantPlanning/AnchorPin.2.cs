/*
 * Models a fixation pin in the implant planning scene as a tooth part. Its size, axis and
 * descriptive text come from the fixation config of its linked artificial tooth and from its
 * library part info. Many getters check their inputs and fall back to a translated 'not available'
 * string, NaN or Color.Empty instead of failing. AxisUp and Model read parts of the config without
 * checks, so those parts must be set before they are read. AxisUp and LengthCalculated together
 * give the top and apical center points. Pin labels are given out on first read across all
 * fixation parts of the jaw, and both constructors install the anchor-pin default rule set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DentalBaseDotNet;
using System.Drawing;
using EvreNor.LibraryPartInfoNS;
using DentalConfig;

namespace EvreNor.ImplantPlanning {
    [Serializable]
    public class AnchorPin : ImplantPlanningToothPart {

        #region Private Fields

        /// <summary>
        /// Only stored here and handed out through
        /// CollisionHullObject_InternalForCollisionDetection; nothing in this class reads it.
        /// </summary>
        private ViewerObject _collisionHullObject_internalForCollisionDetection;

        /// <summary>
        /// Safety-distance part that goes with this pin, set and read through SafetyDistanceObject.
        /// </summary>
        private AnchorPinSafetyDistanceObject _safetyDistanceToothPart;

        private Color _materialColor;
        private Color _shinyColor;
        private Matrix4 _transMat;
        /// <summary>
        /// Starts as Vec3.NaN, so a read taken before any assignment gives NaN components rather
        /// than a real point.
        /// </summary>
        private Vec3 _anchorPinClickPoint = Vec3.NaN;
        /// <summary>
        /// Pin label. It stays null until PinIndex assigns one on first read, and the getter gives
        /// it a leading '#' if it has none.
        /// </summary>
        private string _PinIndex;

        #endregion

        #region Public Fields

        /// <summary>
        /// Tooth whose ImplantConfigs and ImplantConfigSetup supply this pin's length, diameters,
        /// display texts and reference colour. Many getters return a fallback while it is null.
        /// </summary>
        public Tooth ArtificialTooth;
        public bool IsCurrentlySelected;

        #endregion

        #region Public Getter

        public Color dullMaterialColor { get { return _materialColor; } set { _materialColor = value; } }
        public Color shinyMaterialColor { get { return _shinyColor; } set { _shinyColor = value; } }
        public Vec3 AnchorPinClickPoint { get => _anchorPinClickPoint; set => _anchorPinClickPoint = value; }
        public Matrix4 TransMat { get => _transMat; set => _transMat = value; }


        /// <summary>
        /// Null when no tooth or no configs are attached. The display getters test this first and
        /// then read ArtificialTooth.ImplantConfigs.FixationConfig directly, which is the same
        /// object.
        /// </summary>
        public ImplantConfig FixationConfig {
            get {
                if (ArtificialTooth == null || ArtificialTooth.ImplantConfigs == null) {
                    return null;
                }
                return ArtificialTooth.ImplantConfigs.FixationConfig;
            }
        }

        public ViewerObject CollisionHullObject_InternalForCollisionDetection { get => _collisionHullObject_internalForCollisionDetection; set => _collisionHullObject_internalForCollisionDetection = value; }
        public AnchorPinSafetyDistanceObject SafetyDistanceObject { get => _safetyDistanceToothPart; set => _safetyDistanceToothPart = value; }

        /// <summary>
        /// Walks ChildObjectsRecursive in order and returns the first descendant that is a
        /// ToothPart of the requested type, or null if none matches. Unlike Support, it also finds
        /// parts below the direct children.
        /// </summary>
        public ToothPart GetAssociatedPartOfType(ToothPartType partType) {
            foreach (ViewerObject vo in this.ChildObjectsRecursive) {
                var tp = vo as ToothPart;
                if (tp != null && tp.PartType == partType) {
                    return tp;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the direct ChildObjects for the first FixationSupport part. A support
        /// nested deeper is missed here, though GetAssociatedPartOfType would find it.
        /// </summary>
        public ToothPart Support {
            get {
                foreach (ViewerObject vo in this.ChildObjects) {
                    var tp = vo as ToothPart;
                    if (tp != null && tp.PartType == ToothPartType.FixationSupport) {
                        return tp;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// On first read, when no label is set and the jaw has fixation parts, picks the smallest
        /// number from 1 upward that no labelled pin's label contains, and stores it as '#n'. For
        /// example, with pins labelled '#1' and '#2', it tries 1 and 2, finds both taken, and
        /// assigns '#3'. The test is a substring match, so a label '#12' counts as using both 1 and
        /// 2.
        /// </summary>
        public string PinIndex {
            get {
                if (_PinIndex == null && (this.Jaw != null && this.Jaw.AllPartsOfType(ToothPartType.Fixation).Any())) {
                    List<AnchorPin> allPins = this.Jaw.AllPartsOfType(ToothPartType.Fixation).ConvertAll(pin => pin as AnchorPin);
                    int pinIndexToSet = 1;

                    // Pins still unlabelled, including this one, are skipped. Reading pin.PinIndex
                    // here can also add the '#' prefix to that other pin's stored label.
                    while (allPins.Any(pin => pin._PinIndex != null && pin.PinIndex.Contains(pinIndexToSet.ToString()))) {
                        pinIndexToSet++;
                    }

                    _PinIndex = "#" + pinIndexToSet;
                }
                // A value given through the setter, such as '4', becomes '#4' on the next read. A
                // value that already contains '#' anywhere is left as it is.
                if (_PinIndex != null && !_PinIndex.Contains("#")) 
                    _PinIndex = "#" + _PinIndex;
                return _PinIndex;
            }
            set {
                _PinIndex = value;
            }
        }

        /// <summary>
        /// Color.Empty means no reference colour; this getter does not null-check
        /// AnchorPinSet.
        /// </summary>
        public Color ManufacturerColor {
            // Returns the anchor-pin set's SelectedReferenceColor when it is not empty, and
            // Color.Empty otherwise. The config is reached through an as-cast, so a config of
            // another type also gives Color.Empty.
            get {
                if (ArtificialTooth == null || ArtificialTooth.ImplantConfigSetup == null) {
                    return Color.Empty;
                }
                var config = ArtificialTooth.ImplantConfigSetup.AnchorPinSet.ImplantConfig as ImplantConfig;
                if (config != null && config.SelectedReferenceColor != Color.Empty) {
                    return config.SelectedReferenceColor;
                } else {
                    return Color.Empty;
                }
            }

        }

        public bool IsOutputDataGeneratedForMe { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AnchorPin(Scene scene) : base(ToothPartType.Fixation, scene) {
            // Each new pin starts with the anchor-pin default rule set from the property
            // administrator.
            this.IndividualImplantPlanningToothPartRules = PropertyRules.AnchorPinPropertyAdministrator.GetAnchorPinDefaultRuleSet();
        }

        /// <summary>
        /// Chains to the scene constructor first, then copies the mesh, file name, axes, display
        /// flags and world matrix from the given part. LibraryPartInfo is cloned rather than
        /// shared, and a null one stays null.
        /// </summary>
        public AnchorPin(ToothPart toothPartToCopyInformationFrom, Scene scene) : this(scene) {
            this.CopyMeshFrom(toothPartToCopyInformationFrom);
            this.FileName = toothPartToCopyInformationFrom.FileName;
            this.AxisMesial = toothPartToCopyInformationFrom.AxisMesial;
            this.AxisOcclusal = toothPartToCopyInformationFrom.AxisOcclusal;
            this.IsMouseCollider = toothPartToCopyInformationFrom.IsMouseCollider;
            this.Opacity = toothPartToCopyInformationFrom.Opacity;
            this.MatrixToWorld = toothPartToCopyInformationFrom.MatrixToWorld;
            this.IsAddedToViewer = toothPartToCopyInformationFrom.IsAddedToViewer;
            this.Visible = toothPartToCopyInformationFrom.Visible;
            LibraryPartInfo = toothPartToCopyInformationFrom.LibraryPartInfo == null ? null : (LibraryPartInfo)toothPartToCopyInformationFrom.LibraryPartInfo.Clone();
            this.IndividualImplantPlanningToothPartRules = PropertyRules.AnchorPinPropertyAdministrator.GetAnchorPinDefaultRuleSet();
        }

        /// <summary>
        /// Assigns the administrator's shared Instance rather than building a new administrator for
        /// this pin.
        /// </summary>
        protected override void CreatePropertyAdministratorIfNotYetCreated() {
            _propertyAdmin = PropertyRules.AnchorPinPropertyAdministrator.Instance;
        }
        #endregion

        #region Public Functions for Getting Mesh Axes

        /// <summary>
        /// Returns the opposite vector from the occlusal axis of the fixation (pointing towards the gums).
        /// </summary>
        public Vec3 AxisUp {
            get {
                // Reads ArtificialTooth.ImplantConfigs without a null check, so the tooth and its
                // configs must be set first. It throws instead of returning an unusable axis when
                // the library axis is null, NaN, infinite or zero-length, because TopCenterPoint
                // and ApicalCenterPoint scale this vector.
                Vec3? axis = AxisOcclusalFromLibrary(ArtificialTooth.ImplantConfigs.FixationConfig, false);
                if (axis == null) {
                    throw new Exception("Calculated axis occlusal from library was null (" + NameShort + ")");
                }
                if (((Vec3)axis).isNaN_Or_Infinity || ((Vec3)axis).isZeroVector) {
                    throw new Exception("Calculated axis occlusal from library was NaN or zero vector (" + NameShort + ")");
                }
                return (Vec3)axis;
            }
        }

        /// <summary>
        /// Moves half the calculated length from the center along AxisUp. For example, center
        /// (0,0,0), AxisUp (0,0,1) and length 10 give (0,0,5). A NaN length gives a NaN point.
        /// </summary>
        public Vec3 TopCenterPoint {
            get {
                return GetCenter() + AxisUp * LengthCalculated * 0.5;
            }
        }

        /// <summary>
        /// Mirror of TopCenterPoint: the same example gives (0,0,-5), so the two points lie one
        /// implant length apart.
        /// </summary>
        public Vec3 ApicalCenterPoint {
            get {
                return GetCenter() - AxisUp * LengthCalculated * 0.5;
            }
        }
        #endregion

        #region "Information retrieval functions for UI"

        /// <summary>
        /// Returns the config's calculated implant length. With no config or no value, it throws
        /// while a debugger is attached and returns NaN otherwise, so callers outside the debugger
        /// must check for NaN.
        /// </summary>
        public double LengthCalculated {
            get {
                if (FixationConfig != null) {
                    if (FixationConfig.SelectedImplantLengthCalculated.HasValue) {
                        return (double)ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantLengthCalculated;
                    }
                }
                if (Debugger.IsAttached) {
                    throw new Exception("Calculated implant length has no value!");
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Returns the selected library entry's display text. With no config, or with empty text,
        /// it returns the translated 'not available' string. SelectedLibraryEntry itself is read
        /// without a null check, so it must be set whenever a config exists.
        /// </summary>
        public string Model {
            get {
                if (FixationConfig != null) {
                    if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedLibraryEntry.DisplayInformation)) {
                        return (ArtificialTooth.ImplantConfigs.FixationConfig.SelectedLibraryEntry.DisplayInformation);
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Same fallback pattern as Model, applied to the selected type, and it also falls back
        /// when SelectedType is null.
        /// </summary>
        public string SelectedTypeDisplayInformation {
            get {
                if (FixationConfig != null && FixationConfig.SelectedType != null) {
                    if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedType.DisplayInformation)) {
                        return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedType.DisplayInformation;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Subtype version of SelectedTypeDisplayInformation, with the same fallbacks for a null
        /// subtype and for empty text.
        /// </summary>
        public string SelectedSubtypeDisplayInformation {
            get {
                if (FixationConfig != null && FixationConfig.SelectedSubtype != null) {
                    if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedSubtype.DisplayInformation)) {
                        return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedSubtype.DisplayInformation;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Formats the official display length with UserInputFloat.ToString at the library length
        /// precision setting and appends ' mm'. Without a config or a value, it returns the
        /// translated 'not available' text.
        /// </summary>
        public string LengthOfficialForDisplay {
            get {
                if (FixationConfig != null) {
                    if (FixationConfig.SelectedImplantLengthOfficialForDisplay.HasValue) {
                        double value = (double)ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantLengthOfficialForDisplay;
                        return String.Format("{0}{1}", UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false), " mm");
                    }
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Same formatting as LengthOfficialForDisplay applied to the body diameter, and it uses
        /// the same length precision setting.
        /// </summary>
        public string DiameterBodyOfficialForDisplay {
            get {
                if (FixationConfig != null) {
                    if (FixationConfig.SelectedImplantBodyDiameterOfficialForDisplay.HasValue) {
                        double value = (double)ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantBodyDiameterOfficialForDisplay;
                        return String.Format("{0}{1}", UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false), " mm");
                    }
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Platform-diameter version of the body diameter string, with the same precision setting
        /// and the same fallback.
        /// </summary>
        public string DiameterPlatformOfficialForDisplay {
            get {
                if (FixationConfig != null) {
                    if (FixationConfig.SelectedImplantPlatformDiameterOfficialForDisplay.HasValue) {
                        double value = (double)ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantPlatformDiameterOfficialForDisplay;
                        return String.Format("{0}{1}", UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false), " mm");
                    }
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// The anchor-pin config set from the tooth's setup, or null when there is no tooth or
        /// setup. ManufacturerColor reads this same set.
        /// </summary>
        public ImplantLibraryUtility.ImplantConfigSet ImplantConfigSetForThisPart {
            get {
                if (ArtificialTooth == null || ArtificialTooth.ImplantConfigSetup == null) {
                    return null;
                }
                return ArtificialTooth.ImplantConfigSetup.AnchorPinSet;
            }
        }

        #endregion

        #region Library

        /// <summary>
        /// Takes the first library part entry, indexed by the current LanguageId, and returns its
        /// manufacturer. It returns the translated 'not available' text when there are no parts or
        /// the field is empty. URL, PartNumber, PartName and PartComment follow the same pattern.
        /// </summary>
        public string Manufacturer {
            get {
                if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any()) {
                    PartInfo Info = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
                    if (!string.IsNullOrEmpty(Info.Manufacturer)) {
                        return Info.Manufacturer;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Same lookup as Manufacturer, returning the entry's Url.
        /// </summary>
        public string URL {
            get {
                if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any()) {
                    PartInfo Info = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
                    if (!string.IsNullOrEmpty(Info.Url)) {
                        return Info.Url;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Same lookup as Manufacturer, returning the entry's PartNumber.
        /// </summary>
        public string PartNumber {
            get {
                if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any()) {
                    PartInfo Info = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
                    if (!string.IsNullOrEmpty(Info.PartNumber)) {
                        return Info.PartNumber;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        public string PartName {
            get {
                if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any()) {
                    PartInfo Info = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
                    if (!string.IsNullOrEmpty(Info.PartName)) {
                        return Info.PartName;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        /// <summary>
        /// Same lookup as Manufacturer, returning the entry's PartComment, with the shared fallback
        /// text when it is empty.
        /// </summary>
        public string PartComment {
            get {
                if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any()) {
                    PartInfo Info = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
                    if (!string.IsNullOrEmpty(Info.PartComment)) {
                        return Info.PartComment;
                    }
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

        #endregion
    }


}
