using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using static DentalBaseDotNet.Viewer;

namespace EvreNor
{
    /// <summary>
    /// Our wrapper class for the TextObject. In addition, the Note contains two spheres to change
    /// the direction of an arrow that points to a custom 3D location. Also the text can be moved by a sphere, too.
    /// </summary>
    [Serializable]
    public class DentalMarkupObject : TextObject
    {
        private const double _initialNoteMarkerRadiusRelativeToView = 0.03;
        private const double _initialTextMarkerRadius = 2;
        /// <summary>
        /// Font size is the text marker radius times this, e.g. 1.5 gives 9.
        /// </summary>
        private const double _textFontToMarkerRadiusRatio = 6;
        /// <summary>
        /// Multiplier on the text offset that lifts the text 2 % beyond the sphere radius.
        /// </summary>
        private const double _offsetVectorMultiplicator = 1.02;
        public const double SphereRadiusToArrowRadiusRatio = 1.5;
        /// <summary>
        /// The arrow body radius is this fraction of the arrow length, e.g. 40 mm gives a 1 mm
        /// body.
        /// </summary>
        public const double ArrowBodyRadiusToLengthRatio = 0.025;

        private Color _initialColor = Config.ColorParams.GetColor("DefaultMarkupColor");

        /// <summary>
        /// The sign of the manipulation value tells whether a model hit is required. The absolute
        /// value says which sphere is affected: 1 is the note sphere, 2 the text sphere.
        /// </summary>
        private int _currentManipulation = 0; //-1 if moving arrow head, -2 if moving text in 3D, 1 if moving the note sphere, 2 if moving the text sphere
        private SphereObject _noteSphere = null;
        private SphereObject _textSphere = null;
        private ArrowObject _arrow = null;
        private bool _addToGropSelector = true;
        private Color? _SphereColor = null;
        private List<Tooth> _ClickTeeth = null; //tooth or teeth at which the markup was clicked / created
        private WeakReferenceT<ViewerObject> _ClickObjectRef = null;
        private bool _showArrow = true;
        private bool? _JawMovementIgnoreAlways = null; //if at the lower jaw, dentalmarkupObject will not rotate with the jaw, if represented as texture!
        [field: NonSerialized]
        private string _LastDebugMarkupEditorLogAssociatedToothNumbersAndClickObject = null;
        public bool SetTextOnNoteSpherePosition = false;
        public ToothPart ClickToothPart
        {
            get
            {
                return this.ClickObject as ToothPart;
            }
            set
            {
                this.ClickObject = value;
            }
        }
        /// <summary>
        /// This is the ClickObject that caused this note, wrapped into a weak reference. You can get it by calling <see cref="ClickObject"/>.
        /// If the object does not exists or was disposed, then you will get a null reference by querying this property.
        /// </summary>
        public ViewerObject ClickObject
        {
            get
            {
                if (_ClickObjectRef == null)
                    return null;
                ViewerObject o = _ClickObjectRef.Target;
                if (o != null && !o.IsDisposedViewerObject)
                    return o;
                return null;
            }
            set
            {
                if (value == null)
                {
                    _ClickObjectRef = null;
                }
                _ClickObjectRef = new WeakReferenceT<ViewerObject>(value);
                this.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
            }
        }
        /// <summary>
        /// Sets teeth from <see cref="ClickObject"/>.
        /// </summary>
        public void SetClickTeethFromClickObject()
        {
            this.SetClickTeethFromClickObject(this.ClickObject);
        }
        /// <summary>
        /// Sets teeth from clickObject parameter. Also works if clickObject parameter is null.
        /// </summary>
        /// <param name="clickObject"></param>
        public void SetClickTeethFromClickObject(ViewerObject clickObject)
        {
            var tp = clickObject as ToothPart;
            if (tp == null)
            {
                this._ClickTeeth = null;
            }
            else
            {
                this._ClickTeeth = tp.Teeth;
            }
            this.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
        }
        /// <summary>
        /// This is the tooth or teeth at which the note was clicked at.
        /// As with other tooth part objects, this property returns a copy.
        /// </summary>
        public List<Tooth> ClickTeeth
        {
            get
            {
                if (_ClickTeeth == null)
                {
                    return null;
                }
                // Returns a copy; changing the returned list does not change the note.
                return new List<Tooth>(_ClickTeeth);
            }
            set
            {
                if (value == null)
                {
                    _ClickTeeth = null;
                    return;
                }
                // The list is copied on set as well, so the caller's list stays independent.
                _ClickTeeth = new List<Tooth>(value);
            }
        }
        /// <summary>
        /// Returns if ToothPart at upper or at lower jaw. Might be null if jaw cannot be determined or teeth are defined. 
        /// </summary>
        /// <returns></returns>
        public bool? ClickedTeethIsLowerJaw
        {
            get
            {
                var tp = this.ClickToothPart;
                if (tp != null)
                {
                    bool? isLower = tp.IsLower;
                    if (isLower != null)
                        return tp.IsLower;
                }
                if (_ClickTeeth != null && this._ClickTeeth.Count > 0)
                {
                    var t0 = this._ClickTeeth[0].IsLower;
                    // All clicked teeth must agree on the jaw. Teeth from both jaws, or any tooth
                    // with an unknown jaw, give null.
                    if (t0 != null && !_ClickTeeth.Any(t => t.IsLower != t0))
                        return t0;
                }
                return null;
            }
        }
        /// <summary>
        /// If true, then the note will not be rotated with the lower jaw, at least if the note is located at the lower jaw and ApplicationSettings.DentalMarkupObjectIgnoreJawMovement is false.
        /// 
        /// If applicationSettings.DentalMarkupObjectIgnoreJawMovement is true, then JawMovementIgnoreAlways will always return true.
        /// </summary>
        public bool? JawMovementIgnoreAlways
        {
            get
            {
                // A note whose jaw cannot be determined always ignores jaw movement. So does every
                // note when the application setting is on. Otherwise the stored value is returned,
                // which may be null.
                if (this.ClickedTeethIsLowerJaw == null)
                    return true;
                if (Config.ApplicationSettings.DentalMarkupObjectIgnoreJawMovement)
                    return true;
                return this._JawMovementIgnoreAlways;
            }
            set
            {
                this._JawMovementIgnoreAlways = value;
            }
        }
        /// <summary>
        /// Logging code for the markup editor
        /// </summary>
        public void DebugMarkupEditorLogAssociatedToothNumbersAndClickObject()
        {
            if (!Config.ApplicationSettings.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject)
                return;
            var teethStr = this.ClickTeeth == null ? "null" : ToothList.ToothNumbersForFileNames(this.ClickTeeth, true);
            var newLogStr = " Pos=" + this._noteSpherePosition + " ClickTeeth=" + teethStr + " ClickObject=" + this.ClickObject;
            // Only changed text is logged, so a drag that leaves the note unchanged writes no
            // repeated lines.
            if (!string.Equals(newLogStr, this._LastDebugMarkupEditorLogAssociatedToothNumbersAndClickObject))
            {
                this._LastDebugMarkupEditorLogAssociatedToothNumbersAndClickObject = newLogStr;
                Viewer.LogPrintf("DentalMarkup:" + newLogStr);
            }
        }

