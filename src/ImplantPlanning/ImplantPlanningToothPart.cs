/*
 * Abstract implant-planning part that holds display flags such as collision, moveability, focus,
 * outlining, cross-section, deletion and mesh visualization mode, and re-applies visual rules when
 * most of them change. Each such setter calls UpdateVisualization. That method passes this part to
 * the property administrator's ApplyRules and then raises the static state-changed event.
 * Subclasses supply the administrator through CreatePropertyAdministratorIfNotYetCreated, which
 * runs on every PropertyAdmin read. Collision and moveability are also written to and restored
 * from a metadata backup dictionary. The NonSerialized fields hold default values after
 * deserialization.
 */
using DentalBaseDotNet;
using DentalBaseDotNet.MathHelper;
using EvreNor.ImplantPlanning.PropertyRules;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
namespace EvreNor.ImplantPlanning
{
  [Serializable]
  public abstract class ImplantPlanningToothPart : ToothPart
  {
    /// <summary>
    /// Signature of the static state-changed event; the sender is the part whose rules were just
    /// applied.
    /// </summary>
    public delegate void ImplantPlanningToothPartStateChangedEventHandler(ImplantPlanningToothPart sender);

    /// <summary>
    /// Serialized, unlike the other display flags, and only stored here: changing it does not
    /// trigger UpdateVisualization.
    /// </summary>
    private bool _keepsOriginalColorEvenOnCollision;
    private ImplantMeshVisualizationMode _meshVisualizationMode;

    private DicomScan _currentScan;

    /// <summary>
    /// Not serialized, so after deserialization this field is null until the getter or the setter
    /// assigns a new list.
    /// </summary>
    [NonSerialized]
    private List<IPropertyRule> _individualImplantPlanningToothPartRules = new List<IPropertyRule>();

    /// <summary>
    /// Static, so one event serves every part; subscribers are called after each
    /// UpdateVisualization on any instance and stay referenced until they unsubscribe.
    /// </summary>
    public static event ImplantPlanningToothPartStateChangedEventHandler ImplantPlanningToothPartStateChanged;

    /// <summary>
    /// Filled only by the subclass in CreatePropertyAdministratorIfNotYetCreated; it is not
    /// serialized, so it is null after deserialization until PropertyAdmin is read.
    /// </summary>
    [NonSerialized]
    protected IPropertyAdministrator _propertyAdmin;

    [NonSerialized]
    protected bool _isColliding;

    [NonSerialized]
    protected bool _isMoveable;

    [NonSerialized]
    protected bool _isFocused;

    [NonSerialized]
    protected bool _isInOutliningView;

    [NonSerialized]
    protected bool _isReportOutlining;

    [NonSerialized]
    protected bool _isVisFocusedSolidView;

    [NonSerialized]
    protected bool _isToBeDeleted;

    [NonSerialized]
    private Color _diffuseColor;

    /// <summary>
    /// Must leave _propertyAdmin non-null, because UpdateVisualization calls ApplyRules on the
    /// PropertyAdmin result without a null check.
    /// </summary>
    protected abstract void CreatePropertyAdministratorIfNotYetCreated();

    public IPropertyAdministrator PropertyAdmin
    {
      get
      {
        CreatePropertyAdministratorIfNotYetCreated();
        return _propertyAdmin;
      }
    }

    public List<IPropertyRule> IndividualImplantPlanningToothPartRules
    {
      get
      {
        // Recreates an empty list when deserialization left the field null, so callers never
        // receive null.
        return _individualImplantPlanningToothPartRules ?? (_individualImplantPlanningToothPartRules = new List<IPropertyRule>());
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("IndividualImplantPlanningToothPartRules must not be null");
        }
        // Debugger-only check: rules are grouped by the second item of the tuple from GetColor,
        // and a group count smaller than the list count means a repeat. For example, values 1, 2,
        // 2 give 2 groups for 3 rules and throw. Without a debugger, the list is accepted as is.
        if (Debugger.IsAttached && (from elem in value
                                    group elem by elem.GetColor().Item2).Count() != value.Count)
        {
          throw new ArgumentException("The rule list must not have rules with equal priority");
        }
        _individualImplantPlanningToothPartRules = value;
        // Re-applies the rules at once, so the new list affects the display without waiting for
        // another state change.
        UpdateVisualization();
      }
    }

    public Color diffuseColor
    {
      get
      {
        return _diffuseColor;
      }
      set
      {
        _diffuseColor = value;
      }
    }

    public bool IsColliding
    {
      get
      {
        return _isColliding;
      }
      set
      {
        // Only a real change re-runs the rules and raises the event; assigning the current value
        // does nothing.
        if (_isColliding != value)
        {
          _isColliding = value;
          UpdateVisualization();
        }
      }
    }

