/*
 * Concrete implant part for implant planning, normally created by copying mesh, axes, transform
 * and library info from an existing ImplantForImplantPlanning tooth part. Most properties read the
 * owning tooth's ImplantForImplantPlanningConfig or the first entry of LibraryPartInfo.Parts. When
 * data is missing, they fall back to NaN, Color.Empty or the translated "not available" text, and
 * some throw only when a debugger is attached. The top and apical points come from GetCenter, the
 * library occlusal axis and the calculated length. The class also keeps its own list of attached
 * viewer objects, which a number of rules guard and which can absorb the older _additionalParts
 * list. Its property administrator is the shared ImplantPropertyAdministrator.Instance.
 */
using DentalBaseDotNet;
using DentalBaseDotNet.MathHelper;
using DentalConfig;
using EvreNor.ImplantLibraryUtility;
using EvreNor.ImplantPlanning.PropertyRules;
using EvreNor.LibraryPartInfoNS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime;
namespace EvreNor.ImplantPlanning
{
  [Serializable]
  public class PlanningImplant : ImplantPlanningToothPart, IImplantInformation
  {
    /// <summary>
    /// Vec3 is a struct (it is used as Vec3?). Because the field is NonSerialized, the NaN
    /// initializer does not run on deserialization and the field then holds default(Vec3), not NaN.
    /// </summary>
    [NonSerialized]
    private DentalBaseDotNet.Vec3 _implantClickPoint = DentalBaseDotNet.Vec3.NaN;

    /// <summary>
    /// Always read through AttachedObjectsPrivate, which replaces a null list with an empty one
    /// before use.
    /// </summary>
    private List<ViewerObject> _attachedObjects = new List<ViewerObject>();

    private ViewerObject _collisionHullObject_internalForCollisionDetection;

    private ImplantPlanningSafetyDistanceObject _safetyDistanceToothPart;

    [NonSerialized]
    private Color _dullColor;

    [NonSerialized]
    private Color _shinyColor;

    public bool IsPlaceholderImplant;

    /// <summary>
    /// Only read by AdoptDeprecatedAttachedPartsAndClearOldList, which moves its items into the
    /// attached-object list and then empties it.
    /// </summary>
    private List<ToothPart> _additionalParts = new List<ToothPart>();

    public DentalBaseDotNet.Vec3 ImplantClickPoint
    {
      get
      {
        return _implantClickPoint;
      }
      set
      {
        _implantClickPoint = value;
      }
    }

    public Color dullMaterialColor
    {
      get
      {
        return _dullColor;
      }
      set
      {
        _dullColor = value;
      }
    }

    public Color shinyMaterialColor
    {
      get
      {
        return _shinyColor;
      }
      set
      {
        _shinyColor = value;
      }
    }