        /// <summary>
        /// The color of the spheres.
        /// </summary>
        public Color SphereColor
        {
            get
            {
                // Until SphereColor is set, spheres follow ObjectColor, because that setter
                // changes _initialColor.
                return (_SphereColor == null) ? _initialColor : (Color)_SphereColor;
            }
            set
            {
                if (this._noteSphere != null)
                {
                    this._noteSphere.SetColorDiffuseAndSpecular(value);
                    this._noteSphere.ColorAmbient = value;
                }
                if (this._textSphere != null)
                {
                    this._textSphere.SetColorDiffuseAndSpecular(value);
                    this._textSphere.ColorAmbient = value;
                }
                this._SphereColor = value;
            }
        }
        
        /// <summary>
        /// Indicates whether the spheres are currently visible. 
        /// </summary>
        public bool SpheresVisible
        {
            get
            {
                // True only when both spheres exist and both are visible.
                return _noteSphere != null && _textSphere != null && _noteSphere.Visible && _textSphere.Visible;
            }
            set
            {
                // Does nothing unless both spheres exist.
                if (this._noteSphere != null && this._textSphere != null)
                {
                    this._noteSphere.Visible = value;
                    this._textSphere.Visible = value;
                }
            }
        }

        /// <summary>
        /// The sphere that is used to adjust the position of the arrow end
        /// </summary>
        public SphereObject NoteSphere
        {
            get
            {
                return this._noteSphere;
            }
        }
        /// <summary>
        /// The sphere that is used to adjust the position of the text on the arrow start
        /// </summary>
        public SphereObject TextSphere
        {
            get
            {
                return this._textSphere;
            }
        }
        /// <summary>
        /// The arrow.
        /// </summary>
        public ArrowObject Arrow
        {
            get
            {
                return this._arrow;
            }
        }
        /// <summary>
        /// Color of the arrow
        /// </summary>
        public Color ArrowColor
        {
            get
            {
                if (this._arrow == null)
                    return Color.Magenta;
                return this._arrow.ColorDiffuse;
            }
            set
            {
                if (this._arrow == null)
                    return;
                this._arrow.SetColorDiffuseAndSpecular(value);
                this._arrow.ColorAmbient = value;
            }
        }
        /// <summary>
        /// Indicates if the arrow is visible or not
        /// </summary>
        public bool ShowArrow
        {
            get
            {
                return this._showArrow;
            }
            set
            {
                this._showArrow = value;
                // Visibility is only refreshed once the arrow exists.
                if (this._arrow != null)
                    this.UpdateObjectsVisibility();
            }
        }
        public bool InvertArrowDirection
        {
            get;
            protected set;
        } = false;
        /// <summary>
        /// End of the arrow
        /// </summary>
        public Vec3 NoteSpherePosition
        {
            get
            {
                return this._noteSpherePosition;
            }
            set
            {
                this._noteSpherePosition = value;
                // A NaN or infinite note position is stored but not applied to the sphere.
                // UpdateObjectsVisibility then hides the note. The text position setter below
                // instead keeps its last valid value.
                if (!value.isNaN_Or_Infinity)
                {
                    if (this._noteSphere != null)
                    {
                        this._noteSphere.Location = value;
                        this.RaisePropertyChanged();
                    }
                }
            }
        }
        /// <summary>
        /// Start of the arrow
        /// </summary>
        public Vec3 TextSpherePosition
        {
            get
            {
                return this._textSpherePosition;
            }
            set
            {
                // Invalid text positions are dropped, so the stored text position is only NaN if
                // it began that way.
                if (!value.isNaN_Or_Infinity)
                {
                    this._textSpherePosition = value;
                }
                if (!value.isNaN_Or_Infinity)
                {
                    if (this._textSphere != null)
                    {
                        this._textSphere.Location = value;
                        this.UpdateTextLayoutAndSphereRadius();
                        this.RaisePropertyChanged();
                    }
                }
            }
        }
        public static Color DefaultColor
        {
            get
            {
                return Config.ColorParams.GetColor("DefaultMarkupColor");
            }
        }
        /// <summary>
        /// The color of the text and the markers
        /// </summary>
        public Color ObjectColor
        {
            get
            {
                return _initialColor;
            }
            set
            {
                _initialColor = value;
                SetAllColors(_initialColor);
                this.RaisePropertyChanged();
            }
        }
        public double FontSizeInPt
        {
            get
            {
                // Example: FontSize 9 with a slider value of 2 reports 18.
                return this.FontSize * Config.ApplicationSettings.DentalMarkupObjectDefaultTextSizeInitialSliderState.Value.Value;
            }
        }
        /// <summary>
        /// Computes the default text from NoteSphere offset, depending on the text size in mm
        /// </summary>
        public Vec3 TextFromTextSphereOffset
        {
            get
            {
                if (Viewer == null)
                    return Vec3.Zero;
                double radiusOfTextMarker = 0;
                if (this._textSphere != null && this._textSphere.IsAddedToViewer && this._textSphere.Visible)
                    radiusOfTextMarker = this.RadiusOfTextMarker;
                // The offset lifts the text just clear of the text sphere. Example: radius 1.5
                // gives 1.5 × 1.02 = 1.53 along the view's up axis. A hidden, missing or
                // not-yet-added sphere gives a zero offset, so the text sits on the sphere
                // position.
                var res = Viewer.ViewAxisUp * radiusOfTextMarker * _offsetVectorMultiplicator;
                return res;

            }
        }

