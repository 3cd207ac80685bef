using System;
using System.Linq;
using DentalConfig;
using System.Drawing;
using System.ComponentModel;
using DentalConfig.RenderEffectSettings;

namespace EvreNor 
{
  #region class definitions

  //**************************************
  //class definitions
  //**************************************
  /// <summary>
  /// Wrapper for selectable objects
  /// </summary>
  [Serializable]
  public  class SelectableViewerObject : System.ComponentModel.INotifyPropertyChanged
  {
    #region UserDefinedRenderEffectsSettings
    /// <summary>
    /// None makes HighlightSelectedObject do nothing.
    /// </summary>
    public enum HighlightModeForSelectedObject
    {
      None,
      BoundingBox,
      Color,
    }
    /// <summary>
    /// Public field with no change event; until it is set, highlighting requests are ignored.
    /// </summary>
    public HighlightModeForSelectedObject HighlightMode = HighlightModeForSelectedObject.None;

    private string      _displayNameUserDefined;
    private DentalConfig.RenderEffectSettings.RenderEffectSettings _renderEffectSettingsBackup = null;
    /// <summary>
    /// True asks handlers to store a backup of the render effect settings, false to restore it.
    /// </summary>
    public delegate void OnRenderEffectSettingsChangedHandler(SelectableViewerObject svo,bool trueStoreBackupFalseRestoreBackup);
    public event          OnRenderEffectSettingsChangedHandler RenderEffectSettingsChanged;
    protected virtual void OnRenderEffectSettingsChanged(bool trueStoreBackupFalseRestoreBackup)
    {
      RenderEffectSettingsChanged?.Invoke(this, trueStoreBackupFalseRestoreBackup);
    }
#endregion

    private bool _isSelected;

    private bool _isTruSmileEnabled;
    /// <summary>
    /// Set only by color highlighting. It stops a second "on" from recolouring the part and storing
    /// the backup again.
    /// </summary>
    bool _isHighlighted = false;

    #region INotifyPropertyChanged
    /// <summary>
    /// <see cref="INotifyPropertyChanged"/> event that forwards changed property events.
    /// </summary>
    [field:NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Invokes the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">
    /// The property for which sending events
    /// should be enforced (optional; pass null if manual invocation is required).
    /// </param>
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {

      // Object creation for PropertyChangedEventArgs is required here.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion INotifyPropertyChanged

    /// <summary>
    /// A viewerObject 
    /// </summary>
    public DentalBaseDotNet.ViewerObject? SelectedObject { get; set; } //no property changed event required

    /// <summary>
    /// IsSelected set to true, if underlying object key exists !! WARNING this is ordinarily not true for the 3d object lib !! Call 3dObjectlib select all in subtree, in order to set all IsSelectected states recursively under current node.
    /// </summary>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        // CallerMemberName supplies "IsSelected" here.
        RaisePropertyChanged();
      }
    }
    /// <summary>
    /// Does not raise PropertyChanged.
    /// </summary>
    public System.Nullable<bool> IsExpanded { get; set; } = false;

    /// <summary>
    /// Shortcut to ViewerObject.Filename
    /// </summary>
    public string FullFileName
    {
      get
      {
        // No object, an empty name and the placeholder name (compared ignoring case) all yield "".
        if (SelectedObject != null && !String.IsNullOrEmpty(SelectedObject.FileName) && !String.Equals(SelectedObject.FileName, UninitializedString, StringComparison.InvariantCultureIgnoreCase))
        {
          return SelectedObject.FileName;
        }
        else
        {
          return "";
        }
      }
    }

    /// <summary>
    /// Shortcut to ViewerObject.ID
    /// </summary>
    public int ID
    {
      get
      {
        // -1 means no wrapped object.
        int ret = -1;
        if (SelectedObject != null)
        {
          ret = SelectedObject.ViewerObjectID;
        }
        return ret;
      }
    }

    /// <summary>
    /// Shortcut to ViewerObject.Visible
    /// </summary>
    public bool Visible
    {
      // Visible and Opacity require SelectedObject to be non-null; there is no fallback.
      get { return SelectedObject.Visible; }
      set
      {
        SelectedObject.Visible = value;
      }
    }

    /// <summary>
    /// Shortcut to ViewerObject.Opacity
    /// </summary>
    public double Opacity
    {
      get { return SelectedObject.Opacity; }
      set
      {
        SelectedObject.Opacity = value;
      }
    }

