/*
 * Holds the part of Tooth that works out a mesial direction, does the arithmetic on two-digit
 * tooth numbers, tracks selection, and keeps the per-tooth construction parameters. Tooth numbers
 * put the quadrant in the tens digit and the position in the units digit; quadrant, position,
 * interval index and antagonist are all derived from those two digits. Construction parameters
 * live in per-tooth dictionaries for values, minima, maxima and step sizes. Each lookup falls back
 * to Config.DefaultParameters when this tooth has no entry. The Get methods record every accessed
 * parameter in m_UsedConstructionParams, and on first access they freeze any stored value into
 * m_ConstructionParamsDefaults; the Peek methods skip both steps. SetConstructionParam can check a
 * debug backup count that Debug_UpdateConstructionParamBackupCount must raise beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalBaseDotNet;
using System.Windows.Threading;
using DentalConfig.Utils;
using EvreNor.ImplantLibraryUtility;
using System.Diagnostics;

namespace EvreNor
{
    public partial class Tooth
    {
        #region property-style member functions

        /// <summary>
        /// Prefers the StockAbutment config of ImplantConfigSetup and falls back to its
        /// AbutmentInterface config. Without a setup it uses ImplantConfig. The result is null when
        /// none of these yields a config.
        /// </summary>
        private ImplantConfig GetAbutmentConfig()
        {
            ImplantConfig res = null;
            if (ImplantConfigSetup != null)
            {
                res = ImplantConfigSetup.GetConfig(ToothPartType.StockAbutment);
                if (res == null)
                    res = ImplantConfigSetup.GetConfig(ToothPartType.AbutmentInterface);
            }
            else if (ImplantConfig != null)
                res = ImplantConfig;

            return res;
        }

        /// <summary>
        /// Looks up the StockAbutment part through the indexer first and the AbutmentInterface part
        /// second, so a tooth with both gets the stock abutment. Returns null when the tooth has
        /// neither.
        /// </summary>
        private ToothPart GetAbutmentPrepPart()
        {
            ToothPart tp = this[ToothPartType.StockAbutment];
            if (tp== null)
                tp = this[ToothPartType.AbutmentInterface];
            return tp;
        }   

        #region axis estimation mesial

        /// <summary>
        /// Return a estimate for the default mesial direction.
        /// This is the y axis.
        /// </summary>
        /// <returns></returns>
        private Vec3 GetDefaultMesialAxis()
        {
            // Used as the last fallback by AxisMesialEstimate, when no neighbor part and no
            // scan-data estimate exist and the caller did not ask for NaN.
            return new Vec3(0, 1, 0);
        }

        /// <summary>
        /// The out flag is false only when the axis comes from NeighborCache or from the located
        /// neighbor parts. It is true for scan-data, default, NaN or zero results. Up to two stages
        /// are tried, each with a wider ReconstructionTypeCollection passed to the neighbor search.
        /// A stage yields a result as soon as it produces a finite, non-zero axis in the xy plane.
        /// </summary>
        private Vec3 AxisMesialEstimate(out bool isEstimateFromScanDataOrDefaultFallback, bool returnDefaultAxisInsteadOfNaN = true, bool includeJawMovement = false)
        {
            // The lock object is built from the first non-null scene among the parts and is held
            // only while NeighborCache is read. A cached axis is returned as is, with no
            // jaw-transform or z handling.
            using (new Viewer.LockMapIDToViewerObject(Parts.Select(tp => tp.Scene).Where(s => s != null).FirstOrDefault()))
            {
                if (NeighborCache != null)
                {
                    isEstimateFromScanDataOrDefaultFallback = false;
                    return NeighborCache.AxisMesialEstimate;
                }
            }


            for (int stage = 0; stage <= 1; ++stage)
            {
                // Stage 0 passes only MissingTooth and WaxupPontic to the neighbor search. Stage 1
                // also adds the healthy or previously reconstructed types, which changes which
                // teeth GetNextInMesialDir and GetNextInDistalDir return.
                bool searchFitGapMissingTeeth = stage != 0;

                ReconstructionTypeCollection rtc = new ReconstructionTypeCollection(new ReconstructionType[] { ReconstructionType.MissingTooth, ReconstructionType.WaxupPontic });
                if (searchFitGapMissingTeeth)
                    rtc.AddRange(ReconstructionTypeCollection.HealthyToothOrPreviouslyReconstructedTooth);

                Tooth tMesial = GetNextInMesialDir(rtc);
                Tooth tDistal = GetNextInDistalDir(rtc);

                ToothPart tpMesial = null, tpDistal = null;
                if (tMesial != null)
                {
                    // Prefers the highest-level part that belongs to a single tooth and falls back
                    // to the highest-level part of any kind. The same rule is applied to this
                    // tooth further down.
                    tpMesial = tMesial.PartOfHighestLevelSingleTooth(true);
                    if (tpMesial == null)
                        tpMesial = tMesial.PartOfHighestLevel;
                }
                if (tDistal != null)
                {
                    tpDistal = tDistal.PartOfHighestLevelSingleTooth(true);
                    if (tpDistal == null)
                        tpDistal = tDistal.PartOfHighestLevel;
                }

                // When neither side has a neighbor with a usable part, the method returns here
                // already in stage 0, so stage 1 is never tried in that case.
                if ((tMesial == null || tpMesial == null) && (tDistal == null || tpDistal == null))
                {
                    isEstimateFromScanDataOrDefaultFallback = true;
                    if (EstimatedAxisMesialFromScanDataAvailable)
                        return EstimatedAxisMesialFromScanData.Value;
                    else if (returnDefaultAxisInsteadOfNaN)
                        return GetDefaultMesialAxis();
                    else
                        return Vec3.NaN;
                }


                // A missing side is replaced by this tooth itself, so the axis is measured between
                // this tooth and the one neighbor that was found.
                if (tMesial == null || tpMesial == null)
                {
                    tMesial = this;
                    tpMesial = PartOfHighestLevelSingleTooth(true);
                    if (tpMesial == null)
                        tpMesial = PartOfHighestLevel;
                }
                if (tDistal == null || tpDistal == null)
                {
                    tDistal = this;
                    tpDistal = PartOfHighestLevelSingleTooth(true);
                    if (tpDistal == null)
                        tpDistal = PartOfHighestLevel;
                }

                // Runs only when both sides are distinct other teeth. If neither part is a
                // reconstruction and exactly one spans a single tooth, the side whose part spans
                // several teeth is replaced by this tooth. If exactly one part is a
                // reconstruction, the other side is replaced by this tooth, which keeps the
                // reconstructed side.
                if (tMesial != tDistal && tMesial != this && tDistal != this)
                {
                    bool reconstructionMesial = ToothPartTypeCollection.Reconstructions.Contains(tpMesial.PartType);
                    bool reconstructionDistal = ToothPartTypeCollection.Reconstructions.Contains(tpDistal.PartType);
                    if (!reconstructionMesial && !reconstructionDistal)
                    {
                        bool singleToothMesial = tpMesial.Teeth.Count == 1, singleToothDistal = tpDistal.Teeth.Count == 1;
                        if (singleToothMesial && !singleToothDistal)
                        {
                            tDistal = this;
                            tpDistal = PartOfHighestLevelSingleTooth(true);
                            if (tpDistal == null)
                                tpDistal = PartOfHighestLevel;
                        }
                        else if (!singleToothMesial && singleToothDistal)
                        {
                            tMesial = this;
                            tpMesial = PartOfHighestLevelSingleTooth(true);
                            if (tpMesial == null)
                                tpMesial = PartOfHighestLevel;
                        }
                    }

                    if (reconstructionMesial && !reconstructionDistal)
                    {
                        tDistal = this;
                        tpDistal = PartOfHighestLevelSingleTooth(true);
                        if (tpDistal == null)
                            tpDistal = PartOfHighestLevel;
                    }
                    else if (!reconstructionMesial && reconstructionDistal)
                    {
                        tMesial = this;
                        tpMesial = PartOfHighestLevelSingleTooth(true);
                        if (tpMesial == null)
                            tpMesial = PartOfHighestLevel;
                    }
                }


                // This tooth may also lack any part, so after the substitutions either side can
                // still be null.
                if (tpMesial == null || tpDistal == null)
                {
                    isEstimateFromScanDataOrDefaultFallback = true;
                    if (EstimatedAxisMesialFromScanDataAvailable)
                        return EstimatedAxisMesialFromScanData.Value;
                    else if (returnDefaultAxisInsteadOfNaN)
                        return GetDefaultMesialAxis();
                    else
                        return Vec3.NaN;
                }


                // Points from the distal part towards the mesial part. Example: mesial location
                // (10,2,1) and distal (4,2,0) give (6,0,1); dropping z and normalizing then gives
                // (1,0,0).
                Vec3 axisMesial = tpMesial.Location - tpDistal.Location;


                // Unless the caller wants jaw movement included, the current jaw transform is
                // undone with its inverse applied as a direction, so translation has no effect.
                // NaN or infinite, zero and identity matrices are skipped: a zero matrix has no
                // inverse, and the identity changes nothing.
                if (!includeJawMovement)
                {
                    Matrix4 curTransform = CurrentJawTransformation;
                    if (!curTransform.isNaN_Or_Infinity && !curTransform.isZero && !curTransform.isIdentity)
                        axisMesial = curTransform.Inverse().MultDirMatrix(axisMesial);
                }

                // The axis is flattened into the xy plane. When both locations share x and y, for
                // example when this tooth stands in for both sides, the vector has zero length.
                // The check below then rejects it, and the loop goes on to the next stage.
                axisMesial.z = 0;
                axisMesial.Normalize();
                if (!axisMesial.isNaN_Or_Infinity && !axisMesial.isZeroVector)
                {
                    // A located axis that involves an unsegmented jaw part is replaced by a
                    // scan-data estimate when one exists. Candidates are tried in order: this
                    // tooth's estimate, then the mesial tooth's (negated when it lies in another
                    // quadrant), then the distal tooth's. If none exists, the computed axis is
                    // returned and the flag is reset to false.
                    if (tpMesial.PartType == ToothPartType.UnsegmentedJaw || tpDistal.PartType == ToothPartType.UnsegmentedJaw)
                    {
                        isEstimateFromScanDataOrDefaultFallback = true;
                        if (EstimatedAxisMesialFromScanDataAvailable)
                            return EstimatedAxisMesialFromScanData.Value;
                        else if (tMesial.EstimatedAxisMesialFromScanDataAvailable)
                            return tMesial.Quadrant != Quadrant ? - tMesial.EstimatedAxisMesialFromScanData.Value : tMesial.EstimatedAxisMesialFromScanData.Value;
                        else if (tDistal.EstimatedAxisMesialFromScanDataAvailable)
                            return tDistal.EstimatedAxisMesialFromScanData.Value;

                    }
                    isEstimateFromScanDataOrDefaultFallback = false;
                    return axisMesial;
                }
            }

            // Reached when both stages gave only zero-length or invalid vectors. Unlike the
            // earlier fallbacks, returnDefaultAxisInsteadOfNaN is not consulted here, and
            // Vec3.Zero is returned instead.
            isEstimateFromScanDataOrDefaultFallback = true;
            if (EstimatedAxisMesialFromScanDataAvailable)
                return EstimatedAxisMesialFromScanData.Value;
            else
                return Vec3.Zero;
        }


        #endregion
        public Int32 Quadrant { get { return GetQuadrant(ToothNumber); } }
        /// <summary>
        /// The tens digit of the number. Example: 36 gives 3.
        /// </summary>
        public static Int32 GetQuadrant(Int32 queryNumber)
        {
            if (queryNumber == 0)
                return 0;
            return queryNumber / 10;
        }
        public Int32 PositionInQuadrant { get { return GetPositionInQuadrant(ToothNumber); } }
        /// <summary>
        /// The units digit of the number. Example: 36 gives 6.
        /// </summary>
        public static Int32 GetPositionInQuadrant(Int32 queryNumber)
        {
            return queryNumber % 10;
        }
        /// <summary>
        /// The quadrant times ten plus one. Example: 36 gives 31.
        /// </summary>
        public static Int32 GetFirstNumberInQuadrant(Int32 toothNumber)
        {
            return GetQuadrant(toothNumber) * 10 + 1;
        }
        /// <summary>
        /// The setter acts only when the value changes, and it stores m_Selected before the loop so
        /// that this tooth already counts as selected in the All check. A part owned by this tooth
        /// alone, or shared only with selected teeth, takes the new state. A part shared with an
        /// unselected tooth is cleared.
        /// </summary>
        public Boolean Selected
        {
            get
            {

                return m_Selected;
            }
            set
            {
                if (value != m_Selected)
                {
                    m_Selected = value;
                    bool partsVisible = false;
                    foreach (ToothPart tp in Parts)
                    {
                        if (tp.Teeth.Count == 1 || tp.Teeth.All(t => t.Selected))
                        {
                            partsVisible |= tp.Visible;
                            tp.IsSelected = m_Selected;
                        }
                        else
                            tp.IsSelected = false;
                    }
                    // When selecting left none of the updated parts visible, the highest-priority
                    // visible part whose teeth are all selected is selected instead, so a selected
                    // tooth shows a selected visible part where one exists.
                    if (m_Selected && !partsVisible)
                    {
                        ToothPart tp = PartPrioritiesGetHighestPart(Parts.Where(p => p.Visible && p.Teeth.All(t => t.Selected)));
                        if (tp != null)
                            tp.IsSelected = true;
                    }

                    // Deselecting drops the selected part info as well.
                    if (!m_Selected)
                        _SelectedToothPartInfo = null;

                    
                    // Off the dispatcher thread the event is queued asynchronously at Input
                    // priority. On the dispatcher thread it is raised synchronously before the
                    // setter returns.
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object arg)
                        {
                            if (OnSelectionChanged != null) OnSelectionChanged(this, EventArgs.Empty);
                        }), null);

                    }
                    else
                    {
                        if (OnSelectionChanged != null) OnSelectionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Both accessors accept only a live ToothPart that is attached to a tooth and includes
        /// this tooth among its teeth. The getter returns null for a stale value but leaves the
        /// field as it is, while the setter stores null instead of an invalid value.
        /// </summary>
        public ObjectPartInfo SelectedToothPartInfo
        {
            get
            {
                if (_SelectedToothPartInfo == null)
                    return null;
                ToothPart tpViewer = _SelectedToothPartInfo.ViewerObject as ToothPart;
                if (tpViewer == null || tpViewer.Tooth == null || tpViewer.IsDisposedViewerObject || !tpViewer.Teeth.Contains(this))
                    return null; //If this viewer object has been destroyed, then the tooth part cannot be selected anymore.

                return _SelectedToothPartInfo;
            }
            set
            {
                if (value == null)
                {
                    _SelectedToothPartInfo = null;
                    return;
                }
                ToothPart tpViewer = value.ViewerObject as ToothPart;
                if (tpViewer == null || tpViewer.Tooth == null || tpViewer.IsDisposedViewerObject || !tpViewer.Teeth.Contains(this))
                {
                    _SelectedToothPartInfo = null;
                    return;
                }

                _SelectedToothPartInfo = value;
            }
        }
        public string ToothNumberForDisplay
        {
            get
            {
                // A multidie shows its description, or its computed position when the description
                // is empty. A valid number goes through the notation conversion of I18nProvider.
                // Any other number is shown raw.
                if (IsMultidie)
                {
                    if (MultidieDescription == "")
                        return this.MultidiePosition.ToString();
                    else
                        return MultidieDescription;
                }
                else if (ValidToothNumber(this.ToothNumber))
                    return I18nProvider.GetToothNumberForDisplay(this.ToothNumber).ToString();
                else
                    return this.ToothNumber.ToString();
            }
        }

        public string ToothNumberAndNotationForDisplay
        {
            get
            {
                // Appends the name of the notation currently in use in parentheses after the
                // displayed number.
                return ToothNumberForDisplay + " (" + I18nProvider.GetUsedDentalNotationAsString() + ")";
            }
        }

        public static string ConvertToothNumberForDisplay(int ToothNumber)
        {
            // Static form of the non-multidie branch of ToothNumberForDisplay, for a number that
            // has no Tooth instance.
            if (ValidToothNumber(ToothNumber))
                return I18nProvider.GetToothNumberForDisplay(ToothNumber).ToString();
            else
                return ToothNumber.ToString();
        }
        private int MultidiePosition
        {
            get
            {
                // Numbers above 40 map to number minus 32, and all others to 39 minus number.
                // Examples: 41 gives 9, 38 gives 1, and 30 also gives 9.
                if (this.ToothNumber > 40)
                    return  this.ToothNumber - 32;
                else
                    return 39 - this.ToothNumber;
            }
        }

        /// <summary>
        /// Returns ToothNumber except the tooth is a multidie then the position. Note, that the returned numbers will collide and return sometimes the same value.
        /// </summary>
        public int ToothNumberOrMultidieID
        {
            get
            {
                // The multidie position is offset by 100. Example: tooth number 41 gives position
                // 9 and ID 109.
                if (IsMultidie)
                    return MultidiePosition + 100;
                else
                    return ToothNumber;
            }
        }
        public int ToothNumber
        {
            // The value is stored at once, but the change event is always queued asynchronously at
            // Render priority when a dispatcher exists. It is queued even on the dispatcher thread
            // and even if the number did not change, so handlers run after the setter returns.
            set
            {
                m_ToothNumber = value;
                if (Dispatcher != null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Threading.SendOrPostCallback(delegate (object arg)
                    {
                        if (OnToothNumberChanged != null) OnToothNumberChanged(this, EventArgs.Empty);
                    }), null);
                }
            }
            get
            {
                return m_ToothNumber;
            }
        }

        public Int32 ToothNumberDistanceToOtherToothNumber(Tooth tOther, bool signedDistance)
        {
            // The same tooth gives 0 and a null tooth gives 10000, a value chosen to sort behind
            // any real distance. All other cases compare the numbers.
            if (tOther==this)
                return 0;
            else if (tOther == null)
                return 10000;
            else
                return ToothNumberDistanceToOtherToothNumber(tOther.ToothNumber, signedDistance);
        }

        /// <summary>
        /// Computes the distance in tooth numbers to another tooth number.
        /// Example: #36 with #26 have distance 10
        /// </summary>
        /// <param name="otherToothNumber">Other tooth number</param>
        /// <returns>Distance as an integer</returns>
        public Int32 ToothNumberDistanceToOtherToothNumber(Int32 otherToothNumber, bool signedDistance)
        {
            // Subtracts the TOOTH_NUMBER_TO_EXTENDED value of the other number from this tooth's.
            // The signed result is positive when this tooth's value is larger, and the unsigned
            // request takes the absolute value.
            Int32 retVal = TOOTH_NUMBER_TO_EXTENDED(ToothNumber) - TOOTH_NUMBER_TO_EXTENDED(otherToothNumber);
            if (!signedDistance)
                retVal = Math.Abs(retVal);
            return retVal;
        }

        public static Int32 ToothIntervalIndexForToothNumber(Int32 ToothNumber)
        {
            // Splits the number into quadrant and position and delegates to the two-argument
            // overload.
            return ToothIntervalIndexForToothNumber(GetQuadrant(ToothNumber), GetPositionInQuadrant(ToothNumber));
        }

        public static Int32 ToothIntervalIndexForToothNumber(Int32 Quadrant, Int32 PositionInQuadrant)
        {
            Int32 retVal = -1;
            // Quadrants 1 and 3 map positions 8..1 to indices 0..7, and quadrants 2 and 4 map
            // positions 1..8 to 8..15, so the teeth either side of the midline get consecutive
            // indices. Examples: 18 gives 0, 11 gives 7, 21 gives 8 and 48 gives 15. Any other
            // quadrant gives -1.
            switch (Quadrant)
            {
                case 2:
                case 4:
                    retVal = 7 + PositionInQuadrant;
                    break;
                case 1:
                case 3:
                    retVal = 8 - PositionInQuadrant;
                    break;
            }
            return retVal;
        }

        public Int32 ToothIntervalIndex
        {
            get
            {
                return ToothIntervalIndexForToothNumber(Quadrant, PositionInQuadrant);
            }
        }

        public Int32 ToothNumberInAntagonistJaw
        {
            get
            {
                // Throws when the tooth number is not valid. Otherwise quadrants 1 and 4 swap, as
                // do 2 and 3, and the position is kept. Example: 16 gives 46 and 24 gives 34.
                if (!HasValidToothNumber)
                    throw new ToothException(this, "ToothNumberInOppositJaw on invalid Tooth Number");
                Int32 Quadrant = this.Quadrant;
                if (Quadrant==1)
                    return 40 + PositionInQuadrant;
                else if (Quadrant==2)
                    return 30 + PositionInQuadrant;
                else if (Quadrant==3)
                    return 20 + PositionInQuadrant;
                else if (Quadrant==4)
                    return 10 + PositionInQuadrant;
                // Returned for a quadrant outside 1 to 4 that still passed HasValidToothNumber.
                return 0;
            }
        }

        #region ConstructionParam-Stuff
        public Double GetConstructionParam(ConstructionParam paramName, Boolean getOldStoredParam = false)
        {
            // The first access records the parameter. If a value is already stored at that moment,
            // it is frozen once into m_ConstructionParamsDefaults and is never overwritten by
            // later calls.
            if (!m_UsedConstructionParams.Contains(paramName))
            {
                    m_UsedConstructionParams.Add(paramName);

                    //If there are used parameters then freeze them as a default
                    if (m_ConstructionParams.ContainsKey(paramName))
                    {
                        if (m_ConstructionParamsDefaults == null)
                            m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
                        if (!m_ConstructionParamsDefaults.ContainsKey(paramName))
                            m_ConstructionParamsDefaults[paramName] = m_ConstructionParams[paramName];
                    }

            }

            //Old saved construction parameters
            if (m_ConstructionParams.ContainsKey(paramName))
            {
                // getOldStoredParam only takes effect when a value is currently stored in
                // m_ConstructionParams. It then reads the hidden storage and falls back to the
                // config default when that storage holds nothing.
                if (getOldStoredParam)
                {
                    var param = LoadOldStoredConstructionParamFromHiddenStorage(paramName);
                    return param.GetValueOrDefault(Config.DefaultParameters[paramName]);
                }
                else
                    return m_ConstructionParams[paramName];
            }

            //New not saved construction parameters
            return Config.DefaultParameters[paramName];
        }

        /// <summary>
        /// Returns the construction param as integer or another value, if the stored value is not a valid integer.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public Int32 GetConstructionParamAsInteger(ConstructionParam paramName, Int32 defaultIfNaNOrInf )
        {
            // Records access through GetConstructionParam. Convert.ToInt32 rounds to the nearest
            // integer, with ties going to the even neighbor (2.5 gives 2, 3.5 gives 4). A value
            // outside the Int32 range makes it throw, and the catch turns that into the default.
            Double d = GetConstructionParam(paramName);
            
            if (Double.IsNaN(d) || Double.IsNegativeInfinity(d) || Double.IsPositiveInfinity(d))
                return defaultIfNaNOrInf;
            try 
            {
                return Convert.ToInt32(d); 
            } catch 
            { 
                return defaultIfNaNOrInf; 
            };
        }

        /// <summary>
        /// Returns the construction param as nullable integer or null if the stored value is not a valid integer.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="onlyCheckOldStored">Look for Old Score Library Params (no effect on StandardParams)</param>
        /// <returns></returns>
        public Nullable<Int32> GetConstructionParamAsIntegerIfSet(ConstructionParam paramName, Boolean onlyCheckOldStored = false)
        {
            // Returns null for an unset, NaN or infinite value, and for one that Convert.ToInt32
            // cannot fit into Int32.
            Double? nd = GetConstructionParamIfSet(paramName, onlyCheckOldStored);

            if (!nd.HasValue)
                return null;

            var d = nd.Value;

            if (Double.IsNaN(d) || Double.IsNegativeInfinity(d) || Double.IsPositiveInfinity(d))
                return null;
            try { return Convert.ToInt32(d); }
            catch { return null; };
        }


        /// <summary>
        /// Returns the construction param as an enum or a specified default value.
        /// The stored value must be within the enum value range, otherwise the specified default value will be taken.
        /// T must derive from System.Enum.
        /// </summary>
        /// <typeparam name="T">Enum Type to parse</typeparam>
        /// <param name="paramName"></param>
        /// <param name="defaultIfNotInEnum">Enum value to be used if the stored construction value is not part of the enum type.</param>
        /// <returns></returns>
        public T GetConstructionParamAsEnum<T>(ConstructionParam paramName, T defaultIfNotInEnum) where T : struct, IConvertible
        {
            // The default is converted to its integer so that a NaN or infinite stored value falls
            // back to it. An integer that is not a defined member of T is logged as a session
            // event and replaced by the default.
            if (!typeof(T).IsEnum) // vary for enums
                throw new ArgumentException("T must be an enumerated type");

            var i = GetConstructionParamAsInteger(paramName, Convert.ToInt32(defaultIfNotInEnum));

            if (!EnumUtils.IsValidEnumValue(typeof(T), i))
            {
                ErrorReporting.AddSessionEvent("WarningGetConstructionParamAsEnumNotDefined"
                    + "(ParamName=" + paramName.ToString() + ", Type=" + typeof(T).Name + ", NumberToParse=" + i + ")"
                );
                return defaultIfNotInEnum;
            }

            return (T)(Object)i;
        }

        public Nullable<T> GetConstructionParamAsEnumIfSet<T>(ConstructionParam paramName, Boolean onlyCheckOldStored = false) where T : struct, IConvertible
        {
            // Same checks as GetConstructionParamAsEnum, but an unset or undefined value gives
            // null instead of a default; the undefined case is still logged.
            if (!typeof(T).IsEnum) // vary for enums
                throw new ArgumentException("T must be an enumerated type");

            var ni = GetConstructionParamAsIntegerIfSet(paramName, onlyCheckOldStored);

            if (!ni.HasValue) return null;
            var i = ni.Value;

            if (!EnumUtils.IsValidEnumValue(typeof(T), i))
            {
                ErrorReporting.AddSessionEvent("WarningGetConstructionParamAsEnumNotDefined"
                    + "(ParamName=" + paramName.ToString() + ", Type=" + typeof(T).Name + ", NumberToParse=" + i + ")"
                );
                return null;
            }

            return (T)(Object)i;
        }


        /// <summary>
        /// Returns the enumeration value that has been stored in the list of teeth by the most teeth.
        /// Empty values are skipped.
        /// </summary>
        /// <param name="listOfTeeth">List of teeth to look at</param>
        /// <param name="paramName">Construction param name to search for enumeration as integers</param>
        /// <param name="onlyCheckOldStored">If true, only old stored saved parameters are considered</param>
        /// <param name="emitSessionEventInCaseOfDiscrepancy">If flag is true, an sessionEvent is written if not all teeth have the same parameter.</param>
        /// <returns>Enumeration value or null if no tooth has a stored value or all values stored are not valid for <typeparamref name="T"/></returns>
        public static Nullable<T> GetConstructionParamAsEnumIfSetThatIsOccurringMost<T>(IEnumerable<Tooth> listOfTeeth, ConstructionParam paramName, Boolean onlyCheckOldStored = false, Boolean emitSessionEventInCaseOfDiscrepancy = false) where T : struct, IConvertible
        {
            // Counts how often each defined enum value occurs. Teeth with no value are skipped,
            // and teeth with an undefined value are skipped as well, after logging their own
            // session event. Example: values A, A and B give counts A*2 and B*1, and A is
            // returned.
            Dictionary<T, int> cdcc = new Dictionary<T, int>();

            foreach (Tooth t in listOfTeeth)
            {
                Nullable<T> x = t.GetConstructionParamAsEnumIfSet<T>(paramName, onlyCheckOldStored);
                if (x == null)
                    continue; //parameter not set for this tooth

                int count;
                if (!cdcc.TryGetValue(x.Value, out count))
                    count = 0;

                cdcc[x.Value] = count + 1;
            }

            //no valid value stored in any tooth
            if (! cdcc.Any())
                return null;

            //state value difference in session event if flag is true
            if (emitSessionEventInCaseOfDiscrepancy
                && cdcc.Count() > 1)
            {
                ErrorReporting.AddSessionEvent(
                    "WarningGetConstructionParamAsEnumIfSetThatIsOccurringMost"
                    + "(ParamName=" + paramName.ToString() + ", Type=" + typeof(T).Name
                        + ", Teeth=" + ToothList.ToothNumbersForFileNames(listOfTeeth, true)
                        + ", Occurrence=" + String.Join(", ",
                            cdcc.Select((kvp) => { return String.Format("{0}*{1}", kvp.Key, kvp.Value); }))
                    + ")"
                );
            }

            //pick most common value
            return cdcc.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
        }


        /// <summary>
        /// PeekConstructionParamWithoutRecordingAccess
        /// Authors are recommended to use this function instead of GetConstructionParam
        /// because it avoids internal memory costs.
        /// It also does not record the parameter in the list of used construction params.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public Double? PeekConstructionParamWithoutRecordingAccess(ConstructionParam paramName)
        {
            //Old saved construction parameters
            if (m_ConstructionParams.ContainsKey(paramName)) 
                return m_ConstructionParams[paramName];
            // Records nothing and freezes nothing. A stored value wins; otherwise the result of
            // Config.DefaultParameters.GetIfExists is passed through unchanged.
            return Config.DefaultParameters.GetIfExists(paramName);
        }

        /// <summary>
        /// PeekConstructionParamAsIntegerWithoutRecordingAccess
        /// Authors are recommended to use this function instead of GetConstructionParamAsInteger
        /// because it avoids internal memory costs.
        /// It also does not record the parameter in the list of used construction params.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public Nullable<Int32> PeekConstructionParamAsIntegerWithoutRecordingAccess(ConstructionParam paramName)
        {
            // A missing value becomes NaN, so a single check returns null for missing, NaN and
            // infinite values. Rounding and out-of-range behavior follow Convert.ToInt32, as in
            // GetConstructionParamAsInteger.
            Double d = PeekConstructionParamWithoutRecordingAccess(paramName) ?? Double.NaN;

            if (Double.IsNaN(d) || Double.IsNegativeInfinity(d) || Double.IsPositiveInfinity(d))
            {
                return null;
            }

            try
            {
                return Convert.ToInt32(d);
            }
            catch
            {
                return null;
            };
        }

        /// <summary>
        /// PeekConstructionParamAsEnumWithoutRecordingAccess
        /// Authors are recommended to use this function instead of GetConstructionParamAsEnum
        /// because it avoids internal memory costs.
        /// It also does not record the parameter in the list of used construction params.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public Nullable<T> PeekConstructionParamAsEnumWithoutRecordingAccess<T>(ConstructionParam paramName) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) // vary for enums
                throw new ArgumentException("T must be an enumerated type");

            // Unlike the Get variants, a missing or undefined value gives null without writing a
            // session event.
            var i = PeekConstructionParamAsIntegerWithoutRecordingAccess(paramName);

            if (i == null)
                return null;

            if (!EnumUtils.IsValidEnumValue(typeof(T), i.Value))
            {
                return null;
            }

            return (T)(Object)i.Value;
        }
        /// <summary>
        /// Can be used to get a single parameter. Make sure to get all needed parameters in the first place for performance reasone but any get method will lead to entry of param name in data structures.
        /// If you need more read access prefer PeekConstructionParamAsEnumWithoutRecordingAccess.
        /// </summary>
        /// <param name="paramName">the param name to get</param>
        /// <returns></returns>
        public Nullable<Double> GetConstructionParamOrNullIfNotDefined(ConstructionParam paramName)
        {
            // Records the access like GetConstructionParam but does not freeze a stored value into
            // m_ConstructionParamsDefaults.
            if (!m_UsedConstructionParams.Contains(paramName))
            {
                m_UsedConstructionParams.Add(paramName);
            }

            //Old saved construction parameters
            if (m_ConstructionParams.ContainsKey(paramName))
                return m_ConstructionParams[paramName];

            return Config.DefaultParameters.GetIfExists(paramName);
        }
        public Double GetConstructionParamStepSizeOrNaN(ConstructionParam paramName)
        {
            // A per-tooth step size overrides the config; without one the config value or NaN is
            // returned.
            if (this.m_ConstructionParamStepSize.ContainsKey(paramName))
            {
                return this.m_ConstructionParamStepSize[paramName];
            }
            return Config.DefaultParameters.GetStepSizeOrNaN(paramName);
        }
        public double GetConstructionParamMinimumOrNaN(ConstructionParam paramName)
        {
            // A per-tooth minimum overrides the config; NaN means neither sets a limit.
            if (m_ConstructionParamMinima.ContainsKey(paramName))
                return m_ConstructionParamMinima[paramName];
            return Config.DefaultParameters.GetMinimumOrNaN(paramName);
        }

        /// <summary>
        /// Access to this tooth's limits for a construction parameter.
        /// If there is no limit set for this tooth, the default configuration is returned.
        /// If you are interested in optional lower limit use GetConstructionParamMinimumOrNaN
        /// </summary>
        /// <param name="paramName">The construction parameter to be looked up</param>
        /// <returns></returns>
        public double GetConstructionParamMinimum(ConstructionParam paramName)
        {
            var res = GetConstructionParamMinimumOrNaN(paramName);

            // Throws when neither this tooth nor the config defines a minimum.
            if (double.IsNaN(res))
                throw new ToothException(this, "Default construction parameter minimum for " + paramName.ToString() + " is missing in config file.");
            return res;
        }

        /// <summary>
        /// Access to this tooth's limits for a construction parameter.
        /// If there is no limit set for this tooth, the default configuration is returned.
        /// If you are interested in optional upper limit use GetConstructionParamMaximumOrNaN
        /// </summary>
        /// <param name="paramName">The construction parameter to be looked up</param>
        /// <returns></returns>
        public Double GetConstructionParamMaximum(ConstructionParam paramName)
        {
            var res = GetConstructionParamMaximumOrNaN(paramName);

            // Throws when neither this tooth nor the config defines a maximum.
            if (double.IsNaN(res))
                throw new ToothException(this, "Default construction parameter maximum for " + paramName.ToString() + " is missing in config file.");
            return res;
        }

        /// <summary>
        /// Access to this tooth's limits for a construction parameter.
        /// If there is no limit set for this tooth, the default configuration is returned.
        /// </summary>
        /// <param name="paramName">The construction parameter to be looked up</param>
        /// <returns></returns>
        public Double GetConstructionParamMaximumOrNaN(ConstructionParam paramName)
        {
            // A per-tooth maximum overrides the config; NaN means neither sets a limit.
            if (m_ConstructionParamMaxima.ContainsKey(paramName))
                return m_ConstructionParamMaxima[paramName];
            return Config.DefaultParameters.GetMaximumOrNaN(paramName);
        }

        /// <summary>
        /// Returns a new dictionary built from the stored values, so changes to it do not reach the
        /// tooth. Config defaults are not included.
        /// </summary>
        public Dictionary<ConstructionParam, Double> ConstructionParameters { get { return new Dictionary<ConstructionParam, double>(m_ConstructionParams); } }

        public void SetConstructionParamMaximum(ConstructionParam paramName, Double? value)
        {
            lock (m_ConstructionParamMaxima)
            {
                // A null value removes the override, so the getters fall back to the config
                // maximum again.
                if (value.HasValue)
                    m_ConstructionParamMaxima[paramName] = value.Value;
                else if (m_ConstructionParamMaxima.ContainsKey(paramName))
                    m_ConstructionParamMaxima.Remove(paramName);
            }
        }
        public void SetConstructionParamMinimum(ConstructionParam paramName, Double? value)
        {
            lock (m_ConstructionParamMinima)
            {
                // A null value removes the override, so the getters fall back to the config
                // minimum again.
                if (value.HasValue)
                    m_ConstructionParamMinima[paramName] = value.Value;
                else if (m_ConstructionParamMinima.ContainsKey(paramName))
                    m_ConstructionParamMinima.Remove(paramName);
            }
        }
        /// <summary>
        /// Returns 0 if no operation was performed, -1 if the minimum was adjusted, 1 if the maximum was adjusted
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="assumeThisAsCurrentValue"></param>
        /// <returns></returns>
        public Int32 SetConstructionParamMinimumAndMaximumToAllowValue(ConstructionParam paramName, Double? assumeThisAsCurrentValue = null)
        {
            // Widens the limits just enough to contain the current value and never narrows them.
            // Reading through GetConstructionParam records access. Example: with min 1, max 5 and
            // current 0.5, the minimum becomes 0.5 and -1 is returned. With current 7, the maximum
            // becomes 7 and 1 is returned. A NaN current value changes nothing.
            Double cur = assumeThisAsCurrentValue.HasValue ? assumeThisAsCurrentValue.Value : GetConstructionParam(paramName);
            if (Double.IsNaN(cur))
                return 0;

            Double min = GetConstructionParamMinimumOrNaN(paramName);
            Int32 adjusted = 0;
            if (!Double.IsNaN(min) && min > cur)
            {
                SetConstructionParamMinimum(paramName, cur);
                adjusted = -1;
            }
            Double max = GetConstructionParamMaximumOrNaN(paramName);
            // When the minimum and the maximum both need adjusting, the maximum runs last, so the
            // method returns 1.
            if (!Double.IsNaN(max) && max < cur)
            {
                SetConstructionParamMaximum(paramName, cur);
                adjusted = 1;
            }
            return adjusted;
        }
        public void SetConstructionParamStepSize(ConstructionParam paramName, Double? value)
        {
            lock (m_ConstructionParamStepSize)
            {
                // A null value removes the override, so the getters fall back to the config step
                // size again.
                if (value.HasValue)
                    m_ConstructionParamStepSize[paramName] = value.Value;
                else if (m_ConstructionParamStepSize.ContainsKey(paramName))
                    m_ConstructionParamStepSize.Remove(paramName);
            }
        }

        public void SetConstructionParam(ConstructionParam paramName, Double? value)
        {
            lock (m_ConstructionParams)
            {
                // With this debug setting on, every set parameter must have a positive count from
                // Debug_UpdateConstructionParamBackupCount. A parameter without one is reported
                // once; setting its count to Int32.MaxValue keeps later sets from reporting it
                // again.
                if (Config.ApplicationSettings.DebugConstructionParamBackups)
                {
                    if (_debug_constructionParamsInAnyBackupCount == null)
                    {
                        _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, Int32>();
                    }

                    lock (_debug_constructionParamsInAnyBackupCount)
                    {
                        if (!_debug_constructionParamsInAnyBackupCount.ContainsKey(paramName) 
                            || _debug_constructionParamsInAnyBackupCount[paramName] <= 0)
                        {
                            // A nonzero CustomerID sends the report through ErrorReporting.
                            // Otherwise a failing Trace.Assert is raised.
                            if(Viewer.CustomerID != 0)
                            {
                                ErrorReporting.HandleException(
                                    new Exception("ConstructionParam " + paramName.ToString() + " is in no backup.")
                                );
                            }
                            else
                            {
                                Trace.Assert(false, "ConstructionParam " + paramName.ToString() + " is in no backup.");
                            }
                            _debug_constructionParamsInAnyBackupCount[paramName] = Int32.MaxValue;
                        }
                    }
                }

                // A null value removes the stored value, so later reads return the config default
                // and GetConstructionParam no longer records a value to freeze.
                if (value.HasValue)

                    m_ConstructionParams[paramName] = value.Value;
                else if (m_ConstructionParams.ContainsKey(paramName))
                    m_ConstructionParams.Remove(paramName);
            }
        }
        public void SetConstructionParamAsInteger(ConstructionParam paramName, Int32 intValue)
        {
            // Stored as a double, which holds every Int32 exactly, so
            // GetConstructionParamAsInteger returns the same number.
            SetConstructionParam(paramName, (Double)intValue);
        }
        public void SetConstructionParamAsEnum<T>(ConstructionParam paramName, T TValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) // vary for enums
                throw new ArgumentException("T must be an enumerated type");

            // Stored as the enum's integer, which the enum getters map back and check against the
            // defined members.
            SetConstructionParamAsInteger(paramName, Convert.ToInt32(TValue));
        }

        public void CopyConstructionParam(ConstructionParam cpToCopy, Tooth fromTooth, Boolean alsoMinimumAndMaximumAndStepSize = true)
        {
            // A null source tooth is rejected here, because the overload below would silently
            // treat null as this tooth.
            if (fromTooth == null)
                throw new ArgumentException("fromTooth==null");

            CopyConstructionParam(cpToCopy, cpToCopy, alsoMinimumAndMaximumAndStepSize, fromTooth);
        }

        public void CopyConstructionParam(ConstructionParam cpTo, ConstructionParam cpFrom, Boolean alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            if (fromToothOrThisTooth == null)
                fromToothOrThisTooth = this;

            // The source value is read with GetConstructionParam, which records access on the
            // source tooth and may deliver its config default rather than a stored value.
            SetConstructionParam(cpTo, fromToothOrThisTooth.GetConstructionParam(cpFrom));
            // Each limit and the step size are copied only when the source yields a non-NaN value,
            // so the target keeps its existing overrides for the others.
            if (alsoMinimumAndMaximumAndStepSize)
            {
                Double min = fromToothOrThisTooth.GetConstructionParamMinimumOrNaN(cpFrom);
                if (!Double.IsNaN(min))
                    SetConstructionParamMinimum(cpTo, min);
                Double max = fromToothOrThisTooth.GetConstructionParamMaximumOrNaN(cpFrom);
                if (!Double.IsNaN(max))
                    SetConstructionParamMaximum(cpTo, max);
                Double stepSize = fromToothOrThisTooth.GetConstructionParamStepSizeOrNaN(cpFrom);
                if (!Double.IsNaN(stepSize))
                    SetConstructionParamStepSize(cpTo, stepSize);
            }
        }

        public Boolean CopyConstructionParamIfNaN(ConstructionParam cpTo, ConstructionParam cpFrom, Boolean alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            // Uses GetConstructionParam, so an unset parameter with a non-NaN config default
            // counts as present and nothing is copied. Returns true only when the copy was made.
            if (!Double.IsNaN(GetConstructionParam(cpTo)))
                return false;
            CopyConstructionParam(cpTo, cpFrom, alsoMinimumAndMaximumAndStepSize, fromToothOrThisTooth);
            return true;
        }

        public Boolean CopyConstructionParamIfNaNOrNotSet(ConstructionParam cpTo, ConstructionParam cpFrom, Boolean alsoMinimumAndMaximumAndStepSize = true, Tooth fromToothOrThisTooth = null)
        {
            // A parameter defined in neither place is treated as NaN, so this copies in that case
            // too, unlike CopyConstructionParamIfNaN.
            if (!Double.IsNaN(GetConstructionParamOrNullIfNotDefined(cpTo).GetValueOrDefault(Double.NaN)))
                return false;
            CopyConstructionParam(cpTo, cpFrom, alsoMinimumAndMaximumAndStepSize, fromToothOrThisTooth);
            return true;
        }

        public void Debug_UpdateConstructionParamBackupCount(ConstructionParam param, bool addOrRemove)
        {
            // Each parameter has one count covering all backup systems, created at 0 on first
            // sight. A count of zero or below makes SetConstructionParam report when the debug
            // setting is on.
            if (_debug_constructionParamsInAnyBackupCount == null)
            {
                _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, Int32>();
            }

            //We have at least 2 different backup systems:
            //one during editing (module backup) and one for view purposes (buttons scores, 
            // measurements,...)

            //One backup count per param suffices, because we are going to check whether the
            //param is in any of the above backups.

            lock (_debug_constructionParamsInAnyBackupCount)
            {
                if (!_debug_constructionParamsInAnyBackupCount.ContainsKey(param))
                {
                   _debug_constructionParamsInAnyBackupCount[param] = 0;
                }
                if (addOrRemove)
                {
                    _debug_constructionParamsInAnyBackupCount[param]++;
                }
                else
                {
                    // A removal never takes the count below zero, so unmatched removals are
                    // ignored.
                    if (_debug_constructionParamsInAnyBackupCount[param] > 0)
                    {
                        _debug_constructionParamsInAnyBackupCount[param]--;
                    }
                }
            }
        }
        #endregion

        #region Update/Get ToothPartType
        public List<ToothPartType> ToothPartTypes
        {
            get
            {
                // Lists the part types in m_Parts order, keeping any duplicates.
                List<ToothPartType> retVal = new List<ToothPartType>();
                foreach (ToothPart tp in m_Parts)
                    retVal.Add(tp.PartType);
                return retVal;
            }
        }
        public List<ToothPart> Parts
        {
            get
            {

                // Returns a copy taken under the lock, so callers can iterate it while the tooth's
                // part list changes.
                lock (m_Parts)
                {
                    if (m_Parts == null)
                        return new List<ToothPart>();
                    return new List<ToothPart>(m_Parts);
                }
            }
        }
   
        #endregion
    }
    #endregion
}