        /// <summary>
        /// The radius of the text marker
        /// </summary>
        private double RadiusOfTextMarker
        {
            get
            {
                // Non-positive or NaN values fall back to the defaults: 2 for the text marker and
                // 0.03 for the note marker. The setters below also ignore such values, so a
                // zero-length arrow never shrinks a sphere to nothing.
                if (this._RadiusOfTextMarker <= 0 || double.IsNaN(this._RadiusOfTextMarker))
                {
                    return _initialTextMarkerRadius;
                }
                return this._RadiusOfTextMarker;
            }
            set
            {
                if (double.IsNaN(value) || value <= 0)
                    return;
                if (this._textSphere != null)
                    this._textSphere.Radius = value;
                this._RadiusOfTextMarker = value;

            }
        }
        /// <summary>
        /// The radius of the note marker
        /// </summary>
        private double RadiusOfNoteMarker
        {
            get
            {
                if (this._RadiusOfNoteMarker <= 0 || double.IsNaN(this._RadiusOfNoteMarker))
                {
                    return _initialNoteMarkerRadiusRelativeToView;
                }
                return this._RadiusOfNoteMarker;
            }
            set
            {
                if (double.IsNaN(value) || value <= 0)
                    return;
                // While a drag is running, the note sphere keeps its current size. The value is
                // still stored and is used when the sphere is next created.
                if (this._currentManipulation == 0 && this._noteSphere != null)
                {
                    this._noteSphere.Radius = value;
                }
                this._RadiusOfNoteMarker = value;

            }
        }
        private double _RadiusOfTextMarker = _initialTextMarkerRadius;
        private double _RadiusOfNoteMarker = _initialNoteMarkerRadiusRelativeToView;

        private Vec3 _noteSpherePosition = Vec3.NaN;
        private Vec3 _textSpherePosition = Vec3.NaN;

        /// <summary>
        /// If true, you can't move the spheres on the text.
        /// </summary>
        public bool TextPositionLocked
        {
            get
            {
                return this._textPositionLocked;
            }
            set
            {
                this._textPositionLocked = value;
                this.UpdateObjectsVisibility();
            }
        }
        bool _textPositionLocked = true;

        /// <summary>
        /// Indicates whether the text size will be adjusted to always fit the arrow length. The new size will be
        /// adjusted approximately as described at <see cref="UpdateTextLayoutAndSphereRadius()"/>.
        /// </summary>
        public bool AutoscaleTextOnSizeChanging
        {
            get
            {
                if (this.AutoscaleTextOnSizeChangingTemporaryLock)
                    return false;
                return this._autoscaleTextOnSizeChanging;
            }
            set
            {
                this._autoscaleTextOnSizeChanging = value;
            }
        }
        private bool _autoscaleTextOnSizeChanging = true;
        /// <summary>
        /// If true, scaling the text is temporarily disabled
        /// </summary>
        [XmlIgnore]
        public bool AutoscaleTextOnSizeChangingTemporaryLock
        {
            get
            {
                return this._autoscaleTextOnSizeChangingTemporaryLock;
            }
            set
            {
                this._autoscaleTextOnSizeChangingTemporaryLock = value;
            }
        }
        [NonSerialized]
        private bool _autoscaleTextOnSizeChangingTemporaryLock = false;
        /// <summary>
        /// If true, you can't change the position of the spheres on the end of the arrow
        /// </summary>
        public bool DestinationPositionLocked
        {
            get
            {
                return this._destinationPositionLocked;
            }
            set
            {
                this._destinationPositionLocked = value;
                this.UpdateObjectsVisibility();
            }
        }
        private bool _destinationPositionLocked = true;
        /// <summary>
        /// Indicates if the markup can be changed by the owner
        /// </summary>
        public bool UserCanEditThisMarkup
        {
            get
            {
                return _userCanEditThisMarkup;
            }
        }
        /// <summary>
        /// Indicate if the markup can be changed by the owner.
        /// </summary>
        private bool _userCanEditThisMarkup = true;
        /// <summary>
        /// Indicates if you are able to change the markup in the markup editor.
        /// </summary>
        public bool IsEditableInEditor = true;

