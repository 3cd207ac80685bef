/*
 * Turns one of a fixed set of standard bar cross-section types into named, ranged parameters and
 * then into a WPF `PathGeometry` outline. The constructor first registers the parameters its type
 * needs, together with display settings. It then calls `UpdatePath`. `UpdatePath` reads those
 * parameters back, clamps some of them and writes the clamped values into the stored parameters.
 * It then either adds a ready-made rectangle or ellipse geometry or traces a polyline-and-arc
 * figure centred on the origin, and hands the result to `SetPath`. The stored `_Type` selects the
 * parameter set in the constructor, the shape branch in `UpdatePath` and the type name written
 * into attachment mesh metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvreNor
{
    [Serializable()]
    public class BarProfileStandard : BarProfileConfigurable
    {
        /// <summary>
        /// Selects both the parameter set built in the constructor and the switch branch taken in
        /// `UpdatePath`.
        /// </summary>
        private BarProfileStandardType _Type;

        public BarProfileStandardType BarProfileStandardType
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// Leaves `_Type` at the enum's default value and neither registers parameters nor builds a
        /// path itself.
        /// </summary>
        protected BarProfileStandard() { }

        /// <summary>
        /// Lets the base class write its descriptor first, then adds the standard type's enum name
        /// under its own key, so the metadata carries both.
        /// </summary>
        public override void WriteBarProfileDescriptorIntoAttachmentMeshMetaData(ToothPart tp)
        {
            base.WriteBarProfileDescriptorIntoAttachmentMeshMetaData(tp);
            tp.SetMeshData_String("AttachmentProfileStandardType", _Type.ToString());
        }

        /// <summary>
        /// Every type listed here gets `Radius`, `EggFactor` and `CapsuleHeight` added in the
        /// constructor. `H` is not in the list and registers those three itself with different
        /// limits.
        /// </summary>
        private static BarProfileStandardType[] TypesWithRadius = new BarProfileStandardType[] { BarProfileStandardType.Circular, BarProfileStandardType.RectangleWithRoundCorners, BarProfileStandardType.SquareWithRoundCorners, BarProfileStandardType.DU, BarProfileStandardType.DY };

        /// <summary>
        /// The base receives the enum name before any reassignment below, so `HTest1` passes its
        /// own name even though `_Type` is replaced later.
        /// </summary>
        public BarProfileStandard(BarProfileStandardType type)
            : base(type.ToString())
        {
            _BarProfileOnLoad = "BarProfileStandardType." + type.ToString();
            ExternalTypeDescriptor = "BarProfileStandardType=" + type.ToString();
            _Type = type;
            // These two flags stop the generic `Height`/`Width` registration near the end from
            // adding a default when a type branch has already supplied its own.
            bool overriding_height = false;
            bool overriding_width = false;
            // `BoltDesign` maps to `Bolt`, the two hybrid designs map to `Bar`, and every other
            // type stays `Undefined`.
            if (type == BarProfileStandardType.BoltDesign)
            {
                ProfileType = BarProfileType.Bolt;
            }
            else if (type == BarProfileStandardType.HybridDesign1 || type == BarProfileStandardType.HybridDesign2)
            {
                ProfileType = BarProfileType.Bar;
            }
            else
            {
                ProfileType = BarProfileType.Undefined; 
            }
            // A bolt gets only shaft and head dimensions and takes none of the generic width,
            // height, min-size or variability parameters in the else branch.
            if (type == BarProfileStandardType.BoltDesign)
            {
                AddParameterIfNotExists(new BarProfileParameter("Diameter", null, 1, 0.1, 5, 3));
                AddParameterIfNotExists(new BarProfileParameter("Height", null, 1, 0.1, 20, 3));
                AddParameterIfNotExists(new BarProfileParameter("HeadDiameter", null, 1, 0.1, 5, 3));
                AddParameterIfNotExists(new BarProfileParameter("HeadHeight", null, 1, 0, 20, 3));
                DisplayIndex = 4;
                DisplayIndexBolt = 0;
                DisplayGroupName = "Bolt";
            }
            else
            {
                // `bCalcWidthFromSize` adds zero-default bottom-step parameters at the end.
                // `bShowMinWidthHeight` is passed as the second argument of `VariableSides`.
                // `bVariablePosition` chooses 0 or 1 as the third argument of `VariableSides`.
                bool bCalcWidthFromSize = false;
                bool bShowMinWidthHeight = true;
                bool bVariablePosition = true;
                // Only `DY` gets a separate `BottomWidth`; for `DU`, `UpdatePath` always sets the
                // bottom width equal to the width.
                if (type == BarProfileStandardType.DY || type == BarProfileStandardType.DU)
                {
                    AddParameterIfNotExists(new BarProfileParameter("FixedWidth", null, 1, 0, 1, 0));
                    if (type == BarProfileStandardType.DY)
                        AddParameterIfNotExists(new BarProfileParameter("BottomWidth", true, 1, 0.1, 10));
                    bCalcWidthFromSize = true;
                    DisplayIndex = 1;
                }
                // `H` registers its own `Height` and sets both overriding flags, so the generic
                // `Height` and `Width` defaults further down are skipped. `UpdatePath` then
                // derives the width from `Radius` instead.
                if (type == BarProfileStandardType.H)
                {
                    AddParameter(new BarProfileParameter("Radius", true, 1, 0.1, 10));
                    AddParameter(new BarProfileParameter("BottomWidth", true, 1, 0.5, 15));
                    AddParameter(new BarProfileParameter("EggFactor", true, 0, 0, 1, 1));
                    AddParameter(new BarProfileParameter("CapsuleHeight", true, 0, 0, 2, 2));
                    AddParameterIfNotExists(new BarProfileParameter("FixedWidth", null, 1, 0, 1, 0));
                    overriding_height = true;
                    overriding_width = true;
                    AddParameter(new BarProfileParameter("Height", true, 4, 1, 15));
                    bShowMinWidthHeight = false;
                    bCalcWidthFromSize = true;
                    DisplayIndex = 2;
                }
                // After its parameters are added, both `_Type` and the local `type` become the
                // numeric value 100. From here on, every equality check against a named type in
                // this constructor, and the switch in `UpdatePath`, compare against 100 rather
                // than `HTest1`.
                if (type == BarProfileStandardType.HTest1)
                {
                    AddParameter(new BarProfileParameter("BottomWidth", false, 1, 1, 1));
                    AddParameter(new BarProfileParameter("Radius", false, 0.9));
                    AddParameterIfNotExists(new BarProfileParameter("FixedWidth", null, 1, 0, 1, 0));
                    AddParameter(new BarProfileParameter("Height", true, 4, 4, 15));
                    AddParameterIfNotExists(new BarProfileParameter("MinHeight", true, 4, 4, 10));
                    AddParameterIfNotExists(new BarProfileParameter("MinWidth", null, 1, 1, 1));
                    overriding_width = true;
                    overriding_height = true;
                    bShowMinWidthHeight = false;
                    bCalcWidthFromSize = true;
                    _Type = (BarProfileStandardType)100;
                    type = (BarProfileStandardType)100;
                    DisplayIndex = 2;
                }
                // Runs after the type-specific blocks, so a type that already registered one of
                // these names is not affected by this block if the IfNotExists call skips existing
                // entries.
                if (TypesWithRadius.Contains(type))
                {
                    AddParameterIfNotExists(new BarProfileParameter("Radius", true, 2, 0, 10, 2));
                    AddParameterIfNotExists(new BarProfileParameter("EggFactor", true, 0, 0, 1, 1));
                    AddParameterIfNotExists(new BarProfileParameter("CapsuleHeight", true, 0, 0, 2, 2));
                }
                // The hybrid designs supply their own `Width` but not their own `Height`-skip
                // flag, so the later generic `Height` call is also reached for them.
                if (type == BarProfileStandardType.HybridDesign1 || type == BarProfileStandardType.HybridDesign2)
                {
                    overriding_width = true;
                    AddParameter(new BarProfileParameter("Width", true, 6, 0.5, 15, 1));
                    AddParameter(new BarProfileParameter("BottomWidth", true, 3, 0.5, 15, 1));
                    AddParameter(new BarProfileParameter("BottomStepUpVest", true, 0.5, 0, 10, 2));
                    AddParameter(new BarProfileParameter("BottomStepSideVest", true, 0.5, 0, 10, 2));
                    AddParameter(new BarProfileParameter("HeightVest", true,  0.5, 0, 10, 2));
                    AddParameter(new BarProfileParameter("Height", true, 3, 1, 15, 2));
                    bShowMinWidthHeight = false;
                    DisplayIndex = 10;
                }
                // Default `Height` for every non-bolt type whose branch did not set
                // `overriding_height`.
                if (!overriding_height)
                {
                    AddParameterIfNotExists(new BarProfileParameter("Height", true, 4, 1, 15));
                }
                if (!overriding_width)
                {
                    AddParameterIfNotExists(new BarProfileParameter("Width", true, 2, 1, 15));
                }
                // Inside this else branch `type` can no longer be `BoltDesign`, so in practice
                // only `Canada` gets these step and angle parameters here.
                if (type == BarProfileStandardType.Canada || type == BarProfileStandardType.BoltDesign)
                {
                    AddParameterIfNotExists(new BarProfileParameter("BottomStepHeight", true, 0.5, 0.2, 3));
                    AddParameterIfNotExists(new BarProfileParameter("BottomStepWidth", true, 0.5, 0.2, 3));
                    AddParameterIfNotExists(new BarProfileParameter("LingualAngle", true, 2, 0, 10));
                    AddParameterIfNotExists(new BarProfileParameter("BuccalAngle", true, 2, 0, 10));
                    bShowMinWidthHeight = false;
                    DisplayIndex = 4;
                }
                // `PrimaryBar` is the only type that clears `bVariablePosition`, so its
                // `VariableSides` is built with 1 instead of 0 as the third argument.
                if (type == BarProfileStandardType.PrimaryBar)
                {
                    DisplayIndex = 3;
                    AddParameterIfNotExists(new BarProfileParameter("LingualAngle", true, 2, 0, 10));
                    AddParameterIfNotExists(new BarProfileParameter("BuccalAngle", true, 2, 0, 10));
                    bCalcWidthFromSize = true;
                    bVariablePosition = false;
                    bShowMinWidthHeight = true;
                }
                // Added last, so any `MinWidth`/`MinHeight` registered earlier by a type branch,
                // such as `HTest1`, comes first.
                AddParameterIfNotExists(new BarProfileParameter("MinWidth", true, 1, 0.2, 10));
                AddParameterIfNotExists(new BarProfileParameter("MinHeight", true, 2, 0.2, 10));
                // `UpdatePath` disables all-side customization when this value is below 1.
                AddParameterIfNotExists(new BarProfileParameter("VariableSides", bShowMinWidthHeight, bVariablePosition ? 0 : 1, 0, 1, 0));
                AddParameterIfNotExists(new BarProfileParameter("VariableBottom", true, 1, 0, 1, 0));

                // For `DU`, `DY`, `H`, `HTest1` and `PrimaryBar`, this adds zero-default
                // bottom-step parameters if none exist yet. `Canada` already has non-zero ones
                // from its own block.
                if (bCalcWidthFromSize)
                {
                    AddParameterIfNotExists(new BarProfileParameter("BottomStepHeight", true, 0, 0, 5));
                    AddParameterIfNotExists(new BarProfileParameter("BottomStepWidth", true, 0, 0, 5));
                }
            }

            // Builds the outline right away, so a freshly constructed profile already has a path.
            UpdatePath();  
        }

        /// <summary>
        /// Rebuilds `Points` and the geometry from the current parameter values. Any value it
        /// clamps is written back with `SetParameterValue`, so a later call sees the corrected
        /// parameters.
        /// </summary>
        public override void UpdatePath()
        {
            // Replaced with a new empty list on every call, so points from an earlier build do not
            // carry over.
            Points = new List<BarProfileFileXML.BarProfileXY.P>();

            double dR = GetParameterValue("Radius") ?? 0; //inside radius
            // The figure's start point is left at its default (0,0), so each traced outline begins
            // with a segment drawn from the origin.
            PathFigure pfAll = new PathFigure();//all items
            double dW = GetParameterValue("Width") ?? 0;
            // Missing `Height` falls back to `Width`, and missing `BottomWidth` falls back to
            // `Width`. With only `Width` = 2 defined, both the height and the bottom width become
            // 2.
            double dH = GetParameterValue("Height") ?? dW;
            double dBottomWidth = GetParameterValue("BottomWidth") ?? dW;
            double dBottomHeight = GetParameterValue("BottomHeight") ?? dH;
            PathGeometry pg = new PathGeometry();
            double dEggFactor = GetParameterValue("EggFactor") ?? 0;//0 cone 1 circle
            double dCapsuleHeight = GetParameterValue("CapsuleHeight") ?? 0;//0 nothing added, 1-add height until it is centered vertically
            double dLingualAngle = GetParameterValue("LingualAngle") ?? 0;
            double dBuccalAngle = GetParameterValue("BuccalAngle") ?? 0;
            // Without the parameter, the property keeps its current value rather than resetting.
            MinWidth = GetParameterValue("MinWidth") ?? MinWidth;
            MinHeight = GetParameterValue("MinHeight") ?? MinHeight;

            // Flags are rebuilt from zero on each call. A missing `VariableSides` or
            // `VariableBottom` counts as 1, so it disables nothing.
            CustomizationDisabledFlags = 0;
            if ((GetParameterValue("VariableSides") ?? 1) < 1)
            {
                CustomizationDisabledFlags |= CustomizationFlags.AllSides;
            }
            if ((GetParameterValue("VariableBottom") ?? 1) < 1)
            {
                CustomizationDisabledFlags |= CustomizationFlags.Bottom;
            }
            // Raises a width below the minimum to the minimum only when both parameters exist. For
            // example, with `Width` 0.5 and `MinWidth` 1, the path is built with a width of 1.
            if (HasParameter("MinWidth") && HasParameter("Width") && dW < MinWidth)
            {
                dW = MinWidth;
                SetParameterValue("MinWidth", dW);
            }
            if (HasParameter("MinHeight") && HasParameter("Height") && dH < MinHeight)
            {
                dH = MinHeight;
                SetParameterValue("MinHeight", dH);
            }
            double dBottomStepHeight = GetParameterValue("BottomStepHeight") ?? 0;
            double dBottomStepWidth = GetParameterValue("BottomStepWidth") ?? 0;

            // Switches on the stored type, so for `HTest1` this sees the value 100 set in the
            // constructor.
            switch (BarProfileStandardType)
            {
                case BarProfileStandardType.DU:
                case BarProfileStandardType.DY:
                    // The corner radius is capped at half the width and then at half the height.
                    // With `Width` 2, `Height` 4 and `Radius` 2, the first cap gives 1, the second
                    // leaves it at 1, and 1 is stored back.
                    if (dR > dW * 0.5)
                    {
                        dR = dW * 0.5;
                        SetParameterValue("Radius", dW * 0.5);
                    }
                    if (dR > dH * 0.5)
                    {
                        dR = dH * 0.5;
                        SetParameterValue("Radius", dH * 0.5);
                    }
                    if (BarProfileStandardType == BarProfileStandardType.DY)
                    {
                        if (dBottomWidth > dW)
                        {
                            dBottomWidth = dW;
                            SetParameterValue("BottomWidth", dBottomWidth);
                        }
                    }
                    else
                    {
                        dBottomWidth = dW;
                    }
                    // The egg factor, limited to 1, stretches only the vertical arc radius. With R
                    // 1, H 4 and factor 0.5, the Y radius becomes 1 + 3 × 0.5 = 2.5.
                    double dFillRadiusX = dR;
                    double dFillRadiusY = dR;
                    if (dEggFactor > 0)
                    {
                        if (dEggFactor > 1)
                            dEggFactor = 1;
                        dFillRadiusY += (dH - dR) * dEggFactor;
                    }
                    // An optional foot is drawn outside the bottom corner: out by the step width
                    // and down by the step height below -H/2. The point directly under the corner
                    // is skipped when the step width is zero.
                    if (dBottomStepHeight > 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5 + dBottomStepWidth, -dH * 0.5 - dBottomStepHeight), true));
                        if (dBottomStepWidth != 0)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5 + dBottomStepWidth, -dH * 0.5), true));
                        }
                    }
                    pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, -dH * 0.5), true));
                    pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5, dH * 0.5 - dFillRadiusY - dCapsuleHeight), true));
                    if (dCapsuleHeight > 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5, dH * 0.5 - dFillRadiusY), true));
                    }
                    // Two quarter-ellipse arcs with a straight top between them form the rounded
                    // end. Each arc spans `dFillRadiusX` across and `dFillRadiusY` down.
                    pfAll.Segments.Add(new ArcSegment(new Point(dW * 0.5 - dFillRadiusX, dH * 0.5), new Size(dFillRadiusX, dFillRadiusY), 0, false, SweepDirection.Clockwise, true));
                    pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 + dFillRadiusX, dH * 0.5), true));
                    pfAll.Segments.Add(new ArcSegment(new Point(-dW * 0.5, dH * 0.5 - dFillRadiusY), new Size(dFillRadiusX, dFillRadiusY), 0, false, SweepDirection.Clockwise, true));
                    if (dCapsuleHeight > 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5, dH * 0.5 - dFillRadiusY - dCapsuleHeight), true));
                    }

                    // With H 4, R 1, no egg factor and no capsule, this gives 2 − 2 = 0.
                    FixedHeight = dH * 0.5 - (dFillRadiusY * 2 + dCapsuleHeight);

                    // Mirrors the right-hand bottom and optional foot on the negative x side.
                    pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5, -dH * 0.5), true));
                    if (dBottomStepHeight > 0)
                    {
                        if (dBottomStepWidth != 0)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5 - dBottomStepWidth, -dH * 0.5), true));
                        }
                        pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5 - dBottomStepWidth, -dH * 0.5 - dBottomStepHeight), true));
                    }
                    break;

                case BarProfileStandardType.Rectangle:
                    // Only the plain rectangle sets this bolt display index, and it does so when
                    // the path is built, not in the constructor.
                    DisplayIndexBolt = 1;
                    pg.AddGeometry(new RectangleGeometry(new Rect(-dW * 0.5, -dH * 0.5, dW, dH), 0, 0));
                    break;
                case BarProfileStandardType.RectangleWithRoundCorners:
                    pg.AddGeometry(new RectangleGeometry(new Rect(-dW * 0.5, -dH * 0.5, dW, dH), dR, dR));
                    break;
                case BarProfileStandardType.Square:
                    // `Height` is ignored here; both sides use `Width`.
                    pg.AddGeometry(new RectangleGeometry(new Rect(-dW * 0.5, -dW * 0.5, dW, dW), 0, 0));
                    break;
                case BarProfileStandardType.Circular:
                    // Size comes from `Radius` alone, so `Width` and `Height` have no effect.
                    pg.AddGeometry(new EllipseGeometry(new Point(0, 0), dR, dR));
                    break;
                case BarProfileStandardType.Ellipsoidal:
                    pg.AddGeometry(new EllipseGeometry(new Point(0, 0), dW * 0.5, dH * 0.5));
                    break;

                case BarProfileStandardType.Simple:
                case BarProfileStandardType.PrimaryBar: //bottom Width/min width/min height vary..take them from Params
                case BarProfileStandardType.Canada:
                    // The step values are re-read here, so this branch does not use any earlier
                    // adjustment of them.
                    dBottomStepHeight = GetParameterValue("BottomStepHeight") ?? 0;
                    dBottomStepWidth = GetParameterValue("BottomStepWidth") ?? 0;
                    // For `Canada`, a step larger than half the width or height is capped and
                    // stored back, but this build still uses the values as read. For the other two
                    // types, a positive step height widens the outline by twice the step width and
                    // heightens it by twice the step height. Without it, both steps are zeroed.
                    if (BarProfileStandardType == BarProfileStandardType.Canada)
                    {
                        if (dBottomStepWidth > dW * 0.5)
                        {
                            SetParameterValue("BottomStepWidth", dW * 0.5);
                        }
                        if (dBottomStepHeight > dH * 0.5)
                        {
                            SetParameterValue("BottomStepHeight", dH * 0.5);
                        }
                    }
                    else if (dBottomStepWidth >= 0 && dBottomStepHeight > 0)
                    {
                        dW += dBottomStepWidth * 2;
                        dH += dBottomStepHeight * 2;
                    }
                    else
                    {
                        dBottomStepWidth = 0;
                        dBottomStepHeight = 0;
                    }
                    // The angles are in degrees. Each side is pushed outward at the -H/2 end by (H
                    // − step height) × sin(angle). With H 4 and 2°, that is about 4 × 0.0349 ≈
                    // 0.14.
                    double dSinLA = Math.Sin(dLingualAngle / 180.0 * Math.PI);
                    double dSinBA = Math.Sin(dBuccalAngle / 180.0 * Math.PI);
                    pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 + (dH - dBottomStepHeight) * dSinBA, -dH * 0.5), true));
                    if (dBottomStepHeight != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 + (dH - dBottomStepHeight) * dSinBA, -dH * 0.5 + dBottomStepHeight), true));
                    }
                    if (dBottomStepWidth != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 - dBottomStepWidth + (dH - dBottomStepHeight) * dSinBA, -dH * 0.5 + dBottomStepHeight), true));
                    }
                    // The +H/2 edge is inset by the step width on both sides, and its ends carry
                    // no angle offset.
                    pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 - dBottomStepWidth, dH * 0.5), true));

                    pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 + dBottomStepWidth, dH * 0.5), true));
                    if (dBottomStepHeight != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 + dBottomStepWidth - (dH - dBottomStepHeight) * dSinLA, -dH * 0.5 + dBottomStepHeight), true));
                    }
                    if (dBottomStepWidth != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 - (dH - dBottomStepHeight) * dSinLA, -dH * 0.5 + dBottomStepHeight), true));
                    }
                    pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 - (dH - dBottomStepHeight) * dSinLA, -dH * 0.5), true));
                    break;

                case BarProfileStandardType.BoltDesign:
                    // Each missing dimension defaults to 1. The head is never narrower than the
                    // shaft, and a non-positive head height removes the head.
                    double dDiameter = GetParameterValue("Diameter") ?? 1;
                    double dBoltHeight = GetParameterValue("Height") ?? 1;
                    double dHead = GetParameterValue("HeadDiameter") ?? 1;
                    double dHeadH = GetParameterValue("HeadHeight") ?? 1;
                    if (dHead < dDiameter) { dHead = dDiameter; }
                    if (dHeadH <= 0){ dHead = dDiameter; dHeadH = 0; }
                    double dDiamR = dDiameter * 0.5;
                    double dHeadDiamR = dHead * 0.5; ;
                    // The shaft runs from y = −Height to 0 and the head from 0 to `HeadHeight`.
                    // With `Diameter` 1, `Height` 3, `HeadDiameter` 3 and `HeadHeight` 1, the
                    // shaft edges sit at x = ±0.5 and the head edges at ±1.5.
                    pfAll.Segments.Add(new LineSegment(new Point(dDiamR, -dBoltHeight), true));
                    pfAll.Segments.Add(new LineSegment(new Point(dDiamR, 0), true));
                    if (dHeadH > 0)
                    {
                        if (dHeadDiamR  > 0)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(dHeadDiamR , 0), true));
                        }
                        pfAll.Segments.Add(new LineSegment(new Point(dHeadDiamR , dHeadH), true));
                        pfAll.Segments.Add(new LineSegment(new Point(-dHeadDiamR , dHeadH), true));
                        if (dHeadDiamR  > 0)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(-dHeadDiamR , 0), true));
                        }
                    }
                    pfAll.Segments.Add(new LineSegment(new Point(-dDiamR, 0), true));
                    pfAll.Segments.Add(new LineSegment(new Point(-dDiamR, -dBoltHeight), true));
                    break;

                case BarProfileStandardType.H:
                case BarProfileStandardType.HTest1:
                    // Width is not read from a parameter here; it is always twice the radius. The
                    // bottom width is then capped to it, and the height is raised to at least 2R,
                    // with both writes stored back.
                    dW = 2 * dR;
                    if (dBottomWidth > dW)
                    {
                        dBottomWidth = dW;
                        SetParameterValue("BottomWidth", dBottomWidth);
                    }
                    double dHalfWidth = dR;
                    double dHalfHeight = dR;
                    double dBaseFactor = dR;
                    double dBaseCorrectionByEggFactor = dBottomWidth / dW;
                    if (dH < dR * 2)
                    {
                        dH = dR * 2;
                        SetParameterValue("Height", dH);
                    }
                    if (dEggFactor > 0)
                    {
                        if (dEggFactor > 1)
                            dEggFactor = 1;

                        // The egg factor stretches the vertical half-axis by (H − R) × factor,
                        // capped at H/2. The base factor then blends the half-width and
                        // half-height by the ratio of bottom width to full width.
                        dHalfHeight += (dH - dR) * dEggFactor;
                        if (dHalfHeight > dH / 2)
                        {
                            dHalfHeight = dH / 2;
                        }
                        dBaseFactor = dHalfWidth * dBaseCorrectionByEggFactor + dHalfHeight * (1 - dBaseCorrectionByEggFactor);
                    }
                    // This is how far the curve sits above its lowest point where the bottom width
                    // meets it. With base 2 and bottom width 2: 2 − √(4 − 1) ≈ 0.268. `Math.Max`
                    // keeps the root at zero when the bottom width is wider than twice the base.
                    double dUnderflag = dBaseFactor - Math.Sqrt(Math.Max(0, dBaseFactor * dBaseFactor - dBottomWidth * dBottomWidth * 0.25));
                    if (dBottomStepHeight > 0 && dBottomStepWidth != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5 + dBottomStepWidth, -dH * 0.5 - dBottomStepHeight), true));
                        pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5 + dBottomStepWidth, -dH * 0.5), true));
                    }

                    pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, -dH * 0.5), true));

                    FixedHeight = dH * 0.5 - dHalfHeight * 2;
                    // Two extra points, 0.1 below and exactly at the cap's lowest level, come
                    // before the rise to the arc start, so the side gets short straight pieces
                    // there.
                    pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 - 0.1 - dCapsuleHeight), true));
                    pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 - dCapsuleHeight), true));
                    pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 + dUnderflag - dCapsuleHeight), true));

                    // Three arcs, each with half-axes (R, half height), trace the cap clockwise:
                    // from the right bottom-width point out to the right edge, across to the left
                    // edge, and back in to the left bottom-width point.
                    pfAll.Segments.Add(new ArcSegment(new Point(dW * 0.5, dH * 0.5 - dHalfHeight - dCapsuleHeight), new Size(dHalfWidth, dHalfHeight), 0, false, SweepDirection.Clockwise, true));
                    if (dCapsuleHeight > 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5, dH * 0.5 - dHalfHeight), true));
                    }
                    pfAll.Segments.Add(new ArcSegment(new Point(-dW * 0.5, dH * 0.5 - dHalfHeight), new Size(dHalfWidth, dHalfHeight), 0, false, SweepDirection.Clockwise, true));
                    if (dCapsuleHeight > 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5, dH * 0.5 - dHalfHeight - dCapsuleHeight), true));
                    }
                    pfAll.Segments.Add(new ArcSegment(new Point(-dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 + dUnderflag - dCapsuleHeight), new Size(dHalfWidth, dHalfHeight), 0, false, SweepDirection.Clockwise, true));

                    pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 - dCapsuleHeight), true));
                    pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5, dH * 0.5 - dHalfHeight * 2 - 0.1 - dCapsuleHeight), true));
                    pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5, -dH * 0.5), true));
                    if (dBottomStepHeight > 0 && dBottomStepWidth != 0)
                    {
                        pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5 - dBottomStepWidth, -dH * 0.5), true));
                        pfAll.Segments.Add(new LineSegment(new Point(-dBottomWidth * 0.5 - dBottomStepWidth, -dH * 0.5 - dBottomStepHeight), true));
                    }
                    // These values are published for use outside this method. The fixed-width
                    // height is the cap's full height plus a constant 3.5.
                    MinWidthBelowFixedPart = dBottomWidth;
                    FixedWidthHeightRight = FixedWidthHeightLeft = dHalfHeight * 2 + 3.5;

                    break;
                case BarProfileStandardType.HybridDesign1:
                case BarProfileStandardType.HybridDesign2:
                    if (true)
                    {
                        double dBottomStepSideVest = GetParameterValue("BottomStepSideVest") ?? 0;
                        double dBottomStepUpVest = GetParameterValue("BottomStepUpVest") ?? 0;
                        double dHeightVest = GetParameterValue("HeightVest") ?? 0;
                        // The horizontal inset of the left side. With `Width` 6, `BottomWidth` 3
                        // and side step 0.5 it is 2.5, and it is never negative.
                        double dBaseAdd = Math.Max(dW - dBottomWidth - dBottomStepSideVest, 0);
                        // `HybridDesign1` steps out beyond W/2 by the side step. `HybridDesign2`
                        // starts at W/2 and steps inward by it. Both rise by the up-step plus the
                        // vest height before crossing to the left side.
                        if (BarProfileStandardType == BarProfileStandardType.HybridDesign1)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, -dH * 0.5), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dBottomWidth * 0.5, -dH * 0.5 + dBottomStepUpVest), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 + dBottomStepSideVest, -dH * 0.5 + dBottomStepUpVest), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 + dBottomStepSideVest, -dH * 0.5 + dBottomStepUpVest + dHeightVest), true));
                        }
                        else if (BarProfileStandardType == BarProfileStandardType.HybridDesign2)
                        {
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5, -dH * 0.5), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5, -dH * 0.5 + dBottomStepUpVest), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 - dBottomStepSideVest, -dH * 0.5 + dBottomStepUpVest), true));
                            pfAll.Segments.Add(new LineSegment(new Point(dW * 0.5 - dBottomStepSideVest, -dH * 0.5 + dBottomStepUpVest + dHeightVest), true));
                        }
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 + dBaseAdd, -dH * 0.5 + dBottomStepUpVest + dHeightVest), true));
                        pfAll.Segments.Add(new LineSegment(new Point(-dW * 0.5 + dBaseAdd, dH * 0.5), true));
                        // The final arc uses radii (inset, H/2) and ends at (−W/2 + inset, −H/2).
                        pfAll.Segments.Add(new ArcSegment(new Point(-dW * 0.5 + dBaseAdd, -dH * 0.5), new Size(dBaseAdd, dH * 0.5), 0, false, SweepDirection.Clockwise, true));
                    }
                    break;
            }
            // Rectangle, square, circle and ellipse types add no segments, so only their
            // ready-made geometry goes into `pg`. For the traced types, the figure is the only
            // content.
            if (pfAll.Segments.Count > 0)
            {
                pg.Figures.Add(pfAll);
            }

            SetPath(pg, 0);
        }
    }
}
