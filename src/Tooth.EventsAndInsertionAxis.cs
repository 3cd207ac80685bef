using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.TypeExtensions;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


#nullable enable
namespace EvreNor
{
    /// <summary>
    /// Manages a whole tooth (incl. preparation, restoration, etc.)
    /// </summary>
    public partial class Tooth
    {
        #region Reconstruction Parameter Handling

        /// <summary>
        /// A stored NaN counts as unset. The config default is consulted only when the caller asks
        /// for it; otherwise the result is NaN.
        /// </summary>
        public double LoadOldStoredConstructionParamMaximumFromHiddenStorageOrNaN(ConstructionParam paramName, bool considerDefaultParametersIfNotFound)
        {
            if ((m_ConstructionParamMaximaDefaults != null) && (m_ConstructionParamMaximaDefaults.TryGetValue(paramName, out double tRetVal)) && (!double.IsNaN(tRetVal)))
                return tRetVal;

            return considerDefaultParametersIfNotFound
                ? Config.DefaultParameters.GetMaximumOrNaN(paramName)
                : double.NaN;
        }

        public Dictionary<ConstructionParam, PrinterPresetXML.ConstructionParamSetting>? ConstructionParamBackupBeforePrinterPresetSelection
        {
            get => m_ConstructionParamBackupBeforePrinterPresetSelection;
            set => m_ConstructionParamBackupBeforePrinterPresetSelection = value;
        }

        /// <summary>
        /// The collections are recreated because a stream without them leaves the fields null, and
        /// later code uses them without null checks. The axis visualization is always reset to None
        /// after loading.
        /// </summary>
        [OnDeserialized]
        void OnToothDeserialized(StreamingContext context)
        {
            if (m_UsedConstructionParams == null)
            {
                m_UsedConstructionParams = new ConstructionParamCollection();
            }
            if (m_ConstructionParamMaxima == null)
            {
                m_ConstructionParamMaxima = new Dictionary<ConstructionParam, double>();
            }
            if (m_ConstructionParamMinima == null)
            {
                m_ConstructionParamMinima = new Dictionary<ConstructionParam, double>();
            }
            if (m_ConstructionParamStepSize == null)
            {
                m_ConstructionParamStepSize = new Dictionary<ConstructionParam, double>();
            }
            if (m_Parts != null)
            {
                for (int iPart = 0; iPart < m_Parts.Count; iPart++)
                {
                    var tPart = m_Parts[iPart];
                    // Null parts, disposed parts, and marker parts that are not deserializable
                    // markers are dropped. Each part is removed before it is disposed. The index
                    // is stepped back so the element that shifts into the freed slot is not
                    // skipped.
                    if ((tPart == null) || (tPart.IsDisposedViewerObject) || (ToothPartTypeCollection.Marker.Minus(ToothPartTypeCollection.DeserializableMarker).Contains(tPart.PartType)))
                    {
                        m_Parts.RemoveAt(iPart);
                        tPart?.Dispose();
                        --iPart;
                    }
                }
            }
            this.m_AxisVisualizationType = AxisVisualizationType.None;
        }