        /// <summary>
        /// Indicates whether serialization is disabled. The arrow follows this value.
        /// </summary>
        public override bool SerializationDisabled
        {
            get
            {
                return base.SerializationDisabled;
            }
            set
            {
                base.SerializationDisabled = value;
                if (this._arrow != null)
                    this._arrow.SerializationDisabled = value;
                if (this._noteSphere != null)
                    this._noteSphere.SerializationDisabled = false;
                if (this._textSphere != null)
                    this._textSphere.SerializationDisabled = false;
            }
        }
        /// <summary>
        /// Computes oriented bounding box of this object together with the visible arrow and spheres.
        /// </summary>
        public OBox3 BoundingBoxOCompleteDentalMarkupObject
        {
            get
            {
                List<Vec3> listOfAllPoints = this.BoundingBoxO.Corners;

                if (this._arrow != null && this._arrow.Visible)
                    listOfAllPoints.AddRange(this._arrow.BoundingBoxO.Corners);
                if (this._noteSphere != null && this._noteSphere.Visible)
                    listOfAllPoints.AddRange(this._noteSphere.BoundingBoxO.Corners);
                if (this._textSphere != null && this._textSphere.Visible)
                    listOfAllPoints.AddRange(this._textSphere.BoundingBoxO.Corners);
                return new OBox3(listOfAllPoints);
            }
        }
        private bool m_IsInitialized = false;
        /// <summary>
        /// Creates the note with its arrow pointing from textPos to arrowDestination.
        /// </summary>
        /// <param name="viewer"></param>
        /// <param name="text"></param>
        /// <param name="fontSize"></param>
        public DentalMarkupObject(Viewer viewer, string text, double fontSize, Vec3 arrowDestination, Vec3 textPos, bool userCanEditThisMarkupInMarkupEditor, ViewerObject clickObject = null, bool addToGropSelector = true, bool autoscaleTextOnSizeChanging = true, bool invertArrowDirection = false) : base(viewer, text, fontSize)
        {
            this.InvertArrowDirection = invertArrowDirection;
            this.AutoscaleTextOnSizeChanging = autoscaleTextOnSizeChanging;
            this._addToGropSelector = addToGropSelector;
            this._userCanEditThisMarkup = userCanEditThisMarkupInMarkupEditor;
            this.OnTextChanged += OnTextChangedEvent;
            this.OnFontSizeChanged += OnFontSizeChangedEvent;
            this._noteSpherePosition = arrowDestination;
            this._textSpherePosition = textPos;

            this.Type = ViewerObjectType.None;
            // The stored positions keep any NaN, but the arrow uses the origin for it so it can be
            // built. With invertArrowDirection the arrow runs from the destination to the text.
            var lineSegment = invertArrowDirection ? new LineSegment(arrowDestination.isNaN_Or_Infinity ? Vec3.Zero : arrowDestination, textPos.isNaN_Or_Infinity ? Vec3.Zero : textPos) : new LineSegment(textPos.isNaN_Or_Infinity ? Vec3.Zero : textPos, arrowDestination.isNaN_Or_Infinity ? Vec3.Zero : arrowDestination);
            this._arrow = new ArrowObject(viewer,lineSegment);

            this._arrow.ColorAmbient = _initialColor;
            this._arrow.SetColorDiffuseAndSpecular(_initialColor);
            this._arrow.DrawStyle3D = DrawStyle3D.NoEdges;
            this._arrow.BodyHeadLengthRatio = 0.15;
            this._arrow.BodyRadiusToLengthRatio = ArrowBodyRadiusToLengthRatio;
            this._arrow.Type = ViewerObjectType.None;
            this._arrow.SerializationDisabled = this.SerializationDisabled;
            this.ClickObject = clickObject;
            this.SetClickTeethFromClickObject(clickObject);
            this.ColorAmbient = _initialColor;
            this.SetColorDiffuseAndSpecular(_initialColor);

            // Both lock setters call UpdateObjectsVisibility, which returns early until
            // m_IsInitialized is true. The real refresh happens just below.
            this.TextPositionLocked = false;
            this.DestinationPositionLocked = false;
            // This must be set before the two update calls, since both return at once while it is
            // false.
            this.m_IsInitialized = true;
            this.UpdateObjectsVisibility();
            this.UpdateVisiblityGroupName();
            // These handlers are attached only after the initial updates, so none of them fire
            // during construction.
            this.OnVisibilityChanged += DentalNote_OnVisibilityChanged;
            this.OnOpacityChanged += DentalNote_OnOpacityChanged;
            this.OnAddObjectToViewer += this.DentalMarkupObject_OnAddObjectToViewer;
            this.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
            
        }

        private void DentalMarkupObject_OnAddObjectToViewer(ViewerObject obj)
        {
            this.UpdateObjectsVisibility();
            this.UpdateVisiblityGroupName();
        }

        private void OnTextChangedEvent(object sender, EventArgs args)
        {
            this.UpdateVisiblityGroupName();
            this.RaisePropertyChanged(nameof(this.Text));
        }
        private void OnFontSizeChangedEvent(object sender, EventArgs args)
        {
            this.RaisePropertyChanged(nameof(this.FontSizeInPt));
        }