    public bool IsMoveable
    {
      get
      {
        return _isMoveable;
      }
      set
      {
        if (_isMoveable != value)
        {
          _isMoveable = value;
          // FreeformingAllowed is set before UpdateVisualization, so the rules run with both
          // values already in agreement.
          FreeformingAllowed = _isMoveable;
          UpdateVisualization();
        }
      }
    }

    public bool IsFocused
    {
      get
      {
        return _isFocused;
      }
      set
      {
        if (_isFocused != value)
        {
          _isFocused = value;
          UpdateVisualization();
        }
      }
    }

    public bool IsInOutliningView
    {
      get
      {
        return _isInOutliningView;
      }
      set
      {
        // Unlike IsColliding and IsFocused, this setter and the ones below it update even when the
        // value is unchanged.
        _isInOutliningView = value;
        UpdateVisualization();
      }
    }

    public bool IsReportOutlining
    {
      get
      {
        return _isReportOutlining;
      }
      set
      {
        _isReportOutlining = value;
        UpdateVisualization();
      }
    }

    /// <summary>
    /// Backed by _isVisFocusedSolidView; the property name and the field name differ.
    /// </summary>
    public bool IsInImplantCrossSectionView
    {
      get
      {
        return _isVisFocusedSolidView;
      }
      set
      {
        _isVisFocusedSolidView = value;
        UpdateVisualization();
      }
    }

    public bool IsToBeDeleted
    {
      get
      {
        return _isToBeDeleted;
      }
      set
      {
        _isToBeDeleted = value;
        UpdateVisualization();
      }
    }

    public bool KeepsOriginalColorEvenOnCollision
    {
      get
      {
        return _keepsOriginalColorEvenOnCollision;
      }
      set
      {
        // Not followed by UpdateVisualization; the new value is only seen by rules the next time
        // something else triggers an update.
        _keepsOriginalColorEvenOnCollision = value;
      }
    }

    public ImplantMeshVisualizationMode MeshVisualizationMode
    {
      get
      {
        return _meshVisualizationMode;
      }
      set
      {
        _meshVisualizationMode = value;
        UpdateVisualization();
      }
    }

    public DicomScan CurrentScan
    {
      get
      {
        return _currentScan;
      }
      set
      {
        // Stored without an update; SetVisualizationRenderEffect relies on the later mode setter
        // to re-apply the rules.
        _currentScan = value;
      }
    }

    public bool HasAcceptedIntersectionsWithInvasiveParts { get; set; }

    protected ImplantPlanningToothPart(ToothPartType type, Scene scene)
      : base(type, scene)
    {
    }

    protected ImplantPlanningToothPart(ToothPartType type, Scene scene, string filename)
      : base(type, scene, filename)
    {
    }

    public virtual void UpdateVisualization()
    {
      // Rules run before the event, so subscribers see the state that the rules have already
      // applied.
      PropertyAdmin.ApplyRules(this);
      if (ImplantPlanningToothPartStateChanged != null)
      {
        ImplantPlanningToothPartStateChanged(this);
      }
    }

    protected override void OnOutlineChanged()
    {
      // Only the change to no outline re-applies the rules.
      if (!Outline)
      {
        UpdateVisualization();
      }
    }

    public void SetVisualizationRenderEffect(ImplantMeshVisualizationMode renderEffectType, DicomScan dicomScan)
    {
      // The scan is assigned first because the MeshVisualizationMode setter triggers
      // UpdateVisualization, and the rules must see the new scan.
      CurrentScan = dicomScan;
      MeshVisualizationMode = renderEffectType;
    }

    public override void SetMetaDataFromBackup(Dictionary<string, object> dictionary)
    {
      // A null or empty dictionary returns before the base call, so the base class restores
      // nothing either.
      if (dictionary == null || dictionary.Count == 0)
      {
        return;
      }
      base.SetMetaDataFromBackup(dictionary);
      try
      {
        // Each value goes through its setter and can trigger an update. A missing key or a
        // non-bool value throws, and the exception is logged, not rethrown. If IsColliding
        // succeeds and IsMoveable fails, the first value stays applied.
        IsColliding = (bool)dictionary["IsColliding"];
        IsMoveable = (bool)dictionary["IsMoveable"];
      }
      catch (Exception ex)
      {
        Console.WriteLine("ImplantPlanningToothPart.SetMetaDataFromBackup failed: " + ex.Message);
      }
    }

    public override Dictionary<string, object> GetMetaDataBackup()
    {
      // The base result may be null, in which case a new dictionary is used. The keys written here
      // are the ones SetMetaDataFromBackup reads.
      Dictionary<string, object> dictionary = base.GetMetaDataBackup() ?? new Dictionary<string, object>();
      dictionary["IsColliding"] = _isColliding;
      dictionary["IsMoveable"] = _isMoveable;
      return dictionary;
    }
  }
}