    /// <summary>
    /// returns true, iff wrapped 3dobject has class ToothPart
    /// </summary>
    public bool IsToothPart
    {
      get
      {
        return SelectedObject != null && SelectedObject is ToothPart;
      }
    }

    /// <summary>
    /// returns PartType.ToString() for 3d objetcs of instance ToothPart, returns Markup for Dental3dMarkup, returns 'wrapped 3d object dotnet type' otherwise.
    /// </summary>
    public string ObjectTypeName
    {
      get
      {
        if(IsToothPart)
        {
          return ((ToothPart)SelectedObject).PartType.ToString();
        }
        else if(SelectedObject is DentalMarkupObject)
        {
          return typeof(DentalMarkupObject).ToString();
        }
        else
        {
          // With a debugger attached, any other type throws, including a null object. Without one,
          // the type name is returned, or Undefined when there is no object.
          if (System.Diagnostics.Debugger.IsAttached)
            throw new Exception("Unexpected object type found! Consider to handle this type properly!");
          return (SelectedObject == null) ? ToothPartType.Undefined.ToString() : SelectedObject.GetType().ToString();
        }
      }
    }

    public string SHA256FileHash
    {
      get
      {
        string stringSHA = string.Empty;

        if (IsToothPart)
        {          
          ToothPart? part = SelectedObject as ToothPart;
          // Tooth model part types keep their hash under a different mesh data key from parts
          // loaded from a file. Non-tooth objects give "".
          if (ToothPartTypeCollection.ToothModelToothPartTypes.Contains(part.PartType))
          {
            stringSHA = part.GetMeshData_String("ToothModelFileHashSHA"); //if imported via data tooth lib
          }
          else
          {
            stringSHA = part.GetMeshData_String("LoadToothPartFileHash");
          }
        }
        return stringSHA;
      }
    }

    /// <summary>
    /// Shortcut to ViewerObject.SelectedObjectColor
    /// </summary>
    public System.Drawing.Color SelectedObjectColor
    {
      // The color is held only in this wrapper. It defaults to the configured
      // "SelectedObjectColor" and is used when no explicit highlight color is passed.
      get
      { return _selectedObjectColor; }
      set { _selectedObjectColor = value; }
    }

    /// <summary>
    /// if wrapped viewer object is of ToothPart, the casted object is returned, otherwise null.
    /// </summary>
    public ToothPart? Part
    {
      get
      {
        if (!IsToothPart)
          return null;
        return (SelectedObject as ToothPart);
      }
    }

    /// <summary>
    /// returns prefered object name for display to user, e.g. "tooth (16)"
    /// </summary>
    public string DisplayName
    {
      get
      {
        if (SelectedObject == null)
        {
          if (System.Diagnostics.Debugger.IsAttached)
            System.Diagnostics.Debugger.Break();
          // Debugger.Break only stops when a debugger is attached. Otherwise the translated
          // "unknown" text is returned.
          return DentalConfig.ConfigBase.Translation["RegisterDicomProcessorBase.SelectableViewerObject.DisplayName.Unknown"];
        }
        // Default for non-tooth objects that are neither markups nor given a user-defined name.
        string ret = SelectedObject.VisibilityGroupName;
        if (IsToothPart)
        {

          var numberString = Part.ToothNumberStringForDisplay;
          // For example, part type "tooth" and number "16" give "tooth (16)".
          ret = Part.PartTypeForDisplay + " (" + numberString + ")";

          int? loadToothByDialog = Part.GetMeshData_Int("LoadToothPartByDialog");
          // The file name is shown only for parts loaded by dialog with a real file name. Unlike
          // FullFileName, this placeholder check is case-sensitive.
          if (loadToothByDialog != null && loadToothByDialog > 0 && !String.IsNullOrEmpty(Part.FileName) && !String.Equals(Part.FileName, UninitializedString)) //hide filename, if not imported by user-file
        {
            var fileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(Part.FileName);
            if (String.IsNullOrEmpty(DisplayNameUserDefined))
            {

              ret = fileName + " (" + numberString + ")";
            }
            else
            {
              // A user-defined name replaces the file name, but the tooth number suffix is kept.
              ret = DisplayNameUserDefined + " (" + numberString + ")";
            }
        }
        else if (!String.IsNullOrEmpty(DisplayNameUserDefined)) //this is true for "Preview model" e.g.
        {
          // Here the user-defined name replaces the whole text, including the number.
          ret = DisplayNameUserDefined;
        }
        }
        else
        {
          DentalMarkupObject? dmo = SelectedObject as DentalMarkupObject;
          if(dmo != null)
          {
            ret = DentalConfig.ConfigBase.Translation["Markups"]+" (" + dmo.Text + ")";
          }
          else if(!String.IsNullOrEmpty(DisplayNameUserDefined)) //this is true for "Preview model" e.g.
        {
            ret = DisplayNameUserDefined;
          }
        }
        return ret;
      }
    }
    /// <summary>
    /// Naming the root node e.g. with "Preview model" or importing tooth parts by user dental asm model with "scan data x"
    /// </summary>
    public string DisplayNameUserDefined
    {
      get
      {
        // The part's override is used only while no name has been assigned here. Assigning null
        // brings it back.
        if (IsToothPart && !String.IsNullOrEmpty(Part.NameOverrideForDisplay) && _displayNameUserDefined == null)
          return Part.NameOverrideForDisplay;
        else
          return _displayNameUserDefined;
      }
      set
      {
        _displayNameUserDefined = value;
      }
    }