        [OnDeserialized]
        protected void OnObjectDeserialized(StreamingContext context)
        {
            // Each handler is removed before it is added, so it is attached once whether or not
            // the delegates came back with the serialized state.
            this.OnTextChanged -= OnTextChangedEvent;
            this.OnFontSizeChanged -= OnFontSizeChangedEvent;
            this.OnVisibilityChanged -= DentalNote_OnVisibilityChanged;
            this.OnOpacityChanged -= DentalNote_OnOpacityChanged;
            this.OnAddObjectToViewer -= this.DentalMarkupObject_OnAddObjectToViewer;
            // Fields marked NonSerialized are not initialised on deserialization, so the set would
            // otherwise be null.
            this._pendingUpdates = new HashSet<string>();
            if (!this._wasDisposed && !this.IsDisposedViewerObject)
            {
                this.OnTextChanged += OnTextChangedEvent;
                this.OnFontSizeChanged += OnFontSizeChangedEvent;
                this.m_IsInitialized = true;
                this.OnVisibilityChanged += DentalNote_OnVisibilityChanged;
                this.OnOpacityChanged += DentalNote_OnOpacityChanged;
                this.OnAddObjectToViewer += this.DentalMarkupObject_OnAddObjectToViewer;

                // _IsEditable is set first and then the public setter is assigned false. The
                // setter always runs its full path: it detaches the mouse handlers, disposes any
                // spheres and refreshes visibility and group names. A deserialized note therefore
                // starts without editing spheres until IsEditable is set again.
                this._IsEditable = true;
                this.IsEditable = false; //to update the spheres
                // Deferred to the WPF dispatcher at Render priority so the layout runs after
                // deserialization has finished. This requires a running WPF Application.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(this.UpdateTextLayoutAndSphereRadius), System.Windows.Threading.DispatcherPriority.Render);
            }
            else if (this._wasDisposed && !this.IsDisposedViewerObject)
            {
                this._wasDisposed = false;
                Dispose(true);
            }
        }
        private bool _wasDisposed;
        protected override void Dispose(bool disposing)
        {
            // Dispose runs its body once; later calls do nothing.
            if (!_wasDisposed)
            {
                // The spheres and the arrow are disposed before the base object.
                AddRemoveControlPoints(false);
                if (this._arrow != null)
                {
                    this._arrow.Dispose();
                    this._arrow = null;
                }
                Viewer viewer = this.Viewer;
                if (viewer != null)
                {
                    viewer.MouseMove -= this.Viewer_MouseMove;
                    viewer.MouseUp -= this.Viewer_MouseUp;
                }
                this.OnVisibilityChanged -= DentalNote_OnVisibilityChanged;
                this.OnOpacityChanged -= DentalNote_OnOpacityChanged;
                this.OnAddObjectToViewer -= this.DentalMarkupObject_OnAddObjectToViewer;
                OnTextChanged -= OnTextChangedEvent;
                this.OnFontSizeChanged -= OnFontSizeChangedEvent;
                this._wasDisposed = true;
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Indicates if you are able to change the markup via double click or move the marker spheres. If false, all markers will be hidden.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _IsEditable;
            }
            set
            {
                // A disposed object never becomes editable.
                this._IsEditable = value && !this.IsDisposedViewerObject;
                Viewer viewer = this.Viewer;
                if (viewer != null)
                {
                    // The handlers are removed first so repeated assignments never double them.
                    viewer.MouseMove -= this.Viewer_MouseMove;
                    viewer.MouseUp -= this.Viewer_MouseUp;
                    if (this._IsEditable)
                    {
                        viewer.MouseMove += this.Viewer_MouseMove;
                        viewer.MouseUp += this.Viewer_MouseUp;
                    }
                }
                this.AddRemoveControlPoints(this._IsEditable);
                this.UpdateObjectsVisibility();
                this.UpdateVisiblityGroupName();
            }
        }
        private bool _IsEditable = true;
        /// <summary>
        /// This is relatively expensive.
        /// </summary>
        /// <param name="onOff"></param>
        public void AddRemoveControlPoints(bool onOff)
        {
            if (onOff)
            {
                //add remove spheres
                if (this._noteSphere == null || this._noteSphere.IsDisposedViewerObject)
                {
                    // A missing or invalid stored position places the new sphere at the text
                    // location.
                    this._noteSphere = new SphereObject(this.Viewer, this._noteSpherePosition.isNaN_Or_Infinity ? this.Location : this._noteSpherePosition, this.RadiusOfNoteMarker, true);
                    this._noteSphere.ColorAmbient = _initialColor;
                    this._noteSphere.SetColorDiffuseAndSpecular(_initialColor);
                    this.Viewer.AddObject(this._noteSphere);
                }
                if (this._textSphere == null || this._textSphere.IsDisposedViewerObject)
                {
                    this._textSphere = new SphereObject(this.Viewer, this._textSpherePosition.isNaN_Or_Infinity ? this.Location : this._textSpherePosition, this.RadiusOfTextMarker, false);
                    this._textSphere.ColorAmbient = _initialColor;
                    this._textSphere.SetColorDiffuseAndSpecular(_initialColor);
                    this.Viewer.AddObject(this._textSphere);
                }

            }
            else
            {
                if (this._noteSphere != null)
                {
                    this._noteSphere.Dispose();
                    this._noteSphere = null;
                }
                if (this._textSphere != null)
                {
                    this._textSphere.Dispose();
                    this._textSphere = null;
                }
            }
            // Handlers are detached and reattached only while editable. Removal with a new
            // delegate instance works because delegates compare by target and method.
            if (this._noteSphere != null)
            {
                this._noteSphere.OnMouseDownObject -= new OnMouseDownObjectEvent(this.Sphere_OnMouseDownObject);
                this._noteSphere.OnViewerObjectLocationChanged -= new OnViewerObjectLocationChangedEvent(this.Sphere_OnViewerObjectLocationChanged);
                if (this._IsEditable)
                {
                    this._noteSphere.OnMouseDownObject += new OnMouseDownObjectEvent(this.Sphere_OnMouseDownObject);
                    this._noteSphere.OnViewerObjectLocationChanged += new OnViewerObjectLocationChangedEvent(this.Sphere_OnViewerObjectLocationChanged);
                }
            }
            if (this._textSphere != null)
            {
                this._textSphere.OnMouseDownObject -= new OnMouseDownObjectEvent(this.Sphere_OnMouseDownObject);
                this._textSphere.OnViewerObjectLocationChanged -= new OnViewerObjectLocationChangedEvent(this.Sphere_OnViewerObjectLocationChanged);
                if (this._IsEditable)
                {
                    this._textSphere.OnMouseDownObject += new OnMouseDownObjectEvent(this.Sphere_OnMouseDownObject);
                    this._textSphere.OnViewerObjectLocationChanged += new OnViewerObjectLocationChangedEvent(this.Sphere_OnViewerObjectLocationChanged);
                }
            }
            this.UpdateTextLayoutAndSphereRadius();
        }

        private void UpdateSpheresAndArrow(ViewerObject updatedObject)
        {
            // Only this note's own spheres can move the arrow.
            if (updatedObject == null || this._arrow == null || (updatedObject != this._noteSphere && updatedObject != this._textSphere)) 
                return;
            if (updatedObject == this._noteSphere)
            {
                // Moving the note sphere keeps the arrow start and replaces its end; moving the
                // text sphere does the reverse.
                this.UpdateSpheresAndArrow(this.InvertArrowDirection ? this._arrow.End : this._arrow.Start, updatedObject.Location);
            }
            else
            {
                this.UpdateSpheresAndArrow(updatedObject.Location, this.InvertArrowDirection ? this._arrow.Start : this._arrow.End);
            }

        }
        /// <summary>
        /// updates spheres and arrow, using newStart and newEnd after model transformation
        /// </summary>
        /// <param name="newStart"></param>
        /// <param name="newEnd"></param>
        public void UpdateSpheresAndArrow(Vec3 newStart, Vec3 newEnd)
        {
            // Squared length above 1e-4 means the ends are more than 0.01 apart. Closer ends leave
            // the arrow and positions unchanged, but the layout below is refreshed anyway.
            if ((newStart - newEnd).SquareLength > 1e-4)
            {
                if (this._arrow != null)
                {
                    // The arrow gets its new ends before the sphere setters run. If moving a
                    // sphere re-enters through its location-changed handler, that handler then
                    // reads the final arrow ends.
                    this._arrow.Start = this.InvertArrowDirection ? newEnd : newStart;
                    this._arrow.End = this.InvertArrowDirection ? newStart : newEnd;
                }
                this.TextSpherePosition = newStart;
                this.NoteSpherePosition = newEnd;
            }
            this.UpdateTextLayoutAndSphereRadius();
        }
        /// <summary>
        /// Recomputes the marker radius from the arrow length, scales the font if
        /// <see cref="AutoscaleTextOnSizeChanging"/> is set, and places the text above the text sphere
        /// (along <see cref="Viewer.ViewAxisUp"/>) or on the note sphere.
        /// </summary>
        public void UpdateTextLayoutAndSphereRadius()
        {
            if (this._arrow != null)
            {
                Vec3 arrowDirection = this._arrow.End - this._arrow.Start;
                if (arrowDirection.Length > 1e-4)
                {
                    // Sphere radius is arrow length × 0.025 × 1.5, which is arrow length × 0.0375,
                    // so the sphere is 1.5 times the arrow body radius. Example: a 40 mm arrow has
                    // a 1 mm body, a 1.5 mm text sphere and, with autoscale on, font size 1.5 × 6
                    // = 9.
                    this.RadiusOfTextMarker = arrowDirection.Length * ArrowBodyRadiusToLengthRatio * SphereRadiusToArrowRadiusRatio;
                    if (this.AutoscaleTextOnSizeChanging)
                        this.FontSize = this.RadiusOfTextMarker * _textFontToMarkerRadiusRatio;
                    if (this._noteSphere != null)
                    {
                        this._noteSphere.RadiusRelativeToViewMaximum = this.RadiusOfTextMarker;
                    }
                }
                // With no valid text position the text location stays unchanged.
                // SetTextOnNoteSpherePosition puts the text on the arrow's target instead of above
                // its start.
                if (!_textSpherePosition.isNaN_Or_Infinity)
                {
                    this.Location = this.SetTextOnNoteSpherePosition
                        ? this._noteSpherePosition
                        : this._textSpherePosition + this.TextFromTextSphereOffset;
                }
            }
        }
        /// <summary>
        /// Sets the new ambient, diffuse and specular colors for all (child) objects
        /// </summary>
        /// <param name="newColor"></param>
        private void SetAllColors(Color newColor)
        {
            if (this._noteSphere != null)
            {
                this._noteSphere.ColorAmbient = newColor;
                this._noteSphere.SetColorDiffuseAndSpecular(newColor);
            }
            if (this._textSphere != null)
            {
                this._textSphere.ColorAmbient = newColor;
                this._textSphere.SetColorDiffuseAndSpecular(newColor);
            }
            if (this._arrow != null)
            {
                this._arrow.ColorAmbient = newColor;
                this._arrow.SetColorDiffuseAndSpecular(newColor);
            }
            this.ColorAmbient = newColor;
            this.SetColorDiffuseAndSpecular(newColor);
        }

