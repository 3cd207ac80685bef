/*
 * Models one axis a user can pick for a tooth part, for a pair of jaw parts or for a group of
 * teeth, and checks pairs of such axes for angle conflicts. The private constructors each fill a
 * different set of fields and are reached through the static Create methods. The ToothAxis kind
 * chosen there drives the flag properties and the axis lookup. Axis goes through SingularToothPart
 * to the GetAxis overloads, which read a vector from a Tooth or average over teeth or bridges.
 * When CollapsedAxisInfos is set, several flag properties instead ask the other members of that
 * list. Conflict checks compare inner angles in degrees against limits, and GetConflictDescription
 * turns the first hit into translated text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;

namespace EvreNor
{
    /// <summary>
    /// Class to store information about a possible axis definition made by the user.
    /// </summary>
    public class AxisInfo
    {
        /// <summary>
        /// Lower bound of the hue range used by DetermineAxisColor; the shifted and wrapped bridge
        /// position is mapped linearly between this and MaxColorHue.
        /// </summary>
        public const float MinColorHue = 0.083333336f;
        public const float MaxColorHue = 0.7222222f;
        /// <summary>
        /// Added to the normalized bridge position before the wrap with mod 1. Bridge 0 therefore
        /// gets 0.319 and a hue of about 0.287, which is the same hue as the out-of-range fallback.
        /// </summary>
        public const float HueShift = 0.31944445f;

        /// <summary>
        /// Set only by the constructors; every flag property and every GetAxis branch tests this
        /// kind.
        /// </summary>
        private ToothAxis _toothAxis;
        // Will only be filled if IsAverage==True
        private List<ToothList> _sourceBridges;
        /// <summary>
        /// Set only by the part-list constructor used for average insertion and average abutment
        /// axes. Its being non-null is what HasMultipleToothParts reports.
        /// </summary>
        private List<ToothPart> _sourceToothParts;
        /// <summary>
        /// Set only by the single-part constructor and null for averages and for both-jaw axes.
        /// Conflict limits and messages read their construction parameters and tooth numbers from
        /// this tooth.
        /// </summary>
        private Tooth _sourceTooth;
        /// <summary>
        /// The single-part constructor fills one of these two fields through the SingularToothPart
        /// setter, chosen by the part's jaw flags. The both-jaw constructor fills both fields.
        /// </summary>
        private ToothPart _lowerJawToothPart;
        private ToothPart _upperJawToothPart;

        /// <summary>
        /// For a bridge average this holds the unconnected teeth, which also become single-tooth
        /// bridges. For a part-list average it holds the Tooth of each part, in the same order as
        /// the parts.
        /// </summary>
        private List<Tooth> _sourceTeeth;
        /// <summary>
        /// When set, GetBridgeID() asks this average for the bridge index of SourceTooth.
        /// </summary>
        private AxisInfo _averagePerBridgeAxisInfo;
        /// <summary>
        /// May contain this instance itself, so the flag properties skip it when they iterate the
        /// list.
        /// </summary>
        private List<AxisInfo> _collapsedAxisInfos;


        /// <summary>
        /// A single-part axis passes its part's Tooth. Otherwise the null part routes to
        /// GetAxis(_sourceTeeth), which handles only the two average kinds. For example, a both-jaw
        /// occlusal axis reaches Debug.Assert there and yields Vec3.Zero.
        /// </summary>
        public Vec3 Axis
        {
            get { return GetAxis(SingularToothPart); }
        }
        // Available if HasMultipleToothParts.
        public List<ToothPart> SourceToothParts
        {
            get { return _sourceToothParts; }
        }
        // If true, use SourceToothParts
        public bool HasMultipleToothParts
        {
            // True even for an empty part list; false for every constructor except the part-list
            // one.
            get { return _sourceToothParts != null; }
        }
        // Available if IsToothInsertion || IsOcclusal
        public Tooth SourceTooth
        {
            get { return _sourceTooth; }
        }
        // Available if IsToothInsertion || IsOcclusal
        public ToothPart SingularToothPart
        {
            // A both-jaw axis deliberately has no single part. Otherwise a stored lower part is
            // returned before an upper one.
            get
            {
                if (IsDefinedForBothJaws)
                {
                    return null;
                }
                if (_lowerJawToothPart != null)
                {
                    return _lowerJawToothPart;
                }
                if (_upperJawToothPart != null)
                {
                    return _upperJawToothPart;
                }

                return null;
            }
            set
            {
                // A null part leaves both jaw fields unchanged.
                if (value == null)
                {
                    return;
                }

                // The flags are compared with true, so a part flagged both ways is stored as
                // upper. A part flagged neither way is not stored at all, and SingularToothPart
                // then stays null.
                if (value.IsUpper == true)
                {
                    _upperJawToothPart = value;
                    return;
                }
                if (value.IsLower == true)
                {
                    _lowerJawToothPart = value;
                }
            }
        }
        // Available if IsAverage==True
        public List<Tooth> SourceTeeth
        {
            get { return _sourceTeeth; }
        }
        public AxisInfo AveragePerBridgeAxisInfo
        {
            get { return _averagePerBridgeAxisInfo; }
            set { _averagePerBridgeAxisInfo = value; }
        }
        public List<AxisInfo> CollapsedAxisInfos
        {
            get { return _collapsedAxisInfos; }
            set { _collapsedAxisInfos = value; }
        }
        /// <summary>
        /// For a bridge average this count includes one extra bridge per unconnected tooth, added
        /// by the constructor. It is 0 for every other kind.
        /// </summary>
        public int SourceBridgesCount
        {
            get
            {
                if (_sourceBridges != null)
                {
                    return _sourceBridges.Count;
                }
                return 0;
            }
        }


        // If true, this AxisInfo represents "Average Axis".
        public bool IsAverage
        {
            // Only AxisAverageInsertion counts; an average abutment axis is not IsAverage.
            get { return _toothAxis == ToothAxis.AxisAverageInsertion; }
        }
        public bool IsToothInsertion
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // A single part is required, so both-jaw and part-list axes never count here.
                    // AxisPrimaryInsertion is reported by IsToothBottomInsertion instead.
                    return SingularToothPart != null && (_toothAxis == ToothAxis.AxisInsertion || _toothAxis == ToothAxis.AxisTelescopeInsertion);
                }

                // An axis represents a tooth insertion, if any of the collapsed axes is a tooth insertion.
                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    // Skipping this instance is needed because the list may contain it. Asking it
                    // again would re-enter this same loop without end.
                    if (info != this && info.IsToothInsertion)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsToothBottomInsertion
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    return SingularToothPart != null && _toothAxis == ToothAxis.AxisPrimaryInsertion;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsToothBottomInsertion)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsOcclusal
        {
            // Unlike most flags, this one ignores CollapsedAxisInfos and also accepts a both-jaw
            // axis.
            get { return (SingularToothPart != null || IsDefinedForBothJaws) && _toothAxis == ToothAxis.OcclusalForSegmentation; }
        }
        public bool IsDefinedForBothJaws
        {
            get { return _lowerJawToothPart != null && _upperJawToothPart != null; }
        }


        /// <summary>
        /// An axis with no upper part reports IsUpper false. The conflict checks compare IsUpper
        /// values, so such an axis, for example an average, is grouped with lower-jaw axes.
        /// </summary>
        public bool IsLower
        {
            get
            {
                if (_lowerJawToothPart != null)
                {
                    return _lowerJawToothPart.IsLower == true;
                }
                return false;
            }
        }
        public bool IsUpper
        {
            get
            {
                if (_upperJawToothPart != null)
                {
                    return _upperJawToothPart.IsUpper == true;
                }
                return false;
            }
        }
        public bool IsImplant
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // Unlike the insertion flags, an implant axis needs no single part to count.
                    return _toothAxis == ToothAxis.AxisImplant;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsImplant)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsScrewChannel
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // A screw channel is an occlusal-kind axis whose part is of type
                    // AbutmentScrewChannel.
                    return _toothAxis == ToothAxis.AxisOcclusal && SingularToothPart != null && SingularToothPart.PartType == ToothPartType.AbutmentScrewChannel;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsScrewChannel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsAbutmentSupport
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // An abutment support is an occlusal-kind axis whose part is of type
                    // AbutmentBottom, so IsScrewChannel and IsAbutmentSupport cannot both be true
                    // without a collapsed list.
                    return _toothAxis == ToothAxis.AxisOcclusal && SingularToothPart != null && SingularToothPart.PartType == ToothPartType.AbutmentBottom;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsAbutmentSupport)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsCrownBottom
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // A crown bottom accepts either the insertion or the occlusal kind, provided
                    // the part type is CrownBottom.
                    return (_toothAxis == ToothAxis.AxisInsertion || _toothAxis == ToothAxis.AxisOcclusal) && SingularToothPart != null && SingularToothPart.PartType == ToothPartType.CrownBottom;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsCrownBottom)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsTelescope
        {
            get
            {
                if (_collapsedAxisInfos == null)
                {
                    // No part is needed; both telescope kinds count, so a telescope insertion axis
                    // is also IsToothInsertion when it has a part.
                    return _toothAxis == ToothAxis.AxisTelescope || _toothAxis == ToothAxis.AxisTelescopeInsertion;
                }

                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.IsTelescope)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Maps the kind to the matching per-tooth vector. An AxisOcclusal axis ignores fromTooth
        /// and reads its own part instead. A null tooth, an unhandled kind, or a tooth found in no
        /// bridge falls through to the assertions; outside debug builds that yields Vec3.Zero.
        /// </summary>
        public Vec3 GetAxis(Tooth fromTooth)
        {
            if (fromTooth != null)
            {
                if (_toothAxis == ToothAxis.OcclusalForSegmentation)
                {
                    return fromTooth.AxisOcclusalForSegmentation;
                }
                if (_toothAxis == ToothAxis.AxisInsertion || _toothAxis == ToothAxis.AxisPrimaryInsertion)
                {
                    return fromTooth.AxisInsertion;
                }
                if (_toothAxis == ToothAxis.AxisTelescope || _toothAxis == ToothAxis.AxisTelescopeInsertion)
                {
                    return fromTooth.AxisTelescope;
                }
                if (_toothAxis == ToothAxis.AxisAbutmentTop)
                {
                    return fromTooth.AxisAbutmentTop;
                }
                if (_toothAxis == ToothAxis.AxisImplant)
                {
                    return fromTooth.AxisImplant;
                }
                if (_toothAxis == ToothAxis.AxisThimbleCrown)
                {
                    return fromTooth.AxisHybridCrownBottom;
                }
                if (_toothAxis == ToothAxis.AxisOcclusal && SingularToothPart != null)
                {
                    return SingularToothPart.AxisOcclusal;
                }
                if (_toothAxis == ToothAxis.AxisAverageInsertion)
                {
                    if (_sourceBridges != null)
                    {
                        // Averages only the bridge that holds fromTooth, so teeth in different
                        // bridges of the same average can get different axes.
                        foreach (ToothList bridge in _sourceBridges)
                        {
                            foreach (Tooth tooth in bridge)
                            {
                                if (tooth == fromTooth)
                                {
                                    return GetAxis(bridge);
                                }
                            }
                        }
                    }
                    else if (_sourceTeeth != null)
                    {
                        // A part-list average has no bridges, so the whole tooth list is averaged
                        // whatever fromTooth is.
                        return GetAxis(_sourceTeeth);
                    }
                }

                Debug.Assert(false);
            }

            Debug.Assert(false);
            return Vec3.Zero;
        }
        /// <summary>
        /// A null part is reached by part-list, bridge-average and both-jaw axes.
        /// </summary>
        private Vec3 GetAxis(ToothPart fromToothPart)
        {
            if (fromToothPart == null)
            {
                return GetAxis(_sourceTeeth);
            }
            return GetAxis(fromToothPart.Tooth);
        }
        /// <summary>
        /// Only the two average kinds are handled here; any other kind asserts and yields
        /// Vec3.Zero.
        /// </summary>
        private Vec3 GetAxis(List<Tooth> teeth)
        {
            if (_toothAxis == ToothAxis.AxisAverageInsertion)
            {
                return Tooth.AxisInsertionForBridge(teeth);
            }
            if (_toothAxis == ToothAxis.AxisAverageAbutment)
            {
                return CalculateAverageAbutmentInsertion(teeth);
            }

            Debug.Assert(false);
            return Vec3.Zero;
        }


        /// <summary>
        /// Maps a bridge index to a hue. Example with bridgeCount 4 and bridgeID 2: normalized =
        /// 2/4 = 0.5; adding 0.319 gives 0.819, mod 1 is still 0.819; the hue is lerp(0.0833,
        /// 0.7222, 0.819) ≈ 0.607. An out-of-range ID or a count of 1 or less uses normalized 1, so
        /// 1.319 mod 1 = 0.319 and the hue is ≈ 0.287.
        /// </summary>
        public static ColorHSL DetermineAxisColor(int bridgeID, int bridgeCount)
        {
            // Dividing by bridgeCount spreads the indices over 0..1 with 1 excluded, so no two
            // indices wrap to the same value; a count of 1 or less uses normalized 1.
            float normalized = (bridgeID >= 0 && bridgeCount > 1 && bridgeID < bridgeCount) ? (float) bridgeID/bridgeCount : 1f;
            // Saturation and lightness are fixed at 0.8. The initializer replaces the hue of 0
            // passed to the constructor.
            return new ColorHSL(0, 0.8f, 0.8f) {
                                                 Hue = MathExtensions.Lerp(MinColorHue, MaxColorHue, (normalized + HueShift)%1)
                                             };
        }
        /// <summary>
        /// The tooth's bridge index is scaled by SourceBridgesCount, so it needs this instance to
        /// be a bridge average. For example, with 3 bridges and the tooth in bridge 1, 1/3 + 0.319
        /// = 0.653, giving a hue of about 0.50. A tooth that is not found gives -1 and the fallback
        /// hue.
        /// </summary>
        public ColorHSL DetermineAxisColor(Tooth t)
        {
            return DetermineAxisColor(GetBridgeID(t), SourceBridgesCount);
        }
        /// <summary>
        /// Picks the vector of this axis that should be compared with otherAxis. A both-jaw axis
        /// answers for the other axis's jaw. An average answers for the other axis's tooth, whose
        /// bridge it looks up. Any other case returns Axis.
        /// </summary>
        public Vec3 GetCorrespondingAxis(AxisInfo otherAxis)
        {
            if (IsDefinedForBothJaws)
            {
                // When the other axis has neither jaw flag, control reaches the final return Axis;
                // for a both-jaw axis that yields Vec3.Zero.
                if (otherAxis.IsUpper)
                {
                    return GetAxis(_upperJawToothPart);
                }
                if (otherAxis.IsLower)
                {
                    return GetAxis(_lowerJawToothPart);
                }
            }
            else if (IsAverage)
            {
                if (otherAxis.IsOcclusal)
                {
                    return Vec3.NaN;
                }
                // Needs otherAxis to have a single part. The conflict check calls this only with
                // an axis for which IsToothInsertion is true.
                return GetAxis(otherAxis.SingularToothPart.Tooth);
            }
            return Axis;
        }
        /// <summary>
        /// Adds up each tooth's abutment-top axis, using the insertion axis instead when the
        /// abutment-top axis is NaN, infinite or zero. A tooth with neither axis valid is skipped.
        /// For example, (0,0,1) and (0,1,0) sum to (0,1,1), which normalizes to about
        /// (0,0.707,0.707).
        /// </summary>
        private Vec3 CalculateAverageAbutmentInsertion(List<Tooth> teeth)
        {
            Vec3 axis = Vec3.Zero;
            foreach (Tooth tooth in teeth)
            {
                Vec3 currAxis = tooth.AxisAbutmentTop;
                if (currAxis.isNaN_Or_Infinity || currAxis.isZeroVector)
                {
                    currAxis = tooth.AxisInsertion;
                }
                if (!currAxis.isNaN_Or_Infinity && !currAxis.isZeroVector)
                {
                    axis += currAxis;
                }
            }

            axis.Normalize();

            // Covers an empty list, teeth without any valid axis, and vectors that cancel out. In
            // those cases the bridge insertion average is used instead.
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
            {
                return Tooth.AxisInsertionForBridge(teeth);
            }
            return axis;
        }
        /// <summary>
        /// All three comparisons are by reference or value equality, with no geometry involved. For
        /// example, two both-jaw occlusal axes count as the same source, because both have null
        /// SourceTeeth and null SourceTooth and both are occlusal.
        /// </summary>
        public bool HasSameSource(AxisInfo otherInfo)
        {
            bool sameSourceTeeth = SourceTeeth == otherInfo.SourceTeeth;
            bool sameSourceTooth = SourceTooth == otherInfo.SourceTooth;
            bool sameIsOcclusalAndTooth = IsOcclusal == otherInfo.IsOcclusal;

            return sameSourceTeeth && sameSourceTooth && sameIsOcclusalAndTooth;
        }
        /// <summary>
        /// Uses the average linked to this axis, or else the first one linked to another collapsed
        /// member. The lookup is for SourceTooth, and the result is -1 when there is no link or the
        /// tooth is not found.
        /// </summary>
        public int GetBridgeID()
        {
            int bridgeID = -1;
            if (AveragePerBridgeAxisInfo != null)
            {
                return AveragePerBridgeAxisInfo.GetBridgeID(SourceTooth);
            }

            if (_collapsedAxisInfos != null)
            {
                foreach (AxisInfo info in _collapsedAxisInfos)
                {
                    if (info != this && info.AveragePerBridgeAxisInfo != null)
                    {
                        return info.AveragePerBridgeAxisInfo.GetBridgeID(SourceTooth);
                    }
                }
            }

            return bridgeID;
        }
        /// <summary>
        /// Returns the index of the bridge that contains forTooth, or -1 when forTooth is null or
        /// not found.
        /// </summary>
        public int GetBridgeID(Tooth forTooth)
        {
            int bridgeID = -1;

            if (forTooth != null)
            {
                if (_sourceBridges != null)
                {
                    // The constructor appended the unconnected teeth as single-tooth bridges, so
                    // each of them gets its own index here. For example, 2 bridges plus 1
                    // unconnected tooth gives that tooth index 2.
                    for (int i = 0; i < _sourceBridges.Count; i++)
                    {
                        foreach (Tooth tooth in _sourceBridges[i])
                        {
                            if (tooth == forTooth)
                            {
                                return i;
                            }
                        }
                    }
                }
                if (_sourceTeeth != null)
                {
                    foreach (Tooth tooth in _sourceTeeth)
                    {
                        if (tooth == forTooth)
                        {
                            // Last bridge, as it is "all these unconnected teeth"
                            return SourceBridgesCount - 1;
                        }
                    }
                }
            }

            return bridgeID;
        }


        /// <summary>
        /// Checks in the same order as GetConflictDescription, so the text names the check that
        /// made this return true.
        /// </summary>
        public bool IsConflictingWithAxis(AxisInfo otherAxis)
        {
            return IsConflictingWithOcclusal(otherAxis) || IsConflictingWithTooth(otherAxis) || IsConflictingWithImplant(otherAxis) || IsConflictingWithAverage(otherAxis) || IsConflictingWithAbutmentSupport(otherAxis) || IsConflictingWithTelescope(otherAxis) || IsConflictingWithScrewChannel(otherAxis);
        }

        /// <summary>
        /// The public wrappers discard the angle outputs; the private overloads fill them for
        /// GetConflictDescription.
        /// </summary>
        public bool IsConflictingWithTooth(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            return IsConflictingWithTooth(otherAxis, ref outAngle, ref outAngleLimit);
        }
        private bool IsConflictingWithTooth(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit)
        {
            // Other tooth - make sure configuration is checked.
            if (IsToothInsertion && otherAxis.IsToothInsertion && IsUpper == otherAxis.IsUpper && !IsTelescope && !otherAxis.IsTelescope)
            {
                outAngle = Axis.CalculateInnerAngleInDegree(otherAxis.Axis);
                // The limit comes from this axis's source tooth, so the result can depend on which
                // side the call starts from.
                outAngleLimit = SourceTooth.GetConstructionParam(ConstructionParam.CrownBottomInsertionAngleBetweenTeethLimit, false);
                return outAngle > outAngleLimit;
            }
            return false;
        }

        public bool IsConflictingWithImplant(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            return IsConflictingWithImplant(otherAxis, ref outAngle, ref outAngleLimit);
        }
        private bool IsConflictingWithImplant(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit)
        {
            // Implants.
            if (IsImplant && otherAxis.IsImplant && IsUpper == otherAxis.IsUpper)
            {
                // Implants are compared only when both resolve to the same non-negative bridge ID
                // through their linked averages. An implant without such a link never conflicts
                // here.
                int bridgeID = GetBridgeID();
                if (bridgeID >= 0)
                {
                    int bridgeID2 = otherAxis.GetBridgeID();
                    if (bridgeID2 >= 0 && bridgeID == bridgeID2)
                    {
                        outAngle = Axis.CalculateInnerAngleInDegree(otherAxis.Axis);
                        outAngleLimit = SourceTooth.GetConstructionParam(ConstructionParam.ImplantRestorationsMaxRelativeAngleWarningThreshold, false);
                        return outAngle > outAngleLimit;
                    }
                }
            }
            return false;
        }

        public bool IsConflictingWithAverage(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            Tooth conflictingTooth = null;
            return IsConflictingWithAverage(otherAxis, ref outAngle, ref outAngleLimit, ref conflictingTooth);
        }
        private bool IsConflictingWithAverage(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit, ref Tooth conflictingTooth)
        {
            // Average
            if (IsAverage && otherAxis.IsToothInsertion && !otherAxis.IsTelescope)
            {
                // Records the tooth-insertion side, which is the tooth named in the message.
                conflictingTooth = otherAxis.SourceTooth;
                return IsConflictingWithAverage(otherAxis, this, ref outAngle, ref outAngleLimit);
            }
            if (otherAxis.IsAverage && IsToothInsertion && !IsTelescope)
            {
                conflictingTooth = SourceTooth;
                return IsConflictingWithAverage(this, otherAxis, ref outAngle, ref outAngleLimit);
            }
            return false;
        }
        private static bool IsConflictingWithAverage(AxisInfo axis, AxisInfo averageAxis, ref double outAngle, ref double outAngleLimit)
        {
            // The average is evaluated for the tooth's own bridge or jaw through
            // GetCorrespondingAxis, not as its overall Axis.
            outAngle = axis.Axis.CalculateInnerAngleInDegree(averageAxis.GetCorrespondingAxis(axis));
            outAngleLimit = axis.SourceTooth.GetConstructionParam(ConstructionParam.CrownBottomInsertionAngleToAverageLimit, false);
            return outAngle > outAngleLimit;
        }

        private bool IsConflictingWithAbutmentSupport(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            return IsConflictingWithAbutmentSupport(otherAxis, ref outAngle, ref outAngleLimit);
        }
        private bool IsConflictingWithAbutmentSupport(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit)
        {
            // Needs the same source tooth reference on both axes; two null source teeth also
            // match.
            if (SourceTooth == otherAxis.SourceTooth)
            {
                if (IsAbutmentSupport && otherAxis.IsToothInsertion && !otherAxis.IsTelescope)
                {
                    return IsConflictingWithAbutmentSupport(this, otherAxis, ref outAngle, ref outAngleLimit);
                }
                if (otherAxis.IsAbutmentSupport && IsToothInsertion && !IsTelescope)
                {
                    return IsConflictingWithAbutmentSupport(otherAxis, this, ref outAngle, ref outAngleLimit);
                }
            }

            return false;
        }
        private static bool IsConflictingWithAbutmentSupport(AxisInfo abutmentSupport, AxisInfo toothInsertion, ref double outAngle, ref double outAngleLimit)
        {
            outAngle = abutmentSupport.Axis.CalculateInnerAngleInDegree(toothInsertion.Axis);
            // A global application setting is used here, not a per-tooth construction parameter.
            outAngleLimit = Config.ApplicationSettings.ImplantAngleLimitDefault;

            return outAngle > outAngleLimit;
        }

        private bool IsConflictingWithOcclusal(AxisInfo otherAxis)
        {
            // No angle is involved here. An occlusal axis conflicts with any non-average axis
            // whose tooth lacks an occlusal axis defined in the scan data, and the second return
            // covers the reversed roles.
            if (IsOcclusal && !otherAxis.IsAverage && otherAxis.SourceTooth != null)
            {
                return !otherAxis.SourceTooth.AxisOcclusalForSegmentationDefinedInScandata;
            }
            return otherAxis.IsOcclusal && !IsAverage && SourceTooth != null && !SourceTooth.AxisOcclusalForSegmentationDefinedInScandata;
        }

        private bool IsConflictingWithScrewChannel(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            return IsConflictingWithScrewChannel(otherAxis, ref outAngle, ref outAngleLimit);
        }
        private bool IsConflictingWithScrewChannel(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit)
        {
            if (SourceTooth == otherAxis.SourceTooth)
            {
                if (IsScrewChannel && otherAxis.IsImplant)
                {
                    return IsConflictingWithScrewChannel(this, otherAxis, ref outAngle, ref outAngleLimit);
                }
                if (otherAxis.IsScrewChannel && IsImplant)
                {
                    return IsConflictingWithScrewChannel(otherAxis, this, ref outAngle, ref outAngleLimit);
                }
            }

            return false;
        }
        private static bool IsConflictingWithScrewChannel(AxisInfo screwChannel, AxisInfo implant, ref double outAngle, ref double outAngleLimit)
        {
            // Without an implant configuration, no screw channel check is made.
            ImplantConfig conf = implant.SourceTooth.ImplantConfig;
            if (conf == null)
            {
                return false;
            }

            // A per-implant user maximum takes precedence over the application default. The value
            // is used only when it lies strictly between 0 and 90 degrees; otherwise there is no
            // conflict.
            double? manualMax = conf.SelectedAxisScrewChannelMaxUserAngle ?? Config.ApplicationSettings.ImplantLibraryAllowScrewChannelAnglesByUserDefaultMaxAngle;
            if (manualMax != null && (manualMax > 0 && manualMax < 90))
            {
                outAngle = screwChannel.Axis.CalculateInnerAngleInDegree(implant.Axis);
                outAngleLimit = manualMax.Value;

                // For example, with a maximum of 25, an angle of 24.995 conflicts because it
                // exceeds 24.99.
                return outAngle > outAngleLimit - 0.01; // subtract 0.01 to avoid boundary issues.
            }

            return false;
        }

        private bool IsConflictingWithTelescope(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            return IsConflictingWithTelescope(otherAxis, ref outAngle, ref outAngleLimit);
        }
        private bool IsConflictingWithTelescope(AxisInfo otherAxis, ref double outAngle, ref double outAngleLimit)
        {
            if (SourceTooth == otherAxis.SourceTooth)
            {
                if (IsCrownBottom && otherAxis.IsTelescope)
                {
                    return IsConflictingWithTelescope(this, otherAxis, ref outAngle, ref outAngleLimit);
                }
                if (otherAxis.IsCrownBottom && IsTelescope)
                {
                    return IsConflictingWithTelescope(otherAxis, this, ref outAngle, ref outAngleLimit);
                }
            }

            return false;
        }
        private static bool IsConflictingWithTelescope(AxisInfo crownBottom, AxisInfo telescope, ref double outAngle, ref double outAngleLimit)
        {
            outAngle = crownBottom.Axis.CalculateInnerAngleInDegree(telescope.Axis);
            // A global application setting is used here, not a per-tooth construction parameter.
            outAngleLimit = Config.ApplicationSettings.TelescopeMaxAngleToBottom;

            return outAngle > outAngleLimit;
        }

        /// <summary>
        /// Returns the translated message for the first conflict found, or string.Empty when there
        /// is none. Angles and limits are rounded to one decimal, so 12.34 is shown as 12.3.
        /// </summary>
        public string GetConflictDescription(AxisInfo otherAxis)
        {
            double outAngle = 0f;
            double outAngleLimit = 0f;
            Tooth conflictingTooth = null;

            if (IsConflictingWithOcclusal(otherAxis))
            {
                // The occlusal message takes no numbers, because this check measures no angle.
                return ConfigBase.Translation["AxisOcclusalForSegmentationNotDefinedInScandata"];
            }

            if (IsConflictingWithTooth(otherAxis, ref outAngle, ref outAngleLimit))
            {
                return ConfigBase.Translation.StringFormat("MaxInsertionBetweenTeethAngleLimitViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), SourceTooth.ToothNumberForDisplay, otherAxis.SourceTooth.ToothNumberForDisplay);
            }

            if (IsConflictingWithImplant(otherAxis, ref outAngle, ref outAngleLimit))
            {
                return ConfigBase.Translation.StringFormat("ImplantRestorationsMaxRelativeAngleWarningThresholdViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), SourceTooth.ToothNumberForDisplay, otherAxis.SourceTooth.ToothNumberForDisplay);
            }

            if (IsConflictingWithAverage(otherAxis, ref outAngle, ref outAngleLimit, ref conflictingTooth))
            {
                return ConfigBase.Translation.StringFormat("MaxInsertionToAverageAngleLimitViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), conflictingTooth.ToothNumberForDisplay);
            }

            if (IsConflictingWithAbutmentSupport(otherAxis, ref outAngle, ref outAngleLimit))
            {
                return ConfigBase.Translation.StringFormat("AbutmentMaxAngleLimitViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), SourceTooth.ToothNumberForDisplay);
            }

            if (IsConflictingWithTelescope(otherAxis, ref outAngle, ref outAngleLimit))
            {
                return ConfigBase.Translation.StringFormat("TelescopeMaxAngleToBottomLimitViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), SourceTooth.ToothNumberForDisplay);
            }

            if (IsConflictingWithScrewChannel(otherAxis, ref outAngle, ref outAngleLimit))
            {
                return ConfigBase.Translation.StringFormat("AngulatedScrewChannelMaxAngleLimitViolatedForTooth", Math.Round(outAngle, 1), Math.Round(outAngleLimit, 1), SourceTooth.ToothNumberForDisplay);
            }

            return string.Empty;
        }


        #region Constructors
        // Private constructor. Use CreateXXX to create objects.
        private AxisInfo(Tooth sourceTooth, ToothPart axisSource, ToothAxis toothAxis)
        {
            // The axis vector comes from the Tooth of axisSource, while conflict limits and
            // messages use sourceTooth.
            _sourceTooth = sourceTooth;
            _toothAxis = toothAxis;
            // Assigning through the setter stores the part by its jaw flags; a null part leaves
            // both jaw fields null.
            SingularToothPart = axisSource;
        }
        // Private constructor. Use CreateXXX to create objects.
        private AxisInfo(List<ToothList> bridges, List<Tooth> unconnectedTeeth)
        {
            // Create "Axis for average"
            _sourceBridges = bridges;
            // The field refers to the caller's bridges list, so the loop below extends that list
            // in place.
            _sourceTeeth = unconnectedTeeth;
            _toothAxis = ToothAxis.AxisAverageInsertion;

            // Add all unconnected teeth to a separate bridge to treat them the same as other bridges
            if (unconnectedTeeth != null)
            {
                foreach (Tooth unconnectedTooth in unconnectedTeeth)
                {
                    // Each unconnected tooth becomes its own single-tooth bridge, which gives it
                    // its own bridge index and colour.
                    _sourceBridges.Add(new ToothList(unconnectedTooth));
                }
            }
        }
        // Private constructor. Use CreateXXX to create objects.
        private AxisInfo(List<ToothPart> sourceToothParts, ToothAxis toothAxis)
        {
            // The part list is kept by reference; _sourceTeeth is a new list built from it.
            _sourceToothParts = sourceToothParts;
            _toothAxis = toothAxis;

            _sourceTeeth = new List<Tooth>(_sourceToothParts.Count);
            foreach (ToothPart sourceToothPart in _sourceToothParts)
            {
                _sourceTeeth.Add(sourceToothPart.Tooth);
            }
        }

        // Private constructor. Use CreateXXX to create objects.
        private AxisInfo(ToothPart lowerJawToothPart, ToothPart upperJawToothPart, ToothAxis toothAxis)
        {
            // Both jaw parts are stored, so SingularToothPart returns null and _sourceTooth stays
            // null.
            _lowerJawToothPart = lowerJawToothPart;
            _upperJawToothPart = upperJawToothPart;
            _toothAxis = toothAxis;
        }

        // Create functions.
        public static AxisInfo CreateInsertionAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisInsertion);
        }
        public static AxisInfo CreatePrimaryInsertionAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisPrimaryInsertion);
        }
        public static AxisInfo CreateTelescopeInsertionAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisTelescopeInsertion);
        }
        public static AxisInfo CreateTelescopeAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisTelescope);
        }
        public static AxisInfo CreateOcclusalAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisOcclusal);
        }
        public static AxisInfo CreateAbutmentTopAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisAbutmentTop);
        }
        public static AxisInfo CreateImplantAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisImplant);
        }
        public static AxisInfo CreateThimbleCrownAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.AxisThimbleCrown);
        }

        public static AxisInfo CreateOcclusalForSegmentationAxis(Tooth sourceTooth, ToothPart axisSource)
        {
            return new AxisInfo(sourceTooth, axisSource, ToothAxis.OcclusalForSegmentation);
        }
        public static AxisInfo CreateOcclusalForSegmentationAxisBothJaws(ToothPart lowerJawReference, ToothPart upperJawReference)
        {
            return new AxisInfo(lowerJawReference, upperJawReference, ToothAxis.OcclusalForSegmentation);
        }
        public static AxisInfo CreateAveragePerBridgeAxes(List<Tooth> axisSource)
        {
            List<ToothList> bridges;
            List<Tooth> unconnectedTeeth;
            // Splits the teeth into connected bridges and unconnected teeth; the constructor then
            // turns each unconnected tooth into a bridge of its own.
            ToothSorter.FindBridges(axisSource, false, true, out bridges, out unconnectedTeeth);
            return new AxisInfo(bridges, unconnectedTeeth);
        }

        public static AxisInfo CreateAverageInsertionAxis(List<ToothPart> axisSource)
        {
            return new AxisInfo(axisSource, ToothAxis.AxisAverageInsertion);
        }
        /// <summary>
        /// Averaging is done by CalculateAverageAbutmentInsertion, reached through Axis and
        /// GetAxis(List&lt;Tooth&gt;).
        /// </summary>
        public static AxisInfo CreateAverageAbutmentAxis(List<ToothPart> axisSource)
        {
            return new AxisInfo(axisSource, ToothAxis.AxisAverageAbutment);
        }
        #endregion
    }
}
