using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using DentalBaseDotNet;
using System.Windows;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.TypeExtensions;
using System.Windows.Threading;


namespace EvreNor
{
    public partial class Tooth
    {
        [field: NonSerialized]
        public event ToothPartChangedEventHandler OnChanged;
        [field: NonSerialized]
        public event ToothPartChangedEventHandler OnChangedInAnyThread;

        public void OnDeserializeApplyUnknownConstructionParamTypeToNameMap(Dictionary<int, ConstructionParam> renameMap)
        {
            // A null or empty map means nothing to rename.
            if (renameMap == null || renameMap.Count == 0)
                return;
            if ((this.m_UsedConstructionParams != null)) {
                for (int i = 0; i < this.m_UsedConstructionParams.Count; i++) {
                    ConstructionParam newconstructionParam;
                    // Each parameter is looked up by its integer value. Entries with no mapping
                    // stay unchanged.
                    if (renameMap.TryGetValue((int)this.m_UsedConstructionParams[i], out newconstructionParam)) {
                        this.m_UsedConstructionParams[i] = newconstructionParam;
                    }
                }
            }
            // The same rename is applied to every parameter dictionary, so values, limits, step
            // sizes and defaults stay keyed alike.
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParams);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamMinima);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamMaxima);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamStepSize);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamsDefaults);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamMinimaDefaults);
            OnDeserializeApplyUnknownConstructionParamTypeToNameMap(renameMap, this.m_ConstructionParamMaximaDefaults);
        }
        private static void OnDeserializeApplyUnknownConstructionParamTypeToNameMap(Dictionary<int, ConstructionParam> renameMap, Dictionary<ConstructionParam, double> m)
        {
            if (renameMap == null || renameMap.Count == 0 || m == null || m.Count == 0)
                return;
            // The keys are copied with ToList first, because the dictionary is modified inside the
            // loop.
            foreach (var k in m.Keys.ToList())
            {
                ConstructionParam newconstructionParam;
                if (renameMap.TryGetValue((int)k, out newconstructionParam))
                {
                    var value = m[k];
                    // The old key is removed before the new one is stored. If the new key already
                    // exists, its value is overwritten by the renamed entry.
                    m.Remove(k);
                    m[newconstructionParam] = value;
                }
            }
        }

        public ReconstructionType ReconstructionType
        {
            get { return m_RecoType; }
            set
            {
                m_RecoType = value;
            }
        }

        public Dispatcher Dispatcher
        {
            get
            {
                // A tooth with no jaw falls back to the current thread's dispatcher. This may be
                // null if that thread never created one.
                if (m_Jaw == null)
                    return System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                else
                    return m_Jaw.Dispatcher;
            }
        }

        /// <summary>
        /// Returns true or false if the number is pretending to be read from the lower jaw.
        /// Otherwise it retuns null meaning the toothnumber is no is invalid.
        /// </summary>
        /// <param name="toothNumber"></param>
        /// <returns></returns>
        public static bool? IsLowerNumber(int toothNumber)
        {
            // Invalid numbers give null. Valid numbers 31 to 48 are lower jaw, and 11 to 28 are
            // upper jaw.
            if (ValidToothNumber(toothNumber) == false)
                return null;
            else if (toothNumber > 28 && toothNumber <= 48)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true or false if the number is pretending to be read from the upper jaw.
        /// Otherwise it retuns null meaning the toothnumber is no is invalid.
        /// </summary>
        /// <param name="toothNumber"></param>
        /// <returns></returns>
        public static bool? IsUpperNumber(int toothNumber)
        {
            if (ValidToothNumber(toothNumber) == false)
                return null;
            else if (toothNumber <= 28)
                return true;
            return false;
        }

        /// <summary>
        /// Is this tooth on the upper jaw?
        /// </summary>
        public bool? IsUpper { get { return IsUpperNumber(m_ToothNumber); } }

        /// <summary>
        /// Is this tooth on the lower jaw?
        /// </summary>
        public bool? IsLower { get { bool? isUpper = IsUpper; return isUpper.HasValue ? !isUpper.Value : isUpper; } }

        public static bool? IsLeftNumberFromPatientView(int toothNumber)
        {
            return TOOTH_NUMBER_IS_LEFT_FROM_PATIENT_VIEW(toothNumber);
        }
        public static bool? IsRightNumberFromPatientView(int toothNumber)
        {
            return TOOTH_NUMBER_IS_RIGHT_FROM_PATIENT_VIEW(toothNumber);
        }

        /// <summary>
        /// Is this tooth on the left side?
        /// </summary>
        public bool? IsLeft { get { return IsLeftNumberFromPatientView(m_ToothNumber); } }

        /// <summary>
        /// Is this tooth on the right side?
        /// </summary>
        public bool? IsRight { get { return IsRightNumberFromPatientView(m_ToothNumber); } }

        /// <summary>
        /// Zugriff auf das Jaw-Objekt, zu dem dieser Zahn gehört.
        /// </summary>
        public Jaw Jaw
        {
            get
            {
                return m_Jaw;
            }
            set
            {
                m_Jaw = value;
            }
        }

        /// <summary>
        /// Zugriff auf das Jaw-Objekt, zu dem dieser Zahn gehört.
        /// </summary>
        public IJaw JawInterface
        {
            get	            { return Jaw;            }
            set	            { Jaw = value as Jaw;    }
        }

        public bool HasValidToothNumber
        {
            get
            {
                return ValidToothNumber(ToothNumber);
            }
        }

        /// <summary>
        /// kontrolliert ob die Zahlnummer gültig ist.
        /// sie muss von 11 bis 48 gehen. Und die letzte Ziffer muss zwischen 1 und 8 liegen.
        /// </summary>
        /// <param name="toothNumber"></param>
        /// <returns></returns>
        public static bool ValidToothNumber(int toothNumber)
        {
            // For example, 19 and 30 fail the last-digit check, and 49 fails the range check, so
            // 32 numbers pass in total.
            return (toothNumber >= 11 &&
                toothNumber <= 48 &&
                toothNumber % 10 >= 1 &&
                toothNumber % 10 <= 8);
        }

        // all parts that we have named, ordered by hierarchy from top down. We bring Abutment and Crown into an order for preferrence. Reason: Firstly, if user defined Inlay
        // and Crown directly after it, our system is gonna choose the wrong reconstruction type. And we rescue the information which system was better choice (Abutment or Crown) from mergedPart.Priority

        public static ToothPartType[] PartPriorities
        {
            get
            {
                // use the first => walk to last
                return new List<ToothPartType> { ToothPartType.MergedBridgeSLM, ToothPartType.MergedBridge, ToothPartType.MergedWaxupSLM, ToothPartType.MergedWaxup,
                    ToothPartType.MergedBarSLM, ToothPartType.MergedBar, ToothPartType.MergedTooth, ToothPartType.MergedSurgicalGuide, ToothPartType.MergedFixationGuide,
                    ToothPartType.SurgicalGuideBottom, ToothPartType.SleeveSupport, ToothPartType.Sleeve,
                    ToothPartType.PonticModelForOrthoPlan, ToothPartType.AnatomicPontic,
                    ToothPartType.AnatomicWaxup, ToothPartType.BiteSplint, ToothPartType.ProstheticTooth, ToothPartType.ReducedPontic, ToothPartType.ReducedWaxup,
                    ToothPartType.PrimaryTelescope, ToothPartType.AdaptedToothOnVirtualPreparationForOrthoPlanCrown,
                    ToothPartType.LibraryModelForOrthoPlan, ToothPartType.AnatomicCrown,
                    ToothPartType.AdaptedToothOnVirtualPreparationForCrown, ToothPartType.LibraryModel, ToothPartType.Coping, ToothPartType.BiteSplintTop,
                    ToothPartType.AdaptedToothOnVirtualPreparationForOrthoPlanVeneer, ToothPartType.AdaptedToothOnVirtualPreparationForVeneer,
                    ToothPartType.AnatomicInlay, // must stand before Abutment, because occasionaly both exist, and we assume that's on purpose.
                    ToothPartType.InlaySupport,  // must stand before Abutment, because occasionaly both exist, and we assume that's on purpose.
                    ToothPartType.CrownBottom,
                    ToothPartType.BiteSplintBottom, ToothPartType.CrownPreparation, ToothPartType.InlayBottom, ToothPartType.InlayCavity,
                    ToothPartType.VirtualPreparationForOrthoPlanVeneer, ToothPartType.VirtualPreparationForVeneer,
                    // must stand after (the lower priority ) CrownPreparation , InlayBottom, InlayCavity, CrownBottom
                    ToothPartType.OrthoPlannedTooth, ToothPartType.OrthoSegmentedTooth, ToothPartType.ProvisionalCrownTop,
                    ToothPartType.ProvisionalPontic, // must be a higher priority than ProvisionalCrownTop
                    ToothPartType.ProvisionalCrownBottom, ToothPartType.HealthyTooth,
                    ToothPartType.AbutmentSupport, ToothPartType.Abutment, ToothPartType.SegmentedTooth, ToothPartType.UnsegmentedTooth,
                    ToothPartType.Antagonist, ToothPartType.BelowPreparation, ToothPartType.UnsegmentedJaw,
                    ToothPartType.DentureScan,
                    ToothPartType.Gingiva,
                    ToothPartType.WaxupScan,
                    // for input files that contain parts of unknown type, we give chance to include them in drag&drop import via the NESTing tooth.
                    ToothPartType.NestingImportObject,
                }.ToArray();
            }
        }

        public static IDictionary<ToothPartType, int> PartPrioritiesIndexDictionary
        {
            get
            {
                // The index map is built once and cached. Later edits to PartPriorities only show
                // up after the cache is cleared.
                if (_PartPrioritiesIndexDictionary != null)
                    return _PartPrioritiesIndexDictionary;
                Dictionary<ToothPartType, int> r = new Dictionary<ToothPartType, int>();
                var partPriorities = PartPriorities;
                for (int i = 0; i < partPriorities.Length; ++i)
                    r[partPriorities[i]] = i;
                _PartPrioritiesIndexDictionary = r;
                return _PartPrioritiesIndexDictionary;
            }
        }


        /// <summary>
        /// gib uns das ToothPart aus der Liste, welches höchste Priorität hat, macht das anzeigen der Reconstructions viel einfacher
        /// und wir sind nicht mehr zu übertrainierten vorhersagen verleitet.
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public ToothPart PartPrioritiesGetHighestPart(IEnumerable<ToothPart> parts)
        {
            if (parts == null)
                return null;
            ToothPart highestPart = null;
            int highestIndex = int.MinValue;
            foreach (ToothPart tp in parts)
            {
                // PartPriorities builds a new array on every access, and this loop reads it twice
                // per part.
                int index = Array.IndexOf(PartPriorities, tp.PartType);
                if (index < 0)
                    index = PartPriorities.Length;
                // Negating the index turns "lower index wins" into "higher value wins". Types
                // missing from PartPriorities get -Length, so they lose to every listed type. On
                // ties the first part seen is kept. An empty sequence returns null.
                index = -index;
                if (highestIndex < index)
                {
                    highestPart = tp;
                    highestIndex = index;
                }
            }
            return highestPart;
        }

        public static List<ToothPart> GetPartsOrderedByPartPriorities(List<ToothPart> Parts, bool removePartsNotInPartPriorities)
        {
            if (Parts == null)
                return null;
            // An empty or single-part list is returned as the same instance, not as a copy.
            if (Parts.Count == 0)
                return Parts;
            IDictionary<ToothPartType, int> orderDict = PartPrioritiesIndexDictionary;
            // RemoveAll changes the caller's list in place, not only the returned list.
            if (removePartsNotInPartPriorities)
                Parts.RemoveAll(p => !orderDict.ContainsKey(p.PartType));
            if (Parts.Count <= 1)
                return Parts;
            // Types missing from the priority list sort last via int.MaxValue. OrderBy is stable,
            // so parts of equal priority keep their input order.
            return Parts.OrderBy(p => orderDict.ContainsKey(p.PartType) ? orderDict[p.PartType] : int.MaxValue).ToList();
        }

        /// <summary>
        /// gibt die ToothParts dieses Zahns nach PartPriorities sortiert zurück.
        /// </summary>
        /// <param name="removePartsNotInPartPriorities"></param>
        public List<ToothPart> GetPartsOrderedByPartPriorities(bool removePartsNotInPartPriorities)
        {
            return GetPartsOrderedByPartPriorities(Parts, removePartsNotInPartPriorities);
        }

        public ToothPart GetImplantSupportPart()
        {
            // The implant-planning implant is used first. Outside planning mode, abutment support
            // and then the implant itself are fallbacks.
            ToothPart result = this[ToothPartType.ImplantForImplantPlanning];

            // We are ignoring some implants here, especially for RALNEZO, but not for RALNEZO ImplantPlanning.
            if (!Config.ApplicationSettings.ImplantPlanningMode)
            {
                if (result == null)
                    result = this[ToothPartType.AbutmentSupport];
                if (result == null)
                    result = this[ToothPartType.Implant];
            }

            return result;
        }

        public string GetToothDescription()
        {
            return (IsMultidie ? ConfigBase.Translation["MultiDie"] + ": " : ConfigBase.Translation["ToothNo"] + " ") + ToothNumberForDisplay;
        }

        #region enery changed stuff

        [field: NonSerialized]
        public event SelectionChangedEventHandler OnSelectionChanged;
        [field: NonSerialized]
        public event ToothNumberChangedEventHandler OnToothNumberChanged;

        /// <summary>
        /// just fires the event onToothPartChanged in all partnerArgs. Is called by ToothPartMesh Event Handlers after something changed.
        /// </summary>
        /// <param name="part"></param>
        public void RaiseOnChanged(ToothPart part, bool? wasAdded, ToothChangedReason Reasons)
        {
            // The tooth raising the event is always included in the affected teeth, even when the
            // part does not list it. Note that the part's own Teeth list is mutated in that case.
            List<Tooth> affectedTeeth = part != null ? part.Teeth : new List<Tooth> { this };
            if (!affectedTeeth.Contains(this))
                affectedTeeth.Add(this);
            // This event fires synchronously on the calling thread, and only when a part is given.
            if (part != null && OnChangedInAnyThread != null)
            {
                OnChangedInAnyThread(this, new ChangedEventArgs(wasAdded, part, Reasons, affectedTeeth));
            }
            // OnChanged is always raised on the tooth's dispatcher thread. From another thread it
            // is queued at Input priority and runs later.
            if(Dispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                if (OnChanged != null)
                    OnChanged(this, new ChangedEventArgs(wasAdded, part, Reasons, affectedTeeth));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate
                {
                    // The handler is read again at run time, so listeners removed before the
                    // queued call runs are not notified.
                    if (OnChanged != null)
                        OnChanged(this, new ChangedEventArgs(wasAdded, part, Reasons, affectedTeeth));
                }), null);
            }
        }

        #endregion

        /// <summary>
        /// Bridge muss in der korrekten Reihenfolge (geschätzt entlang des Jochs) vorliegen, damit die Normale sinnvoll bestimmt werden kann.
        /// </summary>
        /// <param name="bridge"></param>
        /// <returns></returns>
        public static Vec3 AxisInsertionForBridge(List<Tooth> bridge)
        {
            return AxisForBridge(bridge, t => t.AxisInsertion);
        }

        /// <summary>
        /// Bridge muss in der korrekten Reihenfolge (geschätzt entlang des Jochs) vorliegen, damit die Normale sinnvoll bestimmt werden kann.
        /// Berücksichtigt die unterschiedlichen Zahnachsen von Pontics für BridgeSubstructures und CompleteBridgeSubstructures
        /// </summary>
        /// <param name="bridge"></param>
        /// <param name="bridgePartType"></param>
        /// <returns></returns>
        public static Vec3 AxisInsertionForBridge(List<Tooth> bridge, ToothPartType bridgePartType)
        {
            return AxisForBridge(bridge, delegate(Tooth t)
            {
                if(t[ToothPartType.ThimbleCrownBottom] == null)
                    return t.AxisInsertion;
                // We have a Thimblecrown, so we use the hybrid axes. But for BridgeSubstructures some Thimblecrowns need a different axis
                Vec3 hybridAxis = t.AxisHybridCrownBottom;
                // A hybrid axis is used only when it is finite and non-zero, and the bridge is not
                // an offset or thimble substructure.
                if(!hybridAxis.isNaN_Or_Infinity && !hybridAxis.isZeroVector && bridgePartType != ToothPartType.MergedOffsetSubstructure 
                    && bridgePartType != ToothPartType.MergedThimbleSubstructure)
                    return hybridAxis;
                return t.AxisInsertion;
            });
        }

        /// <summary>
        /// Bridge muss in der korrekten Reihenfolge (geschätzt entlang des Jochs) vorliegen, damit die Normale sinnvoll bestimmt werden kann.
        /// </summary>
        /// <param name="bridgePart"></param>
        /// <returns></returns>
        public static Vec3 AxisInsertionForBridge(ToothPart bridgePart)
        {
            // A null part gives the zero vector.
            if(bridgePart == null)
                return Vec3.Zero;
            return AxisInsertionForBridge(bridgePart.Teeth, bridgePart.PartType);
        }

        /// <summary>
        /// Compute the weighted sum of the axis for each Tooth of the bridge to estimate the orienation of the bridge as a whole
        /// Bridge muss in der korrekten Reihenfolge (geschätzt entlang des Jochs) vorliegen, damit die Normale sinnvoll bestimmt werden kann.
        /// </summary>
        /// <param name="bridge"></param>
        /// <param name="getAxis"></param>
        /// <returns></returns>
        public static Vec3 AxisForBridge(List<Tooth> bridge, Func<Tooth, Vec3> getAxis)
        {
            // An empty or null bridge gives the zero vector, not NaN.
            Vec3 normal = Vec3.Zero;
            if (bridge == null || bridge.Count == 0)
                return normal;
            //erstmal die Summe der Zahnachsen        
            foreach (var tooth in bridge) {
                // can be done better for horizontal bridges, but what about oblique ones? Else we could sum the cross-product => will prefer connection axis for the underlying angles
                normal += getAxis(tooth); 
            }
            // Opposing axes can cancel out to zero, or NaN can propagate. Either case falls
            // through to the occlusal fallback.
            normal = normal.GetNormalized();

            if( normal.isZeroVector || normal.isNaN_Or_Infinity )
            {
                // try with the occlusal
                Vec3 normalo = Vec3.Zero;
                foreach (var tooth in bridge)
                {
                    if( !tooth.AxisOcclusal.isNaN_Or_Infinity)
                        if( !tooth.AxisOcclusal.isZeroVector)
                            normalo += tooth.AxisOcclusal;
                }
                // The occlusal fallback skips NaN and zero axes. It can still return a zero or NaN
                // vector if none is usable.
                return normalo.GetNormalized();
            }
            else
                return normal;
        }


        /// <summary>
        /// Returns the insertion axis of the connected bridge specified by this tooth
        /// </summary>
        /// <param name="onlyConnectedBridge"></param>
        /// <returns></returns>
        public Vec3 AxisInsertionForBridge(bool onlyConnectedBridge)
        {
            return AxisInsertionForBridge(GetBridge(onlyConnectedBridge));
        }


        public void CopyConstructionInformationFromTooth(Tooth t, Func<FieldInfo, bool?> acceptOrRejectThisField = null)
        {
            Material = t.Material;
            // The parameter dictionary is copied, so later edits on either tooth do not affect the
            // other.
            this.m_ConstructionParams = new Dictionary<ConstructionParam, double>(t.m_ConstructionParams);
            this.ReconstructionType = t.ReconstructionType;
            //please fill the CopyConstructionInformationFromToothRegExp to choose the copied fields by reflection. The return value of acceptOrRejectThisField lets you override this behaviour.
            this.CopyFieldsFromObjectByReflectionShallow(t, fi =>
            {
                bool? acceptOrRejectResult = null;
                if (acceptOrRejectThisField != null)
                {
                    acceptOrRejectResult = acceptOrRejectThisField(fi);
                    // An explicit false rejects the field. An explicit true accepts it regardless
                    // of the name pattern. Null defers to the name pattern.
                    if (acceptOrRejectResult.HasValue && !acceptOrRejectResult.Value)
                        return false;
                }
                if (!acceptOrRejectResult.HasValue && !CopyConstructionInformationFromToothRegExp.IsMatch(fi.Name))
                    return false;
                Trace.WriteLine("Tooth.CopyConstructionInformationFromTooth running for FieldName:" + fi.Name);
                return true;
            });
        }

        Vec3 AxisInsertionDetected
        {
            get
            {
                // The axis is taken from the first part in this fixed order whose occlusal axis is
                // finite and non-zero. Bottoms, abutment bottoms and posts also need at least one
                // triangle. Preparations, cavities and abutment support do not.
                ToothPart tp = null;
                tp = this[ToothPartType.CrownBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.InlayBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.WaxupBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.AbutmentScrewChannelManualBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.CrownPreparation];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.InlayCavity];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.WaxupPreparation];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.AbutmentBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.PostBottom];
                if (tp != null)
                    if (!tp.AxisOcclusal.isNaN_Or_Infinity)
                        if (!tp.AxisOcclusal.isZeroVector && tp.TriangleCount > 0)
                            return tp.AxisOcclusal;
                tp = this[ToothPartType.AbutmentSupport];
                if (tp != null && !tp.AxisOcclusal.isNaN_Or_Infinity && !tp.AxisOcclusal.isZeroVector)
                    return tp.AxisOcclusal;
                // The zero vector means no axis could be detected.
                return DentalBaseDotNet.Vec3.Zero;
            }
        }

        public bool AxisInsertionDefined { get { return !(m_AxisInsertion.isNaN_Or_Infinity || m_AxisInsertion.isZeroVector); } }
        public static int[] AllToothNumbers { get { return new int[] { 11, 12, 13, 14, 15, 16, 17, 18, 21, 22, 23, 24, 25, 26, 27, 28, 
            31, 32, 33, 34, 35, 36, 37, 38, 41, 42, 43, 44, 45, 46, 47, 48 }; } }
          
        public Vec3 AxisInsertion {
          get {
                Vec3 orientation;
                // An explicitly set axis takes precedence over one detected from the parts.
                if (AxisInsertionDefined)
                    orientation = m_AxisInsertion;
                else
                    orientation = AxisInsertionDetected;
                return orientation;
            }

            set {
                Vec3 oldAxis = m_AxisInsertion;
                // NaN and zero input are both stored as NaN, so "undefined" has a single
                // representation.
                if ( value.isNaN_Or_Infinity || value.isZeroVector )
                    m_AxisInsertion = Vec3.NaN;
                else
                    m_AxisInsertion = value;
                Vec3 newAxis = m_AxisInsertion;
                // The event fires when the axis switches between defined and undefined, or when a
                // defined value changes. A NaN-to-NaN assignment stays silent.
                if ((oldAxis.isNaN_Or_Infinity != newAxis.isNaN_Or_Infinity) || (!oldAxis.isNaN_Or_Infinity && oldAxis != newAxis))
                    RaiseOnToothAxesChanged();
            }
        }

        // Inlays have bottom and top triangles but only the bottom defines the axis occlusal. The same is for offsets.
        public Vec3 AxisOcclusal
        {
          get {
                Vec3 r = Vec3.NaN;
                // Parts are scanned in PartPriorities order. A single-tooth part returns its axis
                // at once. A part shared by several teeth is kept only as a fallback, and the
                // first such part found wins.
                foreach (ToothPartType p in PartPriorities)
                {
                    ToothPart part = this[p];
                    if(part != null)
                    {
                        Vec3 partaxis = part.AxisOcclusal;
                        if (partaxis.isZeroVector) // just to catch wrong defined axes
                        {
                            // Zero axes are rejected with an exception only when CustomerID is 0.
                            // Otherwise the part is skipped.
                            if (DentalBaseDotNet.Viewer.CustomerID == 0)
                                throw new ToothException(this, "Zero Axes are not allowed!");
                        }
                        else if (!partaxis.isNaN_Or_Infinity)
                        {
                            if (part.Teeth.Count > 1) // for multidying, scans and bruxer, we need to choose the appropriate partr. e.g. bruxer prefers incisales for occlusal axis.
                            {
                                if (r.isNaN)
                                    r = partaxis;
                            }
                            else
                                return partaxis;
                        }
                    }
                }
                // The result is NaN when no usable axis was found.
                return r;
            }
        }

        public void SetAxisOcclusalOfJawScanData(Vec3 axisO, bool alwaysSetAxisOfUnsegmentedJawEvenWhenUnsegmentedToothDoesExist = true)
        {
            // axes are important for KI only yet. might rethink this in future.
            var oldAxis = AxisOcclusal;

            ToothPart anyTP = null;
            var pt_unsegmented = this[ToothPartType.UnsegmentedTooth];
            if (pt_unsegmented != null)
            {
                pt_unsegmented.AxisOcclusal = axisO;
                anyTP = pt_unsegmented;
            }
            ToothPart tpTemp = null;
            if ((tpTemp = this[ToothPartType.UnsegmentedToothBeforeRepairMesh]) != null)
            {
                tpTemp.AxisOcclusal = axisO;
                anyTP = tpTemp;
            }
            ToothPart pt_unsegmented_Jaw = this[ToothPartType.UnsegmentedJaw];

            // The jaw part's axis is set only if no unsegmented tooth exists, unless the flag
            // forces it.
            if ((pt_unsegmented_Jaw != null) && (pt_unsegmented == null || alwaysSetAxisOfUnsegmentedJawEvenWhenUnsegmentedToothDoesExist))
            {
                pt_unsegmented_Jaw.AxisOcclusal = axisO;
                if (anyTP == null)
                    anyTP = pt_unsegmented_Jaw;
            }

            // if we dont have a ScanData and no corresponding Unsegmented.... set at least the first toothpart later. (old behaviour)
            if (anyTP == null)
            {
                // The first jaw-scan part in priority order gets the axis.
                foreach (ToothPartType pt in Tooth.PartPriorities)
                {
                    ToothPart tp = this[pt];
                    if (tp != null && ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType))
                    {
                        tp.AxisOcclusal = axisO;
                        anyTP = tp;
                        break;
                    }
                }

                if (anyTP == null)
                {
                    // A crown preparation only counts as a part being present; its axis is not
                    // set.
                    ToothPart tp = this[ToothPartType.CrownPreparation];
                    if (tp != null)
                        anyTP = tp;
                }

                if (anyTP == null)
                {
                    // Setting an axis on a tooth that has no parts is an error.
                    throw new ToothException(this, "Tried to set tooth axis before adding tooth part to tooth");
                }
            }

            var newAxis = AxisOcclusal;

            // The change event fires unconditionally, even when the axis did not change.
            RaiseOnToothAxesChanged();
        }

        public Vec3 AxisOcclusalForSegmentation
        {
            get
            {
                Vec3 test = GetAxisOcclusalForSegmentationOrNaN(includePreparationAndAbutment: true);
                // Zero and infinite results are reported as NaN.
                if (!test.isNaN_Or_Infinity && !test.isZeroVector)
                    return test;
                return Vec3.NaN;
            }
        }

        public ConstructionParamCollection UsedConstructionParams
        {
            get
            {
                // A copy is returned, so changes to it do not affect the tooth.
                return new ConstructionParamCollection(this.m_UsedConstructionParams); // clone!!
            }
        }

        /// <summary>
        /// gib den Konstruktionsparameter für die übergebene reconstructionoperation zurück.
        /// Liefert null, wenn er nicht gesetzt ist.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public double? GetConstructionParamIfSet(ConstructionParam c, bool onlyCheckOldStored = false)
        {
            // When the flag is set, only the hidden older storage is consulted, and the current
            // parameters are ignored.
            if (onlyCheckOldStored)
                return this.LoadOldStoredConstructionParamFromHiddenStorage(c);

            if (this.m_ConstructionParams.ContainsKey(c))
                return this.GetConstructionParam(c, false);
            else
                return null;
        }

        /// <summary>
        /// Prüft die Min-Software-Versionsrestriktionen von allen zugehörigen ConstructionParam und
        /// liefert die erste Fehler-Meldung als einen Lokalisierten String zurück. 
        /// Liefert null wenn alles ok ist.
        /// Hinweis: (0) entspricht nicht (null)!
        /// </summary>
        /// <returns></returns>
        public string ConstructionParamCheckMinEngineBuildViolations()
        {
            if (this.m_ConstructionParams != null) {
                // The first violation found is returned. Dictionary order decides which one that
                // is when several apply.
                foreach (var pType in this.m_ConstructionParams.Keys) {
                    var msg = ConstructionParamCheckMinEngineBuildViolations(pType, this.m_ConstructionParams[pType]);
                    if (!string.IsNullOrWhiteSpace(msg))
                        return msg;
                }
            }
            return null;
        }


        /// <summary>
        /// Prüft die Min-Software-Versionsrestriktionen von ConstructionParam und
        /// liefert die erste Fehler-Meldung als einen Lokalisierten String zurück.
        /// Liefert null wenn alles ok ist.
        /// Hinweis: (0) entspricht nicht (null)!
        /// </summary>
        /// <returns></returns>
        public static string ConstructionParamCheckMinEngineBuildViolations(ConstructionParam pType, double pValue)
        {
            if (pType == ConstructionParam.MinEngineBuildChairsideCAD ||
                pType == ConstructionParam.MinEngineBuildDentalCAD ||
                pType == ConstructionParam.MinEngineBuildImplantPlanning ||
                pType == ConstructionParam.MinEngineBuild) {
                // ignore this ConstructionParam if it is not set inside the xcat.
                if (double.IsNaN(pValue) || pValue == 0)
                    return null;
                // now that the param is set we do the checks
                var workFlowMatches =
                    (pType == ConstructionParam.MinEngineBuildChairsideCAD && Config.ApplicationSettings.ChairsideMode) ||
                    (pType == ConstructionParam.MinEngineBuildImplantPlanning && Config.ApplicationSettings.ImplantPlanningMode) ||
                    (pType == ConstructionParam.MinEngineBuildDentalCAD && !Config.ApplicationSettings.ImplantPlanningMode && !Config.ApplicationSettings.ChairsideMode) ||
                    (pType == ConstructionParam.MinEngineBuild);
                if (workFlowMatches)
                {
                    // A negative MinEngineBuild has no "forbidden" message, so it returns null.
                    if (pValue < 0)
                    {
                        if (pType == ConstructionParam.MinEngineBuildChairsideCAD)
                            return ConfigBase.Translation["SoftwareVersionConstraint.ChairsideCADForbidden"];
                        else if (pType == ConstructionParam.MinEngineBuildImplantPlanning)
                            return ConfigBase.Translation["SoftwareVersionConstraint.ImplantPlanningForbidden"];
                        else if (pType == ConstructionParam.MinEngineBuildDentalCAD)
                            return ConfigBase.Translation["SoftwareVersionConstraint.DentalCADForbidden"];
                    }
                    else if ((int)pValue > Config.ApplicationSettings.EngineBuild)
                    {
                        if (pType == ConstructionParam.MinEngineBuildChairsideCAD)
                            return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.ChairsideCADMinEngineBuild", new object[] { (int)pValue });
                        else if (pType == ConstructionParam.MinEngineBuildImplantPlanning)
                            return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.ImplantPlanningMinEngineBuild", new object[] { (int)pValue });
                        else if (pType == ConstructionParam.MinEngineBuildDentalCAD)
                            return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.DentalCADMinEngineBuild", new object[] { (int)pValue });
                        else if (pType == ConstructionParam.MinEngineBuild)
                            return ConfigBase.Translation.StringFormat("SoftwareVersionConstraint.MinEngineBuild", new object[] { (int)pValue });
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// gibt an, ob der Implant Type ein Abutment hat.
        /// </summary>
        public bool ImplantTypeHasAbutment { get { return ImplantType == EvreNor.ImplantType.CustomAbutment || ImplantType == EvreNor.ImplantType.CustomAbutmentManual || ImplantType == EvreNor.ImplantType.CustomAbutmentWithImport || ImplantType == EvreNor.ImplantType.StockAbutment; } }

        /// <summary>
        /// gibt an, ob der Implant Type ein individuelles Abutment hat.
        /// </summary>
        public bool ImplantTypeHasCustomAbutment { get { return ImplantType == EvreNor.ImplantType.CustomAbutment || ImplantType == EvreNor.ImplantType.CustomAbutmentManual || ImplantType == EvreNor.ImplantType.CustomAbutmentWithImport; } }

        /// <summary>
        /// returns true if the Implant is using no abutment and can contain a screw-retained framework.
        /// </summary>
        public bool ImplantTypeIsScrewRetained { get { return ImplantType == EvreNor.ImplantType.WithoutAbutment || ImplantType == EvreNor.ImplantType.WithoutAbutmentManual || ImplantType == EvreNor.ImplantType.WithoutAbutmentWithImport; } }

        public bool ImplantTypeForManualScrewChannelDefinition { 
            get {
                // Manual implant types always count. After that, an explicit override is used, and
                // then a manual type that was removed earlier.
                if (ImplantType == ImplantType.WithoutAbutmentManual || ImplantType == ImplantType.CustomAbutmentManual)
                    return true;
                if (_ImplantTypeForManualScrewChannelDefinition.HasValue) // switch between user definitions of custom abutment screw channels that were accepted (to forget) before.
                    return _ImplantTypeForManualScrewChannelDefinition.Value;
                if (this.RemovedImplantType.HasValue)
                    if (RemovedImplantType == ImplantType.WithoutAbutmentManual || RemovedImplantType == ImplantType.CustomAbutmentManual)
                        return true;
                return false;
            }
            set {
                this._ImplantTypeForManualScrewChannelDefinition = value;
            }
        }

        public ImplantType ImplantType
        {
            get { return m_ImplantType; }
            set
            {
                m_ImplantType = value;
            }
        }


    } // class Tooth
} // Namespace EvreNor