        public override void TransformWithDataUpdate(Matrix4 transformationMatrix)
        {
            // Both ends are transformed, and the arrow, spheres and text are rebuilt from them.
            this.UpdateSpheresAndArrow(transformationMatrix * this.TextSpherePosition, transformationMatrix * this.NoteSpherePosition);
        }
        // Event handler to update text, arrow and sphere locations
        private void Sphere_OnViewerObjectLocationChanged(ViewerObject objThatChanged, Vec3 oldLocation)
        {
            // Notifications without a real move are ignored.
            if (this.Viewer == null || objThatChanged.Location == oldLocation)
                return;
            this.UpdateSpheresAndArrow(objThatChanged);
        }
        /// <summary>
        /// This is just to spare the case at which the mouse goes up out of the current mouse picking ray after e.g. mouse
        /// down on a sphere on clicking near a sphere behind the arrow and before the viewer receives the mouse up event on the sphere.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Viewer_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends any drag even when the mouse-up lands on a different object than the sphere.
            if (_currentManipulation != 0)
            {
                this.ResetCurrentManipulationMode();
            }
        }
        // This updates the sphere's positions
        private void Viewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Viewer == null)
                return;
            // Without an active drag, mouse moves do nothing.
            if (this._currentManipulation == 0) //nothing changes. so we don't need to compute object locations
                return;
            // Both the event's button and the current button state must be the left button alone,
            // and mouse view mode must be off.
            if (!this.IsEditable || e.Button != MouseButtons.Left || this.Viewer.IsMouseViewIsActivated || System.Windows.Forms.Control.MouseButtons != MouseButtons.Left)
                return;

            if (e != null && e.Button != MouseButtons.Left)
                return;


            Vec3 curMousePosition = Vec3.NaN;

            // The drag plane faces the camera and passes through the sphere being moved. Mouse
            // motion therefore changes the sphere's position only across the screen, never in
            // depth.
            CPlane plane = new CPlane(Viewer.ViewDirection, (this._currentManipulation == 1 || this._currentManipulation == -1) ? this.NoteSpherePosition : this.TextSpherePosition); //dragging plane depends on what sphere is moved

            // No intersection, e.g. a ray parallel to the plane, leaves the positions as they are.
            if (!Viewer.MouseRay.Intersect(plane, ref curMousePosition))
                return;



            bool mouseColliderFound = false;
            bool shiftkeydown = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0;
            ViewerObject clickedObject = null;
            // Operator precedence makes this read as (!shift && mode != 2) || mode < 0. Dragging
            // the note sphere without Shift, or running mode -1 or -2, searches the model under
            // the cursor for a hit point. Dragging the text sphere (mode 2) never searches, and
            // neither does dragging the note sphere with Shift held. Spheres and arrows are
            // skipped so the note never snaps onto its own parts.
            if (!shiftkeydown && this._currentManipulation != 2 || this._currentManipulation < 0) //while moving the arrow head or text, spheres are not allowed to be mouse colliders
            {
                foreach (ObjectPartInfo info in Viewer.ObjectsUnderCursor)
                {
                    if (info.ViewerObject != null && !(info.ViewerObject is SphereObject) && !(info.ViewerObject is ArrowObject))
                    {
                        if (!info.LocationGlobal.isNaN_Or_Infinity)
                        {
                            curMousePosition = info.LocationGlobal;
                            clickedObject = info.ViewerObject;
                            mouseColliderFound = true;
                            break;
                        }
                    }
                }
                // Modes -1 and -2, and the note sphere dragged without Shift, stop here when
                // nothing on the model is hit. The note end then stays where it was instead of
                // falling onto the drag plane. With Shift held in mode 1, the plane point from
                // above is used.
                if (this._currentManipulation < 0 || !shiftkeydown)
                {
                    if (!mouseColliderFound)
                        return;
                }

            }
            this.UpdateSphereColorsDuringRunningEditMode(mouseColliderFound);
            switch (this._currentManipulation)
            {
                case -1:
                case 1:
                    {
                        this.NoteSpherePosition = curMousePosition;
                        if (clickedObject != null)
                        {
                            this.ClickObject = clickedObject;
                            this.SetClickTeethFromClickObject(clickedObject);
                        }
                    }
                    break;
                case -2:
                case 2:
                    {
                        this.TextSpherePosition = curMousePosition;
                    }
                    break;
            }
            Viewer.FreeformSetIgnoreEventsUntilNextMouseUp();
            DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
        }
        /// <summary>
        /// If event came for this object, determines which sphere is picked and activates sphere manipulation
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        private void Sphere_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (this.Viewer == null || argsMayBeNull == null || argsMayBeNull.ViewerObject == null)
                return;
            if (!this.IsEditable || argsMayBeNull.Button != MouseButtons.Left || this.Viewer.IsMouseViewIsActivated || System.Windows.Forms.Control.MouseButtons != MouseButtons.Left || !this.IsEditableInEditor)
                return;
            if (argsMayBeNull.IgnoreFurtherEvents)
                return;

            if (this.Viewer.IsMouseViewIsActivated || System.Windows.Forms.Control.MouseButtons != MouseButtons.Left)
                return;

            if (argsMayBeNull.ViewerObject == this._noteSphere && !this.DestinationPositionLocked)
            {
                this.ContinueManipulationWithMouseDownEvent(1, argsMayBeNull);
                // The mouse-down is marked as handled so the viewer does not also process it, and
                // the next mouse-up is also skipped.
                argsMayBeNull.IgnoreFurtherEvents = true;
                this.Viewer.OnMouseUpObjectIgnoreNextFurtherEvents = true;
                this.RaisePropertyChanged(nameof(this.Selected)); //Hint: This is important for DentalModel, for example, to call UpdateMarkups on hiding the spheres by mouse up
            }
            else if (argsMayBeNull.ViewerObject == this._textSphere && !this.TextPositionLocked)
            {
                this.ContinueManipulationWithMouseDownEvent(2, argsMayBeNull);
                argsMayBeNull.IgnoreFurtherEvents = true;
                this.Viewer.OnMouseUpObjectIgnoreNextFurtherEvents = true;
                this.RaisePropertyChanged(nameof(this.Selected)); //Hint: This is important for DentalModel, for example, to call UpdateMarkups on hiding the spheres by mouse up
            }
            else if (this._currentManipulation != 0)
                this.ResetCurrentManipulationMode();
            this.ResetSphereMouseColliders();
            this.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
        }
        /// <summary>
        /// Activates sphere manipulation with treatment of additional mouse move event. Might be called externally,
        /// e.g. if mouse move event is called before mouse down event on a sphere.
        /// </summary>
        /// <param name="ManipulationType"></param>
        /// <param name="args"></param>
        public void ContinueManipulationWithMouseDownEvent(int ManipulationType, ViewerMouseEventArgs args)
        {

            // Passing 0 ends the drag. Negative types start with the spheres coloured as if a
            // collider was found.
            if (ManipulationType == 0)
            {
                this.ResetCurrentManipulationMode();
            }
            else
            {
                _currentManipulation = ManipulationType;
                this.ResetSphereMouseColliders();
                // Collider and colour state are refreshed right away, so the first frame of the
                // drag already shows the new mode.
                this.UpdateSphereColorsDuringRunningEditMode(this._currentManipulation < 0);
            }
            this.DebugMarkupEditorLogAssociatedToothNumbersAndClickObject();
        }
        private void DentalNote_OnVisibilityChanged(ViewerObject obj)
        {
            if (Viewer == null)
                return;
            this.UpdateObjectsVisibility();
        }
        /// <summary>
        /// Just copies opacity to all childs
        /// </summary>
        /// <param name="obj"></param>
        private void DentalNote_OnOpacityChanged(ViewerObject obj)
        {
            if (this.Viewer == null)
                return;
            foreach (ViewerObject item in this.ChildObjects)
            {
                // Copies this note's opacity to each child's arrow and spheres; every child is
                // taken to be a DentalMarkupObject.
                DentalMarkupObject dn = item as DentalMarkupObject;
                if (dn.Arrow != null)
                    dn.Arrow.Opacity = this.Opacity;
                if (dn.NoteSphere != null)
                    dn.NoteSphere.Opacity = this.Opacity;
                if (dn.TextSphere != null)
                    dn.TextSphere.Opacity = this.Opacity;

            }
        }
        private void UpdateObjectsVisibility()
        {

            if (!this.m_IsInitialized)
                return;
            if (this.Viewer == null || this._arrow == null)
                return;
            // A visible note whose ends are not both finite hides itself and skips the rest of
            // this update.
            if (base.Visible) //hide if this and arrow object contains NaN values
            {
                if (this._noteSpherePosition.isNaN_Or_Infinity || this._textSpherePosition.isNaN_Or_Infinity)
                {
                    base.Visible = false;
                    return;
                }
            }
            // The arrow and the spheres follow this object's added state. Spheres are only created
            // on adding when the note is editable.
            if (!this.IsAddedToViewer)
            {
                if (this._arrow.IsAddedToViewer)
                {
                    this.AddRemoveControlPoints(false);
                    this._arrow.IsAddedToViewer = false;
                }
            }
            else
            {
                if (!this._arrow.IsAddedToViewer)
                {
                    this._arrow.IsAddedToViewer = true;
                    this.AddRemoveControlPoints(this.IsEditable);
                }
            }
            this._arrow.Visible = this.Visible && this._showArrow && this.IsAddedToViewer;


            this.SpheresVisible = this.Visible && this.IsEditable && this.IsAddedToViewer;
            // Every child object is taken to be a DentalMarkupObject with an arrow. Each child
            // copies this note's arrow and sphere visibility.
            foreach (ViewerObject item in this.ChildObjects)
            {
                DentalMarkupObject dn = item as DentalMarkupObject;
                dn._arrow.Visible = this._arrow.Visible;
                dn.SpheresVisible = this.SpheresVisible;
            }
            this.ResetSphereMouseColliders();
            // The layout is refreshed last, after the arrow and spheres have their final state.
            this.UpdateTextLayoutAndSphereRadius();
        }
        /// <summary>
        /// Indicates whether mouse colliding spheres are picked during a sphere manipulation process. If so, the spheres change their colors
        /// </summary>
        /// <param name="mouseColliderFound"></param>
        private void UpdateSphereColorsDuringRunningEditMode(bool mouseColliderFound)
        {
            if (this._noteSphere != null)
            {
                // Green means the cursor is on a model surface; orange means it is not.
                if (Math.Abs(this._currentManipulation) == 1)
                    this._noteSphere.SetColorDiffuseAndSpecular(mouseColliderFound ? Color.LightGreen : Color.Orange);
            }
            if (this._textSphere != null)
            {
                if (Math.Abs(this._currentManipulation) == 2)
                    this._textSphere.SetColorDiffuseAndSpecular(mouseColliderFound ? Color.LightGreen : Color.Orange);
            }
        }
        /// <summary>
        /// Resets the operation of moving of the arrow head or of the text sphere
        /// </summary>
        private void ResetCurrentManipulationMode()
        {
            if (this._currentManipulation != 0)
            {
                this._currentManipulation = 0;
                this.ResetSphereMouseColliders();
            }
        }
        /// <summary>
        /// Enables or disables sphere mouse colliders
        /// </summary>
        private void ResetSphereMouseColliders()
        {
            if (this._noteSphere != null)
            {
                // A locked sphere, or any sphere while a drag runs, is not a mouse collider.
                // During a drag the cursor ray therefore reaches the model instead of the spheres.
                this._noteSphere.IsMouseCollider = (this._destinationPositionLocked == true || this._currentManipulation != 0) ? MouseColliderState.NoCollider : MouseColliderState.EntireObject;
                // Only the sphere being dragged keeps its highlight colour. The other sphere
                // returns to SphereColor.
                if (this._currentManipulation == 0 || Math.Abs(this._currentManipulation) != 1)
                {
                    this._noteSphere.SetColorDiffuseAndSpecular(this.SphereColor);
                }
            }
            if (this._textSphere != null)
            {
                this._textSphere.IsMouseCollider = (this._textPositionLocked == true || this._currentManipulation != 0) ? MouseColliderState.NoCollider : MouseColliderState.EntireObject;
                if (this._currentManipulation == 0 || Math.Abs(this._currentManipulation) != 2)
                {
                    this._textSphere.SetColorDiffuseAndSpecular(this.SphereColor);
                }
            }
            // Negative modes are coloured as if a collider was found, i.e. green. Positive modes
            // show orange until the first move finds one.
            if (this._currentManipulation != 0)
            {
                this.UpdateSphereColorsDuringRunningEditMode(this._currentManipulation < 0);
            }
        }
        /// <summary>
        /// Creates a group name like \Markups\blabla$ and assigns it to all created spheres, the arrow and this object itself.
        /// </summary>
        private void UpdateVisiblityGroupName()
        {
            if (!this.m_IsInitialized)
                return;
            if (IsDisposedViewerObject)
                return;
            // Notes created with addToGropSelector false never get a group name.
            if (!this._addToGropSelector)
                return;

            // Example: text "Caries" gives "\Markups\Caries$" and empty text gives
            // "\Markups\<??>$". A note not added to the viewer gets null.
            string visiblityGroupName = this.Text;
            if (!this.IsAddedToViewer)
            {
                visiblityGroupName = null;
            }
            else
            {
                if (string.IsNullOrEmpty(visiblityGroupName))
                    visiblityGroupName = "<??>";
                visiblityGroupName = "\\Markups\\" + visiblityGroupName + "$";
            }
            if (this._noteSphere != null)
            {
                // Spheres join the group only while the note is editable; the arrow and the text
                // always do.
                this._noteSphere.VisibilityGroupName = IsEditable ? visiblityGroupName : null;
                this._noteSphere.Opacity = this.Opacity;
            }
            if (this._textSphere != null)
            {
                this._textSphere.VisibilityGroupName = IsEditable ? visiblityGroupName : null;
                this._textSphere.Opacity = this.Opacity;
            }
            if (this._arrow != null)
            {
                this._arrow.VisibilityGroupName = visiblityGroupName;
                this._arrow.Opacity = this.Opacity;
            }
            this.VisibilityGroupName = visiblityGroupName;
        }

        [field: NonSerialized]
        public override event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the PropertyChanged event for a property. While the application async thread is running,
        /// the update call will be delayed until the running thread group is finished.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // While async tasks run, property names are collected instead of raised. The HashSet
            // merges duplicates, so three Location changes during one task group produce one event
            // once the tasks finish.
            if (AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0)
            {
                if (this._pendingUpdates == null)
                {
                    this._pendingUpdates = new HashSet<string>();
                }
                lock (this._pendingUpdates)
                {
                    this._pendingUpdates.Add(propertyName);

                    // Removing before adding keeps at most one subscription, however many
                    // properties get queued.
                    AsyncAwaitHelperBase.AsyncTasksFinished -= this.AsyncAwaitHelperBase_AsyncTasksFinished; // To Be sure
                    AsyncAwaitHelperBase.AsyncTasksFinished += this.AsyncAwaitHelperBase_AsyncTasksFinished;
                }
                return;
            }

            var h = PropertyChanged;
            if (h != null)
                h(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        [NonSerialized]
        private HashSet<string> _pendingUpdates = new HashSet<string>();


        private void AsyncAwaitHelperBase_AsyncTasksFinished(object sender, EventArgs e)
        {
            // With no pending set there is nothing to raise; only the subscription is dropped.
            if (this._pendingUpdates == null)
            {
                AsyncAwaitHelperBase.AsyncTasksFinished -= this.AsyncAwaitHelperBase_AsyncTasksFinished;
            }
            else
            {
                IEnumerable<string> itemsCopy;
                // The names are copied and cleared under the lock, and the events are raised
                // outside it. A handler that raises again while tasks are still running is queued
                // anew instead of blocking.
                lock (this._pendingUpdates)
                {
                    // Unsubscribe at first.
                    AsyncAwaitHelperBase.AsyncTasksFinished -= this.AsyncAwaitHelperBase_AsyncTasksFinished;


                    itemsCopy = this._pendingUpdates.ToList();
                    this._pendingUpdates.Clear();
                }
                foreach (var p in itemsCopy)
                {
                    RaisePropertyChanged(p);
                }
            }
        }
    }
}
