// Stand-in for the maker's DentalBaseDotNet.Viewer control, its objects and input: object list, picking, selection, mouse/keyboard/touch/3D-mouse input, context menus, locks and events. No renderer: rays come from the camera members, hits from ViewerObject.findRayIntersection.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DentalConfig;
using DentalConfig.Config.Sydavia.XmlSetting;

namespace DentalBaseDotNet;

public partial class Viewer
{
    #region constants and statics

    public const int TouchScreenEnabled_Auto = 0;
    public const int TouchScreenButtonVisibility_Hidden = 0;
    public const int Input3DMouseEnabled_Disabled = 0;

    private static readonly ConcurrentDictionary<Viewer, byte> _allViewers = new();
    private static readonly object _logLock = new();

    public static Cursor CursorOnFocusDefault => Cursors.Default;
    public static Viewer ViewerWithLastMouseEvents { get; set; }
    public static int Input3DMouseViewModeFlagsForAllViewers { get; set; }

    public static void LogPrintf(string message)
    {
        lock (_logLock)
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
    }

    #endregion

    #region events

    public event OnAddObjectEvent OnAddObject;
    public event OnRemoveObjectEvent OnRemoveObject;
    public event OnBeginFrameEvent OnBeginFrame;
    public event OnFinishedFrameEvent OnFinishedFrame;
    public event OnMouseDownObjectEvent OnMouseDownObject;
    public event OnMouseDownObjectEvent OnMouseDownObjectBeforeProcessingObjects;
    public event OnMouseDownObjectEvent OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents;
    public event OnMouseUpObjectEvent OnMouseUpObject;
    public event OnMouseUpObjectEvent OnMouseUpObjectBeforeProcessingObjects;
    public event OnMouseUpObjectEvent OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents;
    public event OnMouseMoveOverObjectEvent OnMouseMoveOverObject;
    public event OnMouseMoveOverObjectEvent OnMouseMoveOverObjectBeforeProcessingObjects;
    public event OnMouseMoveOverObjectEvent OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents;
    public event OnMouseEnterObjectEvent OnMouseEnterObject;
    public event OnMouseLeaveObjectEvent OnMouseLeaveObject;
    public event OnObjectsUnderCursorChangedEvent OnObjectsUnderCursorChanged;
    public event OnViewerObjectSelectedEvent OnViewerObjectSelected;
    public event OnVisibilityChangedEvent OnVisibilityOfObjectChanged;
    public event EventHandler OnVisibilityGroupNameChanged;
    public event OnAnimationPlayerFrameDelegate OnAnimationPlayerFrame;
    public event OnSetRotationCenterBySimulatedMouseWheelDelegate OnSetRotationCenterBySimulatedMouseWheel;
    public event OnUpdatedContextMenusDisabledDelegate OnUpdatedContextMenusDisabled;
    public event OnViewerDrawingViewChangedEvent OnViewerDrawingViewChanged;
    public event OnViewerDrawingScreenMatrixChangedEvent OnViewerDrawingScreenMatrixChanged;
    public event OnViewerAnimateFinishedEvent OnViewerAnimateFinished;
    public event OnViewerDrawingAfterFreformEvent OnViewerDrawingAfterFreeform;
    public event OnViewerDrawingAfterInputEvent OnViewerDrawingAfterInput;
    public event OnViewerCameraChangedByUserInputEvent OnViewerCameraChangedByUserInput;
    public event OnTouchScreenInputEvent OnTouchScreenInput;
    public event EventHandler OnTouchScreenButtonsRenderedAtLeastOnceChanged;
    public event KeyEventHandler OnViewerKeyUp;
    public event KeyEventHandler OnViewerKeyDown;
    public event TemporaryExternal3DMouseEventBlockedCheckerEventHandler TemporaryExternal3DMouseEventBlockedChecker;
    public event OnCreateCutViewContextMenuEvent OnCreateCutViewContextMenu;
    public event OnContextMenuImmediatlyBeforeShowEvent OnContextMenuImmediatlyBeforeShow;
    public event OnContextMenuBeforePerformLayoutEvent OnContextMenuBeforePerformLayout;
    public event GetContextMenuStripContentEvent GetContextMenuStripContent;
    public event OnCreateContextMenuEvent OnCreateContextMenu;
    public event OnPrintfFromDentalBaseEvent OnPrintfFromDentalBase;
    public event OnViewerInputDeviceEventHandler OnViewerInputDeviceEvent;
    public event OnViewerFreeformMovementBeginEventHandler OnViewerFreeformMovementBegin;
    public event EventHandler OnViewerFreeformModePropertiesChanged;
    public event OnViewerFreeformMovementEventHandler OnViewerFreeformMovement;
    public event PolygonSelectionModeDoneEventHandler OnPolygonSelectionPolygonDrawingChanged;
    public event PolygonSelectionModeDoneEventHandler OnPolygonSelectionModeDone;
    public event OnViewerInitializationStateChangedEventHandler OnViewerInitializationStateChanged;

    #endregion

    #region viewer objects and IDs

    private readonly object _objectsLock = new();
    private readonly List<ViewerObject> _viewerObjects = new();
    private readonly Dictionary<int, ViewerObject> _objectsById = new();
    private readonly HashSet<int> _releasedIds = new();
    private readonly Dictionary<IntPtr, ViewerObject> _nativeObjects = new();
    private readonly Dictionary<ViewerObject, Object3DRef> _object3DRefs = new();
    private int _nextViewerObjectId = 1;
    private ViewerObject _setObject3DRefRunningFor;

    public List<ViewerObject> ViewerObjects { get { lock (_objectsLock) return new List<ViewerObject>(_viewerObjects); } }

    public List<ViewerObject> ViewerObjectsKnown
    {
        get { return WithIdMap(() => { lock (_objectsLock) return _objectsById.Values.Union(_viewerObjects).ToList(); }); }
    }

    public bool LockMapIDToViewerObjectIsAcquiredByThisThread => Monitor.IsEntered(_mapIDToViewerObjectLock);

    private T WithIdMap<T>(Func<T> f)
    {
        using (new LockMapIDToViewerObject(this)) return f();
    }

    public int AcquireNextViewerObjectID(ViewerObject obj) => WithIdMap(() =>
    {
        foreach (var kv in _objectsById)
            if (ReferenceEquals(kv.Value, obj)) return kv.Key;
        int id;
        do
        {
            if (_releasedIds.Count > 0) { id = _releasedIds.Min(); _releasedIds.Remove(id); }
            else id = _nextViewerObjectId++;
        } while (_objectsById.ContainsKey(id));
        _objectsById[id] = obj;
        return id;
    });

    public void ReleaseViewerObjectID(int id) => WithIdMap(() =>
    {
        if (_objectsById.Remove(id)) _releasedIds.Add(id);
        return 0;
    });

    public ViewerObject GetViewerObject(int ViewerObject_ViewerObjectID) =>
        WithIdMap(() => _objectsById.TryGetValue(ViewerObject_ViewerObjectID, out var o) ? o : null)
        ?? ViewerObjects.FirstOrDefault(o => o.ViewerObjectID == ViewerObject_ViewerObjectID);

    private void RegisterViewerObjectId(ViewerObject obj) => WithIdMap(() =>
    {
        if (_objectsById.TryGetValue(obj.ViewerObjectID, out var existing) && ReferenceEquals(existing, obj)) return 0;
        if (obj.ViewerObjectID > 0 && existing == null) _objectsById[obj.ViewerObjectID] = obj;
        else AcquireNextViewerObjectID(obj);
        return 0;
    });

    public unsafe ViewerObject GetViewerObject(DentalBase.Object3D* pObj) => GetViewerObject(pObj, false);

    public unsafe ViewerObject GetViewerObject(DentalBase.Object3D* pObj, bool allowViewerObjectByAnyOtherViewer)
    {
        var key = (IntPtr)pObj;
        lock (_objectsLock)
            if (_nativeObjects.TryGetValue(key, out var o)) return o;
        if (!allowViewerObjectByAnyOtherViewer) return null;
        foreach (var v in _allViewers.Keys)
            if (v != this)
                lock (v._objectsLock)
                    if (v._nativeObjects.TryGetValue(key, out var o)) return o;
        return null;
    }

    public unsafe int GetViewerObjectID(DentalBase.Object3D* pObj)
    {
        var o = GetViewerObject(pObj);
        if (o == null) return -1;
        return WithIdMap(() => _objectsById.FirstOrDefault(kv => ReferenceEquals(kv.Value, o)).Key is var k && k != 0 ? k : -1);
    }

    public void SetObject3DRef(ViewerObject vobj, Object3DRef objRef)
    {
        var previous = _setObject3DRefRunningFor;
        _setObject3DRefRunningFor = vobj;
        try
        {
            lock (_objectsLock)
            {
                if (objRef == null) _object3DRefs.Remove(vobj);
                else _object3DRefs[vobj] = objRef;
            }
        }
        finally { _setObject3DRefRunningFor = previous; }
    }

    public ViewerObject GetSetObject3DRefRunningRightNowForThisObject() => _setObject3DRefRunningFor;

    public bool IsAddedObject(ViewerObject obj)
    {
        if (obj == null) return false;
        lock (_objectsLock) return _viewerObjects.Contains(obj);
    }

    public void AddObject(ViewerObject obj)
    {
        if (obj == null) return;
        lock (_objectsLock)
        {
            if (_viewerObjects.Contains(obj)) return;
            _viewerObjects.Add(obj);
        }
        _allViewers.TryAdd(this, 0);
        RegisterViewerObjectId(obj);
        obj.IsAddedToViewer = true;
        OnAddObject?.Invoke(obj);
        OnAddObjectFinished(obj);
    }

    public void OnAddObjectFinished(ViewerObject obj)
    {
        _pickableCountDirty = true;
        EnforceDrawSoon();
    }

    public void RemoveObject(ViewerObject obj) => RemoveObject(obj, false);

    public void RemoveObject(ViewerObject obj, bool disposeObjectNow_otherwise_you_have_to_dispose_it)
    {
        if (obj == null) return;
        bool removed;
        lock (_objectsLock)
        {
            removed = _viewerObjects.Remove(obj);
            _selectedObjects.Remove(obj);
            _pickableObjects.Remove(obj);
            _nonPickableObjects.Remove(obj);
            _vertexSelections.Remove(obj);
            _freeformObjectsActive.Remove(obj);
            foreach (var k in _nativeObjects.Where(kv => ReferenceEquals(kv.Value, obj)).Select(kv => kv.Key).ToList())
                _nativeObjects.Remove(k);
        }
        if (removed)
        {
            obj.IsAddedToViewer = false;
            obj.IsSelected = false;
            _objectsUnderCursor.RemoveAll(p => p != null && ReferenceEquals(p.ViewerObject, obj));
            InvokeOnRemoveObjectEvent(obj);
            OnRemoveObjectFinished(obj);
        }
        if (disposeObjectNow_otherwise_you_have_to_dispose_it)
            (obj as IDisposable)?.Dispose();
    }

