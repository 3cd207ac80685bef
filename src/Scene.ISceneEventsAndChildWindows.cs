/*
 * Exposes the base viewer's events and native object helpers through explicit IScene and
 * IPartialViewerNativeSupplements implementations, each simply forwarding to the matching base
 * member. The nested TemporaryHideChildWindows is a disposable scope: its constructor flushes
 * pending WPF work, hides the visible owned windows of a given window and can force that window
 * topmost, and Dispose undoes both. TemporaryOrBackgroundThreadScene is a Scene whose flag reports
 * that it will never be shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using DentalConfig.Utils;
using DentalConfig.Exceptions;
using DentalConfig;
using DentalConfig.XmlSetting;
using DentalConfig.S2SFile;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DentalBaseDotNet;
using System.Xml.Serialization;
using DentalBase;
using DentalConfig.Config.Sydavia.XmlSetting;
using System.Windows.Controls.Primitives;

namespace EvreNor
{
	/// <summary>
	/// For most versatile usage, create instance 2 at start up time of application and call setViewer() at each usage interval separately.
	/// When set as main window, the main window handle will be set natively.
	/// 
	/// Only set one Scene as the main window of application! Multiple calls with different Scenes will result in error functionality.
	/// </summary>
	public partial class Scene : DentalBaseDotNet.Viewer, IScene, IPartialViewerNativeSupplements
	{
		/// <summary>
		/// Handlers added through the IScene interface land on the base Viewer event itself, so
		/// IScene and base subscribers share one invocation list and removal through either path
		/// affects the same list.
		/// </summary>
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
		/// Reached only through an IScene reference; the call goes straight to the base Viewer
		/// implementation.
		/// </summary>
		void IScene.SetMainWindowHandle(nint handle)
		{
			base.SetMainWindowHandle(handle);
		}

		/// <summary>
		/// The pointer-taking members are unsafe because they pass raw Object3D and Viewer pointers
		/// to the base class unchanged.
		/// </summary>
		unsafe ViewerObject IPartialViewerNativeSupplements.GetViewerObject(Object3D* pObj)
		{
			return base.GetViewerObject(pObj);
		}

		unsafe ViewerObject IPartialViewerNativeSupplements.GetViewerObject(Object3D* pObj, bool allowViewerObjectByAnyOtherViewer)
		{
			return base.GetViewerObject(pObj, allowViewerObjectByAnyOtherViewer);
		}

		unsafe int IPartialViewerNativeSupplements.GetViewerObjectID(Object3D* pObj)
		{
			return base.GetViewerObjectID(pObj);
		}

		unsafe void IPartialViewerNativeSupplements.setViewerNative(DentalBase.Viewer* pViewer, bool deleteOldViewer)
		{
			base.setViewerNative(pViewer, deleteOldViewer);
		}

		unsafe void IPartialViewerNativeSupplements.SetObject3DRef(ViewerObject vobj, Object3DRef objRef)
		{
			base.SetObject3DRef(vobj, objRef);
		}



		/// <summary>
		/// Use in a using block: construction hides the owned windows and Dispose shows them again
		/// with their former opacity.
		/// </summary>
		public class TemporaryHideChildWindows : IDisposable
		{
			private Window _window;
			/// <summary>
			/// Null means there is no Topmost value to restore; it is set only when
			/// keepWindowTopMost was requested.
			/// </summary>
			private bool? _wasTopMost;
			/// <summary>
			/// Holds each window this instance hid, mapped to its opacity before hiding; Dispose
			/// restores exactly these windows and no others.
			/// </summary>
			Dictionary<Window, double> _hiddenWindows = new Dictionary<Window, double>();

			public TemporaryHideChildWindows(Window window, bool keepWindowTopMost, IEnumerable<Window> doNotHideWindows = null)
			{
				// With a null window the instance does nothing, and Dispose returns early because
				// _window stays null.
				if (window == null)
					return;

				this._window = window;

				// An empty array lets the Contains check below run without null tests.
				if (doNotHideWindows == null)
					doNotHideWindows = new Window[0];

				try
				{
					VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);

					try
					{
						// Synchronous empty invokes at Input and then Background priority return
						// only after the dispatcher has run the queued work above those
						// priorities, so pending layout and input settle before windows are
						// hidden; any failure, such as no current Application, is ignored.
						Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.ThreadStart(() => { }));
						Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));
					}
					catch (Exception) { }

					// Windows that are already hidden, or listed in doNotHideWindows, are not
					// recorded, so Dispose will never make them visible.
					foreach (Window w in window.OwnedWindows)
					{
						if (w != null)
						{
							if (w.Visibility == Visibility.Visible && !doNotHideWindows.Contains(w))
							{
								_hiddenWindows[w] = w.Opacity;

								// Opacity is set to 0 before hiding so the window shows nothing
								// while it is being hidden.
								w.Opacity = 0;
								w.Visibility = Visibility.Hidden;
							}
						}
					}



					if (keepWindowTopMost)
					{
						// The previous Topmost value is saved so DisposeTopmostProperty can put it
						// back.
						_wasTopMost = _window.Topmost;
						_window.Topmost = true;

						VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
					}

					VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);

					try
					{
						Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.ThreadStart(() => { }));
						Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));
					}
					catch (Exception) { }


					VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
				}
				catch (Exception)
				{
					// After any failure the saved Topmost value is dropped, so Topmost is left as
					// it is; windows hidden before the failure stay in the dictionary and are
					// still shown again by Dispose.
					_wasTopMost = null;
				}

			}

			/// <summary>
			/// Can be called before Dispose to restore Topmost early; clearing _wasTopMost makes
			/// the later call inside Dispose a no-op.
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
				if (_window == null)
					return;

				// Topmost is restored first, and then each hidden window gets its saved opacity
				// back and is made visible.
				DisposeTopmostProperty();

				foreach (Window w in _hiddenWindows.Keys)
				{
					w.Opacity = _hiddenWindows[w];
					w.Visibility = Visibility.Visible;

					try
					{
						// An empty invoke at Render priority lets the shown window render before
						// the next one; a failure is only traced and does not stop the loop.
						w.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(() => { }));
					}
					catch (Exception)
					{
						System.Diagnostics.Trace.WriteLine("WPF show window exc");
					}
				}
			}
		}
	}

	/// <summary>
	/// Serializable Scene variant whose only change is the override below.
	/// </summary>
	[Serializable]
	public class TemporaryOrBackgroundThreadScene : Scene
	{
		public TemporaryOrBackgroundThreadScene() : base()
		{
		}

		/// <summary>
		/// Always true for this type, marking a scene that will never be shown.
		/// </summary>
		public override bool IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown
		{
			get { return true; }
		}
	}
}
