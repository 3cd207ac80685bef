/*
 * Manages the per-tooth state that the rest of the program reads: where the abutment settings and
 * part come from, an estimate of the mesial direction built from neighbouring teeth, tooth-number
 * arithmetic and display, the selection flag, construction parameters, and the list of parts
 * attached to the tooth. Construction parameters are kept in per-tooth dictionaries that override
 * the values in Config.DefaultParameters. The getters also record which parameters were read and
 * the value each had at its first read. The part list m_Parts is also the lock object that guards
 * it. Selection, tooth-number and part changes notify listeners through events, some of them
 * posted later on the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics;
using DentalBaseDotNet;
using DentalConfig;
using System.Threading;
using System.Windows;

namespace EvreNor
{
    public partial class Tooth
    {
        /// <summary>
        /// do not call with lock (this)
        /// </summary>
        /// <returns></returns>
        private ImplantConfig GetAbutmentConfig()
        {
            // The setup's configs win over the single ImplantConfig. A StockAbutment config is
            // tried first and AbutmentInterface second. If there is no setup, ImplantConfig is
            // returned as it is, which may be null.
            ImplantConfig icgood = null;
            {
                if (this.ImplantConfigSetup != null)
                {
                    icgood = this.ImplantConfigSetup.GetConfig(ToothPartType.StockAbutment);
                    if (icgood == null)
                    {
                        icgood = this.ImplantConfigSetup.GetConfig(ToothPartType.AbutmentInterface);
                    }
                }
                else if (this.ImplantConfig != null)
                {
                    icgood = this.ImplantConfig;
                }
            }
            return icgood;
        }

        private ToothPart GetAbutmentPrepPart()
        {
            // Uses the same order as GetAbutmentConfig: the StockAbutment part if there is one,
            // else the AbutmentInterface part, else null.
            ToothPart p = this[ToothPartType.StockAbutment] ?? this[ToothPartType.AbutmentInterface];
            return p;
        }

        private Vec3 GetDefaultMesialAxis()
        {
            // A new unit +Y vector is created on each call, so callers may change the result
            // without side effects.
            return new Vec3(0d, 1d, 0d);
        }

        private Vec3 AxisMesialEstimate(out bool isEstimateFromScanDataOrDefaultFallback, bool returnDefaultAxisInsteadOfNaN = true, bool includeJawMovement = false)
        {
            // The scene lock is taken only while NeighborCache is read. If NeighborCache is set,
            // its stored axis is returned at once and no neighbours are searched.
            using (new Viewer.LockMapIDToViewerObject((Viewer)this.Parts.Select(tp => tp.Scene).FirstOrDefault(s => s != null)))
            {
                if (NeighborCache != null)
                {
                    isEstimateFromScanDataOrDefaultFallback = false;
                    return NeighborCache.AxisMesialEstimate;
                }
            }

            // Pass 0 hands GetNextInMesialDir/GetNextInDistalDir a collection of MissingTooth and
            // WaxupPontic, and pass 1 adds HealthyTooth to it. The second pass runs only when the
            // first pass produced a NaN or zero-length axis.
            for (int pass = 0; pass <= 1; pass++)
            {
                bool includeHealthyTeeth = pass == 1;
                ReconstructionTypeCollection reconstructionTypes = new ReconstructionTypeCollection(new ReconstructionType[] { EvreNor.ReconstructionType.MissingTooth, EvreNor.ReconstructionType.WaxupPontic });
                if (includeHealthyTeeth)
                    reconstructionTypes.Add(EvreNor.ReconstructionType.HealthyTooth);

                Tooth mesialTooth = GetNextInMesialDir(reconstructionTypes);
                Tooth distalTooth = GetNextInDistalDir(reconstructionTypes);
                ToothPart mesialPart = null;
                ToothPart distalPart = null;
                if (mesialTooth != null)
                    mesialPart = mesialTooth.PartOfHighestLevelSingleTooth(true) ?? mesialTooth.PartOfHighestLevel;
                if (distalTooth != null)
                    distalPart = distalTooth.PartOfHighestLevelSingleTooth(true) ?? distalTooth.PartOfHighestLevel;

                // If no usable part is found on either side, the result comes from scan data if
                // available, otherwise NaN or the default +Y axis, depending on
                // returnDefaultAxisInsteadOfNaN.
                if ((mesialTooth == null || mesialPart == null) && (distalTooth == null || distalPart == null))
                {
                    isEstimateFromScanDataOrDefaultFallback = true;
                    if (EstimatedAxisMesialFromScanDataAvailable)
                        return EstimatedAxisMesialFromScanData.Value;
                    if (!returnDefaultAxisInsteadOfNaN)
                        return Vec3.NaN;
                    return GetDefaultMesialAxis();
                }

                // When only one side has a neighbour, this tooth stands in for the missing side,
                // so the axis runs from this tooth toward the neighbour, or from the neighbour
                // toward this tooth.
                if (mesialTooth == null || mesialPart == null)
                {
                    mesialTooth = this;
                    mesialPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                }
                if (distalTooth == null || distalPart == null)
                {
                    distalTooth = this;
                    distalPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                }

                // This branch runs only when two distinct real neighbours were found. If neither
                // neighbour part is a reconstruction and exactly one of them covers a single
                // tooth, the side whose part spans several teeth is replaced by this tooth. If
                // exactly one side is a reconstruction, that side is kept and the other side is
                // replaced by this tooth.
                if (mesialTooth != distalTooth && mesialTooth != this && distalTooth != this)
                {
                    bool mesialIsReconstruction = ToothPartTypeCollection.Reconstructions.Contains(mesialPart.PartType);
                    bool distalIsReconstruction = ToothPartTypeCollection.Reconstructions.Contains(distalPart.PartType);
                    if (!mesialIsReconstruction && !distalIsReconstruction)
                    {
                        bool mesialIsSingleTooth = mesialPart.Teeth.Count == 1;
                        bool distalIsSingleTooth = distalPart.Teeth.Count == 1;
                        if (mesialIsSingleTooth && !distalIsSingleTooth)
                        {
                            distalTooth = this;
                            distalPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                        }
                        else if (!mesialIsSingleTooth && distalIsSingleTooth)
                        {
                            mesialTooth = this;
                            mesialPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                        }
                    }
                    else if (mesialIsReconstruction && !distalIsReconstruction)
                    {
                        distalTooth = this;
                        distalPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                    }
                    else if (!mesialIsReconstruction && distalIsReconstruction)
                    {
                        mesialTooth = this;
                        mesialPart = this.PartOfHighestLevelSingleTooth(true) ?? this.PartOfHighestLevel;
                    }
                }

                if (mesialPart == null || distalPart == null)
                {
                    isEstimateFromScanDataOrDefaultFallback = true;
                    if (EstimatedAxisMesialFromScanDataAvailable)
                        return EstimatedAxisMesialFromScanData.Value;
                    if (!returnDefaultAxisInsteadOfNaN)
                        return Vec3.NaN;
                    return GetDefaultMesialAxis();
                }

                // The axis points from the distal location to the mesial location. Example: mesial
                // (10,2,1) and distal (4,2,5) give (6,0,-4), then z is cleared to give (6,0,0),
                // and normalising gives (1,0,0).
                Vec3 axis = mesialPart.Location - distalPart.Location;
                if (!includeJawMovement)
                {
                    // The current jaw transform is undone unless jaw movement should be included.
                    // An invalid, zero or identity matrix is skipped, because it either cannot be
                    // inverted or changes nothing.
                    Matrix4 jawTransformation = CurrentJawTransformation;
                    if (!jawTransformation.isNaN_Or_Infinity && !jawTransformation.isZero && !jawTransformation.isIdentity)
                        axis = jawTransformation.Inverse().MultDirMatrix(axis);
                }
                // Clearing z keeps the estimate in the XY plane. If both locations differ only in
                // z, or both sides ended up as this tooth, the vector is zero and the loop moves
                // on to the next pass.
                axis.z = 0d;
                axis.Normalize();

                if (!axis.isNaN_Or_Infinity && !axis.isZeroVector)
                {
                    // An axis measured against an UnsegmentedJaw part is replaced by scan data
                    // when any exists. This tooth's own scan estimate is tried first, then the
                    // mesial neighbour's, then the distal neighbour's. The mesial neighbour's
                    // estimate is negated when that tooth is in a different quadrant. If none
                    // exists, the geometric axis is returned anyway with the flag false.
                    if (mesialPart.PartType == ToothPartType.UnsegmentedJaw || distalPart.PartType == ToothPartType.UnsegmentedJaw)
                    {
                        isEstimateFromScanDataOrDefaultFallback = true;
                        if (EstimatedAxisMesialFromScanDataAvailable)
                            return EstimatedAxisMesialFromScanData.Value;
                        if (mesialTooth.EstimatedAxisMesialFromScanDataAvailable)
                        {
                            if (mesialTooth.Quadrant != Quadrant)
                                return -mesialTooth.EstimatedAxisMesialFromScanData.Value;
                            return mesialTooth.EstimatedAxisMesialFromScanData.Value;
                        }
                        if (distalTooth.EstimatedAxisMesialFromScanDataAvailable)
                            return distalTooth.EstimatedAxisMesialFromScanData.Value;
                    }
                    isEstimateFromScanDataOrDefaultFallback = false;
                    return axis;
                }
            }

            // Both passes failed. Unlike the earlier fallbacks, this one ignores
            // returnDefaultAxisInsteadOfNaN and returns Vec3.Zero when no scan estimate exists.
            isEstimateFromScanDataOrDefaultFallback = true;
            if (EstimatedAxisMesialFromScanDataAvailable)
                return EstimatedAxisMesialFromScanData.Value;
            return Vec3.Zero;
        }

        public int Quadrant
        {
            get
            {
                return GetQuadrant(this.ToothNumber);
            }
        }
        public static int GetQuadrant(int queryNumber)
        {
            // The tens digit is the quadrant. For example, 36 gives 3, and tooth number 0 maps to
            // quadrant 0.
            return queryNumber == 0 ? 0 : queryNumber / 10;
        }

        public int PositionInQuadrant
        {
            get
            {
                return Tooth.GetPositionInQuadrant(this.ToothNumber);
            }
        }
        public static int GetPositionInQuadrant(int queryNumber)
        {
            // The units digit is the position. For example, 36 gives 6.
            return queryNumber % 10;
        }

        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                // Nothing happens, not even an event, when the value is unchanged.
                if(value != m_Selected)
                {
                    m_Selected = value;

                    bool anyTeethPartOfToothPartIsInvisible = false;
                    foreach (ToothPart tp in this.Parts)
                    {
                        // A part owned only by this tooth follows this tooth's flag. A shared part
                        // is marked selected only when every tooth sharing it is selected,
                        // otherwise it is deselected. This is why a bridge part stays unselected
                        // until all of its teeth are selected.
                        if (tp.Teeth.Count == 1 || tp.Teeth.All(t => t.Selected))
                        {
                            // This flag becomes true when any part that took this tooth's
                            // selection is visible. In spite of its name, it does not track
                            // invisible parts.
                            anyTeethPartOfToothPartIsInvisible |= tp.Visible;
                            tp.IsSelected = m_Selected;
                        }
                        else
                            tp.IsSelected = false;
                    }

                    // When the tooth is being selected and none of the parts handled above is
                    // visible, the highest-priority visible part whose teeth are all selected is
                    // marked selected as well.
                    if (m_Selected && !anyTeethPartOfToothPartIsInvisible)
                    {
                        ToothPart best = this.PartPrioritiesGetHighestPart(
                            this.Parts.Where(p => p.Visible && p.Teeth.All(t => t.Selected))
                            );
                        if (best != null)
                        {
                            best.IsSelected = true;
                        }
                    }

                    if (!m_Selected)
                    {
                        // Deselecting drops the remembered part info so that a stale sub-part
                        // selection does not come back later.
                        _SelectedToothPartInfo = null;
                    }

                    // Off the UI thread the event is posted asynchronously at Input priority, so
                    // handlers run after this setter returns. On the UI thread they run
                    // synchronously, before it returns.
                    if (!Dispatcher.CheckAccess()) // Is called from somewhere else?
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Input,
                           new System.Threading.SendOrPostCallback(delegate
                           {
                               if (OnSelectionChanged != null)
                                   OnSelectionChanged(this, EventArgs.Empty);
                           }), null);
                    }
                    else
                    {
                        if (OnSelectionChanged != null)
                            OnSelectionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public ObjectPartInfo SelectedToothPartInfo
        {
            get
            {
                if (this._SelectedToothPartInfo == null)
                    return null;

                // The stored info is checked again on every read. Null is returned if its viewer
                // object is not a ToothPart, has no Tooth, has been disposed, or no longer lists
                // this tooth among its teeth.
                ToothPart curPart = this._SelectedToothPartInfo.ViewerObject as ToothPart;
                if (curPart == null || curPart.Tooth == null || curPart.IsDisposedViewerObject || !curPart.Teeth.Contains(this))
                    return null;

                return this._SelectedToothPartInfo;
            }
            set
            {
                if (value == null)
                {
                    this._SelectedToothPartInfo = null;
                    return;
                }

                // The setter applies the same checks as the getter. A value that fails them is
                // stored as null, not rejected.
                ToothPart curPart = value.ViewerObject as ToothPart;
                if (curPart == null || curPart.Tooth == null || curPart.IsDisposedViewerObject || !curPart.Teeth.Contains(this))
                {
                    this._SelectedToothPartInfo = null;
                }
                else
                    this._SelectedToothPartInfo = value;
            }
        }



        public string ToothNumberForDisplay
        {
            get
            {
                // For a multidie the description is shown if it is non-empty, otherwise the
                // computed MultidiePosition. Other teeth go through the active notation only when
                // the number is valid, and any other number is shown as it is.
                if (IsMultidie)
                {
                    if (MultidieDescription == "")
                        return MultidiePosition.ToString();
                    else
                        return MultidieDescription;
                }

                // Tooth Numbering schema
                if (ValidToothNumber(ToothNumber))
                    return I18nProvider.GetToothNumberForDisplay(ToothNumber).ToString();
                else
                    return ToothNumber.ToString();
            }
        }
        public string ToothNumberAndNotationForDisplay
        {
            get
            {
                // The notation name from I18nProvider is appended in parentheses after the display
                // number.
                return this.ToothNumberForDisplay + " (" + I18nProvider.GetUsedDentalNotationAsString() + ")";
            }
        }

        public static string ConvertToothNumberForDisplay(int ToothNumber)
        {
            if (ValidToothNumber(ToothNumber))
                return I18nProvider.GetToothNumberForDisplay(ToothNumber).ToString();
            else
                return ToothNumber.ToString();
        }

        private int MultidiePosition
        {
            get
            {
                // Example: tooth number 41 gives 41-32 = 9, and tooth number 38 gives 39-38 = 1.
                if (ToothNumber > 40)
                    return ToothNumber - 32;
                else
                    return 39 - ToothNumber;
            }
        }
        public int ToothNumberOrMultidieID
        {
            get
            {
                // Multidie ids are offset by 100 so that they do not collide with plain tooth
                // numbers. For example, 41 becomes 9+100 = 109.
                if (IsMultidie)
                    return MultidiePosition + 100;
                else
                    return ToothNumber;
            }
        }

        public int ToothNumber
        {
            get
            {
                return m_ToothNumber;
            }
            set
            {
                // Every assignment, even of the same value, posts OnToothNumberChanged at
                // Background priority. Handlers therefore run later, after this setter returns.
                // With no Dispatcher the event is not raised at all.
                m_ToothNumber = value;

                if (this.Dispatcher != null)
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                       new System.Threading.SendOrPostCallback(delegate
                       {
                           if (OnToothNumberChanged != null)
                               OnToothNumberChanged(this, EventArgs.Empty);
                       }), null);
            }
        }

        /// <summary>
        /// abs distance (without negative values).
        /// t==null >> int.MaxValue (very high)
        /// t==this >> zero
        /// </summary>
        /// <param name="t"></param>
        /// <param name="signedDistance"></param>
        /// <returns></returns>
        public int ToothNumberDistanceToOtherToothNumber(Tooth tOther, bool signedDistance)
        {
            // A null tooth gives 10000, and the same instance gives 0 without its numbers being
            // compared.
            if (tOther == this)
                return 0;
            if (tOther == null)
                return 10000;
            return ToothNumberDistanceToOtherToothNumber(tOther.ToothNumber, signedDistance);
        }
        /// <summary>
        /// abs distance (without negative values).
        /// otherToothNumber==0 >> int.MaxValue (very high)
        /// otherToothNumber==this.ToothNumber >> zero
        /// </summary>
        /// <param name="otherToothNumber"></param>
        /// <param name="signedDistance"></param>
        /// <returns></returns>
        public int ToothNumberDistanceToOtherToothNumber(int otherToothNumber, bool signedDistance)
        {
            // The sign is this tooth minus the other, after both numbers are mapped through
            // TOOTH_NUMBER_TO_EXTENDED. Pass signedDistance false to get the magnitude.
            int d = this.TOOTH_NUMBER_TO_EXTENDED(this.ToothNumber) - this.TOOTH_NUMBER_TO_EXTENDED(otherToothNumber);
            if (!signedDistance)
                d = Math.Abs(d);
            return d;
        }


        public int ToothIntervalIndex
        {
            get
            {
                int toothIntervalIndex = -1;

                // The four quadrants are mapped onto one index per side. Quadrants 2 and 4 run
                // upward from 8 (21 gives 8, 28 gives 15). Quadrants 1 and 3 run downward to 0 (11
                // gives 7, 18 gives 0). Any other quadrant gives -1.
                if (Quadrant == 2 || Quadrant == 4)
                {
                    toothIntervalIndex = 7 + PositionInQuadrant;
                }
                else if (Quadrant == 1 || Quadrant == 3)
                {
                    toothIntervalIndex = 8 - PositionInQuadrant;
                }

                return toothIntervalIndex;
            }
        }

        public int ToothNumberInAntagonistJaw
        {
            get
            {
                // This throws ToothException for an invalid tooth number before any mapping is
                // attempted.
                if (!HasValidToothNumber)
                    throw new ToothException(this, "ToothNumberInOppositJaw on invalid Tooth Number");

                int opQuadrant;

                // Quadrants are paired 1 with 4 and 2 with 3, and the position is kept. For
                // example, 16 gives 46 and 24 gives 34. A quadrant outside 1 to 4 returns 0.
                switch (Quadrant)
                {
                    case 1:
                        opQuadrant = 4;
                        break;
                    case 2:
                        opQuadrant = 3;
                        break;
                    case 3:
                        opQuadrant = 2;
                        break;
                    case 4:
                        opQuadrant = 1;
                        break;
                    default:
                        return 0;
                }

                return opQuadrant * 10 + PositionInQuadrant;
            }
        }

        public double GetConstructionParam(ConstructionParam paramName, bool getOldStoredParam = false)
        {
            // On the first read of each parameter it is recorded as used. If the tooth holds its
            // own value at that moment, that value is saved once in m_ConstructionParamsDefaults,
            // and later reads or writes do not overwrite it.
            if (!m_UsedConstructionParams.Contains(paramName))
            {
                m_UsedConstructionParams.Add(paramName);
                if (m_ConstructionParams.ContainsKey(paramName))
                {
                    if (m_ConstructionParamsDefaults == null)
                        m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
                    if (!m_ConstructionParamsDefaults.ContainsKey(paramName))
                        m_ConstructionParamsDefaults[paramName] = m_ConstructionParams[paramName];
                }
            }

            if (m_ConstructionParams.ContainsKey(paramName))
            {
                // getOldStoredParam matters only when the tooth holds its own value. It then reads
                // the hidden stored value, falling back to the config default when there is none.
                if (getOldStoredParam)
                    return LoadOldStoredConstructionParamFromHiddenStorage(paramName) ?? Config.DefaultParameters[paramName];

                return m_ConstructionParams[paramName];
            }
            else
                return Config.DefaultParameters[paramName];
        }

        public int GetConstructionParamAsInteger(ConstructionParam paramName, int defaultIfNaNOrInf)
        {
            double v = GetConstructionParam(paramName);
            // NaN and both infinities go straight to the fallback, because Convert.ToInt32 would
            // throw on them.
            if (double.IsNaN(v) || double.IsNegativeInfinity(v) || double.IsPositiveInfinity(v))
            {
                return defaultIfNaNOrInf;
            }
            else
            {
                try
                {
                    // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                    // Values outside the int range throw OverflowException, which is caught below
                    // and turned into the fallback.
                    return Convert.ToInt32(v);
                }
                catch
                {
                    return defaultIfNaNOrInf;
                }
            }
        }
        public T GetConstructionParamAsEnum<T>(ConstructionParam paramName, T defaultIfNotInEnum)
            where T : struct, IConvertible
        {
            // The check happens at run time because the generic constraint cannot require an enum.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            // The enum default is converted to its integer so that a NaN or out-of-range value
            // maps back to that same default.
            int i = GetConstructionParamAsInteger(paramName, Convert.ToInt32(defaultIfNotInEnum));
            if (!Enum.IsDefined(typeof(T), i))
            {
                // An integer that is not a named member of T is logged as a session event and
                // replaced by the default instead of being cast.
                ErrorReporting.AddSessionEvent("WarningGetConstructionParamAsEnumNotDefined(ParamName=" + paramName.ToString() + ", Type=" + typeof(T).Name + ", NumberToParse=" + i.ToString() + ")");
                return defaultIfNotInEnum;
            }
            return (T)(object)i;
        }
        /// <summary>
        /// Get value or NULL if not defined to differentiate between "0" and undefined.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public double? GetConstructionParamOrNullIfNotDefined(ConstructionParam paramName)
        {
            // Unlike GetConstructionParam, this marks the parameter as used without saving its
            // first value. A later GetConstructionParam call will therefore find it already used
            // and skip that saving.
            if (!m_UsedConstructionParams.Contains(paramName))
                m_UsedConstructionParams.Add(paramName);
            if (m_ConstructionParams.ContainsKey(paramName))
            {
                return m_ConstructionParams[paramName];
            }
            else
                return Config.DefaultParameters.GetIfExists(paramName);        // in worst case we return null from here
        }

        public double GetConstructionParamStepSizeOrNaN(ConstructionParam paramName)
        {
            // A step size stored on the tooth overrides the config one. NaN means that neither
            // defines one.
            if (m_ConstructionParamStepSize.ContainsKey(paramName))
                return m_ConstructionParamStepSize[paramName];
            else
                return Config.DefaultParameters.GetStepSizeOrNaN(paramName);
        }
        public double GetConstructionParamMinimumOrNaN(ConstructionParam paramName)
        {
            // A per-tooth minimum wins over the config minimum. NaN means there is no minimum at
            // all.
            if (m_ConstructionParamMinima.ContainsKey(paramName))
                return m_ConstructionParamMinima[paramName];
            else
                return Config.DefaultParameters.GetMinimumOrNaN(paramName);
        }

        public double GetConstructionParamMinimum(ConstructionParam paramName)
        {
            // This is the strict form of the NaN-returning getter: a missing limit becomes a
            // ToothException.
            double v = GetConstructionParamMinimumOrNaN(paramName);
            if (double.IsNaN(v))
                throw new ToothException(this, "Default construction parameter minimum for " + paramName.ToString() + " is missing in config file.");
            return v;
        }
        public double GetConstructionParamMaximum(ConstructionParam paramName)
        {
            double v = GetConstructionParamMaximumOrNaN(paramName);
            if (double.IsNaN(v))
                throw new ToothException(this, "Default construction parameter maximum for " + paramName.ToString() + " is missing in config file.");
            return v;
        }

        public double GetConstructionParamMaximumOrNaN(ConstructionParam paramName)
        {
            if (m_ConstructionParamMaxima.ContainsKey(paramName))
                return m_ConstructionParamMaxima[paramName];
            else
                return Config.DefaultParameters.GetMaximumOrNaN(paramName);
        }
        public System.Collections.Generic.Dictionary<ConstructionParam, double> ConstructionParameters
        {
            get
            {
                // A copy is returned, so callers can change it without affecting the tooth, and
                // later changes to the tooth do not show up in it.
                return new Dictionary<ConstructionParam, double>(m_ConstructionParams);
            }
        }
        public void SetConstructionParamMaximum(ConstructionParam paramName, double? value)
        {
            // Passing null removes the per-tooth override so that the config maximum applies
            // again.
            lock (m_ConstructionParamMaxima)
            {
                if (value != null)
                    m_ConstructionParamMaxima[paramName] = value.Value;
                else
                {
                    if (m_ConstructionParamMaxima.ContainsKey(paramName))
                        m_ConstructionParamMaxima.Remove(paramName);
                }
            }
        }
        public void SetConstructionParamMinimum(ConstructionParam paramName, double? value)
        {
            // Passing null removes the per-tooth override so that the config minimum applies
            // again.
            lock (m_ConstructionParamMinima)
            {
                if (value != null)
                    m_ConstructionParamMinima[paramName] = value.Value;
                else
                {
                    if (m_ConstructionParamMinima.ContainsKey(paramName))
                        m_ConstructionParamMinima.Remove(paramName);
                }
            }
        }

        /// <summary>
        /// assumeThisAsCurrentValue can be set for securing changing "old" values of parameters in a newer jaw,
        /// tha may show error couloer in GUI.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="assumeThisAsCurrentValuesOptional"></param>
        /// <returns>
        /// -1=minimum changed (was higher in config or defined)
        /// 1=maximum changed (was lower in config or defined)
        /// 0=non changed
        /// </returns>
        public int SetConstructionParamMinimumAndMaximumToAllowValue(ConstructionParam paramName, double? assumeThisAsCurrentValue = null)
        {
            // The range is widened so that the value fits. Example: with min 0.5, max 2 and value
            // 0.3, the minimum becomes 0.3 and -1 is returned. With value 3, the maximum becomes 3
            // and +1 is returned. A NaN value changes nothing.
            double v = assumeThisAsCurrentValue != null ? assumeThisAsCurrentValue.Value : GetConstructionParam(paramName);
            if (double.IsNaN(v))
                return 0;

            double min = this.GetConstructionParamMinimumOrNaN(paramName);

            int retCurrentOrMinOrMaxChanged = 0;
            // A NaN limit means there is no limit, so it is never tightened or widened here.
            if (!double.IsNaN(min) && min > v)
            {
                SetConstructionParamMinimum(paramName, v);
                retCurrentOrMinOrMaxChanged = -1;
            }
            double max = this.GetConstructionParamMaximumOrNaN(paramName);
            if (!double.IsNaN(max) && max < v)
            {
                SetConstructionParamMaximum(paramName, v);
                retCurrentOrMinOrMaxChanged = +1;
            }
            return retCurrentOrMinOrMaxChanged;
        }
        public void SetConstructionParamStepSize(ConstructionParam paramName, double? value)
        {
            // Passing null removes the per-tooth step size so that the config value applies again.
            lock (m_ConstructionParamStepSize)
            {
                if (value != null)
                    m_ConstructionParamStepSize[paramName] = value.Value;
                else
                {
                    if (m_ConstructionParamStepSize.ContainsKey(paramName))
                        m_ConstructionParamStepSize.Remove(paramName);
                }
            }
        }

        /// <summary>
        /// GUI changes may cause problem by doing optimizations due to parameter default settings as GUI calls may
        /// better be changed, but by switching dimensions in config file does not cause bugs.
        /// However, if you use GUI to change a parameter careful >> off by one
        /// Also note, GUI parameter settings may not be identically with Parameters.Add settings from code.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        public void SetConstructionParam(ConstructionParam paramName, double? value)
        {
            lock (m_ConstructionParams)
            {
                // This debug check reports a parameter whose backup count is missing or not
                // positive. It reports through ErrorReporting when Viewer.CustomerID is non-zero,
                // otherwise through a failed Trace.Assert.
                if (Config.ApplicationSettings.DebugConstructionParamBackups)
                {
                    if (_debug_constructionParamsInAnyBackupCount == null)
                        _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, int>();
                    lock (_debug_constructionParamsInAnyBackupCount)
                        if (!_debug_constructionParamsInAnyBackupCount.ContainsKey(paramName) || _debug_constructionParamsInAnyBackupCount[paramName] <= 0)
                        {
                            if (Viewer.CustomerID != 0)
                            {
                                ErrorReporting.HandleException(new Exception("ConstructionParam " + paramName.ToString() + " is in no backup."));
                            }
                            else
                                Trace.Assert(false, "ConstructionParam " + paramName.ToString() + " is in no backup.");

                            // Setting the count to int.MaxValue stops the same parameter from
                            // being reported again on later sets.
                            _debug_constructionParamsInAnyBackupCount[paramName] = int.MaxValue;      // possibly set in a backup somewhere
                        }
                }

                // A null value removes the tooth's own entry, so later reads fall back to the
                // config default. It does not store NaN.
                if (value != null)
                {
                    double v = value.Value;
                    m_ConstructionParams[paramName] = v;
                }
                else
                {
                    if (m_ConstructionParams.ContainsKey(paramName))
                        m_ConstructionParams.Remove(paramName);
                }
            }
        }
        public void SetConstructionParamAsInteger(ConstructionParam paramName, int intValue)
        {
            // The int is widened to a double, so any int value is stored exactly.
            SetConstructionParam(paramName, intValue);
        }
        public void SetConstructionParamAsEnum<T>(ConstructionParam paramName, T TValue)
            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            // The enum is stored as its integer value. GetConstructionParamAsEnum reads it back by
            // the same route.
            SetConstructionParamAsInteger(paramName, Convert.ToInt32(TValue));
        }


        public void CopyConstructionParam(ConstructionParam cpToCopy, Tooth fromTooth, bool alsoMinimumAndMaximumAndStepSize = true)
        {
            // The null check is needed because the general overload would silently treat a null
            // source as this tooth.
            if (fromTooth == null)
                throw new ArgumentException("fromTooth==null");

            CopyConstructionParam(cpToCopy, cpToCopy, alsoMinimumAndMaximumAndStepSize, fromTooth);
        }

        /// <summary>
        /// careful >> cpFrom values or customized for this.Restoration will not be set for SuprstructureFabric but for custom
        /// use this.GetSuperstructureFabricOrCreateFromRestorationForCustomUserSettings(false).SetConstructionParam(cpFrom, v, a,b,c)
        /// </summary>
        /// <param name="cpTo"></param>
        /// <param name="cpFrom"></param>
        /// <param name="alsoMinimumAndMaximumAndStepSize"></param>
        /// <param name="fromToothOrThisTooth">null>this</param>
        public void CopyConstructionParam(ConstructionParam cpTo, ConstructionParam cpFrom, bool alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            if (fromToothOrThisTooth == null)
                fromToothOrThisTooth = this;
            // The value is read through GetConstructionParam, so the target receives an explicit
            // value even when the source only has the config default. The read also marks cpFrom
            // as used on the source tooth.
            SetConstructionParam(cpTo, fromToothOrThisTooth.GetConstructionParam(cpFrom));
            if (alsoMinimumAndMaximumAndStepSize)
            {
                {
                    // Limits and step size are copied only when the source has one. A NaN on the
                    // source leaves any existing override on the target in place.
                    double v = fromToothOrThisTooth.GetConstructionParamMinimumOrNaN(cpFrom);
                    if (!double.IsNaN(v))
                        this.SetConstructionParamMinimum(cpTo, v);
                }
                {
                    double v = fromToothOrThisTooth.GetConstructionParamMaximumOrNaN(cpFrom);
                    if (!double.IsNaN(v))
                        this.SetConstructionParamMaximum(cpTo, v);
                }
                {
                    double v = fromToothOrThisTooth.GetConstructionParamStepSizeOrNaN(cpFrom);
                    if (!double.IsNaN(v))
                        this.SetConstructionParamStepSize(cpTo, v);
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="cpTo"></param>
        /// <param name="cpFrom"></param>
        /// <param name="alsoMinimumAndMaximumAndStepSize"></param>
        /// <param name="fromToothOrNull"></param>
        /// <returns>
        /// return value can be used for a call of the copy function:
        /// If Target.CopyConstructionParamIFNaN >> then Source.CopyConstructionParam
        /// </returns>
        public bool CopyConstructionParamIfNaN(ConstructionParam cpTo, ConstructionParam cpFrom, bool alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            // The check is made on the effective value, config default included. The method
            // returns true only when it copied something.
            if (!double.IsNaN(GetConstructionParam(cpTo)))
                return false;

            CopyConstructionParam(cpTo, cpFrom, alsoMinimumAndMaximumAndStepSize, fromToothOrThisTooth);
            return true;
        }

        public bool CopyConstructionParamIfNaNOrNotSet(ConstructionParam cpTo, ConstructionParam cpFrom, bool alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            // A parameter that has neither a tooth value nor a config value counts as NaN here, so
            // it is copied as well.
            if (!double.IsNaN(GetConstructionParamOrNullIfNotDefined(cpTo) ?? double.NaN))
                return false;

            CopyConstructionParam(cpTo, cpFrom, alsoMinimumAndMaximumAndStepSize, fromToothOrThisTooth);
            return true;
        }

        public void Debug_UpdateConstructionParamBackupCount(ConstructionParam param, bool addOrRemove)
        {
            if (_debug_constructionParamsInAnyBackupCount == null)
                _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, int>();
            lock (_debug_constructionParamsInAnyBackupCount)
            {
                // The count starts at zero and is never decremented below zero.
                // SetConstructionParam reports a parameter whose count is still zero or missing.
                if (!_debug_constructionParamsInAnyBackupCount.ContainsKey(param))
                    _debug_constructionParamsInAnyBackupCount[param] = 0;
                if (addOrRemove)
                    _debug_constructionParamsInAnyBackupCount[param]++;
                else if (_debug_constructionParamsInAnyBackupCount[param] > 0)
                    _debug_constructionParamsInAnyBackupCount[param]--;
            }
        }


        public System.Collections.Generic.List<ToothPartType> ToothPartTypes // >> ToothParts for backward compatibility reason
        {
            get
            {
                List<ToothPartType> types = new List<ToothPartType>();
                // One entry is added per part, in list order, so a type held by two parts appears
                // twice.
                foreach (ToothPart tp in m_Parts)
                {
                    types.Add(tp.PartType);
                }

                return types;
            }
        }

        public System.Collections.Generic.List<ToothPart> Parts
        {
            get
            {
                // A snapshot is taken under the lock, so callers may iterate it while other
                // threads add or remove parts.
                lock (m_Parts)
                    return m_Parts == null ? new List<ToothPart>() : new List<ToothPart>(m_Parts);
            }
        }

        public System.Collections.Generic.List<ToothPart> PartsSingleTooth
        {
            get
            {
                // Keeps only the parts that belong to this tooth alone, not to a bridge or other
                // group of teeth.
                return Parts.Where(tp => tp.Teeth.Count == 1).ToList();
            }
        }

        public System.Collections.Generic.List<ToothPart> PartsSharedWith(Tooth t)
        {
            List<ToothPart> lpp = new List<ToothPart>();
            // A null tooth gives an empty list rather than an exception.
            if (t == null)
                return lpp;

            foreach (ToothPart tp in Parts)
            {
                if (t.IsPart(tp))
                    lpp.Add(tp);
            }
            return lpp;
        }
        public System.Collections.Generic.List<ToothPart> PartsSharedWith(List<Tooth> allTheseTeeth)
        {
            List<ToothPart> lpp = new List<ToothPart>();
            // Returns the parts of this tooth that every listed tooth also owns. A null or empty
            // list gives an empty result, not all parts.
            if (allTheseTeeth == null || allTheseTeeth.Count == 0)
                return lpp;

            foreach (ToothPart tp in Parts)
            {
                if (allTheseTeeth.All(t => t.IsPart(tp)))
                    lpp.Add(tp);
            }
            return lpp;
        }

        /// <summary>
        /// If list contains multiple items of same type than if this part is in multiple items, it is multiple added to result. Length is sum of all group items count
        /// Array length is always list count
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public List<ToothPart> GetPartsOfTypes(ToothPartTypeCollection col)
        {
            // Delegates to the same routine as GetPartsOfTypesOrdered.
            return GetAllPartsByTypeOrderedByTypeList(col);
        }
        /// <summary>
        /// Caller should better reimplement to avoid multiple calls for identical list of types
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public int GetPartsOfTypesCount(ToothPartTypeCollection col)
        {
            // An empty type collection returns 0 without building any list.
            if (col.Count == 0)
                return 0;
            return GetPartsOfTypesAnyOrder(col).Count;
        }
        public List<ToothPart> GetPartsOfTypesOrdered(ToothPartTypeCollection col)
        {
            return GetAllPartsByTypeOrderedByTypeList(col);
        }
   
        public List<ToothPart> GetPartsOfTypesAnyOrder(ToothPartTypeCollection col)
        {
            return GetAllPartsByTypeUnorderd(col);
        }

        private bool IsToothPartOfMultipleBridges
        {
            get
            {
                List<Tooth> lt = new List<Tooth>();
                lt.Add(this);
                // FindBridges is asked about this tooth alone. The property is true when any
                // returned list holds more than one entry.
                List<ToothList> lToothLists = ToothSorter.FindBridges(lt, false);

                foreach (var l in lToothLists)
                {
                    if (l.Count > 1)
                        return true;
                }
                return false;
            }
        }


        public bool IsPart(ToothPart part)
        {
            if (part == null)
                return false;

            // This takes the same lock as AddPart and RemovePart, so the answer reflects a
            // consistent list.
            lock (m_Parts)
            {
                return m_Parts.Contains(part);
            }
        }

        public void AddPart(ToothPart part)
        {
            if (part == null)
                throw new ToothException(this, "Tooth.AddPart(null)");
            lock (m_Parts)
            {
                // Adding the same part twice throws instead of being ignored.
                // AddPartToTeethIfNotAddedYet is the tolerant variant.
                if (m_Parts.Contains(part))
                    throw new ToothException(this, "Tooth.AddPart was called on existing ToothPart!");
                m_Parts.Add(part);
            }
            // These steps run outside the lock. The part is flagged as shown, takes over the
            // tooth's current selection and gets the tooth added to it, in that order.
            part.IsAddedToViewer = true;
            part.IsSelected = Selected;
            part.AddTooth(this); // make visible in Viewer

            // A deferred axis refresh is queued only when axes are shown, an auto-hide setting is
            // active, updates are not being suppressed by the counter, and the part is not a
            // marker.
            if (AxisVisualization != AxisVisualizationType.No)
            {
                if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility || Config.ApplicationSettings.ShowAxisAutoRemoveToothNumberByToothPartVisibility)
                {
                    if (this._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent <= 0)
                    {
                        if (!ToothPartTypeCollection.Marker.Contains(part.PartType))
                            this.UpdateAxisVisualizationDeferred(DispatcherPriority.Input);
                    }
                }
            }
            // Listeners are notified last, after the part and the axis update have been set up.
            RaiseOnChanged(part, true, ToothChangedReason.PartAdded);
        }

        /// <summary>
        /// Tooth list must be sorted!
        /// If some teeth are added then List<Tooth>.Count > 0.
        /// Returns null if tp==null.
        /// returns added teeth (maybe 0 teeth or all teeth if they don't contain it yet)
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="teeth"></param>
        /// <returns></returns>
        public static List<Tooth> AddPartToTeethIfNotAddedYet(ToothPart tp, IEnumerable<Tooth> teeth)
        {
            List<Tooth> retTeethAdded = new List<Tooth>();

            // A null part returns null, which callers can tell apart from an empty list meaning
            // nothing was added.
            if (tp == null)
                return null;

            if (teeth == null)
                return retTeethAdded;

            foreach (Tooth t in teeth)
            {
                // Teeth that already own the part are skipped. Each remaining tooth goes through
                // AddPart, with its events and axis updates.
                if (!t.IsPart(tp))
                {
                    retTeethAdded.Add(t);
                    t.AddPart(tp);
                }
            }

            return retTeethAdded;
        }

        public bool TryEnterCriticalSectionOnParts(int millisecondsTimeout = int.MaxValue)
        {
            // This is the monitor used by Parts, IsPart, AddPart and RemovePart. Holding it blocks
            // those members on other threads but not on the owning thread, because monitors are
            // re-entrant. ExitCriticalSectionOnParts may only be called after this returned true.
            return Monitor.TryEnter(m_Parts, millisecondsTimeout);
        }
        public void ExitCriticalSectionOnParts()
        {
            // Monitor.Exit throws SynchronizationLockException when the calling thread does not
            // hold the lock.
            Monitor.Exit(m_Parts);
        }

        public bool RemovePart(ToothPart part)
        {
            if (part == null)
                return false;

            // An empty list returns false. Past this check the method returns true even if the
            // part was not in the list.
            if (this.m_Parts == null || this.m_Parts.Count == 0)
                return false;

            lock (m_Parts)
            {
                if(m_Parts.Remove(part) == true)
                {
                    if (Config.ApplicationSettings.UseDebugHelper_PartsRemovedLately)
                    {
                        if (m_DebugHelper_PartsRemovedLately == null)
                            m_DebugHelper_PartsRemovedLately = new List<WeakReference>();
                        // The removed part is tracked only through a weak reference that also
                        // follows resurrection, so this debug list does not keep it alive.
                        m_DebugHelper_PartsRemovedLately.Add(new WeakReference(part, true));
                    }
                }
            }

            // tooth part kann danach disposed werden, ohne dass tooth was projektieren kann,
            // Tooth.PartChanged >> gebunden an part.OnViewerObjectChanged wird resubscribed
            // in ToothPart.ContinueToothRemoval
            if (part.RemoveTooth(this) == true)
            {
                // Only when RemoveTooth reports true is the part marked as no longer shown, and it
                // is disposed if it is flagged for that.
                part.IsAddedToViewer = false;
                if (part.DisposeToothPartAfterRemoveFromJaw)
                    part.Dispose();
            }


            if (AxisVisualization != AxisVisualizationType.No)
            {
                if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility ||
                    Config.ApplicationSettings.ShowAxisAutoRemoveToothNumberByToothPartVisibility)
                {
                    // The visibility handler is detached only when auto-hide is on, and this
                    // happens even if the part was not in this tooth's list.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility)
                        part.OnVisibilityChanged -= TriggerAxisVisualizationFromVisibility;
                    if (this._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent <= 0)
                    {
                        if (!ToothPartTypeCollection.Marker.Contains(part.PartType))
                            this.UpdateAxisVisualizationDeferred(DispatcherPriority.Input);
                    }
                }
            }
            // PartRemoved is raised after disposal, so handlers may receive a part that has
            // already been disposed.
            RaiseOnChanged(part, false, ToothChangedReason.PartRemoved);
            return true;
        }
    }
}