    public void InvokeOnRemoveObjectEvent(ViewerObject obj) => OnRemoveObject?.Invoke(obj);

    public void OnRemoveObjectFinished(ViewerObject obj)
    {
        _pickableCountDirty = true;
        EnforceDrawSoon();
    }

    public int CountObjectsByType(ViewerObjectType type) => ViewerObjects.Count(o => o.Type == type);

    public List<ViewerObject> GetViewerObjectsSortedByDistanceTo(Vec3 location) =>
        ViewerObjects.OrderBy(o => (o.Location - location).Length).ToList();

    public List<ViewerObject> GetViewerObjectsSortedByDistanceTo(Vec3 location, ViewerObjectType type) =>
        ViewerObjects.Where(o => o.Type == type).OrderBy(o => (o.Location - location).Length).ToList();

    public void ShowAllObjects()
    {
        foreach (var o in ViewerObjects)
        {
            if (o.Visible) continue;
            o.Visible = true;
            RaiseOnVisiblityOfObjectChangedEvent(o);
        }
        EnforceDrawSoon();
    }

    public void ZoomToObjects(IEnumerable<ViewerObject> viewerObjects)
    {
        var list = viewerObjects?.Where(o => o != null).ToList();
        if (list == null || list.Count == 0) return;
        ZoomToScene(DetermineSceneBox(list, false, false));
    }

    public void RaiseOnVisiblityOfObjectChangedEvent(ViewerObject obj)
    {
        _pickableCountDirty = true;
        OnVisibilityOfObjectChanged?.Invoke(obj);
    }

    public void RaiseOnVisibilityGroupNameChanged(ViewerObject vobjOrnull) =>
        OnVisibilityGroupNameChanged?.Invoke((object)vobjOrnull ?? this, EventArgs.Empty);

    public void InitMeshAcceleratorsForRays()
    {
        _pickableCountDirty = true;
        UpdateObjectsUnderMouseCursor(true);
    }

    #endregion

    #region selection and picking

    private readonly List<ViewerObject> _selectedObjects = new();
    private readonly HashSet<ViewerObject> _pickableObjects = new();
    private readonly HashSet<ViewerObject> _nonPickableObjects = new();
    private ViewerObjectType? _pickableTypes;
    private bool _pickableCountDirty = true;
    private int _pickableCount;

    public List<ViewerObject> SelectedObjects
    {
        get { lock (_objectsLock) return new List<ViewerObject>(_selectedObjects); }
        set
        {
            List<ViewerObject> added;
            lock (_objectsLock)
            {
                var newList = (value ?? new List<ViewerObject>()).Where(o => o != null).Distinct().ToList();
                added = newList.Except(_selectedObjects).ToList();
                foreach (var o in _selectedObjects.Except(newList)) o.IsSelected = false;
                foreach (var o in newList) o.IsSelected = true;
                _selectedObjects.Clear();
                _selectedObjects.AddRange(newList);
            }
            foreach (var o in added) InvokeOnViewerObjectSelectedEvent(o);
            EnforceDrawSoon();
        }
    }

    public bool VisualizeSelectedDisabled { get; set; }
    public bool IlluminatePickableState { get; set; }

    public bool IlluminatePickableStateIgnore() => !IlluminatePickableState || IsMouseViewIsActivated || SuppressUserInput;

    public void InvokeOnViewerObjectSelectedEvent(ViewerObject obj) => OnViewerObjectSelected?.Invoke(obj);

    public bool isPickableType(ViewerObjectType type) => _pickableTypes == null || (_pickableTypes.Value & type) != 0;

    public int SetPickableObjectTypes(ViewerObjectType objectTypes)
    {
        _pickableTypes = objectTypes;
        _pickableCountDirty = true;
        return PickableObjectCount;
    }

    public void SetPickableObjectTypes()
    {
        _pickableTypes = null;
        _pickableCountDirty = true;
    }

    public bool IsPickableObject(ViewerObject pObj)
    {
        if (pObj == null) return false;
        lock (_objectsLock)
        {
            if (_pickableObjects.Contains(pObj)) return true;
            if (_nonPickableObjects.Contains(pObj)) return false;
        }
        return isPickableType(pObj.Type);
    }

    public void SetPickableObject(ViewerObject pObj, bool onOff)
    {
        if (pObj == null) return;
        lock (_objectsLock)
        {
            (onOff ? _pickableObjects : _nonPickableObjects).Add(pObj);
            (onOff ? _nonPickableObjects : _pickableObjects).Remove(pObj);
        }
        _pickableCountDirty = true;
    }

    public int PickableObjectCount
    {
        get
        {
            if (_pickableCountDirty)
            {
                _pickableCount = ViewerObjects.Count(o => o.Visible && IsPickableObject(o));
                _pickableCountDirty = false;
            }
            return _pickableCount;
        }
    }

    #endregion

    #region rays and objects under cursor

    private List<ObjectPartInfo> _objectsUnderCursor = new();
    private Point _lastMousePosition = new(-1, -1);
    private Point _rendererMousePosition = new(-1, -1);
    private Ray _mouseRayOfLastFrame;
    private bool _doNotForceObjectsUnderMouseUpdateUntilNextMouseUp;

    public Vec3 AdditionalMouseOrTouchRayDisplacement { get; set; }

    public Ray MouseRayAtMousePositionInViewer(int X, int Y)
    {
        double w = Math.Max(1, ClientSize.Width), h = Math.Max(1, ClientSize.Height);
        double nx = (X + 0.5) / w * 2 - 1, ny = 1 - (Y + 0.5) / h * 2;
        var right = ViewAxisRight.GetNormalizedOrDefault(Vec3.AxisX);
        var up = ViewAxisUp.GetNormalizedOrDefault(Vec3.AxisY);
        var dir = ViewDirection.GetNormalizedOrDefault(-Vec3.AxisZ);
        var onViewPlane = ViewCenter + right * (nx * ViewWidth / 2) + up * (ny * ViewHeight / 2);
        Vec3 origin, direction;
        if (PerspectiveViewFOV > 0 && !ViewPosition.isNaN_Or_Infinity)
        {
            origin = ViewPosition;
            direction = (onViewPlane - origin).GetNormalizedOrDefault(dir);
        }
        else
        {
            double depth = Math.Max(1.0, Math.Max(ViewWidth, ViewHeight)) * 100;
            origin = onViewPlane - dir * depth;
            direction = dir;
        }
        return new Ray(origin + AdditionalMouseOrTouchRayDisplacement, direction);
    }

    public Ray MouseRayAtMousePositionOnScreen(int X, int Y)
    {
        var p = PointToClient(new Point(X, Y));
        return MouseRayAtMousePositionInViewer(p.X, p.Y);
    }

    public Ray MouseRay
    {
        get
        {
            var p = _lastMousePosition.X < 0 ? GetMousePositionInViewerCoordinates() : _lastMousePosition;
            return MouseRayAtMousePositionInViewer(p.X, p.Y);
        }
    }

    public Ray MouseRayOfLastFrame => _mouseRayOfLastFrame ?? MouseRay;

    public List<ObjectPartInfo> castRay(Ray ray, bool multipleHitsPerObject, bool restrictToMouseColliders, bool restrictToVisibleObjects, double tMin, double tMax)
    {
        var hits = new List<ObjectPartInfo>();
        if (ray == null) return hits;
        foreach (var o in ViewerObjects)
        {
            if (restrictToVisibleObjects && !o.Visible) continue;
            if (restrictToMouseColliders && (o.IsMouseCollider == MouseColliderState.None || o.IsMouseCollider == MouseColliderState.NotSelectable || !IsPickableObject(o))) continue;
            ObjectPartInfo hit;
            try { hit = o.findRayIntersection(ray); }
            catch (Exception) { continue; }
            if (hit == null) continue;
            var t = hit.DistanceToRayOriginIfApplicable;
            if (t < tMin || t > tMax) continue;
            hits.Add(hit);
        }
        return hits.OrderBy(hh => hh.DistanceToRayOriginIfApplicable).ToList();
    }

    public List<ObjectPartInfo> castRayRespectingMouseColliderStatesVisibilityAndTransparency(Ray ray, bool ConsideringRenderDepthOffsetForOrder)
    {
        var hits = castRay(ray, false, true, true, 0, double.MaxValue).Where(hh => hh.ViewerObject == null || hh.ViewerObject.Opacity > 0).ToList();
        if (ConsideringRenderDepthOffsetForOrder)
            hits = hits.OrderBy(hh => hh.DistanceToRayOriginIfApplicable - (hh.ViewerObject?.RenderDepthOffsetInWorldUnits ?? 0)).ToList();
        return hits;
    }

    public List<ObjectPartInfo> ObjectsUnderCustomMouseRay(Ray MouseRay, bool ConsideringRenderDepthOffsetForOrder) =>
        castRayRespectingMouseColliderStatesVisibilityAndTransparency(MouseRay, ConsideringRenderDepthOffsetForOrder);

    public List<ObjectPartInfo> ObjectsUnderCursor => new(_objectsUnderCursor);

    public List<ObjectPartInfo> ObjectsUnderCursorConsideringRenderDepthOffset =>
        _objectsUnderCursor.OrderBy(hh => hh.DistanceToRayOriginIfApplicable - (hh.ViewerObject?.RenderDepthOffsetInWorldUnits ?? 0)).ToList();

    public int ObjectsUnderCursorCount => _objectsUnderCursor.Count;

    public void UpdateObjectsUnderMouseCursor(bool recastRay) => UpdateObjectsUnderMouseCursor(recastRay, null);

    public void UpdateObjectsUnderMouseCursor(bool recastRay, MouseEventArgs argsMayBeNull)
    {
        if (argsMayBeNull != null) _lastMousePosition = argsMayBeNull.Location;
        if (!recastRay && argsMayBeNull == null) return;
        var ray = argsMayBeNull != null ? MouseRayAtMousePositionInViewer(argsMayBeNull.X, argsMayBeNull.Y) : MouseRay;
        var newHits = castRayRespectingMouseColliderStatesVisibilityAndTransparency(ray, false);
        var oldTop = _objectsUnderCursor.FirstOrDefault()?.ViewerObject;
        var newTop = newHits.FirstOrDefault()?.ViewerObject;
        bool changed = newHits.Count != _objectsUnderCursor.Count ||
                       newHits.Zip(_objectsUnderCursor, (a, b) => !ReferenceEquals(a.ViewerObject, b.ViewerObject)).Any(d => d);
        _objectsUnderCursor = newHits;
        if (!ReferenceEquals(oldTop, newTop))
        {
            if (oldTop != null)
            {
                var leave = CreateViewerMouseEventArgs(argsMayBeNull, null);
                leave.ViewerObject = oldTop;
                OnMouseLeaveObject?.Invoke(leave);
                oldTop.InvokeOnMouseLeaveObject(leave);
            }
            if (newTop != null)
            {
                var enter = CreateViewerMouseEventArgs(argsMayBeNull, newHits[0]);
                OnMouseEnterObject?.Invoke(enter);
                newTop.InvokeOnMouseEnterObject(enter);
            }
        }
        if (changed) OnObjectsUnderCursorChanged?.Invoke(this, ObjectsUnderCursor);
    }