    /// <summary>
    /// returns tool tip text for display, e.g. full filename of tooth objects...
    /// </summary>
    public string DisplayToolTip
    {
      get
      {
        if (!String.IsNullOrEmpty(FullFileName))
        {
          return FullFileName;
        }
        else
        {
          // Shown whenever FullFileName is empty, including when there is no wrapped object.
          return DentalConfig.ConfigBase.Translation["SelectableViewerObject.HasNoFileNameInfo"];
        }
      }
    }
   
    public DentalConfig.RenderEffectSettings.RenderEffectSettings? RenderEffectSettingsBackup
    {
      get
      {
        return _renderEffectSettingsBackup;
      }
      set
      {
        _renderEffectSettingsBackup = value;
      }
    }

    /// <summary>
    /// Setting this reapplies color highlighting whatever HighlightMode is. True forces recolouring
    /// even when already highlighted and skips storing a new backup. When not selected, either
    /// value restores the default color.
    /// </summary>
    public bool IsTruSmileEnabled
    {//this flag will be overwritten by calling HighlightSelectedPart via user-defined rendering settings (next correct handled further below)
      get 
      {
        return _isTruSmileEnabled;
      }
      set
      {
        _isTruSmileEnabled = value;
        HighlightSelectedObjectByColor(IsSelected, enforceOverwriteTruSmileRenderEffect: value);
      }
    }


     #region SelectableViewerObject Constructors
    /// <summary>
    /// constructor for wrapper object to selectable objects in content browser
    /// </summary>
    /// <param name="vo"></param>
    public SelectableViewerObject(DentalBaseDotNet.ViewerObject vo) : this(vo, false)
    { }

    /// <summary>
    /// constructor for wrapper object to selectable objects in content browser
    /// </summary>
    /// <param name="vo"></param>
    /// <param name="checkedState"></param>
    public SelectableViewerObject (DentalBaseDotNet.ViewerObject vo, bool checkedState)
    {
      SelectedObject = vo;
      _isSelected = checkedState;
      // The short name is refreshed once here, not when SelectedObject is reassigned later.
      if (IsToothPart)
        Part.UpdateShortName();
    }

    /// <summary>
    /// auto deleting of bounding box
    /// </summary>
    ~SelectableViewerObject()
    {
      // Runs only when the garbage collector finalizes the wrapper, so the box can stay in the
      // scene until then.
      if (_boundingBox != null)
      {
        _boundingBox.Visible = false;
        _boundingBox.Viewer.RemoveObject(_boundingBox, true); //not removed in manual freemem "ExecuteCommand("FreeObject", _box.ID);"
      }
    }
    /// <summary>
    /// clones this object
    /// </summary>
    /// <returns></returns>
    public SelectableViewerObject Clone()
    {
      // Only the wrapped object and selection are copied. HighlightMode, names, color, backup and
      // bounding box start fresh.
      SelectableViewerObject ret = new SelectableViewerObject(this.SelectedObject)
      {
        IsSelected = this.IsSelected
      };
      return ret;
    }
    /// <summary>
    /// creates a box object encapsulating the wrapped 3d objects bbox, then adding to viewer scene
    /// </summary>
    void CreateBoundingBoxIfRequired()
    {
      // Only tooth parts get a box, so bounding box highlighting does nothing for other objects.
      if (SelectedObject == null || !(SelectedObject is ToothPart))
        return;
      if (_boundingBox == null)
      {
        // Created once. Its extent is copied from the part's bounds now, and later changes to the
        // part are not reflected.
        _boundingBox = new DentalBaseDotNet.BoxObject(SelectedObject.Viewer);
        _boundingBox.SerializationDisabled = true;
        _boundingBox.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SelectedObjectHighlightingColor"));//diffuse
        _boundingBox.Wireframe = true;
        _boundingBox.LineThickness = 2.0;
        _boundingBox.DrawStyle3D = DentalBaseDotNet.DrawStyle3D.wireframe;
        _boundingBox.Box = SelectedObject.BoundingBox;
        // Stays hidden until a highlight request turns it on.
        _boundingBox.Visible = false;
        SelectedObject.Viewer.AddObject(_boundingBox);
      }
    }
    DentalBaseDotNet.BoxObject? _boundingBox;

