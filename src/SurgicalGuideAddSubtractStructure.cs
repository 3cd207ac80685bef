/*
 * Models added or subtracted structures for surgical and fixation guides as hidden tooth parts
 * with their own occlusal and mesial axes, plus the settings that describe each structure. A
 * structure copies its mesh from another viewer object, stores an identity transform and its axes
 * as mesh data, and picks a settings subclass by object type. UpdateAxes later restores the axes
 * from that data. DirectionalScalingByFactor reshapes the structure in its own frame, after which
 * UpdateMovingPoints moves the two handles. Settings classes clone through a virtual factory that
 * keeps the runtime type.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor
{
  [Serializable]
  public class SurgicalGuideAddSubtractStructure : ToothPart
  {
    /// <summary>
    /// Keys for values kept in the part's mesh data. The constructor writes the matrix and both
    /// directions under these keys, and UpdateAxes reads the directions back through the same
    /// strings.
    /// </summary>
    public static string MeshDataAccumulatedTransformationMatrix = "AccumulatedTransformationMatrix";
    public static string MeshDataMesialDirection = "MesialDirection";
    public static string MeshDataOcclusalDirection = "OcclualDirection";

    public static string MeshDataIsAddedToSurgicalGuide = "IsAddedToSurgicalGuide";
    public static string MeshDataIsAddedToFixationGuide = "IsAddedToFixationGuide";

    private StructureSettings _settings;
    private bool _isEnabledToPlaceByHandles;
    private int _numHandleClicks;
    /// <summary>
    /// A base settings object is created on first read when none is set, so the getter never
    /// returns null.
    /// </summary>
    public StructureSettings Settings
    {
      get
      {
        if (_settings == null) _settings = new StructureSettings();
        return _settings;
      }
      set
      {
        _settings = value;
      }
    }
    public bool IsEnabledToPlaceByHandles
    {
      get
      {
        // Text labels and mount connectors are never placed by handles, whatever the stored flag
        // says.
        return _isEnabledToPlaceByHandles && !Settings.IsTextLabel && !Settings.IsConnector;
      }
      set
      {
        _isEnabledToPlaceByHandles = value;
      }
    }
    public bool IsPlacedByHandlesPreview
    {
      get
      {
        // A count of 0 or 1 still counts as preview; from two clicks on this is false.
        return _numHandleClicks <= 1;
      }
    }
    public int NumHandleClicks
    {
      get
      {
        return _numHandleClicks;
      }
      set
      {
        _numHandleClicks = value;
      }
    }
    public bool HasValidHandlePositions
    {
      get
      {
        // Both handle points start as NaN in StructureSettings, so this stays false until both
        // have been set.
        return !Settings.MovingPoint01.isNaN_Or_Infinity && !Settings.MovingPoint02.isNaN_Or_Infinity;
      }
    }

    public bool IsOnlyUsedForSurgicalGuide { get => Settings.IsOnlyUsedForSurgicalGuide; }
    public bool IsOnlyUsedForFixationGuide { get => Settings.IsOnlyUsedForFixationGuide; }

    public SurgicalGuideAddSubtractStructure(
      ViewerObject viewerObjectToCopyInformationFrom,
      ToothPartType tpt,
      Scene scene,
      StructureSettings.ObjectType objectType,
      StructureSettings.CompoundType compoundType
      )
      : base(tpt, scene)
    {
      // The default axes are set first because the mesh data written below records them as the
      // starting directions.
      AxisOcclusal = Vec3.AxisZ;
      AxisMesial = Vec3.AxisX;
      SetMeshFrom(viewerObjectToCopyInformationFrom, true, true);
      Visible = false;
      IsAddedToViewer = true;
      IsMouseCollider = MouseColliderState.off;
      SetMeshData_Matrix4(MeshDataAccumulatedTransformationMatrix, Matrix4.Identity);
      SetMeshData_Direction(MeshDataOcclusalDirection, AxisOcclusal);
      SetMeshData_Direction(MeshDataMesialDirection, AxisMesial);
      // Text and mount connector types get their subclass settings. Every other type keeps the
      // base settings that the Settings getter creates on first use at the next line.
      switch (objectType)
      {
        case StructureSettings.ObjectType.Text:
          Settings = new TextStructureSettings();
          break;
        case StructureSettings.ObjectType.MountConnector:
          Settings = new MountConnectorStructureSettings();
          break;
      }
      // Ties the settings to this object's viewer ID and clears any error state on the new
      // settings.
      Settings.StructureID = ViewerObjectID;
      Settings.StructureObjectType = objectType;
      Settings.StructureCompoundType = compoundType;
      Settings.ErrorState = StructureSettings.ErrorStates.None;
    }
    public enum ScaleDirection
    {
      Longitudinal,
      Transversal
    }
    public void DirectionalScalingByFactor(double factor, ScaleDirection direction)
    {
      // Longitudinal scales only along the local z (occlusal) axis; transversal scales local x and
      // y equally. A longitudinal factor of 2 gives (1, 1, 2), which stretches the structure along
      // the occlusal axis and leaves the cross-section unchanged.
      var scale = direction == ScaleDirection.Longitudinal ? new Vec3(1.0, 1.0, factor) : new Vec3(factor, factor, 1.0);
      var occlusalAxis = AxisOcclusal;
      var mesialAxis = AxisMesial;
      // The third frame axis is occlusal × mesial, normalized. With occlusal (0,0,1) and mesial
      // (1,0,0) it is (0,1,0).
      var distalAxis = occlusalAxis.Cross(mesialAxis).GetNormalized();
      Matrix4 localTransformation = Matrix4.TransformationToCoordinateSystem(
        xDir: mesialAxis,
        yDir: distalAxis,
        zDir: occlusalAxis,
        globalTranslation: GetCenter());

      // Placing the scaling between the frame transform and its inverse expresses it in the
      // structure's own axes, with the frame origin at the center. The result is composed onto the
      // existing world matrix rather than replacing it.
      Matrix4 localScalingTransform = localTransformation.Inverse() * Matrix4.Scaling(scale) * localTransformation;
      MatrixToWorld = MatrixToWorld * localScalingTransform;
      // The handles are recomputed because scaling moves the surface they sit on.
      UpdateMovingPoints();
    }

    public void UpdateMovingPoints()
    {
      // Only handles that are already set get moved; while either point is NaN nothing happens.
      if (Settings == null ||
      Settings.MovingPoint01.isNaN_Or_Infinity ||
      Settings.MovingPoint02.isNaN_Or_Infinity)
      {
        return;
      }
      var occlusalAxis = AxisOcclusal.GetNormalized();
      // Rays from the center along +occlusal and -occlusal find the two surface points. Each
      // handle then sits HandleOffsetFromStructureSides (2.5) back toward the center. Example with
      // center (0,0,0), occlusal (0,0,1) and hits at z = 10 and z = -10: the handles end up at z =
      // 7.5 and z = -7.5.
      var tranlationHalfLengthVec = occlusalAxis * StructureSettings.HandleOffsetFromStructureSides;
      var ray = new Ray(GetCenter(), occlusalAxis);
      var ray2 = new Ray(GetCenter(), -occlusalAxis);
      // If either ray misses the mesh, both handles keep their previous positions.
      if (findRayIntersection(ray) == null || findRayIntersection(ray2) == null)
      {
        return;
      }
      Settings.MovingPoint01 = findRayIntersection(ray).LocationGlobal - tranlationHalfLengthVec;
      Settings.MovingPoint02 = findRayIntersection(ray2).LocationGlobal + tranlationHalfLengthVec;
    }

    public void UpdateAxes()
    {
      // A missing mesh data entry becomes NaN, so the check below treats it like an invalid
      // direction.
      var occlusalAxis = GetMeshData_Direction(MeshDataOcclusalDirection) ?? Vec3.NaN;
      var mesialAxis = GetMeshData_Direction(MeshDataMesialDirection) ?? Vec3.NaN;
      if (occlusalAxis.isNaN_Or_Infinity || occlusalAxis.isZeroVector ||
        mesialAxis.isNaN_Or_Infinity || mesialAxis.isZeroVector)
      {
        // With a debugger attached, invalid stored axes throw. Otherwise the current axes are
        // kept, so the assignments below leave them unchanged.
        if (System.Diagnostics.Debugger.IsAttached)
        {
          throw new Exception("Why are no valid tooth axes defined at this point?");
        }
        occlusalAxis = AxisOcclusal;
        mesialAxis = AxisMesial;
      }

      AxisOcclusal = occlusalAxis;
      AxisMesial = mesialAxis;
    }
  }

  /// <summary>
  /// Describes one structure: its kind, compound mode, handle and static points, measures, guide
  /// membership and error state. The defaults are a subtractive cube with NaN points, ID -1, and
  /// length and thickness -1.
  /// </summary>
  [Serializable]
  public class StructureSettings
  {
    public enum ObjectType
    {
      None = 0,
      Cube = 1,
      Cylinder = 2,
      Text = 3,
      MountConnector = 4
    }
    public enum CompoundType
    {
      None = 0,
      Additive = 1,
      Subtract = 2,
    }
    public enum ErrorStates
    {
      None,
      Colliding,
      InvalidTextAttachment,
      FailedMerge
    }

    private ObjectType _structureObjectType = ObjectType.Cube;
    private CompoundType _structureCompoundType = CompoundType.Subtract;
    private DentalBaseDotNet.Vec3 _movingPoint01 = DentalBaseDotNet.Vec3.NaN;
    private DentalBaseDotNet.Vec3 _movingPoint02 = DentalBaseDotNet.Vec3.NaN;
    private DentalBaseDotNet.Vec3 _staticPoint01 = DentalBaseDotNet.Vec3.NaN;
    private DentalBaseDotNet.Vec3 _staticPoint02 = DentalBaseDotNet.Vec3.NaN;
    private int _structureID = -1;
    private double _length = -1.0;
    private double _thickness = -1.0;
    /// <summary>
    /// Null means the value was never set; IsAddedToSurgicalGuide reads it as true.
    /// </summary>
    private bool? _isAddedToSurgicalGuide = null;
    private bool _isAddedToFixationGuide = false;
    private ErrorStates _errorState = ErrorStates.None;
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


    /// <summary>
    /// Joins the two enum names; for example, Cube and Subtract give CubeSubtract.
    /// </summary>
    public string StructureCompoundIdentifier { get => StructureObjectType.ToString() + StructureCompoundType.ToString(); }

    public DentalBaseDotNet.Vec3 MovingPoint01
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
    public DentalBaseDotNet.Vec3 MovingPoint02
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
    public DentalBaseDotNet.Vec3 StaticPoint01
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
    public DentalBaseDotNet.Vec3 StaticPoint02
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
        // The -1 defaults keep this false until both measures are set to positive values.
        return Length > 0 && Thickness > 0;
      }
    }
    public bool IsWindowStructure
    {
      get
      {
        // Any non-additive, non-text structure counts as a window, including compound type None
        // and non-additive mount connectors. The default subtractive cube is a window.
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
      get
      {
        return _isAddedToSurgicalGuide ?? true;
      }
      set
      {
        _isAddedToSurgicalGuide = value;
      }
    }
    public bool IsAddedToFixationGuide
    {
      get
      {
        return _isAddedToFixationGuide;
      }
      set
      {
        _isAddedToFixationGuide = value;
      }
    }
    /// <summary>
    /// With the defaults (surgical unset and read as true, fixation false),
    /// IsOnlyUsedForSurgicalGuide is true and IsOnlyUsedForFixationGuide is false. Both are false
    /// when a structure belongs to both guides.
    /// </summary>
    public bool IsOnlyUsedForSurgicalGuide { get => IsAddedToSurgicalGuide && !IsAddedToFixationGuide; }
    public bool IsOnlyUsedForFixationGuide { get => !IsAddedToSurgicalGuide && IsAddedToFixationGuide; }

    public ErrorStates ErrorState
    {
      get { return _errorState; }
      set { _errorState = value; }
    }

    /// <summary>
    /// CreateInstanceForClone supplies the runtime type, so subclasses can cast base.Clone() to
    /// their own type and add their fields. IsAddedToSurgicalGuide is copied through its getter, so
    /// an unset value becomes an explicit true on the copy.
    /// </summary>
    public virtual StructureSettings Clone()
    {
      var settings = CreateInstanceForClone();
      settings.StructureObjectType = StructureObjectType;
      settings.StructureCompoundType = StructureCompoundType;
      settings.Length = Length;
      settings.Thickness = Thickness;
      settings.StructureID = StructureID;
      settings.StaticPoint01 = StaticPoint01;
      settings.StaticPoint02 = StaticPoint02;
      settings.MovingPoint01 = MovingPoint01;
      settings.MovingPoint02 = MovingPoint02;
      settings.ErrorState = ErrorState;
      settings.IsAddedToSurgicalGuide = IsAddedToSurgicalGuide;
      settings.IsAddedToFixationGuide = IsAddedToFixationGuide;
      return settings;
    }

    protected virtual StructureSettings CreateInstanceForClone()
    {
      return new StructureSettings();
    }
    public bool IsConnector
    {
      get
      {
        return StructureObjectType == StructureSettings.ObjectType.MountConnector;
      }
    }
    /// <summary>
    /// Bounds and defaults for length and thickness; the Length and Thickness setters do not apply
    /// them. HandleOffsetFromStructureSides is the inset that UpdateMovingPoints uses.
    /// </summary>
    public const double StructureMinLength = 10.0;
    public const double StructureMaxLength = 70.0;
    public const double StructureMinThickness = 2.0;
    public const double StructureMaxThickness = 20.0;
    public const double StructureLengthDefault = 10.0;
    public const double StructureWindowThicknessDefault = 7.0;
    public const double StructureSupportThicknessDefault = 4.0;
    public const double StructureTextThicknessDefault = 1.0;
    public const double HandleOffsetFromStructureSides = 2.5;
    public StructureSettings()
    {
    }
  }
#nullable enable
  /// <summary>
  /// Settings for a text label: the text and font, the anchor and alignment, the text direction
  /// vectors, and an optional backplate with its placement.
  /// </summary>
  [Serializable]
  public class TextStructureSettings : StructureSettings
  {
    public string? Text;
    public string? FontName;
    public bool IsBold;
    public bool IsItalic;

    public ObjectPartInfo? AnchorPoint;
    public Vec3 Alignment;
    public int AlignmentCharacter;
    public Vec3 TextDir;
    public Vec3 TextUp;

    public bool BackplateEnabled;
    public double BackplateOutwardExtension;
    public bool BackplateTextIsSubtractive;
    public int BackplateSnapMode;
    public Matrix4 BackplateFreeformPlacementTransform;
    public Vec3 BackplateAnchorLocal;

    public TextStructureSettings()
    {
    }
    public override StructureSettings Clone()
    {
      // base.Clone() yields a TextStructureSettings because CreateInstanceForClone is overridden
      // below, so the cast does not give null.
      var settings = base.Clone() as TextStructureSettings;
      settings.Text = Text;
      settings.FontName = FontName;
      settings.IsBold = IsBold;
      settings.IsItalic = IsItalic;
      settings.AnchorPoint = AnchorPoint;
      settings.Alignment = Alignment;
      settings.AlignmentCharacter = AlignmentCharacter;
      settings.TextDir = TextDir;
      settings.TextUp = TextUp;
      settings.BackplateEnabled = BackplateEnabled;
      settings.BackplateOutwardExtension = BackplateOutwardExtension;
      settings.BackplateTextIsSubtractive = BackplateTextIsSubtractive;
      settings.BackplateSnapMode = BackplateSnapMode;
      settings.BackplateFreeformPlacementTransform = BackplateFreeformPlacementTransform;
      settings.BackplateAnchorLocal = BackplateAnchorLocal;
      return settings;
    }

    protected override StructureSettings CreateInstanceForClone()
    {
      return new TextStructureSettings();
    }
  }
  /// <summary>
  /// Settings for a connector between two mounts, holding their centers and the limits on contact
  /// size.
  /// </summary>
  [Serializable]
  public class MountConnectorStructureSettings : StructureSettings
  {
    public const double ConnectorMinimumThicknessDefault = 1.5;
    public const double ConnectorContactSizeDefault = 10.0;
    public const double ConnectorThicknessAndContactSizeMinDefault = 0.5;
    public const double ConnectorThicknessAndContactSizeMaxDefault = 100.0;
    public bool IsLongDistanceConnector;
    public ToothPart? Mount01;
    public ToothPart? Mount02;
    public Vec3 CenterMount01;
    public Vec3 CenterMount02;
    public double ConnectorThicknessAndContactSizeMax = ConnectorThicknessAndContactSizeMaxDefault;

    public MountConnectorStructureSettings()
    {
    }
    public override StructureSettings Clone()
    {
      var settings = base.Clone() as MountConnectorStructureSettings;
      // The mounts are ToothPart references, so the clone points to the same mount objects as the
      // original.
      settings.Mount01 = Mount01;
      settings.Mount02 = Mount02;
      settings.CenterMount01 = CenterMount01;
      settings.CenterMount02 = CenterMount02;
      settings.IsLongDistanceConnector = IsLongDistanceConnector;
      settings.ConnectorThicknessAndContactSizeMax = ConnectorThicknessAndContactSizeMax;
      return settings;
    }

    protected override StructureSettings CreateInstanceForClone()
    {
      return new MountConnectorStructureSettings();
    }
    /// <summary>
    /// Either mount may be null; only the mounts that are present change selection.
    /// </summary>
    public void DeselectConnectedMounts()
    {
      if (Mount01 != null) { Mount01.IsSelected = false; }
      if (Mount02 != null) { Mount02.IsSelected = false; }
    }
    public void SelectConnectedMounts()
    {
      if (Mount01 != null) { Mount01.IsSelected = true; }
      if (Mount02 != null) { Mount02.IsSelected = true; }
    }
    public bool HasValidMounts()
    {
      // Valid only when both mounts exist and each has at least one tooth.
      return Mount01 != null && Mount01.Teeth.Count > 0 && Mount02 != null && Mount02.Teeth.Count > 0;
    }
  }
}