    public int IsObjectUnderCursor(ViewerObject obj)
    {
        for (int i = 0; i < _objectsUnderCursor.Count; i++)
            if (ReferenceEquals(_objectsUnderCursor[i].ViewerObject, obj)) return i;
        return -1;
    }

    public ObjectPartInfo FindObjectUnderCursor(ViewerObject obj) =>
        castRay(MouseRay, false, false, true, 0, double.MaxValue).FirstOrDefault(p => ReferenceEquals(p.ViewerObject, obj));

    public ObjectPartInfo FindObjectUnderCursor(List<ViewerObject> allowed_objects) => FindObjectsUnderCursor(allowed_objects).FirstOrDefault();

    public List<ObjectPartInfo> FindObjectsUnderCursor(List<ViewerObject> allowed_objects) =>
        castRay(MouseRay, false, false, true, 0, double.MaxValue).Where(p => allowed_objects == null || allowed_objects.Contains(p.ViewerObject)).ToList();

    public List<ObjectPartInfo> FindObjectsUnderCursor() => castRay(MouseRay, false, false, true, 0, double.MaxValue);

    public ViewerObject DeleteObjectUnderCursor(bool showMessageBox)
    {
        var obj = _objectsUnderCursor.FirstOrDefault()?.ViewerObject;
        if (obj == null) return null;
        if (showMessageBox && MessageBox.Show(this, "Delete \"" + obj.Name + "\"?", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return null;
        RemoveObject(obj, false);
        return obj;
    }

    public void MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp() => MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(false);

    public void MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(bool force_evenWhenMouseIsNotPressedRightNow)
    {
        if (force_evenWhenMouseIsNotPressedRightNow || Control.MouseButtons != MouseButtons.None)
            _doNotForceObjectsUnderMouseUpdateUntilNextMouseUp = true;
    }

    public bool GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp() => _doNotForceObjectsUnderMouseUpdateUntilNextMouseUp;

    private ViewerMouseEventArgs CreateViewerMouseEventArgs(MouseEventArgs e, ObjectPartInfo info)
    {
        var p = e?.Location ?? _lastMousePosition;
        return new ViewerMouseEventArgs(e?.Button ?? Control.MouseButtons, e?.Clicks ?? 0, p.X, p.Y, e?.Delta ?? 0, info, info?.ViewerObject) { TimePointInMs = GetCurrentTimePointInMs() };
    }

    #endregion

    #region mouse position and timing

    private readonly Dictionary<MouseButtons, ulong> _lastMouseDown = new();
    private readonly Dictionary<MouseButtons, ulong> _lastMouseUp = new();
    private readonly Dictionary<MouseButtons, DateTime> _lastMouseDownTime = new();
    private readonly Dictionary<MouseButtons, DateTime> _lastMouseUpTime = new();
    private readonly List<KeyValuePair<ulong, Point>> _mouseMoveHistory = new();
    private ulong _lastMouseViewModeTime;
    private ulong _timeOfLastInput;

    private static IEnumerable<MouseButtons> ButtonsOf(bool left, bool right, bool middle)
    {
        if (left) yield return MouseButtons.Left;
        if (right) yield return MouseButtons.Right;
        if (middle) yield return MouseButtons.Middle;
    }

    private static IEnumerable<MouseButtons> ButtonsOf(MouseButtons b) =>
        new[] { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle, MouseButtons.XButton1, MouseButtons.XButton2 }.Where(x => (b & x) != 0);

    private static T Latest<T>(Dictionary<MouseButtons, T> d, IEnumerable<MouseButtons> buttons) where T : IComparable<T>
    {
        T best = default;
        foreach (var b in buttons)
            if (d.TryGetValue(b, out var v) && v.CompareTo(best) > 0) best = v;
        return best;
    }

    public ulong GetLastMouseDownMilliseconds(bool left, bool right, bool middle) => Latest(_lastMouseDown, ButtonsOf(left, right, middle));
    public ulong GetLastMouseUpTimeInMs(bool left, bool right, bool middle) => Latest(_lastMouseUp, ButtonsOf(left, right, middle));
    public DateTime GetLastMouseDownTime(MouseButtons mouseButtonsAllowed) => Latest(_lastMouseDownTime, ButtonsOf(mouseButtonsAllowed));
    public DateTime GetLastMouseDownTime(bool left, bool right, bool middle) => Latest(_lastMouseDownTime, ButtonsOf(left, right, middle));
    public DateTime GetLastMouseUpTime(MouseButtons mouseButtonsAllowed) => Latest(_lastMouseUpTime, ButtonsOf(mouseButtonsAllowed));
    public DateTime GetLastMouseUpTime(bool left, bool right, bool middle) => Latest(_lastMouseUpTime, ButtonsOf(left, right, middle));
    public ulong GetLastMouseViewModeTimeInMs() => _lastMouseViewModeTime;
    public ulong GetTimeOfLastInput() => _timeOfLastInput;

    public int GetLastMouseDownOrMouseHoldTimeDistanceInMs(bool left, bool right, bool middle)
    {
        var now = GetCurrentTimePointInMs();
        var pressed = Control.MouseButtons;
        if (ButtonsOf(left, right, middle).Any(b => (pressed & b) != 0)) return 0;
        var down = GetLastMouseDownMilliseconds(left, right, middle);
        return down == 0 ? int.MaxValue : (int)Math.Min(int.MaxValue, now - Math.Min(now, down));
    }

    public Point GetMousePositionInScreenCoordinates() => Control.MousePosition;
    public Point GetMousePositionInViewerCoordinates() => PointToClient(Control.MousePosition);
    public Point GetMousePositionDirectlyByRenderer() => _rendererMousePosition;
    public void SetMousePositionDirectlyByRenderer(Point v) => _rendererMousePosition = v;

    public List<KeyValuePair<Point, ObjectPartInfo>> GenerateObjectPartInfosSinceLastMouseMoveEvents(ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) =>
        MouseMovesBetween(optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0)
            .Select(m => new KeyValuePair<Point, ObjectPartInfo>(m.Value, castRayRespectingMouseColliderStatesVisibilityAndTransparency(MouseRayAtMousePositionInViewer(m.Value.X, m.Value.Y), false).FirstOrDefault()))
            .ToList();

    public List<ViewerMouseEventArgs> GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(ViewerMouseEventArgs baseArg, ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) =>
        MouseMovesBetween(optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0)
            .Select(m => castRayRespectingMouseColliderStatesVisibilityAndTransparency(MouseRayAtMousePositionInViewer(m.Value.X, m.Value.Y), false).FirstOrDefault() is var hit
                ? new ViewerMouseEventArgs(baseArg?.Button ?? MouseButtons.None, baseArg?.Clicks ?? 0, m.Value.X, m.Value.Y, baseArg?.Delta ?? 0, hit, hit?.ViewerObject) { TimePointInMs = m.Key }
                : null)
            .ToList();

    private List<KeyValuePair<ulong, Point>> MouseMovesBetween(ulong start, ulong end)
    {
        lock (_mouseMoveHistory)
            return _mouseMoveHistory.Where(m => (start == 0 || m.Key >= start) && (end == 0 || m.Key <= end)).ToList();
    }

    private void RecordInput() => _timeOfLastInput = GetCurrentTimePointInMs();

    #endregion

    #region mouse, keyboard and view input

    private Point _mouseDownPosition;
    private MouseButtons _mouseViewButtons;
    private bool _mouseViewActive;
    private bool _contextMenuDisabledForNextMouseUp;
    private bool _freeformIgnoreUntilMouseUp;
    private ulong _freeformIgnoreUntil;
    private bool _freeformGoingOn;
    private int _mouseViewRotateDisabledUntilTick;

    public ViewerMouseButtons MouseViewMove { get; set; } = ViewerMouseButtons.Right;
    public ViewerMouseButtons MouseViewRotate { get; set; } = ViewerMouseButtons.Left;
    public int MouseViewZoom { get; set; } = 1;
    public int MouseWheelZoom { get; set; } = 1;
    public int MouseViewRotateTemporaryDisabledTimeout { get; set; }
    public PointF MouseRotationSpeed { get; set; } = new(1f, 1f);
    public PointF MouseTranslationSpeed { get; set; } = new(1f, 1f);
    public int KeyboardViewMove { get; set; } = 1;
    public float KeyboardViewMoveSpeedFactor { get; set; } = 1f;
    public float KeyboardViewRotateSpeedFactor { get; set; } = 1f;
    public bool FixMouseCursorOnViewRotation { get; set; }
    public bool SetRotationCenterByMouseWheelClickDisabled { get; set; }
    public bool MouseLocalMeshNeighborhoodVisualization { get; set; }
    public bool OnMouseUpObjectIgnoreNextFurtherEvents { get; set; }
    public bool ViewerInputFocus { get; set; } = true;
    public bool DoEventsDuringForcedDraws { get; set; }
    public bool IsSingleObjectModeViewer { get; set; }

    private Cursor _cursorOnFocus;
    public Cursor CursorOnFocus
    {
        get => _cursorOnFocus ?? CursorOnFocusDefault;
        set { _cursorOnFocus = value; if (Focused) Cursor = CursorOnFocus; }
    }

    public bool IsMouseViewIsActivated => _mouseViewActive;

    public bool IsMouseDirectlyAboveThisViewerRightNow
    {
        get
        {
            if (!IsHandleCreated || !Visible) return false;
            return ClientRectangle.Contains(PointToClient(Control.MousePosition));
        }
    }

    public bool IsForegroundProcess => Form.ActiveForm != null;
    public bool IsForegroundWindow { get { var f = FindForm(); return f != null && Form.ActiveForm == f; } }

    public bool IsForegroundWindowOrItsOwner
    {
        get
        {
            var active = Form.ActiveForm;
            for (var f = FindForm(); f != null; f = f.Owner)
                if (f == active) return true;
            return false;
        }
    }

    public bool IsForegroundWindowAndWillReceiveMouseEventsDirectly => IsForegroundWindow && (Focused || ContainsFocus);

    private bool ButtonMatches(ViewerMouseButtons binding, MouseButtons pressed)
    {
        if (binding == ViewerMouseButtons.NoButtonsUsed || (int)binding < 0) return false;
        var need = MouseButtons.None;
        if ((binding & ViewerMouseButtons.Left) != 0) need |= MouseButtons.Left;
        if ((binding & ViewerMouseButtons.Right) != 0) need |= MouseButtons.Right;
        if ((binding & ViewerMouseButtons.Center) != 0) need |= MouseButtons.Middle;
        if ((binding & ViewerMouseButtons.Shift) != 0 && (Control.ModifierKeys & Keys.Shift) == 0) return false;
        return need != MouseButtons.None && (pressed & need) == need;
    }

    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); ViewerDotNet_MouseDown(this, e); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); ViewerDotNet_MouseUp(this, e); }
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); ViewerDotNet_MouseMove(this, e); }
    protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); ViewerDotNet_MouseWheel(this, e); }
    protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); ViewerDotNet_KeyDown(this, e); }
    protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); ViewerDotNet_KeyUp(this, e); }
    protected override void OnKeyPress(KeyPressEventArgs e) { base.OnKeyPress(e); ViewerDotNet_KeyPress(this, e); }
    protected override void OnResize(EventArgs e) { base.OnResize(e); ViewerDotNet_Resize(this, e); }

    public void InvokeMouseDown(MouseEventArgs e) => OnMouseDown(e);
    public void InvokeMouseUp(MouseEventArgs e) => OnMouseUp(e);
    public void InvokeMouseMove(MouseEventArgs e) => OnMouseMove(e);
    public void InvokeMouseDoubleClick(MouseEventArgs e) => OnMouseDoubleClick(e);

    public void ViewerDotNet_MouseDown(object sender, MouseEventArgs e)
    {
        if (e == null || SuppressUserInput) return;
        RecordInput();
        ViewerWithLastMouseEvents = this;
        var now = GetCurrentTimePointInMs();
        foreach (var b in ButtonsOf(e.Button)) { _lastMouseDown[b] = now; _lastMouseDownTime[b] = DateTime.Now; }
        _mouseDownPosition = e.Location;
        lock (_mouseMoveHistory) _mouseMoveHistory.Clear();
        if (ViewerInputFocus && !Focused && CanFocus) Focus();
        if (Focused) Cursor = CursorOnFocus;

        UpdateObjectsUnderMouseCursor(true, e);
        var args = CreateViewerMouseEventArgs(e, _objectsUnderCursor.FirstOrDefault());
        OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseDownObjectBeforeProcessingObjects?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseDownObject?.Invoke(args);
        if (!args.IgnoreFurtherEvents) args.ViewerObject?.InvokeOnMouseDownObject(args);
        if (args.IgnoreFurtherEvents) return;

        bool freeformButton = ButtonMatches(FreeformButtons, e.Button) && args.ViewerObject != null && !_freeformIgnoreUntilMouseUp && now >= _freeformIgnoreUntil;
        if (freeformButton)
        {
            bool cancel = false;
            InvokeOnViewerFreeformMovementBegin(args.ViewerObject, ref cancel, null);
            if (!cancel)
            {
                _freeformGoingOn = true;
                lock (_objectsLock) { _freeformObjectsActive.Clear(); _freeformObjectsActive.Add(args.ViewerObject); }
                return;
            }
        }
        bool rotateAllowed = Environment.TickCount - _mouseViewRotateDisabledUntilTick >= 0;
        if ((rotateAllowed && ButtonMatches(MouseViewRotate, e.Button)) || ButtonMatches(MouseViewMove, e.Button))
        {
            _mouseViewActive = true;
            _mouseViewButtons = e.Button;
            _lastMouseViewModeTime = now;
        }
    }

    public void ViewerDotNet_MouseMove(object sender, MouseEventArgs e)
    {
        if (e == null) return;
        var previous = _lastMousePosition;
        _lastMousePosition = e.Location;
        _rendererMousePosition = e.Location;
        ViewerWithLastMouseEvents = this;
        var now = GetCurrentTimePointInMs();
        lock (_mouseMoveHistory)
        {
            _mouseMoveHistory.Add(new KeyValuePair<ulong, Point>(now, e.Location));
            if (_mouseMoveHistory.Count > 1000) _mouseMoveHistory.RemoveRange(0, _mouseMoveHistory.Count - 1000);
        }
        if (SuppressUserInput) return;
        RecordInput();

        if (_mouseViewActive && previous.X >= 0)
        {
            float dx = e.X - previous.X, dy = e.Y - previous.Y;
            if (dx == 0 && dy == 0) return;
            float w = Math.Max(1, ClientSize.Width), h = Math.Max(1, ClientSize.Height);
            if (ButtonMatches(MouseViewRotate, _mouseViewButtons) && !ViewRotationByUserDisabled)
                RotateView(dx * 36f / w * MouseRotationSpeed.X, dy * 36f / h * MouseRotationSpeed.Y, 0f, Vec3.NaN);
            else if (ButtonMatches(MouseViewMove, _mouseViewButtons))
                MoveView(-dx * 20f / w * MouseTranslationSpeed.X, dy * 20f / h * MouseTranslationSpeed.Y);
            _lastMouseViewModeTime = now;
            if (FixMouseCursorOnViewRotation && previous != e.Location)
            {
                Cursor.Position = PointToScreen(previous);
                _lastMousePosition = previous;
            }
            InvokeOnViewerCameraChangedByUserInput();
            EnforceDrawSoon();
            return;
        }

        if (_freeformGoingOn)
        {
            var vobj = _freeformObjectsActive.FirstOrDefault();
            if (vobj != null && previous.X >= 0)
            {
                var a = MouseRayAtMousePositionInViewer(previous.X, previous.Y);
                var b = MouseRayAtMousePositionInViewer(e.X, e.Y);
                InvokeOnViewerFreeformMovement(vobj, Matrix4.Translation(b.Origin - a.Origin), null);
            }
            return;
        }

        if (!_doNotForceObjectsUnderMouseUpdateUntilNextMouseUp || e.Button == MouseButtons.None)
            UpdateObjectsUnderMouseCursor(true, e);
        var args = CreateViewerMouseEventArgs(e, _objectsUnderCursor.FirstOrDefault());
        OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseMoveOverObjectBeforeProcessingObjects?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseMoveOverObject?.Invoke(args);
        if (!args.IgnoreFurtherEvents) args.ViewerObject?.InvokeOnMouseMoveOverObject(args);
    }

    public void ViewerDotNet_MouseUp(object sender, MouseEventArgs e)
    {
        if (e == null) return;
        var now = GetCurrentTimePointInMs();
        foreach (var b in ButtonsOf(e.Button)) { _lastMouseUp[b] = now; _lastMouseUpTime[b] = DateTime.Now; }
        bool wasViewMode = _mouseViewActive, wasFreeform = _freeformGoingOn;
        _mouseViewActive = false;
        _freeformGoingOn = false;
        _freeformIgnoreUntilMouseUp = false;
        _doNotForceObjectsUnderMouseUpdateUntilNextMouseUp = false;
        lock (_objectsLock) _freeformObjectsActive.Clear();
        bool clicked = Math.Abs(e.X - _mouseDownPosition.X) <= SystemInformation.DragSize.Width && Math.Abs(e.Y - _mouseDownPosition.Y) <= SystemInformation.DragSize.Height;
        if (SuppressUserInput) return;
        RecordInput();
        if (wasFreeform) InvokeOnViewerDrawingAfterFreeform(RetVal.OK);

        UpdateObjectsUnderMouseCursor(true, e);
        var args = CreateViewerMouseEventArgs(e, _objectsUnderCursor.FirstOrDefault());
        if (OnMouseUpObjectIgnoreNextFurtherEvents) { OnMouseUpObjectIgnoreNextFurtherEvents = false; args.IgnoreFurtherEvents = true; }
        OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseUpObjectBeforeProcessingObjects?.Invoke(args);
        if (!args.IgnoreFurtherEvents) OnMouseUpObject?.Invoke(args);
        if (!args.IgnoreFurtherEvents) args.ViewerObject?.InvokeOnMouseUpObject(args);

        if (!clicked || args.IgnoreFurtherEvents) { _contextMenuDisabledForNextMouseUp = false; return; }
        if (e.Button == MouseButtons.Middle && !SetRotationCenterByMouseWheelClickDisabled)
            SetRotationCenterBySimulatedMouseWheelClick();
        else if (e.Button == MouseButtons.Right)
        {
            if (_contextMenuDisabledForNextMouseUp) _contextMenuDisabledForNextMouseUp = false;
            else if (!ContextMenusDisabled) ShowContextMenu();
        }
        _ = wasViewMode;
    }

    public virtual void ViewerDotNet_MouseWheel(object sender, MouseEventArgs e)
    {
        if (e == null || e.Delta == 0 || SuppressUserInput || SuppressUserZoom || MouseWheelZoom == 0) return;
        RecordInput();
        double steps = e.Delta / 120.0 * Math.Sign(MouseWheelZoom);
        double height = ViewHeight * Math.Pow(1.1, -steps);
        if (LimitUserZoom)
        {
            if (MinimumUserZoomHeight > 0) height = Math.Max(height, MinimumUserZoomHeight);
            if (MaximumUserZoomHeight > 0) height = Math.Min(height, MaximumUserZoomHeight);
        }
        ViewHeight = height;
        InvokeOnViewerCameraChangedByUserInput();
        EnforceDrawSoon();
    }

    public void ViewerDotNet_KeyDown(object sender, KeyEventArgs e)
    {
        if (e == null) return;
        RecordInput();
        InvokeOnViewerKeyDownEvent(e);
        if (e.Handled || SuppressUserInput || KeyboardViewMove == 0) return;
        if (!intern_IsViewKeyboardHotkeyAllowed((int)e.KeyCode, e.Shift ? 1 : 0, e.Control ? 1 : 0)) return;
        float step = 1f;
        float dx = e.KeyCode == Keys.Left ? -step : e.KeyCode == Keys.Right ? step : 0;
        float dy = e.KeyCode == Keys.Up ? -step : e.KeyCode == Keys.Down ? step : 0;
        if (dx == 0 && dy == 0) return;
        if (e.Shift) MoveView(dx * KeyboardViewMoveSpeedFactor, -dy * KeyboardViewMoveSpeedFactor);
        else if (!ViewRotationByUserDisabled) RotateView(dx * KeyboardViewRotateSpeedFactor, dy * KeyboardViewRotateSpeedFactor, 0f, Vec3.NaN);
        e.Handled = true;
        InvokeOnViewerCameraChangedByUserInput();
        EnforceDrawSoon();
    }

    public void ViewerDotNet_KeyUp(object sender, KeyEventArgs e)
    {
        if (e == null) return;
        RecordInput();
        InvokeOnViewerKeyUpEvent(e);
    }

    public void ViewerDotNet_KeyPress(object sender, KeyPressEventArgs e)
    {
        if (e == null) return;
        RecordInput();
        if (e.KeyChar == (char)Keys.Escape && _polygonSelectionClicks.Count > 0)
        {
            PolygonSelectionModeFinishCurrent(true);
            e.Handled = true;
        }
    }

    public void ViewerDotNet_Resize(object sender, EventArgs e)
    {
        PolygonSelectionModeUpdateViewChange();
        EnforceDrawSoon();
    }

    public bool intern_IsViewKeyboardHotkeyAllowed(int key, int shift, int control) =>
        !SuppressUserInput && KeyboardViewMove != 0 && control == 0 && (ContainsFocus || Focused);

    public void InvokeOnViewerKeyDownEvent(KeyEventArgs e) => OnViewerKeyDown?.Invoke(this, e);
    public void InvokeOnViewerKeyUpEvent(KeyEventArgs e) => OnViewerKeyUp?.Invoke(this, e);

    public void SetRotationCenterBySimulatedMouseWheelClick()
    {
        if (SetRotationCenterByMouseWheelClickDisabled) return;
        UpdateObjectsUnderMouseCursor(true);
        var hit = _objectsUnderCursor.FirstOrDefault();
        if (hit == null) return;
        SetRotationCenter(hit.LocationGlobal, true);
        OnSetRotationCenterBySimulatedMouseWheel?.Invoke(this, hit.LocationGlobal);
        EnforceDrawSoon();
    }

    public void EnqueueWMPaintEvent(bool onlyIfNoWMPaintInMessageBuffer)
    {
        if (!IsHandleCreated) return;
        if (InvokeRequired) BeginInvoke(new Action(Invalidate));
        else Invalidate();
    }

    #endregion

    #region freeform

    private readonly List<ViewerObject> _freeformObjectsActive = new();
    private FreeformSettings _freeformSettings;
    private Color _brushColA = Color.FromArgb(255, 200, 0), _brushColB = Color.FromArgb(255, 120, 0), _brushColC = Color.FromArgb(0, 160, 255), _brushColD = Color.FromArgb(0, 80, 200);
    private Color _scaleIsotropic = Color.Yellow, _scaleAnisotropic = Color.Orange, _scaleDirection = Color.Red, _scalePlaneNormal = Color.Blue;
    private ViewerMouseButtons _freeformButtons = ViewerMouseButtons.NoButtonsUsed;

    public FreeformSettings FreeformSettings
    {
        get => _freeformSettings ??= FreeformSettings.GetDefaultSettings();
        set { _freeformSettings = value; OnViewerFreeformModePropertiesChanged?.Invoke(this, EventArgs.Empty); }
    }

    public ViewerMouseButtons FreeformButtons
    {
        get => _freeformButtons;
        set { _freeformButtons = value; OnViewerFreeformModePropertiesChanged?.Invoke(this, EventArgs.Empty); }
    }

    public List<ViewerObject> FreeformObjectsCurrentlyActive { get { lock (_objectsLock) return new List<ViewerObject>(_freeformObjectsActive); } }
    public bool? IsFreeformingDisallowedGrayOutEnabled { get; set; }
    public double FreeformBrushTransparency { get; set; } = 0.5;
    public Color FreeformBrushColor { get; set; } = Color.Orange;
    public bool FreeformBrushColorByWeights { get; set; }
    public bool FreeformBrushObjectDisableCulling { get; set; }
    public bool ShowFreeformBrushInOverlay { get; set; }
    public Rectangle ShowFreeformBrushInOverlayRectangle { get; set; }
    public bool ShowFreeformBrushOnMesh { get; set; }
    public bool ShowFreeformScalingVisualization { get; set; }
    public bool ShowFreeformSphereOfInfluence { get; set; }
    public bool ShowBrushOnMeshes { get; set; }
    public float BrushClipValue { get; set; }
    public Color BrushColorOnMeshes { get; set; } = Color.Orange;

    public void FreeformSettingsResetAll()
    {
        _freeformSettings = FreeformSettings.GetDefaultSettings();
        _freeformButtons = ViewerMouseButtons.NoButtonsUsed;
        ShowFreeformBrushOnMesh_SetBrushColorsDefault();
        OnViewerFreeformModePropertiesChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool IsFreeformingGoingOnRightNow(bool localDeformationsOnly) =>
        _freeformGoingOn && (!localDeformationsOnly || !(FreeformSettings?.MoveRotateScaleAll ?? false));

    public void FreeformSetIgnoreEventsUntilNextMouseUp()
    {
        _freeformIgnoreUntilMouseUp = true;
        _freeformGoingOn = false;
    }

    public void FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(int ms) => _freeformIgnoreUntil = GetCurrentTimePointInMs() + (ulong)Math.Max(0, ms);

    public RetVal FreeformRestartNow() => FreeformRestartNow(null, Vec3.NaN, false);

    public RetVal FreeformRestartNow(ViewerObject startWithThisObject, Vec3 startLocationLocal, bool forceStartObjectEvenIfNotUnderMouse)
    {
        var obj = startWithThisObject;
        if (obj == null || (!forceStartObjectEvenIfNotUnderMouse && IsObjectUnderCursor(obj) < 0))
            obj = _objectsUnderCursor.FirstOrDefault()?.ViewerObject;
        if (obj == null) return RetVal.NotPerformed;
        bool cancel = false;
        InvokeOnViewerFreeformMovementBegin(obj, ref cancel, startWithThisObject != obj ? startWithThisObject : null);
        if (cancel) return RetVal.CANCELLED;
        lock (_objectsLock) { _freeformObjectsActive.Clear(); _freeformObjectsActive.Add(obj); }
        _freeformGoingOn = true;
        return RetVal.OK;
    }

    public RetVal InputDeviceTriggerFreeformingRefresh()
    {
        if (!_freeformGoingOn) return RetVal.NotPerformed;
        InvokeOnViewerDrawingAfterFreeform(RetVal.OK);
        EnforceDrawSoon();
        return RetVal.OK;
    }

    public void ShowFreeformBrushOnMesh_SetBrushColorsDefault()
    {
        _brushColA = Color.FromArgb(255, 200, 0); _brushColB = Color.FromArgb(255, 120, 0);
        _brushColC = Color.FromArgb(0, 160, 255); _brushColD = Color.FromArgb(0, 80, 200);
    }

    public void ShowFreeformBrushOnMesh_SetBrushColors(Color colA, Color colB, Color colC, Color colD)
    {
        _brushColA = colA; _brushColB = colB; _brushColC = colC; _brushColD = colD;
    }

    public void ShowFreeformBrushOnMesh_GetBrushColors(out Color colA, out Color colB, out Color colC, out Color colD)
    {
        colA = _brushColA; colB = _brushColB; colC = _brushColC; colD = _brushColD;
    }

    public void SetShowFreeformScalingVisualizationColors(Color isotropic, Color anisotropic, Color localOrGlobalDirection, Color planeNormalDirection)
    {
        _scaleIsotropic = isotropic; _scaleAnisotropic = anisotropic; _scaleDirection = localOrGlobalDirection; _scalePlaneNormal = planeNormalDirection;
    }

    public void InvokeOnViewerFreeformMovement(ViewerObject vobj, Matrix4 mat, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent) =>
        OnViewerFreeformMovement?.Invoke(vobj, mat, vobjThatWasOriginallyMovedByMouseIfDifferent);

    public void InvokeOnViewerFreeformMovementBegin(ViewerObject vobj, ref bool cancelFreeform, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent) =>
        OnViewerFreeformMovementBegin?.Invoke(vobj, ref cancelFreeform, vobjThatWasOriginallyMovedByMouseIfDifferent);

    #endregion

    #region drawing callbacks and events

    private Matrix4? _lastFrameViewMatrix;
    private Matrix4? _lastFrameScreenMatrix;
    private bool _drawingObjectsRightNow;

    public bool InvokeOnNativeViewerStartsDrawing(bool updateInput, bool doFreeformingIfNeeded)
    {
        if (SuppressDraw) return false;
        OnBeginFrame?.Invoke(this);
        _mouseRayOfLastFrame = MouseRay;
        if (updateInput) InvokeOnViewerDrawingAfterInput();
        if (doFreeformingIfNeeded && _freeformGoingOn) InvokeOnViewerDrawingAfterFreeform(RetVal.OK);
        var view = ViewMatrix;
        if (_lastFrameViewMatrix == null || !_lastFrameViewMatrix.Value.isEqual(view))
        {
            _lastFrameViewMatrix = view;
            InvokeOnViewerDrawingViewChanged();
        }
        var screen = ScreenMatrix;
        if (_lastFrameScreenMatrix == null || !_lastFrameScreenMatrix.Value.isEqual(screen))
        {
            _lastFrameScreenMatrix = screen;
            OnViewerDrawingScreenMatrixChanged?.Invoke(this);
        }
        return true;
    }

    public void InvokeOnNativeViewerFinishedDrawing() => OnFinishedFrame?.Invoke(this);

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        InvokeOnNativeViewerStartsDrawing(true, true);
        base.OnPaintBackground(e);
    }

    protected override void OnCreateControl()
    {
        base.OnCreateControl();
        Paint -= OnPaintFinishedRaiseFrameEvent;
        Paint += OnPaintFinishedRaiseFrameEvent;
    }

    private void OnPaintFinishedRaiseFrameEvent(object sender, PaintEventArgs e) => InvokeOnNativeViewerFinishedDrawing();

    public void intern_MyIViewerCallbacks_OnDrawObjectsBefore() => _drawingObjectsRightNow = true;
    public void intern_MyIViewerCallbacks_OnDrawObjectsAfter() => _drawingObjectsRightNow = false;

    public void InvokeOnViewerAnimateFinished(bool forcedStop) => OnViewerAnimateFinished?.Invoke(this, forcedStop);
    public void InvokeOnViewerCameraChangedByUserInput() { RecordInput(); OnViewerCameraChangedByUserInput?.Invoke(this); }
    public void InvokeOnViewerDrawingAfterInput() => OnViewerDrawingAfterInput?.Invoke(this);
    public void InvokeOnViewerDrawingAfterFreeform(RetVal rvFreeform) => OnViewerDrawingAfterFreeform?.Invoke(this, rvFreeform);

    public void InvokeOnViewerDrawingViewChanged()
    {
        PolygonSelectionModeUpdateViewChange();
        OnViewerDrawingViewChanged?.Invoke(this);
    }

    public void InvokeOnViewerInitializationStateChanged(OnViewerInitializationState stateChange) =>
        OnViewerInitializationStateChanged?.Invoke(this, stateChange);

    public void InvokeOnViewerCallbackMessage(object sender, string message) => ProcessPrintfFromDentalBaseInternal(message, 0);

    public void ProcessPrintfFromDentalBaseInternal(string msg, int ErrorIndicator)
    {
        if (msg == null) return;
        var handler = OnPrintfFromDentalBase;
        if (handler != null) handler(msg, ErrorIndicator);
        else LogPrintf((ErrorIndicator != 0 ? "[error " + ErrorIndicator + "] " : "") + msg);
    }

    public void SetFocusAnimation(Vec3 location, double radius, Color color, int duration) =>
        SphereAnimation(location, color, 0, duration, radius, 0.1);

    #endregion

    #region overlay render controls

    private readonly List<Control> _overlayRenderControls = new();

    public RetVal AddOrUpdateOverlayRenderControl(Control ctrl)
    {
        if (ctrl == null) return RetVal.INVALID_PARAMS;
        lock (_overlayRenderControls)
            if (!_overlayRenderControls.Contains(ctrl)) _overlayRenderControls.Add(ctrl);
        EnforceDrawSoon();
        return RetVal.OK;
    }

    public RetVal RemoveOverlayRenderControl(Control ctrl)
    {
        bool removed;
        lock (_overlayRenderControls) removed = _overlayRenderControls.Remove(ctrl);
        if (removed) EnforceDrawSoon();
        return removed ? RetVal.OK : RetVal.NotPerformed;
    }

    public void RemoveViewClipPlane(int planeID)
    {
        var planes = ViewClipPlanesWithID;
        if (planes == null) return;
        ViewClipPlanesWithID = planes.Where(kv => kv.Key != planeID).ToList();
        EnforceDrawSoon();
    }

    #endregion

    #region suppress and disable locks

    private int _suppressDrawCounter;
    private int _suppressUserInputCounter;
    private int _suppressUserZoomCounter;
    private int _polygonSelectionDisabledCounter;
    private int _contextMenusDisabledCounter;
    private int _expertWizardButtonDisabledCounter;

    public bool SuppressDraw => Volatile.Read(ref _suppressDrawCounter) > 0;
    public bool SuppressUserInput => Volatile.Read(ref _suppressUserInputCounter) > 0;
    public bool SuppressUserZoom => Volatile.Read(ref _suppressUserZoomCounter) > 0 || SuppressUserInput;
    public bool ContextMenusDisabled => Volatile.Read(ref _contextMenusDisabledCounter) > 0;
    public bool ContextMenusDisabled_AlsoDisableExpertWizardButton => Volatile.Read(ref _expertWizardButtonDisabledCounter) > 0;
    public Color? BackColorWhenContextMenuDisabled { get; set; }

    public SuppressDrawLock GetSuppressDrawLock() => new(this);

    public SuppressDrawLock GetSuppressDrawLock(int waitForAllDrawingToBeFinishedTimeout)
    {
        var sw = Stopwatch.StartNew();
        while (_drawingObjectsRightNow && sw.ElapsedMilliseconds < waitForAllDrawingToBeFinishedTimeout) Thread.Sleep(1);
        return new SuppressDrawLock(this);
    }

    private void OnSuppressDrawLockReleased()
    {
        if (!SuppressDraw) EnforceDrawSoon();
    }

    public SuppressUserInputLock GetSuppressUserInputLock() => new(this);
    public SuppressUserZoomLock GetSuppressUserZoomLock() => new(this);
    public PolygonSelectionDisabledLock GetPolygonSelectionDisabledLock() => new(this);
    public ContextMenusDisabledLock GetContextMenusDisabledLock() => new(this, false);
    public ContextMenusDisabledLock GetContextMenusDisabledLock(bool alsoDisabledExpertWizardButton) => new(this, alsoDisabledExpertWizardButton);

    private Color? _backColorBeforeContextMenusDisabled;

    private void RaiseOnUpdatedContextMenusDisabled()
    {
        if (BackColorWhenContextMenuDisabled is Color c)
        {
            if (ContextMenusDisabled && _backColorBeforeContextMenusDisabled == null) { _backColorBeforeContextMenusDisabled = BackColor; BackColor = c; }
            else if (!ContextMenusDisabled && _backColorBeforeContextMenusDisabled is Color old) { BackColor = old; _backColorBeforeContextMenusDisabled = null; }
        }
        OnUpdatedContextMenusDisabled?.Invoke(this, ContextMenusDisabled);
    }

    public void SetContextMenuDisabledForNextMouseUpEvent() => _contextMenuDisabledForNextMouseUp = true;

    public bool TemporaryExternal3DMouseEventBlocked
    {
        get
        {
            bool blocked = SuppressUserInput;
            TemporaryExternal3DMouseEventBlockedChecker?.Invoke(this, ref blocked);
            return blocked;
        }
    }

    #endregion

    #region context menus

    private ContextMenuStrip _openContextMenu;

    public ToolStripProfessionalRenderer ContextMenuToolStripRenderer { get; set; }
    public bool ShowContextMenuObjectTransparency_10Percent { get; set; }
    public bool ShowContextMenuObjectTransparency_90Percent { get; set; }

    protected virtual void CreateContextMenuHook(ContextMenuStrip strip, List<ObjectPartInfo> underCursor)
    {
    }

    public ContextMenuStrip CreateContextMenu()
    {
        var strip = new ContextMenuStrip();
        if (ContextMenuToolStripRenderer != null) strip.Renderer = ContextMenuToolStripRenderer;
        var under = ObjectsUnderCursor;
        CreateContextMenuContent(strip.Items);
        OnCreateContextMenu?.Invoke(this, strip, under);
        CreateContextMenuHook(strip, under);
        strip.Closed += (s, a) => OnContextMenuStrip_Closed(s, a);
        return strip;
    }

    public bool CreateContextMenuContent(ToolStripItemCollection targetStrip) =>
        CreateContextMenuContent(targetStrip, _objectsUnderCursor.Select(p => p.ViewerObject).Where(o => o != null).Distinct().ToList());

    public bool CreateContextMenuContent(ToolStripItemCollection targetStrip, ObjectPartInfo objPart)
    {
        if (objPart == null) return false;
        bool added = CreateContextMenuContent(targetStrip, objPart.ViewerObject);
        int before = targetStrip.Count;
        RaiseOnCreateCutViewContextMenuEvent(targetStrip, objPart);
        return added || targetStrip.Count > before;
    }

    public bool CreateContextMenuContent(ToolStripItemCollection targetStrip, ViewerObject obj) =>
        obj != null && CreateContextMenuContent(targetStrip, new List<ViewerObject> { obj });

    public bool CreateContextMenuContent(ToolStripItemCollection targetStrip, List<ViewerObject> vobjList)
    {
        if (targetStrip == null) return false;
        int before = targetStrip.Count;
        var objs = (vobjList ?? new List<ViewerObject>()).Where(o => o != null && !o.DontCreateContextMenuEntry).ToList();
        if (objs.Count == 1) AddObjectOptions(targetStrip, objs[0]);
        else
            foreach (var o in objs)
            {
                var item = new ToolStripMenuItem(string.IsNullOrEmpty(o.Name) ? o.GetType().Name : o.Name) { Tag = o };
                item.DropDownItems.Add(new ToolStripMenuItem("...") { Tag = o });
                item.DropDownOpening += CatchContextMenuObjectDropDown;
                targetStrip.Add(item);
            }
        GetContextMenuStripContent?.Invoke(this, targetStrip, objs);
        return targetStrip.Count > before;
    }

    private void AddObjectOptions(ToolStripItemCollection target, ViewerObject o)
    {
        target.Add(new ToolStripMenuItem("Select", null, ContextMenu_OnClick_SelectObject) { Tag = o });
        target.Add(new ToolStripMenuItem(o.Visible ? "Hide" : "Show", null, CatchContextMenu_Option)
        {
            Tag = new Action(() => { o.Visible = !o.Visible; RaiseOnVisiblityOfObjectChangedEvent(o); EnforceDrawSoon(); })
        });
        if (ShowContextMenuObjectTransparency_10Percent)
            target.Add(new ToolStripMenuItem("Transparency 10%", null, CatchContextMenu_Option) { Tag = new Action(() => { o.Opacity = 0.9; EnforceDrawSoon(); }) });
        if (ShowContextMenuObjectTransparency_90Percent)
            target.Add(new ToolStripMenuItem("Transparency 90%", null, CatchContextMenu_Option) { Tag = new Action(() => { o.Opacity = 0.1; EnforceDrawSoon(); }) });
    }

    public void CatchContextMenuObjectDropDown(object sender, EventArgs args)
    {
        if (sender is not ToolStripMenuItem item || item.Tag is not ViewerObject o) return;
        item.DropDownItems.Clear();
        AddObjectOptions(item.DropDownItems, o);
        PerformLayoutOnContextMenu(item, 1, null);
    }

    public void CatchContextMenu_Option(object sender, EventArgs args)
    {
        if (sender is ToolStripItem item && item.Tag is Action a) a();
    }

    public void ContextMenu_OnClick_SelectObject(object sender, EventArgs e)
    {
        if (sender is ToolStripItem item && item.Tag is ViewerObject o)
            SelectedObjects = new List<ViewerObject> { o };
    }

    public void RaiseOnCreateCutViewContextMenuEvent(ToolStripItemCollection contextMenu, ObjectPartInfo partInfo) =>
        OnCreateCutViewContextMenu?.Invoke(contextMenu, partInfo);

    public void PerformLayoutOnContextMenu(ToolStripItem tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) =>
        PerformLayoutOnContextMenu(tm, int.MaxValue, pointInScreenCoordinatesWhereItIsSupposedToBeShown);

    public void PerformLayoutOnContextMenu(ToolStripItem tm, int maxDepth, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown)
    {
        if (tm is ToolStripDropDownItem dd && maxDepth > 0)
        {
            foreach (ToolStripItem child in dd.DropDownItems) PerformLayoutOnContextMenu(child, maxDepth - 1, null);
            OnContextMenuBeforePerformLayout?.Invoke(this, dd.DropDownItems);
            dd.DropDown.PerformLayout();
        }
    }

    public void PerformLayoutOnContextMenu(ToolStripItemCollection tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown)
    {
        if (tm == null) return;
        foreach (ToolStripItem item in tm) PerformLayoutOnContextMenu(item, int.MaxValue, null);
        OnContextMenuBeforePerformLayout?.Invoke(this, tm);
    }

    public void PerformLayoutOnContextMenu(ToolStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown)
    {
        if (strip == null) return;
        PerformLayoutOnContextMenu(strip.Items, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        strip.PerformLayout();
        if (pointInScreenCoordinatesWhereItIsSupposedToBeShown is Point p && strip is ToolStripDropDown drop)
        {
            var screen = Screen.FromPoint(p).WorkingArea;
            int x = Math.Min(p.X, screen.Right - drop.Width), y = Math.Min(p.Y, screen.Bottom - drop.Height);
            drop.Location = new Point(Math.Max(screen.Left, x), Math.Max(screen.Top, y));
        }
    }

    public void PerformLayoutOnContextMenu(ContextMenuStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) =>
        PerformLayoutOnContextMenu((ToolStrip)strip, pointInScreenCoordinatesWhereItIsSupposedToBeShown);

    public void ShowContextMenu() => ShowContextMenu(CreateContextMenu());

    public void ShowContextMenu(ContextMenuStrip strip)
    {
        if (strip == null || ContextMenusDisabled || !IsHandleCreated) return;
        if (strip.Items.Count == 0) { strip.Dispose(); return; }
        bool cancel = false;
        OnContextMenuImmediatlyBeforeShow?.Invoke(this, strip, ref cancel);
        if (cancel) { strip.Dispose(); return; }
        var screenPoint = Control.MousePosition;
        PerformLayoutOnContextMenu(strip, screenPoint);
        _openContextMenu = strip;
        strip.Show(this, PointToClient(screenPoint));
    }

    public void ShowContextMenu(ToolStripMenuItem objItem)
    {
        if (objItem == null) return;
        var strip = new ContextMenuStrip();
        if (ContextMenuToolStripRenderer != null) strip.Renderer = ContextMenuToolStripRenderer;
        var items = objItem.DropDownItems.Cast<ToolStripItem>().ToList();
        foreach (var i in items) strip.Items.Add(i);
        strip.Closed += (s, a) => OnContextMenuStrip_Closed(s, a);
        ShowContextMenu(strip);
    }

    public void ShowContextMenu(List<ViewerObject> vobjList) => ShowContextMenuFor(items => CreateContextMenuContent(items, vobjList));
    public void ShowContextMenu(ViewerObject vobj) => ShowContextMenuFor(items => CreateContextMenuContent(items, vobj));
    public void ShowContextMenu(ObjectPartInfo objPart) => ShowContextMenuFor(items => CreateContextMenuContent(items, objPart));

    private void ShowContextMenuFor(Func<ToolStripItemCollection, bool> fill)
    {
        var strip = new ContextMenuStrip();
        if (ContextMenuToolStripRenderer != null) strip.Renderer = ContextMenuToolStripRenderer;
        fill(strip.Items);
        CreateContextMenuHook(strip, ObjectsUnderCursor);
        strip.Closed += (s, a) => OnContextMenuStrip_Closed(s, a);
        ShowContextMenu(strip);
    }

    public void ShowContextMenuByBeginInvoke()
    {
        if (IsHandleCreated) BeginInvoke(new Action(ShowContextMenu));
    }

    public void OnContextMenuStrip_Closed(object obj, ToolStripDropDownClosedEventArgs args)
    {
        if (obj is ContextMenuStrip strip)
        {
            if (ReferenceEquals(strip, _openContextMenu)) _openContextMenu = null;
            if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(strip.Dispose));
        }
    }

    #endregion

    #region polygon selection (mesh editing is native: stand-in keeps clicks and selection state only)

    private List<PolygonSelectionClick> _polygonSelectionClicks = new();
    private readonly List<ObjectPartInfo> _polygonSelectionHits = new();
    private readonly Dictionary<ViewerObject, HashSet<int>> _vertexSelections = new();

    public PolygonSelectionMode PolygonSelectionMode { get; set; }

    public List<PolygonSelectionClick> PolygonSelectionClicks
    {
        get => _polygonSelectionClicks;
        set { _polygonSelectionClicks = value ?? new List<PolygonSelectionClick>(); _polygonSelectionHits.Clear(); }
    }

    public void PolygonSelectonPrepareAcceleration() => InitMeshAcceleratorsForRays();

    public PolygonSelectionClick? PolygonSelectionCalculateNext(Ray ray)
    {
        if (ray == null) return null;
        var hit = castRayRespectingMouseColliderStatesVisibilityAndTransparency(ray, false).FirstOrDefault();
        if (hit == null && PolygonSelectionMode != PolygonSelectionMode.PositionQuad) return null;
        _pendingPolygonHit = hit;
        return new PolygonSelectionClick(ray);
    }

    private ObjectPartInfo _pendingPolygonHit;

    public PolygonSelectionClick? PolygonSelectionCalculateNext(MouseEventArgs argsOrNull) =>
        PolygonSelectionCalculateNext(argsOrNull != null ? MouseRayAtMousePositionInViewer(argsOrNull.X, argsOrNull.Y) : MouseRay);

    public void PolygonSelectionModeAddClickPoint(Ray ray)
    {
        if (Volatile.Read(ref _polygonSelectionDisabledCounter) > 0) return;
        var next = PolygonSelectionCalculateNext(ray);
        if (next == null) return;
        _polygonSelectionClicks.Add(next.Value);
        _polygonSelectionHits.Add(_pendingPolygonHit);
        OnPolygonSelectionPolygonDrawingChanged?.Invoke(this, new List<PolygonSelectionClick>(_polygonSelectionClicks), false);
        EnforceDrawSoon();
    }

    public void PolygonSelectionModeAddClickPoint(MouseEventArgs argsOrNull) =>
        PolygonSelectionModeAddClickPoint(argsOrNull != null ? MouseRayAtMousePositionInViewer(argsOrNull.X, argsOrNull.Y) : MouseRay);

    public void PolygonSelectionModeRemoveLastPoint()
    {
        if (_polygonSelectionClicks.Count == 0) return;
        _polygonSelectionClicks.RemoveAt(_polygonSelectionClicks.Count - 1);
        if (_polygonSelectionHits.Count > 0) _polygonSelectionHits.RemoveAt(_polygonSelectionHits.Count - 1);
        OnPolygonSelectionPolygonDrawingChanged?.Invoke(this, new List<PolygonSelectionClick>(_polygonSelectionClicks), false);
        EnforceDrawSoon();
    }

    public void PolygonSelectionModeFinishCurrent(bool cancel)
    {
        var clicks = new List<PolygonSelectionClick>(_polygonSelectionClicks);
        _polygonSelectionClicks.Clear();
        _polygonSelectionHits.Clear();
        OnPolygonSelectionModeDone?.Invoke(this, clicks, cancel);
        EnforceDrawSoon();
    }

    public void PolygonSelectionModeUpdateViewChange()
    {
        if (_polygonSelectionClicks.Count > 0)
            OnPolygonSelectionPolygonDrawingChanged?.Invoke(this, new List<PolygonSelectionClick>(_polygonSelectionClicks), false);
    }

    public bool? PolygonSelectionIsHalfPlaneMode(List<PolygonSelectionClick> currentClicks, PolygonSelectionClick? optionalNextClick)
    {
        int n = (currentClicks?.Count ?? 0) + (optionalNextClick.HasValue ? 1 : 0);
        if (n < 2) return null;
        return n == 2;
    }

    public void PolygonSelectionResetVertexSelection(List<ViewerObject> affectedObjects, int selectionMode, int textureCoord)
    {
        lock (_objectsLock)
            foreach (var o in affectedObjects ?? ViewerObjects) _vertexSelections.Remove(o);
    }

    public void OneClickPolygonSelectionResetVertexSelection(ViewerObject clickedObject, int clickedVertexId, int selectionMode, int textureCoord)
    {
        if (clickedObject == null) return;
        lock (_objectsLock) _vertexSelections[clickedObject] = clickedVertexId >= 0 ? new HashSet<int> { clickedVertexId } : new HashSet<int>();
    }

    public List<KeyValuePair<ViewerObject, int>> PolygonSelectionCountVertexSelections(List<ViewerObject> affectedObjects, int textureCoord)
    {
        lock (_objectsLock)
            return (affectedObjects ?? ViewerObjects).Select(o => new KeyValuePair<ViewerObject, int>(o, _vertexSelections.TryGetValue(o, out var s) ? s.Count : 0)).ToList();
    }

    public int PolygonSelectionApplyToViewerObjectVertexSelection(List<PolygonSelectionClick> clicks, List<ViewerObject> affectedObjects, int selectionMode, int frontBackTesting, int textureCoord)
    {
        lock (_objectsLock)
            return (affectedObjects ?? ViewerObjects).Sum(o => _vertexSelections.TryGetValue(o, out var s) ? s.Count : 0);
    }

    public void PolygonSelectionDeleteVertices(List<ViewerObject> affectedObjects, bool cropInsteadDelete, bool keepBackupOfAllObjectsSynchronized, int textureCoord) =>
        PolygonSelectionResetVertexSelection(affectedObjects, 0, textureCoord);

    public int PolygonSelectionCloseHoles(List<ViewerObject> affectedObjects, bool useCurvature, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool with_broken_topology) => 0;

    public void PolygonSelectionDivideParts(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord) =>
        PolygonSelectionResetVertexSelection(affectedObjects, 0, textureCoord);

    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord) =>
        PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, false, false, false, false, ViewDirection);

    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, Vec3 viewDir) =>
        PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, false, false, false, false, viewDir);

    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough) =>
        PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, false, ViewDirection);

    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine) =>
        PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, ViewDirection);

    public Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, Vec3 viewDir)
    {
        var result = new Dictionary<ViewerObject, List<ViewerObject>>();
        foreach (var o in affectedObjects ?? new List<ViewerObject>()) result[o] = new List<ViewerObject>();
        PolygonSelectionResetVertexSelection(affectedObjects, 0, textureCoord);
        return result;
    }

    #endregion

    #region touch screen, stylus, 3D mouse and input devices (no device: state and events only)

    private bool _touchShift, _touchCtrl, _touchCtrlShift;
    private TouchScreenButtonActivationStates _touchShiftActivation, _touchCtrlActivation;
    private Bitmap _touchCtrlImage, _touchShiftImage, _touchCtrlImageActivated, _touchShiftImageActivated;
    private Color _touchForegroundUntextured = Color.White, _touchForegroundUntextured2 = Color.Gray;
    private Color _touchButtonBackground = Color.FromArgb(64, 64, 64), _touchButtonForeground = Color.White;
    private int _touchFingersOnScreen;
    private ulong _touchScreenWasUsedLastTime;
    private Ray _touchFingerTipRay;
    private bool _touchFingerTipRayUsed;

    public int TouchScreenEnabled { get; set; } = TouchScreenEnabled_Auto;
    public int TouchPadEnabled { get; set; }
    public bool TouchScreenAutoResetToggleButtonsOnLostFocus { get; set; }
    public bool TouchScreenButtonToggling { get; set; }
    public Rectangle TouchScreenButtonAreaScreenRectangle { get; set; }
    public Color TouchScreenButtonBackgroundColor { get => _touchButtonBackground; set => _touchButtonBackground = value; }
    public Color TouchScreenButtonForegroundColor { get => _touchButtonForeground; set => _touchButtonForeground = value; }
    public int TouchScreenButtonVisibilityByDefault { get; set; } = TouchScreenButtonVisibility_Hidden;
    public Ray TouchScreenFingerTipRay => _touchFingerTipRay ?? MouseRay;
    public bool TouchScreenFingerTipRayIsCurrentlyUsed => _touchFingerTipRayUsed;
    public int TouchScreenFingersOnScreenCountRightNow => _touchFingersOnScreen;
    public int TouchScreenFreeformSingleFingerDelay { get; set; } = 200;
    public bool TouchScreenInitWithFineTouch { get; set; }
    public bool TouchScreenInitWithWantPalm { get; set; }
    public int TouchScreenMouseMoveInvokeTimeSteps { get; set; } = 16;
    public bool TouchScreenOneFingerRotationMode { get; set; }
    public bool TouchScreenShowRulerWithTwoFingers { get; set; }
    public int TouchScreenThreeFingerRotationFlags { get; set; }
    public int TouchScreenThreeFingerRotationSmoothTime { get; set; }
    public float TouchScreenThreeFingerRotationSpeedFactorXY { get; set; } = 1f;
    public float TouchScreenThreeFingerRotationSpeedFactorZ { get; set; } = 1f;
    public ulong TouchScreenWasUsedLastTimeValue => _touchScreenWasUsedLastTime;
    public bool TouchScreenWasUsedOnceSinceStart { get; set; }
    public float TouchScreenWidgetDrawReductionFactor { get; set; } = 1f;
    public float TouchScreenWidgetMaxWorldSizeParameter { get; set; }
    public int TouchScreenWidgetMode { get; set; }
    public bool TouchScreenWidgetModeEnabledNow => TouchScreenWidgetMode != 0 && TouchScreenWasUsedOnceSinceStart;
    public float TouchScreenWidgetModePixelSize { get; set; } = 40f;
    public float TouchScreenWidgetVisualizationOpacity { get; set; } = 0.5f;

    public bool StylusPenWasUsedOnceSinceStart { get; private set; }
    public WeightFunction? StylusPenPressureWeightFunctionForDrawBrushRadius { get; set; }
    public WeightFunction? StylusPenPressureWeightFunctionForFreeformStrength { get; set; }
    public bool StylusPenSupportEnabled { get; set; }

    public string Input3DMouseDescriptor => Input3DMouseEnabled > Input3DMouseEnabled_Disabled ? "no 3D mouse device" : "";
    public bool Input3DMouseDisableButtonBindings { get; set; }
    public int Input3DMouseModeFlags { get; set; }
    public int Input3DMouseEnabled { get; set; } = Input3DMouseEnabled_Disabled;
    private bool _inputDeviceHotKeysEnabled = true;
    public virtual bool InputDeviceHotKeysEnabled { get => _inputDeviceHotKeysEnabled; set => _inputDeviceHotKeysEnabled = value; }

    public void TouchScreenResetTouchDownFingerDataNow()
    {
        _touchFingersOnScreen = 0;
        _touchFingerTipRay = null;
        _touchFingerTipRayUsed = false;
    }

    public bool TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT()
    {
        const uint MI_WP_SIGNATURE = 0xFF515700, SIGNATURE_MASK = 0xFFFFFF00;
        try { return ((uint)GetMessageExtraInfo().ToInt64() & SIGNATURE_MASK) == MI_WP_SIGNATURE; }
        catch (Exception) { return false; }
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern IntPtr GetMessageExtraInfo();

    public float GetTouchScreenWidgetModeWorldSize(Vec3 pos)
    {
        double worldPerPixel = ViewWidth / Math.Max(1, ClientSize.Width);
        if (PerspectiveViewFOV > 0 && !ViewPosition.isNaN_Or_Infinity)
            worldPerPixel *= Math.Max(1e-6, (pos - ViewPosition).Length) / Math.Max(1e-6, (ViewCenter - ViewPosition).Length);
        var size = (float)(TouchScreenWidgetModePixelSize * worldPerPixel / Math.Max(1e-6f, TouchScreenWidgetDrawReductionFactor));
        return TouchScreenWidgetMaxWorldSizeParameter > 0 ? Math.Min(size, TouchScreenWidgetMaxWorldSizeParameter) : size;
    }

    public void SetTouchScreenButtonForegroundUntexturedColor(Color color, Color color2)
    {
        _touchForegroundUntextured = color;
        _touchForegroundUntextured2 = color2;
    }

    public void SetTouchScreenButtonByImage(Bitmap ctrlImage, Bitmap shiftImage, Bitmap ctrlImageActivated, Bitmap shiftImageActivated)
    {
        _touchCtrlImage = ctrlImage; _touchShiftImage = shiftImage;
        _touchCtrlImageActivated = ctrlImageActivated; _touchShiftImageActivated = shiftImageActivated;
        OnTouchScreenButtonsRenderedAtLeastOnceChanged?.Invoke(this, EventArgs.Empty);
        EnforceDrawSoon();
    }

    public bool SetTouchScreenButtonState(bool shift, bool ctrl, bool ctrlShift)
    {
        bool changed = shift != _touchShift || ctrl != _touchCtrl || ctrlShift != _touchCtrlShift;
        _touchShift = shift; _touchCtrl = ctrl; _touchCtrlShift = ctrlShift;
        if (changed)
        {
            _touchScreenWasUsedLastTime = GetCurrentTimePointInMs();
            OnTouchScreenInput?.Invoke(this, _touchFingersOnScreen);
            EnforceDrawSoon();
        }
        return changed;
    }

    public bool GetTouchScreenButtonState(out bool out_shift, out bool out_ctrl, out bool out_ctrlShift)
    {
        out_shift = _touchShift; out_ctrl = _touchCtrl; out_ctrlShift = _touchCtrlShift;
        return _touchShift || _touchCtrl || _touchCtrlShift;
    }

    public bool SetTouchScreenButtonStateAllOff() => SetTouchScreenButtonState(false, false, false);

    public void SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates shiftButton, TouchScreenButtonActivationStates ctrlButton)
    {
        _touchShiftActivation = shiftButton;
        _touchCtrlActivation = ctrlButton;
    }

    public int GetTouchScreenButtonIndexBelowMousePos(int mousePosX, int mousePosY)
    {
        var area = TouchScreenButtonAreaScreenRectangle;
        if (area.Width <= 0 || area.Height <= 0 || !area.Contains(mousePosX, mousePosY)) return -1;
        return area.Width >= area.Height
            ? (mousePosX - area.Left) * 2 / area.Width
            : (mousePosY - area.Top) * 2 / area.Height;
    }

    public void InvokeOnViewerInputDeviceEvent(InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier)
    {
        if (!InputDeviceHotKeysEnabled || TemporaryExternal3DMouseEventBlocked) return;
        RecordInput();
        bool ignore = false;
        var handler = OnViewerInputDeviceEvent;
        if (handler == null) return;
        foreach (OnViewerInputDeviceEventHandler h in handler.GetInvocationList())
        {
            h(this, itype, keyState, param, inputDeviceIdentifier, ref ignore);
            if (ignore) break;
        }
    }

    #endregion

    #region markers

    private T AddMarker<T>(T obj, Color color) where T : ViewerObject
    {
        obj.ColorAmbient = color;
        obj.SetColorDiffuseAndSpecular(color);
        obj.SerializationDisabled = true;
        AddObject(obj);
        return obj;
    }

    private double WorldUnitsPerPixel => ViewWidth / Math.Max(1, ClientSize.Width);

    public SphereObject AddSphereMarker(Vec3 position, double radius, Color color, bool RadiusRelativeToView) =>
        AddMarker(new SphereObject(this, position, radius, RadiusRelativeToView), color);

    public CylinderObject AddCylinderMarker(Vec3 position, double radius, Vec3 axis, double height, Color color, bool SizeRelativeToView)
    {
        double scale = SizeRelativeToView ? WorldUnitsPerPixel : 1.0;
        var a = axis.GetNormalizedOrDefault(Vec3.AxisZ);
        return AddMarker(new CylinderObject(this, position, position + a * (height * scale), radius * scale), color);
    }

    public ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color) => AddArrowMarker(sourcePosition, targetPosition, color, true);

    public ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow)
    {
        var arrow = new ArrowObject(this, sourcePosition, targetPosition);
        return AddArrowMarker(sourcePosition, targetPosition, color, is3DArrow, arrow.BodyRadiusToLengthRatio, 2.5, arrow.BodyHeadLengthRatio, arrow);
    }

    public ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double BodyRadiusToLengthRatio, double HeadRadiusToBodyRadiusRatio, double BodyHeadLengthRatio) =>
        AddArrowMarker(sourcePosition, targetPosition, color, is3DArrow, BodyRadiusToLengthRatio, HeadRadiusToBodyRadiusRatio, BodyHeadLengthRatio, null);

    private ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double bodyRadiusToLengthRatio, double headRadiusToBodyRadiusRatio, double bodyHeadLengthRatio, ArrowObject arrow)
    {
        arrow ??= new ArrowObject(this, sourcePosition, targetPosition);
        arrow.BodyRadiusToLengthRatio = bodyRadiusToLengthRatio;
        arrow.BodyHeadLengthRatio = bodyHeadLengthRatio;
        if (!is3DArrow) arrow.Lighting = false;
        return AddMarker(arrow, color);
    }

    public TextObject AddTextMarker(Vec3 position, string text, double FontSize, Color color) =>
        AddMarker(new TextObject(this, text, FontSize) { Location = position }, color);

    public BoxObject AddBoxMarker(OBox3 box, Color color) => AddMarker(new BoxObject(this, box), color);

    public CaptionTextObject AddCaptionTextMarker(ViewerObject captionObj, Vec3 position, string text, double fontSize, Color color) =>
        AddMarker(new CaptionTextObject(this, captionObj, text, fontSize) { Location = position }, color);

    public ArrowTextObject AddArrowTextMarker(ArrowObject arrow, string text, double fontSize) =>
        AddMarker(new ArrowTextObject(this, arrow, text, fontSize), arrow?.ColorDiffuse ?? Color.White);

    public WeightFunctionShapeObject AddWeightFunctionShapeObject(Vec3 position) => AddWeightFunctionShapeObject(position, ViewDirection);

    public WeightFunctionShapeObject AddWeightFunctionShapeObject(Vec3 position, Vec3 direction)
    {
        var obj = new WeightFunctionShapeObject(this, position, direction) { SerializationDisabled = true };
        AddObject(obj);
        return obj;
    }

    #endregion

    #region renderer settings kept as state

    public float AmbientOcclusionInputMaxClamp { get; set; } = 1f;
    public float AmbientOcclusionInputMinClamp { get; set; }

    #endregion

    #region serialization

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        SerializeViewState(info);
        info.AddValue("Viewer.MouseViewMove", (int)MouseViewMove);
        info.AddValue("Viewer.MouseViewRotate", (int)MouseViewRotate);
        info.AddValue("Viewer.MouseWheelZoom", MouseWheelZoom);
        info.AddValue("Viewer.MouseViewZoom", MouseViewZoom);
        info.AddValue("Viewer.KeyboardViewMove", KeyboardViewMove);
        info.AddValue("Viewer.KeyboardViewMoveSpeedFactor", KeyboardViewMoveSpeedFactor);
        info.AddValue("Viewer.KeyboardViewRotateSpeedFactor", KeyboardViewRotateSpeedFactor);
        info.AddValue("Viewer.FreeformButtons", (int)FreeformButtons);
        info.AddValue("Viewer.IlluminatePickableState", IlluminatePickableState);
        info.AddValue("Viewer.VisualizeSelectedDisabled", VisualizeSelectedDisabled);
    }

    public void OnDeserialization(object sender)
    {
        lock (_objectsLock)
        {
            _viewerObjects.RemoveAll(o => o == null);
            _selectedObjects.RemoveAll(o => o == null || !_viewerObjects.Contains(o));
        }
        _pickableCountDirty = true;
        _objectsUnderCursor = new List<ObjectPartInfo>();
    }

    #endregion
}