    /// <summary>
    /// highlights current 3d object by displaying a bbox around it's bounds or by coloring
    /// </summary>
    
    /// <param name="trueOnFalseOff"></param>
    /// <param name="useThisColor">if null, the current box color is kept</param>
    void HighlightSelectedObjectByBoundingBox(bool trueOnFalseOff, System.Drawing.Color? useThisColor = null)
    {
      CreateBoundingBoxIfRequired();

      if (_boundingBox != null)
      {
        _boundingBox.Visible = trueOnFalseOff;
        // Without a color, the box keeps its previous color, initially the configured highlighting
        // color.
        if(useThisColor != null)
        _boundingBox.SetColorDiffuseAndSpecular(useThisColor.Value);
      }
    }
    System.Drawing.Color _selectedObjectColor = Config.ColorParams.GetColor("SelectedObjectColor");
    /// <summary>
    /// A file name equal to this counts as no file.
    /// </summary>
    string UninitializedString = "uninitialized_string";
    
    void HighlightSelectedObjectByColor(bool trueOnFalseOff, bool enforceOverwriteTruSmileRenderEffect = false, System.Drawing.Color? useThisColor = null)
    {
      if (IsToothPart)
      {
        var colorUsed = useThisColor ?? SelectedObjectColor;
        DentalBaseDotNet.RenderMaterial rm = Config.ColorParams.GetRenderMaterial(Part.PartType);
        // The early return also keeps store and restore events paired: one backup store per
        // highlight.
        if (_isHighlighted && trueOnFalseOff && !enforceOverwriteTruSmileRenderEffect)
        {//if not, every click takes a new full color value (returned via Config.ColorParams.GetRenderMaterial(Part.PartType).ColorDiffuse)
          return;
        }
        // Switching off resets the diffuse color to the configured color for this part type.
        rm.ColorDiffuse = trueOnFalseOff ? colorUsed : Config.ColorParams.GetRenderMaterial(Part.PartType).ColorDiffuse;
        Part.RenderMaterial = rm;
        _isHighlighted = trueOnFalseOff;

        if (trueOnFalseOff)
        {
          if(!enforceOverwriteTruSmileRenderEffect)
          {//do not store again TruSmile face color, since this breaks the protocol of setting and removing selected object color
            OnRenderEffectSettingsChanged(trueStoreBackupFalseRestoreBackup:true);//store TruSmile settings
          }
          Part.SetRenderEffect("None"); //remove TruSmile masking
        }
        else
        {
          // Raised on every "off" call, even if no backup was stored before.
          OnRenderEffectSettingsChanged(trueStoreBackupFalseRestoreBackup: false);//restore TruSmile settings
        }
      }
    }

    public void HighlightSelectedObject(bool trueOnFalseOff, System.Drawing.Color? useThisColor = null)
    {
      // When no color is given, the bounding box keeps its current color and color mode uses
      // SelectedObjectColor.
      switch (HighlightMode)
      {
        case HighlightModeForSelectedObject.BoundingBox:
          HighlightSelectedObjectByBoundingBox(trueOnFalseOff, useThisColor);
          break;
        case HighlightModeForSelectedObject.Color:
            HighlightSelectedObjectByColor(trueOnFalseOff, useThisColor: useThisColor);
            break;
        default:
          break;
      }
    }
    #endregion
  }
  #endregion
}
