using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
	/// <summary> Wrapper class for a DICOM series as an entry in a ViewerScene
	/// </summary>
	[Serializable]
	public class DicomScan : DicomObject
	{
		/// <summary>
		/// Raised by NotifyParametersChanged before VisualizationParameterChangedEvent; not
		/// serialized, so subscribers must re-attach after deserialization.
		/// </summary>
		[NonSerialized] public DicomScanParametersChangedNotification ParametersChangedNotification;

		/// <summary>
		/// Holds the last started background load until LoadSeriesWait clears it; not serialized.
		/// </summary>
		[NonSerialized] private Task load_series_async_task;

		/// <summary>
		/// Bundles the arguments of LoadSeriesAsync into the single object parameter that a Task
		/// action accepts.
		/// </summary>
		private class LoadAsyncData
		{
			public DicomInfo dicomInfo;
			public DicomSeries series;
			public AsyncOperationWatchDog watchdog;
		}


		private DicomWindow _current_window;

		/// <summary>
		/// Bit mask indexed by VisualizationMode value: bit (1 &lt;&lt; (int)mode) set means that
		/// mode is disabled.
		/// </summary>
		private int disabled_visualization_types;

		private Jaw jaw;


		// Counter for processors having been used (old format, migrated to m_ProcessorsUsedTypeStrings)
		private Dictionary<Type, int> processors_used;

		/// <summary>
		/// Guards the migration so a populated processors_used is merged only once per instance.
		/// </summary>
		[NonSerialized] private bool _DeserializationProcessorUsedOldMappingAfterDeserializationDone;

		/// <summary>
		/// Records at first migration which formats held data: 1 old only, 2 both, 3 new only;
		/// stays null when both were empty.
		/// </summary>
		[NonSerialized] private int? _DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat;


		/// <summary>
		/// Series name and default window are only known after LoadSeries; the values here hold
		/// until then.
		/// </summary>
		public DicomScan(Viewer v) : base(v)
		{
			SubsamplingFactor = (float)Config.ApplicationSettings.DicomPreviewFactor;
			NameShort = "DicomUnknownSeries";
			VisibilityGroupName = "DICOMData";
			OpacityIsFixedForUsers = true;
			SetDefaultParametersAfterLoading = false;
			IsSolidHlEnabled = false;
		}


		/// <summary>
		/// (Partially transactional) loading of a DICOM set from an external source. This method is made
		/// to be ready-to-go when called from a worker thread, i.e. just call the method, wait for 
		/// the result.
		/// The tasks performed by this method are: 
		///		1) retrieve volume data from the underlying series
		///		2) set the default contrast window if none is set yet
		///		3) load the volume data to the 3D card for rendering
		/// </summary>
		/// <param name="series">External DICOM set</param>
		/// <param name="wd">watchdog to monitor the execution of this asynchronous operation</param>
		/// <returns>true on success, false otherwise</returns>
		public bool LoadSeries(DicomSeries series, AsyncOperationWatchDog wd)
		{
			// Create intensity value tables for the series
			series.LoadVolumeData(wd);

			// Cancelling? Time to stop, now.
			if (wd != null && wd.CancellationPending)
				return false;

			{
				// A window already set, for example restored with a scene, is kept instead of the
				// series default.
				if (CurrentWindow == null)
				{
					// DicomWindow here is built from centre and width, so the centre is Min +
					// Width/2, e.g. Min -1000, Width 3000 gives centre 500.
					var defaultWindow = series.DefaultWindow;
					CurrentWindow = new DicomWindow(defaultWindow.Min + (defaultWindow.Width * 0.5), defaultWindow.Width,
						defaultWindow.Explanation);
				}
			}

			// The Dicom series knows its own Description. Use it if it is available.
			NameShort = series.Description;

			// Load the volume data to the 3D card
			if (IsDisposedViewerObject || !base.LoadSeries(series))
				return false;

			// Cancelling? Time to stop, now.
			if (wd != null && wd.CancellationPending)
				return false;

			// Runs after base.LoadSeries, so the density map is built from the volume just loaded;
			// the gradient map is built only for modes that need it.
			InitDensityMap(true, wd);
			if (VoxelationObject.VisualizationModeRequiresGradientMap(VisualizationType))
				InitGradientMap(true, wd);

			// Flag is cleared before SetDefaultParameters so defaults are applied once per
			// request, not on every later reload.
			if (SetDefaultParametersAfterLoading)
			{
				SetDefaultParametersAfterLoading = false;
				SetDefaultParameters();
			}

			return true;
		}


		public bool SetDefaultParametersAfterLoading { get; set; }


		public void SetDefaultParameters()
		{
			// All thresholds below derive from the loaded series, so calling this before a series
			// is loaded throws.
			if (LoadedSeries == null)
				throw new Exception("No DICOM series set!");

		 	// The mode is reset first; setting it throws if GrayScale is disabled for this scan.
		 	VisualizationType = VoxelationObject.VisualizationMode.GrayScale;

			// Negative lower bounds are halved, e.g. Min -1000 gives a black level of -500; a
			// non-negative Min is kept as is.
			XRayBlacklevel = (float)(XRayRange.Min < 0 ?
				XRayRange.Min * 0.5 : XRayRange.Min);

			// Clamped at zero, so a default window starting at -1000 yields an inner threshold of
			// 0.
			IsoInnerThreshold = (float)(LoadedSeries.DefaultWindow.Min < 0 ?
				0 : LoadedSeries.DefaultWindow.Min);

			// Thresholds sit at 10 % and 40 % of the default window, e.g. window 0..2000 gives 200
			// and 800.
			MediaThreshold = (float)LoadedSeries.DefaultWindow.Lerp(0.1);
			MediaDenseThreshold = (float)LoadedSeries.DefaultWindow.Lerp(0.4);
			// Scale is 2 % of the window width, e.g. width 2000 gives 40; highlight width below is
			// 1 %, e.g. 20.
			MediaScale = (float)LoadedSeries.DefaultWindow.Width * 0.02f;

			SolidHighlightValue = (float)LoadedSeries.DefaultWindow.Lerp(0.5);
			SolidHighlightWidth = (float)LoadedSeries.DefaultWindow.Width * 0.01f;
		}
	

		// Event for finishing asynchronous loading of a series (event object as parameter), non-
		// serializable, of course
		[field: NonSerialized]
		public event DicomScanFinishedLoadingEvent FinishedLoadingEvent;


		// Non-serializable event triggered when any visualization parameter changed
		[field: NonSerialized]
		public event OnDicomScanVisualizationParameterChangedEvent VisualizationParameterChangedEvent;

		public void NotifyParametersChanged()
		{
			// Handlers are copied to locals so an unsubscribe on another thread between check and
			// call cannot cause a null call.
			var ptrn = ParametersChangedNotification;
			if (ptrn != null)
				ptrn(this);

			var datap = VisualizationParameterChangedEvent;
			if (datap != null)
				datap();
		}

		public void InvokeVisualizationParameterChangedEvent()
		{
			var datap = VisualizationParameterChangedEvent;
			if (datap != null)
				datap();
		}


		// Non-serializable event triggered when the visualisation mode changed
		[field: NonSerialized]
		public event OnDicomScanVisualizationModeChangedEvent VisualizationModeChangedEvent;

		public void InvokeVisualizationModeChangedEvent()
		{
			var datap = VisualizationModeChangedEvent;
			if (datap != null)
				datap();
		}


		// Internal delegate for asynchronous loading of a DICOM series
		private void LoadSeriesAsyncProc(object obj)
		{
			var data = (LoadAsyncData)obj;
			try
			{
				// LoadSeries runs inside the argument list, so its result and the cancellation
				// state are reported in one event call; the event must have a subscriber or the
				// call throws.
				FinishedLoadingEvent(data.dicomInfo, this,
					LoadSeries(data.series, data.watchdog),
					(data.watchdog != null && data.watchdog.CancellationPending), null);
				// The jaw is notified only after a load that did not throw, whether it succeeded
				// or was cancelled.
				if (jaw != null)
					jaw.RaiseOnDicomDataChanged();
			}
			catch (Exception e)
			{
				// Failures are reported through the same event with the exception instead of
				// faulting the task.
				FinishedLoadingEvent(data.dicomInfo, this, false, false, e);
			}
		}


		public Task LoadSeriesAsyncTask => load_series_async_task;


		/// <summary> Create an asynchronous task for loading a DICOM series. The result is reported
		/// via FinishedLoadingEvent.
		/// </summary>
		/// <param name="info">external DICOM series information</param>
		/// <param name="series">external DICOM series</param>
		/// <param name="wd">watchdog for monitoring the asynchronous operation</param>
		public void LoadSeriesAsync(DicomInfo info, DicomSeries series, AsyncOperationWatchDog wd)
		{
			// Starting a new load replaces the stored task, so LoadSeriesWait waits only for the
			// latest one.
			load_series_async_task =
				new Task(LoadSeriesAsyncProc, new LoadAsyncData
					{dicomInfo = info, series = series, watchdog = wd});
			load_series_async_task.Start();
		}


		/// <summary> Wait for finish of load series async operation
		/// </summary>
		public void LoadSeriesWait()
		{
			if (load_series_async_task == null)
				return;
			using (new HourGlassHolder())
			{
				// Blocks the caller while the hourglass is shown; the task reference is dropped
				// afterwards so a second call returns at once.
				load_series_async_task.Wait();
				load_series_async_task = null;
			}
		}


		public bool IsSolidHlEnabled { get; set; }


		/// <summary> Set or get the current contrast/brightness window
		/// </summary>
		public DicomWindow CurrentWindow
		{
			get => _current_window;
			set
			{
				_current_window = value;
				// DensityWindow is recomputed on every assignment; assigning null throws here.
				DensityWindow = new MinMaxDouble(_current_window.Min, _current_window.Max);
			}
		}


		/// <summary> Disable a set of visualization types. This is usually done
		/// for individual DICOM objects contained in the 3D scene
		/// </summary>
		public int DisabledVisualizationTypes
		{
			get => disabled_visualization_types;
			set
			{
				// The mask is stored before the check, so after the exception the new mask stays
				// in effect with a disabled mode still active.
				disabled_visualization_types = value;
				if (IsModeDisabled(VisualizationType))
					throw new Exception(
						"Tried to disable the currently set visualization mode! You must change the mode first.");
			}
		}


		public new VoxelationObject.VisualizationMode VisualizationType
		{
			get => base.VisualizationType;
			set
			{
				// The check runs before assignment, so a disabled mode is never applied and no
				// change event fires.
				if (IsModeDisabled(value))
					throw new Exception(
						"Tried to set a DICOM visualization mode that is currently disabled!");

				base.VisualizationType = value;
				InvokeVisualizationModeChangedEvent();
			}
		}


		public bool IsModeDisabled(VoxelationObject.VisualizationMode mode)
		{
			// Example: mode value 3 tests bit 0x8 of the mask.
			return (disabled_visualization_types & (1 << (int)mode)) != 0;
		}


		public Jaw Jaw
		{
			get => jaw;
			internal set => jaw = value;
		}

		/// <summary>
		/// Merges old Type-keyed counts into the string-keyed dictionary; when both hold a type,
		/// the larger count wins.
		/// </summary>
		void _DeserializeProcessorUsedOldMappingAfterDeserialization(bool deserializing)
		{
			if (processors_used != null && processors_used.Count > 0)
			{
				if (_DeserializationProcessorUsedOldMappingAfterDeserializationDone)
					return;
				_DeserializationProcessorUsedOldMappingAfterDeserializationDone = true;
			}

			if (m_ProcessorsUsedTypeStrings == null)
				m_ProcessorsUsedTypeStrings = new Dictionary<string, int>();

			if (_DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat == null)
			{
				var processorsUsedPopulated = false;
				if (processors_used != null && processors_used.Count > 0)
					processorsUsedPopulated = true;
				var safeConstrutorWasCalled = false;
				if (m_ProcessorsUsedTypeStrings != null && m_ProcessorsUsedTypeStrings.Count > 0)
					safeConstrutorWasCalled = true;
				if (safeConstrutorWasCalled || processorsUsedPopulated)
				{
					int singlePos = 0x00;
					if (processorsUsedPopulated)
						singlePos = safeConstrutorWasCalled ? 0x02 : 0x01;
					else if (safeConstrutorWasCalled)
						singlePos = 0x03;
					_DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat =
						singlePos;
				}
			}

			if (processors_used != null)
			{
				// During deserialization an empty old dictionary is kept; otherwise it is dropped
				// after merging.
				if (processors_used.Count > 0 || !deserializing)
				{
					foreach (var processorType in processors_used.Keys)
					{
						// Null keys are skipped since they have no type name to map to.
						if (processorType == null)
							continue;
						int oldvalue;
						string typeName = processorType.ToString();
						if (m_ProcessorsUsedTypeStrings.TryGetValue(typeName, out oldvalue))
						{
							// Keeps the existing new-format count when it is larger than the old
							// one.
							if (oldvalue > processors_used[processorType])
								continue;
						}

						m_ProcessorsUsedTypeStrings[typeName] = processors_used[processorType];
					}

					processors_used = null;
				}
			}
		}

		public override void InvokeOnRestartAfterDeserialization()
		{
			_DeserializeProcessorUsedOldMappingAfterDeserialization(false);
		}

		[OnDeserialized]
		protected void OnToothPartDeserialized(StreamingContext context)
		{
			// Comparer is null while a Dictionary's own deserialization is still pending, so the
			// merge waits until both dictionaries are usable and
			// InvokeOnRestartAfterDeserialization retries later.
			if ((processors_used == null || processors_used.Comparer != null) &&
				(m_ProcessorsUsedTypeStrings == null || m_ProcessorsUsedTypeStrings != null &&
					m_ProcessorsUsedTypeStrings.Comparer != null))
				_DeserializeProcessorUsedOldMappingAfterDeserialization(true);
		}

		public int GetProcessorUseCount(Type processorType)
		{
			return GetProcessorsUsedCount(processorType);
		}

		public int GetProcessorsUsedCount(Type processorType)
		{
			if (processorType == null)
				return 0;
			return GetProcessorsUsedCount(processorType.ToString());
		}

		/// <summary>
		/// Type names from Type.ToString() are the keys, so the Type and string overloads share
		/// counts.
		/// </summary>
		public int GetProcessorsUsedCount(string processorType)
		{
			var value = 0;
			if (processorType != null)
				lock (m_ProcessorsUsedTypeStrings)
				{
					m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out value);
				}

			return value;
		}

		public void SetProcessorsUsedCount(Type processorType, int value)
		{
			if (processorType != null)
				SetProcessorsUsedCount(processorType.ToString(), value);
		}

		public void SetProcessorsUsedCount(string processorType, int value)
		{
			if (processorType != null)
			{
				lock (m_ProcessorsUsedTypeStrings)
				{
					var intResult = 0;
					// Writing an equal value is skipped, leaving the dictionary unchanged.
					if (m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out intResult) &&
						intResult == value)
						return;
					m_ProcessorsUsedTypeStrings[processorType] = value;
				}
			}
		}

		public void SetProcessorUseCount(Type processorType, int value)
		{
			SetProcessorsUsedCount(processorType, value);
		}

		public void SetProcessorsUsed(Type processorType)
		{
			if (processorType == null)
				return;
			SetProcessorsUsed(processorType.ToString());
		}

		public void SetProcessorUse(Type processorType)
		{
			SetProcessorsUsed(processorType);
		}

		public void SetProcessorUsed(Type processorType)
		{
			SetProcessorsUsed(processorType);
		}

		public void SetProcessorsUsed(string processorType)
		{
			if (processorType != null)
			{
				lock (m_ProcessorsUsedTypeStrings)
				{
					var value = 0;
					m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out value);
					// A type seen for the first time starts at 1.
					m_ProcessorsUsedTypeStrings[processorType] = value + 1;
				}
			}
		}

		public bool GetProcessorsUsed(Type processorType)
		{
			return GetProcessorsUsedCount(processorType) > 0;
		}

		public bool GetProcessorUsed(Type processorType)
		{
			return GetProcessorsUsed(processorType);
		}

		/// <summary>
		/// Tests for key presence only, so a type whose count was set to 0 still counts as used
		/// here, unlike the Type overload.
		/// </summary>
		public bool GetProcessorsUsed(string processorTypeString)
		{
			if (processorTypeString == null || processorTypeString == "")
				return false;
			lock (m_ProcessorsUsedTypeStrings)
			{
				foreach (var registeredProcessorName in m_ProcessorsUsedTypeStrings.Keys)
					if (registeredProcessorName == processorTypeString)
						return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a copy so callers cannot change the counts without the lock.
		/// </summary>
		public Dictionary<string, int> ProcessorsUsed => new Dictionary<string, int>(
			m_ProcessorsUsedTypeStrings);

		public void OverwriteProcessorUsed(Dictionary<string, int> dict)
		{
			if (dict == m_ProcessorsUsedTypeStrings)
				return;
			lock (m_ProcessorsUsedTypeStrings)
			{
				if (dict == null)
					m_ProcessorsUsedTypeStrings.Clear();
				else
					m_ProcessorsUsedTypeStrings = new Dictionary<string, int>(dict);
			}
		}

		public void ClearProcessorsUsed(Type procType)
		{
			if (procType == null)
				return;
			ClearProcessorsUsed(procType.ToString());
		}

		public void ClearProcessorsUsed(string procType)
		{
			if (procType == null)
				return;
			if (m_ProcessorsUsedTypeStrings.Count == 0)
				return;
			lock (m_ProcessorsUsedTypeStrings)
			{
				if (!m_ProcessorsUsedTypeStrings.ContainsKey(procType))
					return;
				m_ProcessorsUsedTypeStrings.Remove(procType);
			}
		}

		public void ClearProcessorsUsed()
		{
			if (m_ProcessorsUsedTypeStrings.Count == 0)
				return;
			lock (m_ProcessorsUsedTypeStrings)
			{
				m_ProcessorsUsedTypeStrings.Clear();
			}
		}


		public void ChangeSecondSurfaceThresholdState(bool activateSecondSurfaceThreshold, float secondTreshold)
		{
			// Turning the second surface on is ignored while stipple alpha is active.
			if (activateSecondSurfaceThreshold && StippleAlpha == false)
			{
				IsoOuterThreshold = secondTreshold;
				// -1 marks that no opacity is saved; the first activation uses 0.5.
				if (_outerOpacityBackup < 0)
					IsoOuterOpacity = 0.5f;
				else
				{
					IsoOuterOpacity = _outerOpacityBackup;
					_outerOpacityBackup = -1;
				}

				IsSecondSurfaceVisualizationActive = true;
				if (Jaw != null)
					Jaw.DicomDataSettings.LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(
						VisualizationType);
			}
			else if (!activateSecondSurfaceThreshold)
			{
				// Only the first deactivation saves the opacity, so repeated calls do not store
				// the zero set below.
				if (_outerOpacityBackup < 0)
					_outerOpacityBackup = IsoOuterOpacity;
				IsoOuterOpacity = 0;
				IsSecondSurfaceVisualizationActive = false;
				if (Jaw != null)
					Jaw.DicomDataSettings.LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(
						VisualizationType);
			}

			NotifyParametersChanged();
		}

		public override bool StippleAlpha
		{
			get => base.StippleAlpha;
			set
			{
				if (value == base.StippleAlpha)
					return;
				base.StippleAlpha = value;
				// Enabling stipple alpha always switches off the second surface, since the two are
				// not shown together.
				if (base.StippleAlpha)
					ChangeSecondSurfaceThresholdState(false, 0f);
			}
		}

		private float _outerOpacityBackup = -1;

		public delegate void OnDicomScanVisualizationModeChangedEvent();

		public delegate void OnDicomScanVisualizationParameterChangedEvent();

		private Dictionary<string, int> m_ProcessorsUsedTypeStrings = new Dictionary<string, int>();

		public delegate void ChangeInUnloadingBehaviorDelegateHandler();

		// Flag set by importers/users to prevent the unloading of this object to save memory.
		public bool DisableUnloadingThisObject
		{
			get => _disableUnloadingThisObject;
			set
			{
				if (_disableUnloadingThisObject != value)
				{
					_disableUnloadingThisObject = value;
					if (ChangeInUnloadingBehaviorDelegate != null)
						ChangeInUnloadingBehaviorDelegate();
				}
			}
		}


		public bool IsSecondSurfaceVisualizationActive { get; set; }


		[NonSerialized] public ChangeInUnloadingBehaviorDelegateHandler ChangeInUnloadingBehaviorDelegate;

		private bool _disableUnloadingThisObject;


		/// <summary>
		/// Cached on first read and never reset, so it reflects the series loaded at that time.
		/// </summary>
		private Tuple<double, double> _smallestIntervalContrainingAllWindows;

		/// <summary>
		/// Gets the smallest interval containing all window intervals
		/// </summary>
		/// <returns>Pair with minimum value and maximum value of the interval containing all window intervals</returns>
		public Tuple<double, double> SmallestIntervalContainingAllWindows
		{
			get
			{
				if (LoadedSeries == null)
					return null;
				if (_smallestIntervalContrainingAllWindows != null)
					return _smallestIntervalContrainingAllWindows;

				if (LoadedSeries.Windows.Count == 1)
					_smallestIntervalContrainingAllWindows =
						new Tuple<double, double>(LoadedSeries.Windows[0].Min, LoadedSeries.Windows[0].Max);
				else
				{
					// With several windows, window 0 is left out of the union; it serves only as
					// fallback when the others give an empty or non-finite interval.
					var minimum = LoadedSeries.Windows[1].Min;
					var maximum = LoadedSeries.Windows[1].Max;
					for (var i = 2; i < LoadedSeries.Windows.Count; i++)
					{
						if (LoadedSeries.Windows[i].Min < minimum)
							minimum = LoadedSeries.Windows[i].Min;
						if (LoadedSeries.Windows[i].Max > maximum)
							maximum = LoadedSeries.Windows[i].Max;
					}

					if (double.IsNaN(minimum) || double.IsNaN(maximum) || double.IsInfinity(minimum) ||
						double.IsInfinity(maximum) || maximum <= minimum)
					{
						minimum = LoadedSeries.Windows[0].Min;
						maximum = LoadedSeries.Windows[0].Max;
					}

					_smallestIntervalContrainingAllWindows = new Tuple<double, double>(minimum, maximum);
				}

				return _smallestIntervalContrainingAllWindows;
			}
		}


		private DicomDataIssuesInformation _dicomDataIssues;

		/// <summary>
		/// Dicom data issue information, which can be used in different scenarios e.g. to show a warning in the gui.
		/// </summary>
		public DicomDataIssuesInformation DicomDataIssues
		{
			get
			{
				if (_dicomDataIssues == null)
					_dicomDataIssues = new DicomDataIssuesInformation(this);
				return _dicomDataIssues;
			}
		}

		public bool HasAnyDetectedDicomDataIssues
		{
			get
			{
				// The getter creates the object on demand, so this is never null here.
				if (DicomDataIssues == null)
					return false;

				return DicomDataIssues.HasAnyDetectedDicomDataIssues;
			}
		}

		public void UpdateDicomDataIssues()
		{
			if (IsPopulated)
				DicomDataIssues.Update(this);
		}


		/// <summary>
		/// Clone this object for usage in a secondary view. This allows re-using parts of the dicomdata like the dicom pixel data. This means only a new object3D and opengl textures are created. 
		/// </summary>
		/// <param name="control">Corresponding secondary view.</param>
		/// <returns></returns>
		public override ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
		{
			// The clone gets a new VoxelationObject built from this scan, reusing its volume data
			// in the other viewer.
			var dicom = new DicomScan(control.GetViewer());
			dicom.SetObject3D(new VoxelationObject(control.GetViewer(), this));
			return dicom;
		}
	}
}
