/*
 * Makes Scene usable through IScene and IPartialViewerNativeSupplements by passing each member
 * straight to the DentalBaseDotNet.Viewer base. The event members forward add and remove to the
 * base event of the same name. The native-pointer methods forward their arguments to the matching
 * base methods. The nested TemporaryHideChildWindows hides the visible owned windows of a WPF
 * window for as long as the object lives. It can also keep that window on top during that time,
 * and restores opacity, visibility and Topmost in Dispose. It is meant to wrap a using block.
 */
using DentalBase;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using EvreNor;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace EvreNor
{
    public partial class Scene : DentalBaseDotNet.Viewer, IScene, IPartialViewerNativeSupplements
    {
        /// <summary>
        /// IScene is implemented explicitly, so these events are reachable only through an IScene
        /// reference. Handlers added that way are attached directly to the base event. There is no
        /// second invocation list, and a handler is removed only by passing the same delegate to
        /// remove.
        /// </summary>
        event EventHandler IScene.OnTouchScreenButtonsRenderedAtLeastOnceChanged
        {
            add { base.OnTouchScreenButtonsRenderedAtLeastOnceChanged += value; }
            remove { base.OnTouchScreenButtonsRenderedAtLeastOnceChanged -= value; }
        }

        /// <summary>
        /// Frame begin and end subscriptions go straight to the base viewer, so handlers run
        /// whenever the base raises the event.
        /// </summary>
        event OnBeginFrameEvent IScene.OnBeginFrame
        {
            add { base.OnBeginFrame += value; }
            remove { base.OnBeginFrame -= value; }
        }

        event OnFinishedFrameEvent IScene.OnFinishedFrame
        {
            add { base.OnFinishedFrame += value; }
            remove { base.OnFinishedFrame -= value; }
        }

        /// <summary>
        /// The "BeforeProcessingObjects" mouse events have their own base events, separate from
        /// OnMouseUpObject, OnMouseDownObject and OnMouseMoveOverObject further down. Subscribing
        /// to one does not subscribe to the other.
        /// </summary>
        event OnMouseUpObjectEvent IScene.OnMouseUpObjectBeforeProcessingObjects
        {
            add { base.OnMouseUpObjectBeforeProcessingObjects += value; }
            remove { base.OnMouseUpObjectBeforeProcessingObjects -= value; }
        }

        event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObjectBeforeProcessingObjects
        {
            add { base.OnMouseMoveOverObjectBeforeProcessingObjects += value; }
            remove { base.OnMouseMoveOverObjectBeforeProcessingObjects -= value; }
        }

        event OnMouseDownObjectEvent IScene.OnMouseDownObjectBeforeProcessingObjects
        {
            add { base.OnMouseDownObjectBeforeProcessingObjects += value; }
            remove { base.OnMouseDownObjectBeforeProcessingObjects -= value; }
        }

        event OnMouseUpObjectEvent IScene.OnMouseUpObject
        {
            add { base.OnMouseUpObject += value; }
            remove { base.OnMouseUpObject -= value; }
        }

        event OnMouseDownObjectEvent IScene.OnMouseDownObject
        {
            add { base.OnMouseDownObject += value; }
            remove { base.OnMouseDownObject -= value; }
        }

        event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObject
        {
            add { base.OnMouseMoveOverObject += value; }
            remove { base.OnMouseMoveOverObject -= value; }
        }

        event OnMouseLeaveObjectEvent IScene.OnMouseLeaveObject
        {
            add { base.OnMouseLeaveObject += value; }
            remove { base.OnMouseLeaveObject -= value; }
        }

        event OnMouseEnterObjectEvent IScene.OnMouseEnterObject
        {
            add { base.OnMouseEnterObject += value; }
            remove { base.OnMouseEnterObject -= value; }
        }

        event OnRemoveObjectEvent IScene.OnRemoveObject
        {
            add { base.OnRemoveObject += value; }
            remove { base.OnRemoveObject -= value; }
        }

        event OnAddObjectEvent IScene.OnAddObject
        {
            add { base.OnAddObject += value; }
            remove { base.OnAddObject -= value; }
        }

        event OnObjectsUnderCursorChangedEvent IScene.OnObjectsUnderCursorChanged
        {
            add { base.OnObjectsUnderCursorChanged += value; }
            remove { base.OnObjectsUnderCursorChanged -= value; }
        }

        event OnViewerObjectSelectedEvent IScene.OnViewerObjectSelected
        {
            add { base.OnViewerObjectSelected += value; }
            remove { base.OnViewerObjectSelected -= value; }
        }

        /// <summary>
        /// The key events use the Windows Forms KeyEventHandler type, as declared by the base
        /// event.
        /// </summary>
        event System.Windows.Forms.KeyEventHandler IScene.OnViewerKeyUp
        {
            add { base.OnViewerKeyUp += value; }
            remove { base.OnViewerKeyUp -= value; }
        }

        event System.Windows.Forms.KeyEventHandler IScene.OnViewerKeyDown
        {
            add { base.OnViewerKeyDown += value; }
            remove { base.OnViewerKeyDown -= value; }
        }

        /// <summary>
        /// Like every event above, this adds no filtering or state of its own.
        /// </summary>
        event TemporaryExternal3DMouseEventBlockedCheckerEventHandler IScene.TemporaryExternal3DMouseEventBlockedChecker
        {
            add { base.TemporaryExternal3DMouseEventBlockedChecker += value; }
            remove { base.TemporaryExternal3DMouseEventBlockedChecker -= value; }
        }

        event OnCreateCutViewContextMenuEvent IScene.OnCreateCutViewContextMenu
        {
            add { base.OnCreateCutViewContextMenu += value; }
            remove { base.OnCreateCutViewContextMenu -= value; }
        }

        event OnContextMenuImmediatlyBeforeShowEvent IScene.OnContextMenuImmediatlyBeforeShow
        {
            add { base.OnContextMenuImmediatlyBeforeShow += value; }
            remove { base.OnContextMenuImmediatlyBeforeShow -= value; }
        }

        event OnContextMenuBeforePerformLayoutEvent IScene.OnContextMenuBeforePerformLayout
        {
            add { base.OnContextMenuBeforePerformLayout += value; }
            remove { base.OnContextMenuBeforePerformLayout -= value; }
        }

        event OnContextMenuShownEvent IScene.OnContextMenuShown
        {
            add { base.OnContextMenuShown += value; }
            remove { base.OnContextMenuShown -= value; }
        }

        event GetContextMenuStripContentEvent IScene.GetContextMenuStripContent
        {
            add { base.GetContextMenuStripContent += value; }
            remove { base.GetContextMenuStripContent -= value; }
        }

        event OnCreateContextMenuEvent IScene.OnCreateContextMenu
        {
            add { base.OnCreateContextMenu += value; }
            remove { base.OnCreateContextMenu -= value; }
        }

        event OnPrintfFromDentalBaseEvent IScene.OnPrintfFromDentalBase
        {
            add { base.OnPrintfFromDentalBase += value; }
            remove { base.OnPrintfFromDentalBase -= value; }
        }

        event OnVisibilityChangedEvent IScene.OnVisibilityOfObjectChanged
        {
            add { base.OnVisibilityOfObjectChanged += value; }
            remove { base.OnVisibilityOfObjectChanged -= value; }
        }

        event OnViewerInputDeviceEventHandler IScene.OnViewerInputDeviceEvent
        {
            add { base.OnViewerInputDeviceEvent += value; }
            remove { base.OnViewerInputDeviceEvent -= value; }
        }

        event OnViewerFreeformMovementBeginEventHandler IScene.OnViewerFreeformMovementBegin
        {
            add { base.OnViewerFreeformMovementBegin += value; }
            remove { base.OnViewerFreeformMovementBegin -= value; }
        }

        event EventHandler IScene.OnViewerFreeformModePropertiesChanged
        {
            add { base.OnViewerFreeformModePropertiesChanged += value; }
            remove { base.OnViewerFreeformModePropertiesChanged -= value; }
        }

        event OnViewerFreeformMovementEventHandler IScene.OnViewerFreeformMovement
        {
            add { base.OnViewerFreeformMovement += value; }
            remove { base.OnViewerFreeformMovement -= value; }
        }

        event PolygonSelectionModeDoneEventHandler IScene.OnPolygonSelectionPolygonDrawingChanged
        {
            add { base.OnPolygonSelectionPolygonDrawingChanged += value; }
            remove { base.OnPolygonSelectionPolygonDrawingChanged -= value; }
        }

        event PolygonSelectionModeDoneEventHandler IScene.OnPolygonSelectionModeDone
        {
            add { base.OnPolygonSelectionModeDone += value; }
            remove { base.OnPolygonSelectionModeDone -= value; }
        }

        event OnViewerInitializationStateChangedEventHandler IScene.OnViewerInitializationStateChanged
        {
            add { base.OnViewerInitializationStateChanged += value; }
            remove { base.OnViewerInitializationStateChanged -= value; }
        }

        /// <summary>
        /// The handle is passed through unchanged as a native-sized integer.
        /// </summary>
        void IScene.SetMainWindowHandle(nint handle)
        {
            base.SetMainWindowHandle(handle);
        }

        /// <summary>
        /// The unsafe members expose base methods that take native DentalBase pointers to callers
        /// that hold only the interface. Each call is a one-to-one pass-through, so the pointers
        /// must stay valid for the duration of the base call.
        /// </summary>
        unsafe DentalBaseDotNet.ViewerObject IPartialViewerNativeSupplements.GetViewerObject(DentalBase.Object3D* pObj)
        {
            return base.GetViewerObject(pObj);
        }

        /// <summary>
        /// allowViewerObjectByAnyOtherViewer is handed to the base overload as given; this wrapper
        /// adds nothing around the lookup.
        /// </summary>
        unsafe DentalBaseDotNet.ViewerObject IPartialViewerNativeSupplements.GetViewerObject(DentalBase.Object3D* pObj, bool allowViewerObjectByAnyOtherViewer)
        {
            return base.GetViewerObject(pObj, allowViewerObjectByAnyOtherViewer);
        }

        unsafe int IPartialViewerNativeSupplements.GetViewerObjectID(DentalBase.Object3D* pObj)
        {
            return base.GetViewerObjectID(pObj);
        }

        /// <summary>
        /// deleteOldViewer is forwarded as given; any handling of the previous native viewer
        /// happens in the base method.
        /// </summary>
        unsafe void IPartialViewerNativeSupplements.setViewerNative(DentalBase.Viewer* pViewer, bool deleteOldViewer)
        {
            base.setViewerNative(pViewer, deleteOldViewer);
        }

        unsafe void IPartialViewerNativeSupplements.SetObject3DRef(DentalBaseDotNet.ViewerObject vobj, DentalBase.__n1aa9542ddfd8a780bc156305* objRef)
        {
            base.SetObject3DRef(vobj, objRef);
        }

        /// <summary>
        /// Use this in a using block. The constructor hides the owned windows and optionally forces
        /// Topmost, and Dispose undoes both. With a null window, both the constructor and Dispose
        /// do nothing.
        /// </summary>
        public class TemporaryHideChildWindows: IDisposable
        {
            /// <summary>
            /// Stays null when the constructor got no window; Dispose uses that to return early.
            /// </summary>
            private System.Windows.Window _window;
            /// <summary>
            /// Holds the Topmost value from before construction. It is null when Topmost was not
            /// changed, has already been restored, or construction failed.
            /// </summary>
            private bool? _wasTopMost=null;
            /// <summary>
            /// Maps each window this instance hid to its opacity before hiding, so only those
            /// windows are shown again and each gets its own value back.
            /// </summary>
            private Dictionary<System.Windows.Window, double> _hiddenWindows = new Dictionary<System.Windows.Window, double>();

            public TemporaryHideChildWindows(System.Windows.Window window, bool keepWindowTopMost, IEnumerable<System.Windows.Window> doNotHideWindows=null)
            {
                if (window == null) return;

                _window = window;
                // An empty array stands in for a missing exclusion list, so the Contains check
                // below never sees null.
                doNotHideWindows = doNotHideWindows ?? new System.Windows.Window[0];

                try
                {
                    // The UI is flushed first, so the window list and visibility states read below
                    // are current.
                    VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);

                    try
                    {
                        // Invoking an empty delegate at Input and then Background priority blocks
                        // until the dispatcher has worked through its pending higher-priority
                        // items. Errors here, such as Application.Current being null, are ignored
                        // and hiding continues.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new System.Threading.ThreadStart(() => { }));
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));
                    }
                    catch (Exception) { }

                    // WindowCollection enumerates as object, so each item is cast. Windows that
                    // are already hidden or collapsed are left alone and not recorded.
                    foreach (var child in _window.OwnedWindows)
                    {
                        var childwindow = child as System.Windows.Window;
                        if (childwindow != null && childwindow.Visibility == Visibility.Visible)
                        {
                            // Enumerable.Contains uses default equality, so an excluded window
                            // must be the same instance.
                            if (doNotHideWindows.Contains(childwindow)) continue;

                            // The indexer is used instead of Add, so a window seen twice
                            // overwrites its entry rather than throwing.
                            _hiddenWindows[childwindow] = childwindow.Opacity;

                            // Opacity is set to 0 before Visibility is set to Hidden.
                            childwindow.Opacity = 0;
                            childwindow.Visibility = Visibility.Hidden;
                        }
                    }

                    // Topmost is recorded and set only when asked, so Dispose restores it only in
                    // that case.
                    if (keepWindowTopMost)
                    {
                        _wasTopMost = _window.Topmost;
                        _window.Topmost = true;

                        VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);
                    }

                    
                    // The flush, the dispatcher drain and a second flush run again so the hidden
                    // windows and the Topmost change are processed before the constructor returns.
                    VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);
                    try
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new System.Threading.ThreadStart(() => { }));
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));
                    }
                    catch (Exception) { }
                    VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);
                }
                catch (Exception)
                {
                    // If anything throws, the stored Topmost is discarded, so Dispose will not
                    // change Topmost. Windows hidden before the failure are still recorded and are
                    // shown again in Dispose.
                    _wasTopMost = null;
                }
            }

            /// <summary>
            /// Public so callers can restore Topmost before disposing. Clearing _wasTopMost makes
            /// repeated calls, including the one from Dispose, do nothing.
            /// </summary>
            public void DisposeTopmostProperty()
            {
                if (_wasTopMost != null)
                {
                    _window.Topmost = _wasTopMost.Value;
                    _wasTopMost = null;
                }
            }
            public void Dispose()
            {
                if (_window == null) return;

                // Topmost is restored before the child windows are shown again.
                DisposeTopmostProperty();
                foreach (var w in _hiddenWindows.Keys)
                {
                    // Opacity goes back to its recorded value and the window becomes Visible,
                    // whatever its visibility was before hiding. Only Visible windows were
                    // recorded.
                    w.Opacity = _hiddenWindows[w];
                    w.Visibility = Visibility.Visible;

                    try {
                        // An empty delegate at Render priority waits on that window's own
                        // dispatcher until it has rendered. A failure is only traced, and the
                        // remaining windows are still restored.
                        w.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(delegate { }));
                    }
                    catch (Exception) {
                        System.Diagnostics.Trace.WriteLine("WPF show window exc");
                    }
                }
            }
        }
    }
}
