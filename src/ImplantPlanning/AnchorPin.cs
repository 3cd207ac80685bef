/*
 * Models a fixation pin as a tooth part in implant planning. It holds display colors, a click
 * point, a transform and optional collision-hull and safety-distance viewer objects, and reads its
 * geometry and display text through ArtificialTooth's fixation implant configuration. AxisUp,
 * LengthCalculated and GetCenter together give the pin's top and apical center points. PinIndex
 * numbers the pin lazily among the jaw's Fixation parts by taking the lowest free number. The
 * information properties turn library entries and LibraryPartInfo into display strings, with a
 * translated 'not available' text when a value is missing.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Helpers;
using DentalConfig.InfrastructureNS;
using EvreNor.ImplantPlanning.Interfaces;
using EvreNor.ImplantPlanning.PropertyRules;
using System.Diagnostics.CodeAnalysis;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.ImplantPlanning;

/// <summary>
/// No field below is marked NonSerialized, so each one takes part in field-based serialization.
/// </summary>
[Serializable]
public class AnchorPin : ImplantPlanningToothPart
{
    /// <summary>
    /// Exposed through CollisionHullObject_InternalForCollisionDetection and stays null until a
    /// caller assigns one.
    /// </summary>
    private ViewerObject? _collisionHullObject_internalForCollisionDetection;

    /// <summary>
    /// Starts as Vec3.NaN rather than a zero vector, so an unset click point can be told apart from
    /// a click at the origin.
    /// </summary>
    private Vec3 _anchorPinClickPoint = Vec3.NaN;
    private AnchorPinSafetyDistanceObject? _safetyDistanceToothPart;
    private System.Drawing.Color _materialColor;
    private System.Drawing.Color _shinyColor;
    private Matrix4 _transMat;

    public System.Drawing.Color dullMaterialColor
    {
        get => _materialColor;
        set => _materialColor = value;
    }
    public System.Drawing.Color shinyMaterialColor
    {
        get => _shinyColor;
        set => _shinyColor = value;
    }

    public Vec3 AnchorPinClickPoint
    {
        get => _anchorPinClickPoint;
        set => _anchorPinClickPoint = value;
    }

    public Matrix4 TransMat
    {
        get { return _transMat; }
        set { _transMat = value; }
    }

    /// <summary>
    /// FixationConfig, ManufacturerColor and ImplantConfigSetForThisPart return null or Color.Empty
    /// when this is null.
    /// </summary>
    public Tooth? ArtificialTooth;

    /// <summary>
    /// Null-safe path to the fixation config; the getters below test this first and then read the
    /// same config through the full ArtificialTooth path.
    /// </summary>
    public ImplantConfig? FixationConfig
    {
        get
        {
            if (ArtificialTooth == null || ArtificialTooth.ImplantConfigs == null)
                return null;
            return ArtificialTooth.ImplantConfigs.FixationConfig;
        }
    }

    public ViewerObject? CollisionHullObject_InternalForCollisionDetection
    {
        get => _collisionHullObject_internalForCollisionDetection;
        set => _collisionHullObject_internalForCollisionDetection = value;
    }

    public AnchorPinSafetyDistanceObject? SafetyDistanceObject
    {
        get => _safetyDistanceToothPart;
        set => _safetyDistanceToothPart = value;
    }

    public bool IsCurrentlySelected;
    /// <summary>
    /// Searches all descendants, while Support checks only direct children; both return the first
    /// part of the type or null.
    /// </summary>
    public ToothPart? GetAssociatedPartOfType(ToothPartType partType) => ChildObjectsRecursive.OfType<ToothPart>().FirstOrDefault(part => part.PartType == partType);
    public ToothPart? Support => ChildObjects.OfType<ToothPart>().FirstOrDefault(part => part.PartType == ToothPartType.FixationSupport);
    /// <summary>
    /// Null until PinIndex assigns a number or a caller sets it; a value set from outside may lack
    /// the leading '#'.
    /// </summary>
    private string? _PinIndex;
    // ReSharper disable once PossibleNullReferenceException
    public string PinIndex
    {
        get
        {
            // The number is chosen on the first read and stored, so later reads return it
            // unchanged even if other pins change.
            if (_PinIndex == null)
            {
                if (Jaw != null && Jaw.AllPartsOfType(ToothPartType.Fixation).Any())
                {
                    // Includes this pin itself, but because its _PinIndex is still null it does
                    // not block any number.
                    List<AnchorPin?> allPins = Jaw.AllPartsOfType(ToothPartType.Fixation).ConvertAll(pin => pin as AnchorPin);
                    int pinIndex = 1;
                    // Tries 1, 2, 3 and so on and stops at the first number no labelled pin holds;
                    // TrimStart lets '#2' and '2' both parse. Example: pins labelled #1, #2 and #4
                    // give 3. Pins with no stored label are skipped.
                    while (allPins.Any(pin => pin!._PinIndex != null && int.TryParse(pin.PinIndex.TrimStart('#'), out var pinInt) && pinInt == pinIndex))
                        pinIndex++;
                    
                    _PinIndex = "#" + pinIndex;
                }
            }

            // With no jaw or no pins in it, no other pin holds a number, so #1 is given without storing it.
            if (_PinIndex == null)
                return "#1";

            // Adds the prefix only when the label has no '#' at all, so a value '5' set through
            // the setter is stored and returned as '#5'.
            if (!_PinIndex!.Contains("#"))
                _PinIndex = "#" + _PinIndex;
            
            return _PinIndex;
        }

        set => _PinIndex = value;
    }
    public string PinIndexWithArrow
    {
        // A null IsUpper counts as upper, so '#2' reads '#2↑'; false gives '#2↓'.
        get => PinIndex + ((IsUpper ?? true) ? "↑" : "↓");
    }

    public bool IsOutputDataGeneratedForMe { get; set; }

    public Vec3 AxisUp
    {
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        get
        {
            Vec3? returnValue = AxisOcclusalFromLibrary(ArtificialTooth.ImplantConfigs.FixationConfig, false);
            // Throws instead of returning a null, NaN, infinite or zero direction, so
            // TopCenterPoint and ApicalCenterPoint throw in those cases too.
            if (returnValue == null)
                throw new Exception($"Calculated axis occlusal from library was null ({NameShort})");
            
            if (returnValue.Value.isNaN_Or_Infinity || returnValue.Value.isZeroVector)
                throw new Exception($"Calculated axis occlusal from library was NaN or zero vector ({NameShort})");

            return returnValue.Value;
        }
    }

    /// <summary>
    /// The pin is centred on GetCenter along AxisUp. With a length of 10 and a unit-length axis,
    /// the top lies 5 units along AxisUp and the apical point, on the next line, lies 5 units
    /// against it. AxisUp is used as returned, so the offset scales with its length.
    /// </summary>
    public Vec3 TopCenterPoint => GetCenter() + AxisUp * LengthCalculated * 0.5;
    public Vec3 ApicalCenterPoint => GetCenter() - AxisUp * LengthCalculated * 0.5;

    public double LengthCalculated
    {
        get
        {
            // Returns the selected calculated implant length when it is set. Otherwise it throws
            // while a debugger is attached and returns NaN in other runs, which makes both center
            // points NaN.
            if (FixationConfig != null)
                if (FixationConfig.SelectedImplantLengthCalculated.HasValue)
                    return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantLengthCalculated.Value;

            if (System.Diagnostics.Debugger.IsAttached)
                throw new Exception("Calculated implant length has no value!");

            return double.NaN;
        }
    }

    public System.Drawing.Color ManufacturerColor
    {
        get
        {
            if (ArtificialTooth == null)
                return System.Drawing.Color.Empty;

            // Reads the anchor-pin set in ImplantConfigSetup, not ImplantConfigs.FixationConfig as
            // the other getters do; Color.Empty is the result of every fallback.
            ImplantConfig? config = ArtificialTooth.ImplantConfigSetup?.AnchorPinSet.ImplantConfig;
            if (config != null && config.SelectedReferenceColor != System.Drawing.Color.Empty)
                return config.SelectedReferenceColor;

            return System.Drawing.Color.Empty;
        }
    }


    /// <summary>
    /// Each new pin starts with the default anchor-pin rule set.
    /// </summary>
    public AnchorPin(Scene scene)
        : base(ToothPartType.Fixation, scene)
    {
        IndividualImplantPlanningToothPartRules = AnchorPinPropertyAdministrator.GetAnchorPinDefaultRuleSet();
    }

    /// <summary>
    /// Runs the scene constructor first, then copies the mesh, file name, axes, mouse-collider
    /// flag, opacity, world matrix and viewer state from the given part.
    /// </summary>
    public AnchorPin(ToothPart toothPartToCopyInformationFrom, Scene scene) : this(scene)
    {
        CopyMeshFrom(toothPartToCopyInformationFrom);

        this.FileName = toothPartToCopyInformationFrom.FileName;
        this.AxisMesial = toothPartToCopyInformationFrom.AxisMesial;
        this.AxisOcclusal = toothPartToCopyInformationFrom.AxisOcclusal;
        this.IsMouseCollider = toothPartToCopyInformationFrom.IsMouseCollider;
        this.Opacity = toothPartToCopyInformationFrom.Opacity;
        this.MatrixToWorld = toothPartToCopyInformationFrom.MatrixToWorld;
        this.IsAddedToViewer = toothPartToCopyInformationFrom.IsAddedToViewer;
        this.Visible = toothPartToCopyInformationFrom.Visible;

        // Takes LibraryPartInfo through its Clone method rather than sharing the reference; a null
        // source stays null.
        LibraryPartInfo = toothPartToCopyInformationFrom.LibraryPartInfo == null ? null : (LibraryPartInfo)toothPartToCopyInformationFrom.LibraryPartInfo.Clone();
        IndividualImplantPlanningToothPartRules = AnchorPinPropertyAdministrator.GetAnchorPinDefaultRuleSet();
    }

    protected override void CreatePropertyAdministratorIfNotYetCreated()
    {
        // Every pin shares AnchorPinPropertyAdministrator.Instance rather than getting its own
        // administrator.
        _propertyAdmin = AnchorPinPropertyAdministrator.Instance;
    }

    #region InformationButtonContent
    public string Model
    {
        get
        {
            // Gives the library entry's DisplayInformation, or the translated 'not available' text
            // when there is no fixation config or the text is null or empty.
            if (FixationConfig != null)
                if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedLibraryEntry.DisplayInformation))
                    return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedLibraryEntry.DisplayInformation;
                else
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            else
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    public string SelectedTypeDisplayInformation
    {
        get
        {
            // Same fallback as Model, with an added null check on SelectedType; the subtype getter
            // below does the same for SelectedSubtype.
            if (FixationConfig != null && FixationConfig.SelectedType != null)
                if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedType.DisplayInformation))
                    return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedType.DisplayInformation;
                else
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            else
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    public string SelectedSubtypeDisplayInformation
    {
        get
        {
            if (FixationConfig != null && FixationConfig.SelectedSubtype != null)
                if (!string.IsNullOrEmpty(ArtificialTooth.ImplantConfigs.FixationConfig.SelectedSubtype.DisplayInformation))
                    return ArtificialTooth.ImplantConfigs.FixationConfig.SelectedSubtype.DisplayInformation;
                else
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            else
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    public string LengthOfficialForDisplay
    {
        get
        {
            if (FixationConfig != null)
                if (FixationConfig.SelectedImplantLengthOfficialForDisplay.HasValue)
                {
                    double length = ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantLengthOfficialForDisplay.Value;
                    // Formats with the ImplantPlanningLibraryLengthDecimalPrecision setting and no
                    // thousands separator, then appends ' mm'.
                    return $"{UserInputFloat.ToString(length, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, addThousandsSeparatorIfPositiveAndGreaterThan4Digits: false)}{" mm"}";
                }
            return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    public string DiameterBodyOfficialForDisplay
    {
        get
        {
            if (FixationConfig != null)
                if (FixationConfig.SelectedImplantBodyDiameterOfficialForDisplay.HasValue)
                {
                    double diameter = ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantBodyDiameterOfficialForDisplay.Value;
                    // The body and platform diameters reuse the length precision setting and the
                    // same ' mm' suffix.
                    return $"{UserInputFloat.ToString(diameter, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, addThousandsSeparatorIfPositiveAndGreaterThan4Digits: false)}{" mm"}";
                }
            return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    public string DiameterPlatformOfficialForDisplay
    {
        get
        {
            if (FixationConfig != null)
                if (FixationConfig.SelectedImplantPlatformDiameterOfficialForDisplay.HasValue)
                {
                    double diameter = ArtificialTooth.ImplantConfigs.FixationConfig.SelectedImplantPlatformDiameterOfficialForDisplay.Value;
                    return $"{UserInputFloat.ToString(diameter, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, addThousandsSeparatorIfPositiveAndGreaterThan4Digits: false)}{" mm"}";
                }
            return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
    }

    /// <summary>
    /// Gives the anchor-pin set of ImplantConfigSetup, or null when the tooth or its setup is
    /// missing.
    /// </summary>
    public ImplantLibraryUtility.ImplantConfigSet? ImplantConfigSetForThisPart
    {
        get
        {
            if (ArtificialTooth == null || ArtificialTooth.ImplantConfigSetup == null)
                return null;
            else
                return ArtificialTooth.ImplantConfigSetup.AnchorPinSet;
        }
    }

    public string Manufacturer
    {
        get
        {
            // Only the first entry of LibraryPartInfo.Parts is read, indexed by the current
            // LanguageId. URL, PartNumber, PartName and PartComment below use the same lookup and
            // fallback.
            if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any())
            {
                PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];

                if (!string.IsNullOrEmpty(partInfo.Manufacturer))
                {
                    return partInfo.Manufacturer;
                }
                else
                {
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
            }
            else
            {
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }

    }

    public string URL
    {
        get
        {
            if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any())
            {
                PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];

                // An empty Url gives the translated 'not available' text, not an empty string.
                if (!string.IsNullOrEmpty(partInfo.Url))
                {
                    return partInfo.Url;
                }
                else
                {
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
            }
            else
            {
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }
    }

    public string PartNumber
    {
        get
        {
            if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any())
            {
                PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];

                if (!string.IsNullOrEmpty(partInfo.PartNumber))
                {
                    return partInfo.PartNumber;
                }
                else
                {
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
            }
            else
            {
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }
    }

    public string PartName
    {
        get
        {
            if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any())
            {
                PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];

                if (!string.IsNullOrEmpty(partInfo.PartName))
                {
                    return partInfo.PartName;
                }
                else
                {
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
            }
            else
            {
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }
    }

    public string PartComment
    {
        get
        {
            if (LibraryPartInfo != null && LibraryPartInfo.Parts != null && LibraryPartInfo.Parts.Any())
            {
                PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];

                if (!string.IsNullOrEmpty(partInfo.PartComment))
                {
                    return partInfo.PartComment;
                }
                else
                {
                    return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
                }
            }
            else
            {
                return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
            }
        }
    }
    #endregion
}