    /// <summary>
    /// Precedence: a positive application-wide insertion channel diameter wins, then the selected
    /// drill channel diameter, then the calculated implant diameter. If none applies, the result is
    /// NaN, or an exception under a debugger. For example, a setting of 0 with a drill channel of
    /// 2.8 returns 2.8. Tooth and ImplantConfigs are dereferenced without null checks.
    /// </summary>
    public double DrillingChannelDiameter
    {
      get
      {
        if (ApplicationSettingsProviderImplantPlanning.Instance.ImplantInsertionChannelDiameter > 0.0)
        {
          return ApplicationSettingsProviderImplantPlanning.Instance.ImplantInsertionChannelDiameter;
        }
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDrillChannelDiameter.HasValue)
          {
            // HasValue was checked just above, so GetValueOrDefault returns the stored value and
            // its NaN default is never used here.
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDrillChannelDiameter.GetValueOrDefault(double.NaN);
          }
        }
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null
          && base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDiameterCalculated.HasValue)
        {
          return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDiameterCalculated.GetValueOrDefault(double.NaN);
        }
        // Reached only when neither library value exists.
        if (Debugger.IsAttached)
        {
          throw new Exception("No insertion channel diameter defined and no implant diameter calculated in implant library.");
        }
        return double.NaN;
      }
    }

    public ViewerObject CollisionHullObject_InternalForCollisionDetection
    {
      get
      {
        return _collisionHullObject_internalForCollisionDetection;
      }
      set
      {
        _collisionHullObject_internalForCollisionDetection = value;
      }
    }

    public ImplantPlanningSafetyDistanceObject SafetyDistanceObject
    {
      get
      {
        return _safetyDistanceToothPart;
      }
      set
      {
        _safetyDistanceToothPart = value;
      }
    }

    public bool IsOutputDataGeneratedForMe { get; set; }

    public bool IsSurgicalGuideOutputDataGeneratedForMe { get; set; }

    public Color ManufacturerColor
    {
      get
      {
        // Looks the tooth up again through Jaw[ToothNumber] rather than using base.Tooth directly.
        // Every link in that chain is null-checked.
        if (base.Tooth != null && base.Tooth.Jaw != null && base.Tooth.Jaw[ToothNumber] != null)
        {
          Tooth tooth = base.Tooth.Jaw[ToothNumber];
          if (tooth.ImplantConfigs != null && tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null
            && !tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedReferenceColor.IsEmpty)
          {
            // An empty reference colour counts as no colour and falls through to Color.Empty.
            return tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedReferenceColor;
          }                 
        }
        else if (Debugger.IsAttached)
        {
          // The break happens only when the tooth or jaw chain is missing, not when the colour is
          // merely empty.
          Debugger.Break();
        }
        return Color.Empty;
      }
    }

    public int ToothNumber
    {
      get
      {
        return base.Tooth.ToothNumber;
      }
    }

    public string ToothNumberForDisplay
    {
      get
      {
        return base.Tooth.ToothNumberForDisplay;
      }
    }

    public string ToothNumberAlongJaw
    {
      get
      {
        // Converts the tooth number with Tooth.TOOTH_NUMBER_TO_EXTENDED and returns it as text.
        return Tooth.TOOTH_NUMBER_TO_EXTENDED(base.Tooth.ToothNumber).ToString();
      }
    }

    public double LengthCalculated
    {
      get
      {
        // Used by TopCenterPoint and ApicalCenterPoint, so a NaN here makes both points NaN.
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthCalculated.HasValue)
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthCalculated.Value;
          }
        }
        if (Debugger.IsAttached)
        {
          throw new Exception("Calculated implant length has no value!");
        }
        return double.NaN;
      }
    }

    public double LengthOfficial
    {
      get
      {
        // Reads the same config value that LengthOfficialForDisplay formats.
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthOfficialForDisplay.HasValue)
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthOfficialForDisplay.Value;
          }
        }
        if (Debugger.IsAttached)
        {
          throw new Exception("Implant length for display has no value!");
        }
        return double.NaN;
      }
    }

    public string LengthOfficialForDisplay
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthOfficialForDisplay.HasValue)
          {
            double value = base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthOfficialForDisplay.Value;
            // Formats with the configured length precision and appends " mm"; an absent value
            // gives the translated "not available" text instead.
            return UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false) + " mm";
          }
        }
        return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
      }
    }

    public string Manufacturer
    {
      get
      {
        // Only the first library part is used, and its info is picked by the current LanguageId.
        // An empty or missing manufacturer gives "not available".
        if (LibraryPartInfo != null && LibraryPartInfo.Parts != null 
          && LibraryPartInfo.Parts.Any<Part>())
        {
          PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
          if (!string.IsNullOrEmpty(partInfo.Manufacturer))
          {
            return partInfo.Manufacturer;
          }
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
        else
        {
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
      }
    }

    public string Model
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          // SelectedLibraryEntry itself is not null-checked; only the config and the display text
          // are.
          if (!string.IsNullOrEmpty(base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedLibraryEntry.DisplayInformation))
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedLibraryEntry.DisplayInformation;
          }
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
        else
        {
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
      }
    }

    public string SelectedTypeDisplayInformation
    {
      get
      {
        // Unlike Model, this checks SelectedType for null before reading its display text; the
        // subtype property below does the same.
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null 
          && base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedType != null)
        {
          if (!string.IsNullOrEmpty(base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedType.DisplayInformation))
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedType.DisplayInformation;
          }
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
        else
        {
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
      }
    }

    public string SelectedSubtypeDisplayInformation
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null
          && base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedSubtype != null)
        {
          if (!string.IsNullOrEmpty(base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedSubtype.DisplayInformation))
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedSubtype.DisplayInformation;
          }
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
        else
        {
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
      }
    }

    public double DiameterCalculated
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDiameterCalculated.HasValue)
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantDiameterCalculated.Value;
          }
        }
        if (Debugger.IsAttached)
        {
          throw new Exception("Calculated implant diameter has no value!");
        }
        return double.NaN;
      }
    }

    public double DiameterBodyOfficial
    {
      get
      {
        // Unlike the other numeric properties, a missing body diameter returns NaN without any
        // debugger exception.
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantBodyDiameterOfficialForDisplay.HasValue)
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantBodyDiameterOfficialForDisplay.Value;
          }
        }
        return double.NaN;
      }
    }

    public string DiameterBodyOfficialForDisplay
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantBodyDiameterOfficialForDisplay.HasValue)
          {
            double value = base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantBodyDiameterOfficialForDisplay.Value;
            return UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false) + " mm";
          }
        }
        return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
      }
    }

    public double DiameterPlatformOfficial
    {
      get
      {
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantPlatformDiameterOfficialForDisplay.HasValue)
          {
            return base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantPlatformDiameterOfficialForDisplay.Value;
          }
        }
        if (Debugger.IsAttached)
        {
          throw new Exception("Implant platform diameter for display has no value!");
        }
        return double.NaN;
      }
    }

    public string DiameterPlatformOfficialForDisplay
    {
      get
      {
        // Same format as the body diameter, using the same length precision setting, with platform
        // diameter data.
        if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
        {
          if (base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantPlatformDiameterOfficialForDisplay.HasValue)
          {
            double value = base.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantPlatformDiameterOfficialForDisplay.Value;
            return UserInputFloat.ToString(value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision, false) + " mm";
          }
        }
        return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
      }
    }

    public Vec3 ImplantCenter
    {
      get
      {
        return GetCenter();
      }
    }

    /// <summary>
    /// The bounds are exclusive. 15 gives -1, 25 gives 1, 36 gives 1, and 45 gives -1. Any number
    /// outside 11–19, 21–29 and 31–39, such as 20 or 30, also gives -1.
    /// </summary>
    public int QuadrantCoefficient
    {
      get
      {
        if (10 < ToothNumber && ToothNumber < 20)
        {
          return -1;
        }
        if (20 < ToothNumber && ToothNumber < 30)
        {
          return 1;
        }
        if (30 < ToothNumber && ToothNumber < 40)
        {
          return 1;
        }
        return -1;
      }
    }

    public OBox3 ObjectOrientedBoundingBox
    {
      get
      {
        return BoundingBoxO;
      }
    }

    public Vec3 AxisUp
    {
      get
      {
        // Each missing link throws with the part's short name, so callers get an exception rather
        // than a NaN point.
        if (ImplantConfigSetForThisPart == null)
        {
          throw new NullReferenceException("Implant config set for this part was null when calculating axis up for planning implant (" + base.NameShort + ")");
        }
        if (ImplantConfigSetForThisPart.ImplantConfig == null)
        {
          throw new NullReferenceException("Implant config was null when calculating axis up for planning implant (" + base.NameShort + ")");
        }
        // The axis must come from the library itself; null, NaN, infinite or zero axes throw
        // instead of producing a bad point.
        Vec3? vec = AxisOcclusalFromLibrary(ImplantConfigSetForThisPart.ImplantConfig, false);
        // Null, NaN, infinite and zero axes each throw, so AxisUp never returns them.
        if (!vec.HasValue)
        {
          throw new Exception("Calculated axis occlusal from library was null (" + base.NameShort + ")");
        }
        if (vec.Value.isNaN_Or_Infinity || vec.Value.isZeroVector)
        {
          throw new Exception("Calculated axis occlusal from library was NaN or zero vector (" + base.NameShort + ")");
        }
        return vec.Value;
      }
    }

    public Vec3 TopCenterPoint
    {
      get
      {
        // Moves half the calculated length along AxisUp. For example, centre (0,0,0), axis (0,0,1)
        // and length 10 give (0,0,5); ApicalCenterPoint gives (0,0,-5).
        Vec3 center = GetCenter();
        return center + AxisUp*(LengthCalculated*0.5);
      }
    }

    public Vec3 ApicalCenterPoint
    {
      get
      {
        Vec3 center = GetCenter();
        return center - AxisUp*(LengthCalculated*0.5);
      }
    }

    public bool IsDummySpecifiedInLibrary
    {
      get
      {
        // Only the first tooth is checked, and no teeth gives false. The config chain after
        // Teeth[0] is not null-checked.
        return Teeth.Count > 0 && Teeth[0].ImplantConfigs.ImplantForImplantPlanningConfig.SelectedSubTypeOrTypeOrLibraryEntry.ImplantDummyObjectFilenameSpecified;
      }
    }

    public string URL
    {
      get
      {
        // Same first-part, current-language lookup as Manufacturer, here reading Url.
        if (LibraryPartInfo != null && LibraryPartInfo.Parts != null 
          && LibraryPartInfo.Parts.Any<Part>())
        {
          PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
          if (!string.IsNullOrEmpty(partInfo.Url))
          {
            return partInfo.Url;
          }                       
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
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
        if (LibraryPartInfo != null && LibraryPartInfo.Parts != null 
          && LibraryPartInfo.Parts.Any<Part>())
        {
          // Same lookup pattern, reading PartNumber; PartName and PartComment below follow it too.
          PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
          if (!string.IsNullOrEmpty(partInfo.PartNumber))
          {
            return partInfo.PartNumber;
          }              
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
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
        if (LibraryPartInfo != null && LibraryPartInfo.Parts != null 
          && LibraryPartInfo.Parts.Any<Part>())
        {
          PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
          if (!string.IsNullOrEmpty(partInfo.PartName))
          {
            return partInfo.PartName;
          }               
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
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
        if (LibraryPartInfo != null && LibraryPartInfo.Parts != null 
          && LibraryPartInfo.Parts.Any<Part>())
        {
          PartInfo partInfo = LibraryPartInfo.Parts.First()[Config.ApplicationSettings.LanguageId];
          if (!string.IsNullOrEmpty(partInfo.PartComment))
          {
            return partInfo.PartComment;
          }
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
        else
        {
          return ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"];
        }
      }
    }

    public ImplantConfigSet ImplantConfigSetForThisPart
    {
      get
      {
        // Returns null when the tooth or its setup is missing; AxisUp turns that null into an
        // exception.
        if (base.Tooth != null && base.Tooth.ImplantConfigSetup != null)
        {
          return base.Tooth.ImplantConfigSetup.ImplantSet;
        }
        return null;
      }
    }

    /// <summary>
    /// Private, so outside code builds instances through the copying constructor.
    /// </summary>
    private PlanningImplant(Scene scene)
      : base(ToothPartType.ImplantForImplantPlanning, scene)
    {
    }

    private PlanningImplant(Scene scene, string filename)
      : base(ToothPartType.ImplantForImplantPlanning, scene, filename)
    {
    }

    public PlanningImplant(ToothPart toothPartToCopyInformationFrom, Scene scene)
      : this(scene)
    {
      // The part-type check throws only under a debugger; otherwise any tooth part is copied.
      if (toothPartToCopyInformationFrom.PartType != ToothPartType.ImplantForImplantPlanning
        && Debugger.IsAttached)
      {
        throw new Exception("Do not try to create PlanningImplant with ToothPart other than ImplantForImplantPlanning.");
      }
      // Copies the mesh, then file name, axes, mouse-collider flag, opacity, world transform,
      // viewer flags and visibility from the source.
      CopyMeshFrom(toothPartToCopyInformationFrom);
      FileName = toothPartToCopyInformationFrom.FileName;
      AxisMesial = toothPartToCopyInformationFrom.AxisMesial;
      AxisOcclusal = toothPartToCopyInformationFrom.AxisOcclusal;
      IsMouseCollider = toothPartToCopyInformationFrom.IsMouseCollider;
      Opacity = toothPartToCopyInformationFrom.Opacity;
      MatrixToWorld = toothPartToCopyInformationFrom.MatrixToWorld;
      IsAddedToViewer = toothPartToCopyInformationFrom.IsAddedToViewer;
      Visible = toothPartToCopyInformationFrom.Visible;
      // Stores the result of Clone rather than the source's reference, and stays null when the
      // source has none.
      LibraryPartInfo = ((toothPartToCopyInformationFrom.LibraryPartInfo != null) 
        ? ((LibraryPartInfo)toothPartToCopyInformationFrom.LibraryPartInfo.Clone()) 
        : null);
    }

    public void CreateIndividualDefaultRuleSet()
    {
      // Goes through the property setter, so the debugger duplicate check and UpdateVisualization
      // both run.
      IndividualImplantPlanningToothPartRules = ImplantPropertyAdministrator.GetImplantDefaultRuleSet();
    }

    protected override void CreatePropertyAdministratorIfNotYetCreated()
    {
      // Reassigns the shared instance on every PropertyAdmin read, so the field is never left
      // null.
      _propertyAdmin = ImplantPropertyAdministrator.Instance;
    }

    public override void SetMetaDataFromBackup(Dictionary<string, object> dictionary)
    {
      // The base override repeats this guard.
      if (dictionary != null && dictionary.Count != 0)
      {
        base.SetMetaDataFromBackup(dictionary);
      }
    }

    public override Dictionary<string, object> GetMetaDataBackup()
    {
      // Adds no keys of its own, so the backup holds only the base class entries, including
      // IsColliding and IsMoveable.
      Dictionary<string, object> dictionary = base.GetMetaDataBackup() ?? new Dictionary<string, object>();
      return dictionary;
    }

    private List<ViewerObject> AttachedObjectsPrivate
    {
      get
      {
        if (_attachedObjects == null)
        {
          _attachedObjects = new List<ViewerObject>();
        }
        return _attachedObjects;
      }
    }

    public List<ViewerObject> AttachedObjects
    {
      get
      {
        // A null list is recreated by the private accessor before it is locked; the
        // returned list is a snapshot copy, so callers cannot change the internal list.
        lock (AttachedObjectsPrivate)
        {
          return _attachedObjects == null ? new List<ViewerObject>() : new List<ViewerObject>(_attachedObjects);
        }
      }
    }

    /// <summary>
    /// Null is ignored. Repeats, objects from another viewer, other planning implants and tooth
    /// parts whose type is not in ImplantPositioningProcessorPartsMovedWithImplants are rejected.
    /// Each rejection throws under a debugger and is otherwise skipped. An object that passes is
    /// added to the list and then attached through AttachViewerObject.
    /// </summary>
    public void AttachViewerObjectToPlanningImplant(ViewerObject vo)
    {
      if (vo == null)
      {
        return;
      }
      if (AttachedObjectsPrivate.Contains(vo))
      {
        if (Debugger.IsAttached)
        {
          throw new Exception("Do not attach object to planning implant twice");
        }
        return;
      }
      if (base.Viewer != vo.Viewer)
      {
        if (Debugger.IsAttached)
        {
          throw new Exception("Do not attach object from foreign viewer to planning implant. Use usual mechanism if necessary.");
        }
        return;
      }
      // A viewer object that is not a ToothPart passes this check; only tooth parts are tested by
      // type.
      if ((vo is ToothPart) && ((vo as ToothPart).PartType == ToothPartType.ImplantForImplantPlanning
        || !ToothPartTypeCollection.ImplantPositioningProcessorPartsMovedWithImplants.Contains((vo as ToothPart).PartType)))
      {
        if (Debugger.IsAttached)
        {
          throw new Exception("Do not attach planning implants to each other or attach objects that are not contained in ImplantPositioningProcessorPartsMovedWithImplants.");
        }
        return;
      }
      AttachedObjectsPrivate.Add(vo);
      AttachViewerObject(vo);
    }

    /// <summary>
    /// An object not in the list throws under a debugger and is otherwise ignored. A listed object
    /// is removed and then detached through DeattachViewerObject.
    /// </summary>
    public void DeattachViewerObjectFromPlanningImplant(ViewerObject vo)
    {
      if (vo == null)
      {
        return;
      }
      if (AttachedObjectsPrivate.Contains(vo))
      {
        AttachedObjectsPrivate.Remove(vo);
        DeattachViewerObject(vo);
      }
      else if (Debugger.IsAttached)
      {
        throw new Exception("Do not deattach object from planning implant which is not attached");
      }
    }

    public bool IsAttachedViewerObject(ViewerObject vo)
    {
      if (vo == null)
      {
        return false;
      }
      // Checks only this class's list, not whatever AttachViewerObject records.
      return AttachedObjectsPrivate.Contains(vo);
    }

    public void AdoptDeprecatedAttachedPartsAndClearOldList()
    {
      // Parts are moved into the list without calling AttachViewerObject and without the checks in
      // AttachViewerObjectToPlanningImplant. Only under a debugger does an already-attached part
      // throw; otherwise it is added again.
      if (_additionalParts != null && _additionalParts.Count() > 0)
      {
        foreach (ToothPart toothPart in _additionalParts)
        {
          if (Debugger.IsAttached && AttachedObjectsPrivate.Contains(toothPart))
          {
            throw new Exception("Already attached object list already contains tooth part to adopt from attached parts list (" + this.ToothNumber + ").");
          }
          AttachedObjectsPrivate.Add(toothPart);
        }
        // Clearing after the move means a second call finds nothing to adopt.
        _additionalParts.Clear();
      }
    }
  }
}