        /// <summary>
        /// Both the map and the stored parameters are keyed by the integer value of
        /// ConstructionParam. UsedConstructionParams entries are renamed in place, and each
        /// dictionary is rekeyed by the static overload. A null or empty map changes nothing.
        /// </summary>
        public void OnDeserializeApplyUnknownConstructionParamTypeToNameMap(Dictionary<int, ConstructionParam>? renameMap)
        {
            if ((renameMap == null) || (renameMap.Count == 0))
                return;

            if (m_UsedConstructionParams != null)
            {
                for (int iList = 0; iList < m_UsedConstructionParams.Count; ++iList)
                {
                    if (renameMap.TryGetValue((int)m_UsedConstructionParams[iList], out var newCParm))
                        m_UsedConstructionParams[iList] = newCParm;
                }
            }

            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParams);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamMinima);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamMaxima);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamStepSize);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamsDefaults);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamMinimaDefaults);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, m_ConstructionParamMaximaDefaults);
        }

        /// <summary>
        /// The keys are copied to a list first because the dictionary is changed inside the loop,
        /// and changing it while enumerating its live key collection throws. Each matched entry is
        /// removed and then stored under its new key. A value already held under the new key is
        /// overwritten.
        /// </summary>
        private static void OnDeserializeApplyUnknownConstructionParamTypeToNameMap(Dictionary<int, ConstructionParam>? renameMap, Dictionary<ConstructionParam, double>? m)
        {
            if ((renameMap == null) || (renameMap.Count == 0) || (m == null) || (m.Count == 0))
                return;

            foreach (var key in m.Keys.ToList())
            {
                if (renameMap.TryGetValue((int)key, out var newCParm))
                {
                    var tValue = m[key];
                    m.Remove(key);
                    m[newCParm] = tValue;
                }
            }
        }

                /// <summary>
                /// A new collection is returned on each read, so changes made by callers do not
                /// reach the tooth.
                /// </summary>
                public ConstructionParamCollection UsedConstructionParams { get { return new ConstructionParamCollection(m_UsedConstructionParams); } }

                /// <summary>
                /// With onlyCheckOldStored set, the current parameters are ignored entirely.
                /// Otherwise null means the parameter is not set on this tooth.
                /// </summary>
                public double? GetConstructionParamIfSet(ConstructionParam c, bool onlyCheckOldStored = false)
                {
                    if (onlyCheckOldStored)
                    {
                        return LoadOldStoredConstructionParamFromHiddenStorage(c);
                    }

                    if (m_ConstructionParams.ContainsKey(c))
                    {
                        return GetConstructionParam(c, false);
                    }
                    return null;
                }


        /// <summary>
        /// Only the first violation found, in dictionary key order, is returned. Null means no
        /// parameter is violated.
        /// </summary>
        public string? ConstructionParamCheckMinEngineBuildViolations()
        {
            if (m_ConstructionParams != null)
            {
                foreach (var cp in m_ConstructionParams.Keys)
                {
                    var pHasViolation = ConstructionParamCheckMinEngineBuildViolations(cp, m_ConstructionParams[cp]);
                    if (!string.IsNullOrWhiteSpace(pHasViolation))
                    {
                        return pHasViolation;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A NaN or 0 value means there is no constraint. The three mode-specific parameters are
        /// checked only while the application runs in the matching mode. DentalCAD mode is the case
        /// where neither implant planning nor chairside is active. The plain MinEngineBuild applies
        /// in every mode. A negative mode-specific value forbids that mode outright. A negative
        /// plain MinEngineBuild falls through and returns null.
        /// </summary>
        public static string? ConstructionParamCheckMinEngineBuildViolations(ConstructionParam pType, double pValue)
        {
            if (double.IsNaN(pValue) || pValue == 0)
                return null;

            bool pIsChairsideCADParam = pType == ConstructionParam.MinEngineBuildChairsideCAD;
            bool pIsImplantPlanningParam = pType == ConstructionParam.MinEngineBuildImplantPlanning;
            bool pIsDentalCADParam = pType == ConstructionParam.MinEngineBuildDentalCAD;

            bool pIsCurrentOperationModeChairsideCAD = Config.ApplicationSettings.IsChairsideBuildSystem;
            bool pIsCurrentOperationModeImplantPlanning = Config.ApplicationSettings.ImplantPlanningMode;
            bool pIsCurrentOperationModeDentalCAD = !(Config.ApplicationSettings.ImplantPlanningMode || Config.ApplicationSettings.IsChairsideBuildSystem);



            if (!(pIsChairsideCADParam && pIsCurrentOperationModeChairsideCAD) && !(pIsImplantPlanningParam && pIsCurrentOperationModeImplantPlanning) && !(pIsDentalCADParam && pIsCurrentOperationModeDentalCAD) && (pType != ConstructionParam.MinEngineBuild))
                return null;

            if (pValue < 0)
            {
                if (pType == ConstructionParam.MinEngineBuildChairsideCAD)
                    return ConfigBase.Translation["SoftwareVersionConstraint.ChairsideCADForbidden"];

                if (pType == ConstructionParam.MinEngineBuildImplantPlanning)
                    return ConfigBase.Translation["SoftwareVersionConstraint.ImplantPlanningForbidden"];

                if (pType == ConstructionParam.MinEngineBuildDentalCAD)
                    return ConfigBase.Translation["SoftwareVersionConstraint.DentalCADForbidden"];

            }
            else
            {
                // The value is truncated before the comparison. For example, 1500.9 becomes 1500,
                // which is a violation only while EngineBuild is 1499 or lower. The message then
                // shows 1500.
                if ((int)pValue > Config.ApplicationSettings.EngineBuild)
                {
                    if (pType == ConstructionParam.MinEngineBuildChairsideCAD)
                        return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.ChairsideCADMinEngineBuild", (int)pValue);

                    if (pType == ConstructionParam.MinEngineBuildImplantPlanning)
                        return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.ImplantPlanningMinEngineBuild", (int)pValue);

                    if (pType == ConstructionParam.MinEngineBuildDentalCAD)
                        return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.DentalCADMinEngineBuild", (int)pValue);

                    if (pType == ConstructionParam.MinEngineBuild)
                        return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.MinEngineBuild", (int)pValue);
                }
            }


            return null;
        }

        public bool ImplantTypeHasAbutment
        {
            get
            {
                return (ImplantType == ImplantType.CustomAbutment) || (ImplantType == ImplantType.CustomAbutmentManual) || (ImplantType == ImplantType.CustomAbutmentWithImport) || (ImplantType == ImplantType.StockAbutment);
            }
        }

        public bool ImplantTypeHasCustomAbutment
        {
            get
            {
                // This is the abutment set minus StockAbutment.
                return (ImplantType == ImplantType.CustomAbutment) || (ImplantType == ImplantType.CustomAbutmentManual) || (ImplantType == ImplantType.CustomAbutmentWithImport);
            }
        }

        public bool ImplantTypeIsScrewRetained
        {
            get
            {
                return (ImplantType == ImplantType.WithoutAbutment) || (ImplantType == ImplantType.WithoutAbutmentManual) || (ImplantType == ImplantType.WithoutAbutmentWithImport);
            }
        }

        /// <summary>
        /// The manual implant types always return true, and the setter cannot override that. Next
        /// comes an explicitly set value. Last, a removed implant type of a manual kind still
        /// counts, so it is remembered after the implant is removed.
        /// </summary>
        public bool ImplantTypeForManualScrewChannelDefinition
        {
            get
            {
                if ((ImplantType == ImplantType.WithoutAbutmentManual) || (ImplantType == ImplantType.CustomAbutmentManual))
                {
                    return true;
                }
                if ((_ImplantTypeForManualScrewChannelDefinition != null))
                {
                    return _ImplantTypeForManualScrewChannelDefinition.Value;
                }
                if (RemovedImplantType.HasValue)
                {
                    if ((RemovedImplantType.Value == ImplantType.WithoutAbutmentManual) || (RemovedImplantType.Value == ImplantType.CustomAbutmentManual))
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                _ImplantTypeForManualScrewChannelDefinition = value;
            }
        }

        public ImplantType ImplantType
        {
            get
            {
                return this.m_ImplantType;
            }
            set
            {
                this.m_ImplantType = value;
            }
        }

        #endregion

        #region Events
        #pragma warning disable 0067
        /// <summary>
        /// The OnChanged event is raised every time the tooth or one or several of it's parts were changed.
        /// </summary>
        /// <remarks>
        /// The OnChanged event is normally called from within a WPF Data Binding change, so it should be executed on the main/dispatcher thread.
        /// </remarks>
        [field: NonSerialized]
        public event ToothPartChangedEventHandler? OnChanged;
        /// <summary>
        /// The OnChangedInAnyThread event is raised every time the tooth or one or several of it's parts were changed in any thread
        /// It is also raised even if no WPF Data Binding is affected.
        /// </summary>
        /// <remarks>
        /// the OnChangedInAnyThread event can be executed in any thread.
        /// </remarks>
        [field: NonSerialized]
        public event ToothPartChangedEventHandler? OnChangedInAnyThread;
        /// <summary>
        /// The OnToothNumberChanged event only is raised if the ToothNumber property has changed
        /// </summary>
        /// <remarks>
        /// The OnToothNumberChanged event is normally called from within a WPF Data Binding change, so it should be executed on the main/dispatcher thread.
        /// </remarks>
        [field: NonSerialized]
        public event ToothNumberChangedEventHandler? OnToothNumberChanged;
        /// <summary>
        /// The OnSelectionChanged event is raised every time the parts of a tooth are changed. It is not raised if other properties or values of the tooth were changed.
        /// </summary>
        /// <remarks>
        /// The OnSelectionChanged event is used by several components to update the ViewerScene/Rendering. It is normally called from within a WPF Data Binding change,
        /// thus it should be executed on the main/dispatcher thread.
        /// </remarks>
        [field: NonSerialized]
        public event SelectionChangedEventHandler? OnSelectionChanged;
        #pragma warning restore 0067

        /// <summary>
        /// To read about the Lock concept, please refer to @OnChanged_Lock.docx. As Backup in case the file is missing here is an excerpt to help explain this concept.
        /// Normally all raised events are executed immediatly. But raising events under unknown requests (events might be raised within a event chain)
        /// could lead to disruptions. Therefore there is a Event Lock, that queues the raised events (only OnChanged and OnChangedInAnyThread are targeted, the other event
        /// raising are rather seldom) and when the Lock is released the events are processed.
        /// There are two methods to use the Lock:
        /// Basic usage:
        ///     using(tooth.EventLock()){
        ///         operation
        ///         }
        /// (automatic releasing of lock)
        ///     or else
        ///     tooth.LockEvent();
        ///     operation
        ///     tooth.ReleaseLock();
        ///     (manual release)
        /// and
        /// The release method will processed all process events in the order their events were called and the appropriate event methods will be called.
        /// </summary>
        /// <returns>A RaiseOnChangedEventLock (is an IDisposable) to wrap a using</returns>
        public RaiseOnChangedEventLock GetRaiseOnChangedEventLock()
        {
            return new RaiseOnChangedEventLock(this);
        }

        /// <summary>
        /// To read about the Lock concept, please refer to @OnChanged_Lock.docx or see backup documentation in GetRaiseOnChangedEventLock
        /// Releases the Events Lock and processes all pending events. See GetRaiseOnChangedEventLock for more information,
        /// Calling this method will recursively call the methods for all events that are raised. For that the call stacks could be long.
        /// </summary>
        public void RaiseOnChangedEventQueue()
        {
            // This early null check is made without the lock; the lock below takes the queue
            // again. The queue is swapped out under the lock, so events queued by handlers during
            // the replay go into a fresh list. Each replayed entry passes through RaiseOnChanged
            // again, which puts it back in the queue if the lock counter is still above zero.
            if (_RaiseOnChangedEventQueue == null)
            {
                return;
            }
            List<ChangedEventArgs>? pTempCleanQueueHandle;
            // m_Parts is the same lock object RaiseOnChanged uses when it appends to the queue.
            // Both sides must keep locking on this object.
            lock (m_Parts)
            {
                pTempCleanQueueHandle = _RaiseOnChangedEventQueue;
                _RaiseOnChangedEventQueue = null;
            }
            if ((pTempCleanQueueHandle == null) || (pTempCleanQueueHandle.Count == 0))
            {
                return;
            }

            foreach (var entry in pTempCleanQueueHandle)
            {
                RaiseOnChanged(entry);
            }
        }


        /// <summary>
        /// This tooth is added to the list from part.Teeth when it is missing, so the event args
        /// always name this tooth among the affected teeth.
        /// </summary>
        public void RaiseOnChanged(ToothPart? part, bool? wasAdded, ToothChangedReason Reasons)
        {
            List<Tooth> pAffectedElements;
            if (part != null)
            {
                pAffectedElements = part.Teeth;
                if (!pAffectedElements.Contains(this))
                {
                    pAffectedElements.Add(this);
                }
            }
            else
            {
                pAffectedElements = new List<Tooth> { this };
            }
            var pArgs = new ChangedEventArgs(wasAdded, part, Reasons, pAffectedElements);
            RaiseOnChanged(pArgs);
        }

        /// <summary>
        /// A change that neither adds nor removes the part.
        /// </summary>
        public void RaiseOnChanged(ToothPart? part, ToothChangedReason reason)
        {
            RaiseOnChanged(part, null, reason);
        }

        /// <summary>
        /// The RaiseOnChanged methods raises a ToothChangedEventHandler. If there is a Lock set the event will be queued and executed with the release of the Lock
        /// </summary>
        /// <param name="changedArgs"></param>
        public void RaiseOnChanged(ChangedEventArgs changedArgs)
        {
            if (changedArgs == null)
                throw new ArgumentNullException(nameof(changedArgs));

            // While the counter is above zero, events are kept in call order until
            // RaiseOnChangedEventQueue replays them. OnToothNumberChanged and OnSelectionChanged
            // are not queued here.
            if (_RaiseOnChangedEventLockCounter > 0)
            {
                lock (m_Parts)
                {
                    if (_RaiseOnChangedEventQueue == null)
                    {
                        _RaiseOnChangedEventQueue = new List<ChangedEventArgs>();
                    }
                    _RaiseOnChangedEventQueue.Add(changedArgs);
                }
            }
            else
            {
                // OnChangedInAnyThread runs synchronously on the calling thread, and only when a
                // part is given. OnChanged runs synchronously only on the dispatcher's own thread.
                // From any other thread it is posted at Input priority, so it runs later, after
                // this method has returned.
                if (changedArgs.Part != null)
                {
                    OnChangedInAnyThread?.Invoke(this, changedArgs);
                }
                if (Dispatcher == Dispatcher.CurrentDispatcher)
                {
                    OnChanged?.Invoke(this, changedArgs);
                }
                else
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Threading.SendOrPostCallback((a) =>
                    {
                        OnChanged?.Invoke(this, changedArgs);
                    }), null);
                }
            }
        }

        #endregion

        #region Miscellaneous (ToString, IDisposable, etc)

        public string GetToothDescription()
        {
            // A multidie tooth gets the multidie label; any other tooth gets the tooth-number
            // label.
            return (IsMultidie ? ConfigBase.Translation["MultiDie"] + ": " : ConfigBase.Translation["ToothNo"] + " ") +
            ToothNumberForDisplay;
        }

        #endregion

        #region Xaml Relevant

        /// <summary>
        /// Gets or sets the type for reconstruction. If there a different restorations (for example anatomic crown, lab temporaries) they must be set via SetTeethParams() afterwards.
        /// At the moment this only affects the kind of restauration that will generate by the engine when generating (pressing "Auto Design", "Generate Temporary", etc.).
        /// </summary>
        /// <value>Reconstruction Type as ReconstructionType</value>
        public ReconstructionType ReconstructionType
        {
            get
            {
                return m_RecoType;
            }
            set
            {
                m_RecoType = value;
            }
        }
        /// <summary>
        /// Returns the dispatcher for using it in a multithreading application (see WPF multithreading)
        /// </summary>
        public Dispatcher Dispatcher
        {
            // Without a jaw, the calling thread's dispatcher is returned. The result then depends
            // on which thread reads the property.
            get
            {
                if (m_Jaw == null)
                {
                    return Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                }
                else
                {
                    return m_Jaw.Dispatcher;
                }
            }
        }

        #endregion


        #region Easy Access Methods/Properties

        /// <returns>
        /// null if number not valid = valid format but not left/right decision possible
        /// </returns>
        public static bool? IsLowerNumber(int toothNumber)
        {
            // Among valid numbers, 31..48 are lower and 11..28 are upper. 29 and 30 never reach
            // this comparison.
            if (!ValidToothNumber(toothNumber))
                return null;

            return ((toothNumber > 28) && (toothNumber <= 48));
        }

        /// <returns>
        /// null if number not valid = valid format but not left/right decision possible
        /// </returns>
        public static bool? IsUpperNumber(int toothNumber)
        {
            if (!ValidToothNumber(toothNumber))
                return null;

            return ((toothNumber <= 28));
        }

        /// <summary>
        /// Returns true, if the tooth is part of the upper jaw
        /// </summary>
        public bool? IsUpper { get { return IsUpperNumber(m_ToothNumber); } }
        /// <summary>
        /// Returns true, if the tooth is part of the lower jaw
        /// </summary>
        public bool? IsLower { get { return (IsUpper != null) ? !IsUpper : null; } }
        /// <param name="toothNumber"></param>
        /// <returns>null not a valid format or left/right decision was not possible</returns>
        public static bool? IsLeftNumberFromPatientView(int toothNumber)
        {
            return TOOTH_NUMBER_IS_LEFT_FROM_PATIENT_VIEW(toothNumber);
        }
        /// <param name="toothNumber"></param>
        /// <returns>null not a valid format or left/right decision was not possible</returns>
        public static bool? IsRightNumberFromPatientView(int toothNumber)
        {
            return TOOTH_NUMBER_IS_RIGHT_FROM_PATIENT_VIEW(toothNumber);
        }
        /// <summary>
        /// Returns true, if the tooth is left
        /// </summary>
        public bool? IsLeft { get { return IsLeftNumberFromPatientView(m_ToothNumber); } }
        /// <summary>
        /// Returns true, if the tooth is right
        /// </summary>
        public bool? IsRight { get { return IsRightNumberFromPatientView(m_ToothNumber); } }

        /// <summary>
        /// Gets or sets the jaw for the tooth.
        /// </summary>
        public Jaw? Jaw
        {
            get { return m_Jaw; }
            set { m_Jaw = value; }
        }

        /// <summary>
        /// Assigning an IJaw that is not a Jaw sets Jaw to null.
        /// </summary>
        public IJaw? JawInterface
        {
            get { return Jaw as IJaw; }
            set { Jaw = value as Jaw; }
        }

        public bool HasValidToothNumber
        {
            get
            {
                return ValidToothNumber(ToothNumber);
            }
        }

                /// <summary>
                /// A valid number lies in 11..48 and its last digit is 1..8. For example, 19, 20,
                /// 30 and 49 are rejected.
                /// </summary>
                public static bool ValidToothNumber(int toothNumber)
                {
                    if ((toothNumber <= 48) && (toothNumber >= 11) && ((toothNumber % 10) <= 8) && ((toothNumber % 10) >= 1))
                        return true;
                    return false;
                }
                #endregion


        #region Tooth Part Priorities
        /// <summary>Defines the Priorities of Parts to be the Base-Image of a Viewer-Button</summary>
        public static ToothPartType[] PartPriorities
        {
            get
            {
                // A new array is built on every call. The position in this array is the priority,
                // and a lower index means a higher priority. PartPrioritiesGetHighestPart,
                // PartPrioritiesIndexDictionary and AxisOcclusal all depend on this order.
                return new ToothPartType[]{
                    ToothPartType.MergedBridgeSLM,
                    ToothPartType.MergedBridge,
                    ToothPartType.MergedWaxupSLM,
                    ToothPartType.MergedWaxup,
                    ToothPartType.MergedBarSLM,
                    ToothPartType.MergedBar,
                    ToothPartType.MergedTooth,
                    ToothPartType.MergedSurgicalGuide,
                    ToothPartType.MergedFixationGuide,
                    ToothPartType.SurgicalGuideBottom,
                    ToothPartType.SleeveSupport,
                    ToothPartType.Sleeve,
                    ToothPartType.PonticModelForOrthoPlan,
                    ToothPartType.AnatomicPontic,
                    ToothPartType.AnatomicWaxup,
                    ToothPartType.BiteSplint,
                    ToothPartType.ProstheticTooth,
                    ToothPartType.ProstheticBiteTemplate,
                    ToothPartType.ProstheticBiteTemplateTop,
                    ToothPartType.ProstheticOcclusalRim,
                    ToothPartType.ProstheticBasePlateBottom,
                    ToothPartType.ReducedPontic,
                    ToothPartType.ReducedWaxup,
                    ToothPartType.PrimaryTelescope,
                    ToothPartType.AdaptedToothOnVirtualPreparationForOrthoPlanCrown,
                    ToothPartType.LibraryModelForOrthoPlan,
                    ToothPartType.AnatomicCrown,
                    ToothPartType.AdaptedToothOnVirtualPreparationForCrown,
                    ToothPartType.LibraryModel,
                    ToothPartType.Coping,
                    ToothPartType.BiteSplintTop,
                    ToothPartType.AdaptedToothOnVirtualPreparationForOrthoPlanVeneer,
                    ToothPartType.AdaptedToothOnVirtualPreparationForVeneer,
                    ToothPartType.AnatomicInlay,
                    ToothPartType.InlaySupport,
                    ToothPartType.CrownBottom,
                    ToothPartType.BiteSplintBottom,
                    ToothPartType.CrownPreparation,
                    ToothPartType.InlayBottom,
                    ToothPartType.InlayCavity,
                    ToothPartType.VirtualPreparationForOrthoPlanVeneer,
                    ToothPartType.VirtualPreparationForVeneer,
                    ToothPartType.VirtualPreparationForOrthoPlanCrown,
                    ToothPartType.VirtualPreparationForCrown,
                    ToothPartType.OrthoPlannedTooth,
                    ToothPartType.OrthoSegmentedTooth,
                    ToothPartType.ProvisionalCrownTop,
                    ToothPartType.ProvisionalPontic,
                    ToothPartType.ProvisionalCrownBottom,
                    ToothPartType.HealthyTooth,
                    ToothPartType.AbutmentSupport,
                    ToothPartType.Abutment,
                    ToothPartType.SegmentedTooth,
                    ToothPartType.UnsegmentedTooth,
                    ToothPartType.Antagonist,
                    ToothPartType.BelowPreparation,
                    ToothPartType.UnsegmentedJaw,
                    ToothPartType.DentureScan,
                    ToothPartType.Gingiva,
                    ToothPartType.WaxupScan,
                    ToothPartType.NestingImportObject
                };
            }
        }

        public static ToothPartTypeCollection PartPrioritiesCollection
        {
            get
            {
                return _PartPrioritiesCollection;
            }
        }

        public static IDictionary<ToothPartType, int> PartPrioritiesIndexDictionary
        {
            get
            {
                // The index map is built once from PartPriorities and then cached. A type listed
                // twice would keep its last index.
                if (_PartPrioritiesIndexDictionary != null)
                {
                    return _PartPrioritiesIndexDictionary;
                }
                var pDic = new Dictionary<ToothPartType, int>();
                var pList = PartPriorities;
                for (int i = 0; i < pList.Length; i++)
                {
                    pDic[pList[i]] = i;
                }
                _PartPrioritiesIndexDictionary = pDic;
                return _PartPrioritiesIndexDictionary;
            }
        }

        /// <summary>
        /// Indices are negated so the largest value marks the highest priority. For example, index
        /// 0 gives 0 and index 5 gives -5. Types missing from the list get -Length, so they rank
        /// below every listed type. On a tie, the strict comparison keeps the part seen first. Null
        /// or empty input returns null.
        /// </summary>
        public ToothPart? PartPrioritiesGetHighestPart(IEnumerable<ToothPart> parts)
        {
            if (parts == null)
            {
                return null;
            }

            ToothPart? resultTpart = null;
            int resultPrioVal = int.MinValue;

            foreach (var tp in parts)
            {
                int tPrioVal = Array.IndexOf(PartPriorities, tp.PartType);
                if (tPrioVal < 0)
                {
                    tPrioVal = PartPriorities.Length;
                }
                tPrioVal = -tPrioVal;
                if (resultPrioVal < tPrioVal)
                {
                    resultTpart = tp;
                    resultPrioVal = tPrioVal;
                }
            }

            return resultTpart;
        }

        /// <summary>
        /// With removePartsNotInPartPriorities set, the list passed in is filtered in place. When
        /// one part or none remains, that same list is returned. Otherwise a new sorted list is
        /// returned. The sort is stable, so unlisted types keep their input order at the end.
        /// </summary>
        public static List<ToothPart>? GetPartsOrderedByPartPriorities(List<ToothPart>? Parts, bool removePartsNotInPartPriorities)
        {
            if (Parts == null)
            {
                return null;
            }
            if (Parts.Count == 0)
            {
                return Parts;
            }
            var orderDict = PartPrioritiesIndexDictionary;
            if (removePartsNotInPartPriorities)
            {
                Parts.RemoveAll(p => !orderDict.ContainsKey(p.PartType));
            }
            if (Parts.Count <= 1)
            {
                return Parts;
            }
            return Parts.OrderBy(p => orderDict.ContainsKey(p.PartType) ? orderDict[p.PartType] : int.MaxValue).ToList();
        }

        public List<ToothPart>? GetPartsOrderedByPartPriorities(bool removePartsNotInPartPriorities)
        {
            return GetPartsOrderedByPartPriorities(this.Parts, removePartsNotInPartPriorities);
        }
        /// <summary>
        /// In implant planning mode, only ImplantForImplantPlanning is considered. In other modes,
        /// AbutmentSupport and then Implant are tried in turn.
        /// </summary>
        public ToothPart? GetImplantSupportPart()
        {
            var ret = this[ToothPartType.ImplantForImplantPlanning];
            if (!Config.ApplicationSettings.ImplantPlanningMode)
            {
                if (ret == null)
                {
                    ret = this[ToothPartType.AbutmentSupport];
                }
                if (ret == null)
                {
                    ret = this[ToothPartType.Implant];
                }
            }
            return ret;
        }
        #endregion

        #region Axis Insertion Task

        /// <summary>
        /// Return the insertion axis of a (partial) bridge containing the given teeth
        /// </summary>
        /// <param name="bridge">the tooth objects that make up the (partial) bridge</param>
        /// <remarks>The result is the normalized sum of the insertion axes of all teeth in the given bridge</remarks>
        public static Vec3 AxisInsertionForBridge(List<Tooth> bridge)
        {
            return AxisForBridge(bridge, t => t.AxisInsertion);
        }


        /// <summary>
        /// A tooth with a ThimbleCrownBottom part contributes its hybrid crown-bottom axis. It
        /// falls back to its normal insertion axis when that hybrid axis is invalid or zero, or
        /// when the bridge part is a merged offset or thimble substructure.
        /// </summary>
        public static Vec3 AxisInsertionForBridge(List<Tooth> bridge, ToothPartType bridgePartType)
        {
            return AxisForBridge(bridge, t =>
            {
                if (t[ToothPartType.ThimbleCrownBottom] is null)
                {
                    return t.AxisInsertion;
                }

                var hybridAxisInsertion = t.AxisHybridCrownBottom;
                if (hybridAxisInsertion.isNaN_Or_Infinity || hybridAxisInsertion.isZeroVector
                    || bridgePartType is ToothPartType.MergedOffsetSubstructure or ToothPartType.MergedThimbleSubstructure)
                {
                    return t.AxisInsertion;
                }

                return hybridAxisInsertion;
            });
        }


        /// <summary>
        /// A null bridge part gives Vec3.Zero.
        /// </summary>
        public static Vec3 AxisInsertionForBridge(ToothPart? bridgePart)
        {
            if (bridgePart is null)
            {
                return Vec3.Zero;
            }
            return AxisInsertionForBridge(bridgePart.Teeth, bridgePart.PartType);
        }


        /// <summary>
        /// Return the insertion axis of a (partial) bridge containing the given teeth
        /// </summary>
        /// <remarks>The result is the normalized sum of the insertion axes of all teeth in the given bridge</remarks>
        public static Vec3 AxisForBridge(List<Tooth> bridge, Func<Tooth, Vec3> getAxis)
        {
            var axis = Vec3.Zero;
            if ((bridge == null) || (bridge.Count == 0))
                return axis;
            foreach (var tooth in bridge)
            {
                axis += getAxis(tooth);
            }
            axis = axis.GetNormalized();
            if (axis.isZeroVector || axis.isNaN_Or_Infinity)
            {
                var pAxis = Vec3.Zero;
                foreach (var tooth in bridge)
                {
                    if (tooth.AxisOcclusal.isNaN_Or_Infinity == false)
                    {
                        if (!(tooth.AxisOcclusal.isZeroVector))
                        {
                            pAxis += tooth.AxisOcclusal;
                        }
                    }
                }
                return pAxis.GetNormalized();
            }
            return axis;
        }

                /// <summary>
                /// This goes through the tooth-list overload, so hybrid crown-bottom axes are not
                /// considered here.
                /// </summary>
                public Vec3 AxisInsertionForBridge(bool onlyConnectedBridge)
                {
                    return AxisInsertionForBridge(GetBridge(onlyConnectedBridge).ToList());
                }

        #endregion

        #region Serialization

        /// <summary>
        /// Material and ReconstructionType are assigned directly. The parameter dictionary is
        /// copied into a new instance, so later edits on one tooth do not reach the other. The
        /// reflection copy then runs with a filter. A false from the callback rejects the field,
        /// and a true accepts it even when the name pattern does not match. A null leaves the
        /// decision to the name pattern. Fields are copied shallowly, and because this runs last it
        /// overwrites the assignments above.
        /// </summary>
        public void CopyConstructionInformationFromTooth(Tooth t, Func<FieldInfo, bool?>? acceptOrRejectThisField = null)
        {
            this.Material = t.Material;
            this.m_ConstructionParams = new Dictionary<ConstructionParam, double>(t.m_ConstructionParams);
            this.ReconstructionType = t.ReconstructionType;
            this.CopyFieldsFromObjectByReflectionShallow(t, (fi) =>
            {
                bool? userResult = null;
                if (acceptOrRejectThisField != null)
                {
                    userResult = acceptOrRejectThisField(fi);
                    if ((userResult.HasValue) && (!userResult.Value))
                        return false;
                }
                if ((!userResult.HasValue) && (!CopyConstructionInformationFromToothRegExp.IsMatch(fi.Name)))
                    return false;

                if (Config.ApplicationSettings.DebugConstructionParamCopyConstructionInformationFromTooth)
                {
                    System.Diagnostics.Trace.WriteLine("Tooth.CopyConstructionInformationFromTooth running for FieldName:" + fi.Name);
                }
                return true;
            });
        }

        #endregion

        #region Axis Insertion Task
        /// <remarks>
        /// Gets or sets the desired insertion axis for the tooth. Note: the axis is not checked nor used during the design.
        /// This merely exists as means to communicate the axis to the user between sessions (not persisted currently) and
        /// for code that wants to use this information.
        /// Upon reading, the property will first return the value as given before but if not set previously will derive the axis
        /// by calling AxisInsertionDetected. If this method fails as well, it will return zero. Check AxisInsertionDefined
        /// member to see if the axis is actually set to a valid value.
        /// </remarks>
        Vec3 AxisInsertionDetected
        {
            // Parts are probed in a fixed order. Bottom and generated parts must also have
            // triangles, while preparation, cavity and support parts need only a valid, non-zero
            // axis. If nothing matches, the result is Vec3.Zero.
            get
            {
                ToothPart? pPart;
                pPart = this[ToothPartType.CrownBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.InlayBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.WaxupBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.AbutmentScrewChannelManualBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.CrownPreparation];
                if (pPart != null)
                {
                    if ((!pPart.AxisOcclusal.isNaN_Or_Infinity) && (!(pPart.AxisOcclusal.isZeroVector)))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.InlayCavity];
                if (pPart != null)
                {
                    if ((!pPart.AxisOcclusal.isNaN_Or_Infinity) && (!(pPart.AxisOcclusal.isZeroVector)))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.WaxupPreparation];
                if (pPart != null)
                {
                    if ((!pPart.AxisOcclusal.isNaN_Or_Infinity) && (!(pPart.AxisOcclusal.isZeroVector)))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.AbutmentBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.PostBottom];
                if (pPart != null)
                {
                    if (((!pPart.AxisOcclusal.isNaN_Or_Infinity)) && (!(pPart.AxisOcclusal.isZeroVector)) && (pPart.TriangleCount > 0))
                    {
                        return pPart.AxisOcclusal;
                    }
                }
                pPart = this[ToothPartType.AbutmentSupport];
                if (pPart != null)
                {
                    if ((!pPart.AxisOcclusal.isNaN_Or_Infinity) && (!(pPart.AxisOcclusal.isZeroVector)))
                    {
                        return pPart.AxisOcclusal;
                    }
                }

                return Vec3.Zero;
            }
        }


        /// <summary>
        /// Returns true, if an insertion axis has been set explicitly for this tooth.
        /// see AxisInsertion Definition Logic for more information on axis definition.
        /// </summary>
        public bool AxisInsertionDefined
        {
            // This reflects only an explicitly set axis; a detected axis does not count.
            get
            {
                return !(m_AxisInsertion.isNaN_Or_Infinity || m_AxisInsertion.isZeroVector);
            }
        }



        /// <summary>
        /// A new array is built on every call. It holds exactly the 32 numbers that
        /// ValidToothNumber accepts.
        /// </summary>
        public static int[] AllToothNumbers
        {
            get
            {
                return new int[]
                {
                    //Upper
                    11, 12, 13, 14, 15, 16, 17, 18,
                    21, 22, 23, 24, 25, 26, 27, 28,
                    //Lower
                    31, 32, 33, 34, 35, 36, 37, 38,
                    41, 42, 43, 44, 45, 46, 47, 48
                };
            }
        }

        public Vec3 AxisInsertion
        {
            get
            {
                Vec3 pRet;
                if (AxisInsertionDefined)
                    pRet = m_AxisInsertion;
                else
                    pRet = AxisInsertionDetected;
                return pRet;
            }
            // A NaN, infinite or zero value clears the explicit axis to NaN, and reads then fall
            // back to detection. The axes event is raised only when the defined state flips or a
            // defined axis changes its value. Clearing an axis that is already unset raises
            // nothing.
            set
            {
                var oldDefined = m_AxisInsertion;
                if (value.isNaN_Or_Infinity || value.isZeroVector)
                {
                    m_AxisInsertion = Vec3.NaN;
                }
                else
                {
                    m_AxisInsertion = value;
                }
                var newDefined = m_AxisInsertion;
                if ((oldDefined.isNaN_Or_Infinity != newDefined.isNaN_Or_Infinity) || (!oldDefined.isNaN_Or_Infinity && oldDefined != newDefined))
                {
                    RaiseOnToothAxesChanged();
                }
            }
        }



        /// <summary>
        /// The occlusal axis for the visualization and construction
        /// </summary>
        /// <value>
        /// The axis occlusal or Vec3.NaN if it cannot be determined
        /// </value>
        public Vec3 AxisOcclusal
        {
            // The parts are walked in PartPriorities order, so the first usable part wins. A zero
            // axis throws only when Viewer.CustomerID is 0; otherwise that part is skipped. An
            // OrthoPlannedTooth is skipped unless the jaw's treatment plan includes ortho plans in
            // the interactive session. A part shared by more than one tooth, as in a bridge, only
            // serves as the fallback, and the first such axis found is kept. If no single-tooth
            // part has a usable axis, the fallback is returned, which is NaN when none was found.
            get
            {
                var orthoPlannedToothFallBackAxis = Vec3.NaN;

                foreach (var partType in PartPriorities)
                {
                    ToothPart? onePart = this[partType];
                    if (onePart != null)
                    {
                        Vec3 pAxis = onePart.AxisOcclusal;
                        if (pAxis.isZeroVector)
                        {
                            if (Viewer.CustomerID == 0)
                                throw new ToothException(this, "Zero Axes are not allowed!");
                        }
                        else if (!(pAxis.isNaN_Or_Infinity))
                        {
                            if ((partType == ToothPartType.OrthoPlannedTooth) && (Jaw?.TreatmentPlanOptions?.InteractiveSessionIncludeOrthoPlans != true))
                            {
                                continue;
                            }
                            if (onePart.Teeth.Count > 1)
                            {
                                if (orthoPlannedToothFallBackAxis.isNaN)
                                {
                                    orthoPlannedToothFallBackAxis = pAxis;
                                }
                                continue;
                            }
                            return pAxis;
                        }
                    }
                }
                return orthoPlannedToothFallBackAxis;
            }
        }

        #endregion
    }
}
