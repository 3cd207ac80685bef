using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    /// <summary>
    /// Landmarks are public fields: points and planes as nullable values, and markers and outlines
    /// as viewer objects that this instance disposes. Derived planes and distances are recomputed
    /// on every getter access; only the FinalSetupLine and Common correction fields hold stored
    /// results.
    /// </summary>
    public class ProstheticModelAnalysisData : IDisposable
    {
        private DentalBaseDotNet.Viewer m_viewer = null;
        private Jaw m_jaw = null;
        private ToothPart m_lowerJaw = null;
        private ToothPart m_upperJaw = null;
        private bool disposed = false;
        /// <summary>
        /// RestoreFromMeshMetaData treats null as false. In SingleArch, true selects the upper-arch
        /// landmarks and false the lower ones.
        /// </summary>
        private bool? m_applicapleTeethAreLowerOrUpper = null;

        public CPlane? OcclusalPlane = null; // Right-handed calculated plane normal and plane center.
        public string SelectedArticulator = null;
        /// <summary>
        /// Restored only in Default and in SingleArch when the teeth are not upper ones. Basic
        /// never fills it, so placement code goes through RapheMedianPlaneLowerUsedForPlacement.
        /// </summary>
        public CPlane? RapheMedianPlaneLowerJaw = null;
        public CPlane? RapheMedianPlaneUpperJaw = null;

        // Basic step data
        public Vec3? FirstPremolarPositionLowerLeft = null;
        public Vec3? FirstPremolarPositionLowerRight = null;
        public Vec3? FirstPremolarPositionUpperLeft = null;
        public Vec3? FirstPremolarPositionUpperRight = null;
        public Vec3? FirstRugaLateralLeft = null;
        public Vec3? FirstRugaLateralRight = null;
        public Vec3? RaphePterygomandibularisLeft = null;
        public Vec3? RaphePterygomandibularisRight = null;

        // Advanced step data
        public Vec3? CheekFraenumLeft = null;
        public Vec3? CheekFraenumRight = null;
        public Vec3? LingualFrenulum = null;
        public Vec3? FrontalRidgeLineCenter = null;
        public Vec3? MolarPointUpperLeft = null;
        public Vec3? MolarPointUpperRight = null;
        public Vec3? MolarPointLowerLeft = null;
        public Vec3? MolarPointLowerRight = null;
        public Vec3? StopLineLeft = null;
        public Vec3? StopLineRight = null;
        /// <summary>
        /// Stored only in Default mode; placement code reads
        /// LabialSurfacesLimitUpperJawUsedForPlacement.
        /// </summary>
        public CPlane? LabialSurfacesLimitUpperJaw = null;
        public CPlane? LabialSurfacesLimitLowerJaw = null;
        public SplineCurveDrawingInterface RelievedPapillaeArea = null;
        /// <summary>
        /// Holds the outline in Default mode. The Basic and SingleArch point is shown by
        /// PapillaIncisivaSphere.
        /// </summary>
        public ViewerObject PapillaIncisiva = null;
        public CPlane? PapillaIncisivaPlane = null;
        public ViewerObject PapillaIncisivaSphere = null;
        /// <summary>
        /// A sphere in Basic and SingleArch, a spline in Default; common correction areas are
        /// computed only for splines.
        /// </summary>
        public ViewerObject TuberculumAlveolareMandibulaeLeft = null;
        public ViewerObject TuberculumAlveolareMandibulaeRight = null;
        public ViewerObject TuberLeft = null;
        public ViewerObject TuberRight = null;
        public SplineCurveDrawingInterface AlveolarRidgeLineLower = null;
        public SplineCurveDrawingInterface AlveolarRidgeLineUpper = null;
        /// <summary>
        /// Restored from metadata, or written by
        /// UpdateFinalSetupLineAndCommonCorrectionAreasInternal; the distance getters read them.
        /// </summary>
        public CPlane? FinalSetupLineLowerLeft = null;
        public CPlane? FinalSetupLineLowerRight = null;
        public CPlane? FinalSetupLineUpperLeft = null;
        public CPlane? FinalSetupLineUpperRight = null;
        /// <summary>
        /// Results of the last UpdateCommonCorrectionAreas run; null when its inputs were
        /// incomplete or it failed.
        /// </summary>
        public CPlane? CommonOuterCorrectionLowerLeft = null;
        public CPlane? CommonOuterCorrectionLowerRight = null;
        public CPlane? CommonOuterCorrectionUpperLeft = null;
        public CPlane? CommonOuterCorrectionUpperRight = null;
        public CPlane? CommonInnerCorrectionLowerLeft = null;
        public CPlane? CommonInnerCorrectionLowerRight = null;
        public CPlane? CommonInnerCorrectionUpperLeft = null;
        public CPlane? CommonInnerCorrectionUpperRight = null;

        // Special
        public double? NoseWidth = null;

        // Auxiliary Properties
        private List<ViewerObject> ExistingViewerObjects
        {
            // Collected by reflection on every access. A new public field declared exactly as
            // ViewerObject or SplineCurveDrawingInterface is picked up by HideAllParts and
            // SetVisibilityOfSplineControlPoints automatically. A field declared as any other
            // type, even another ViewerObject subclass, is not.
            get
            {
                List<ViewerObject> allViewerObjects = new List<ViewerObject>();
                foreach (FieldInfo viewerObjectField in ViewerObjectContainingMemberVariables)
                {
                    // The field types are compared exactly, so these two branches never both
                    // apply. A spline stored in a field declared as ViewerObject is collected by
                    // this first branch.
                    if (viewerObjectField.FieldType == typeof(ViewerObject))
                    {
                        if (viewerObjectField.GetValue(this) != null)
                        {
                            allViewerObjects.Add(viewerObjectField.GetValue(this) as ViewerObject);
                        }
                    }
                    if (viewerObjectField.FieldType == typeof(SplineCurveDrawingInterface))
                    {
                        if (viewerObjectField.GetValue(this) != null)
                        {
                            allViewerObjects.Add(viewerObjectField.GetValue(this) as SplineCurveDrawingInterface);
                        }
                    }
                }

                return allViewerObjects;
            }
        }

        private List<FieldInfo> ViewerObjectContainingMemberVariables
        {
            get
            {
                List<FieldInfo> fields = new List<FieldInfo>();

                // GetType() is the runtime type, so public fields added by a derived class count
                // too. Private fields such as the cached jaws are never included.
                var viewerObjectFields = GetType()
                    .GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(ViewerObject) || f.FieldType == typeof(SplineCurveDrawingInterface));

                fields.AddRange(viewerObjectFields);
                return fields;
            }
        }

        /// <summary>
        /// Basic and SingleArch derive the plane from the occlusal and raphe planes; only the
        /// remaining mode uses the stored limit. A missing occlusal or raphe plane is replaced by
        /// default(CPlane), so the result means something only once both are set.
        /// </summary>
        public CPlane? LabialSurfacesLimitUpperJawUsedForPlacement
        {
            get
            {
                if (Mode == ModelAnalyseType.Basic)
                {
                    // Geplant wird auf die Gegenkieferseite
                    // KEIN ACHSENWECHSEL NOTWENDIG

                    // Imaginäre Ebene parallel zur Occlusalebene
                    // Ebene ist Bezugspunkt-Papilla-Plane oder Oberkieferstern-Plane, je nachdem, welche vorhanden sind.
                    // Die Ebene hat immer ihren Ursprung im Bezugspunkt (Papillenzentrum oder Mitte Oberkieferstern)

                    CPlane occlusalPlane = this.OcclusalPlane.GetValueOrDefault();
                    CPlane rapheMedianPlane = this.RapheMedianPlaneUpperJaw.GetValueOrDefault();
                    // The operand order sets the sign of the labial direction. Swapping it flips
                    // the plane normal and moves the offset to the other side.
                    var labialDir = (rapheMedianPlane.Normal.Cross(occlusalPlane.Normal));
                    Vec3 normalizedLabialDirection = labialDir.GetNormalized();
                    Vec3 anyPointOnPlane;
                    // Reference point priority is the papilla sphere, then the papilla outline,
                    // then the lingual frenulum, then the origin.
                    if (PapillaIncisivaSphere != null)
                    {
                        anyPointOnPlane = PapillaIncisivaSphere.Location;
                    }
                    else if (PapillaIncisiva != null)
                    {
                        anyPointOnPlane = PapillaIncisiva.Location;
                    }
                    else
                    {
                        anyPointOnPlane = LingualFrenulum.GetValueOrDefault(Vec3.Zero);
                    }

                    // The point is dropped onto the occlusal plane and then onto the raphe plane.
                    // When the two planes are perpendicular, it ends on their intersection line.
                    var projectedToPlane = rapheMedianPlane.projectPoint(occlusalPlane.projectPoint(anyPointOnPlane));
                    // Example: with a setting value of 8, a reference point (0,0,0) and labial
                    // direction (0,1,0), the plane passes through (0,8,0).
                    return new CPlane(normalizedLabialDirection, projectedToPlane + normalizedLabialDirection * Config.ApplicationSettings.TotalProsthesisDefaultLabialSurfaceDistanceFromPapillaIncisivaCenter);
                }
                else if (Mode == ModelAnalyseType.SingleArch)
                {
                    // Geplant wird auf die Gegenkieferseite
                    // ACHSENWECHSEL NOTWENDIG
                    var isOnLowerJaw = m_jaw != null && m_jaw.IsFullDentureOrSingleArchDentureCaseOnLowerJaw;

                    CPlane occlusalPlane = this.OcclusalPlane.GetValueOrDefault();
                    // A lower-jaw case takes the upper raphe plane, otherwise the lower one; with
                    // no jaw, the lower one.
                    CPlane rapheMedianPlane = isOnLowerJaw ? this.RapheMedianPlaneUpperJaw.GetValueOrDefault() : this.RapheMedianPlaneLowerJaw.GetValueOrDefault();
                    var labialDir = (rapheMedianPlane.Normal.Cross(occlusalPlane.Normal));

                    Vec3 normalizedLabialDirection = labialDir.GetNormalized();
                    Vec3 anyPointOnPlane;
                    // The lingual frenulum is the reference unless the case is on the lower jaw.
                    // For a lower-jaw case the papilla sphere, papilla outline, then origin are
                    // used.
                    if (!isOnLowerJaw)
                    {
                        anyPointOnPlane = LingualFrenulum.GetValueOrDefault(Vec3.Zero);
                    }
                    else if (PapillaIncisivaSphere != null)
                    {
                        anyPointOnPlane = PapillaIncisivaSphere.Location;
                    }
                    else if (PapillaIncisiva != null)
                    {
                        anyPointOnPlane = PapillaIncisiva.Location;
                    }
                    else
                    {
                        anyPointOnPlane = Vec3.Zero;
                    }

                    var projectedToPlane = rapheMedianPlane.projectPoint(occlusalPlane.projectPoint(anyPointOnPlane));
                    // SingleArch offsets by the central-incisor setting, not the papilla setting
                    // used in Basic.
                    return new CPlane(normalizedLabialDirection, projectedToPlane + normalizedLabialDirection * Config.ApplicationSettings.TotalProsthesisDefaultLabialSurfaceDistanceFromCentralIncisor);
                }
                else
                {
                    // Returns default(CPlane) when no limit was restored.
                    return this.LabialSurfacesLimitUpperJaw.GetValueOrDefault();
                }
            }
        }

        public CPlane? RapheMedianPlaneLowerUsedForPlacement
        {
            get
            {
                if (Mode == ModelAnalyseType.Basic)
                {
                    // Basic restore never reads the lower raphe plane, only the upper one, so the
                    // upper plane stands in for placement on the lower arch.
                    return this.RapheMedianPlaneUpperJaw;
                }
                if (Mode == ModelAnalyseType.Default)
                {
                    return this.RapheMedianPlaneLowerJaw;
                }
                if (Mode == ModelAnalyseType.SingleArch)
                {
                    if (m_jaw != null && m_jaw.IsFullDentureOrSingleArchDentureCaseOnLowerJaw)
                    {
                        return this.RapheMedianPlaneUpperJaw;
                    }
                    return this.RapheMedianPlaneLowerJaw;
                }
                // For any Mode value outside the three named ones, this returns null.
                return null;
            }
        }

        public Vec3? TuberLeftCenterOrNull
        {
            get
            {
                if (TuberLeft == null)
                {
                    return null;
                }
                // Tuber fields hold a sphere in Basic and SingleArch and a spline in Default. A
                // spline with no control points is reported as null rather than by its Location.
                if (TuberLeft is SplineCurveDrawingInterface)
                {
                    if ((TuberLeft as SplineCurveDrawingInterface).ControlPointCount == 0)
                    {
                        return null;
                    }
                }
                return TuberLeft.Location;
            }
        }

        public Vec3? TuberRightCenterOrNull
        {
            get
            {
                if (TuberRight == null)
                {
                    return null;
                }
                if (TuberRight is SplineCurveDrawingInterface)
                {
                    if ((TuberRight as SplineCurveDrawingInterface).ControlPointCount == 0)
                    {
                        return null;
                    }
                }
                return TuberRight.Location;
            }
        }

        public Vec3? TuberculumAlveolareMandibulaeLeftCenterOrNull
        {
            get
            {
                if (TuberculumAlveolareMandibulaeLeft == null)
                {
                    return null;
                }
                if (TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface)
                {
                    if ((TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface).ControlPointCount == 0)
                    {
                        return null;
                    }
                }
                return TuberculumAlveolareMandibulaeLeft.Location;
            }
        }

        public Vec3? TuberculumAlveolareMandibulaeRightCenterOrNull
        {
            get
            {
                if (TuberculumAlveolareMandibulaeRight == null)
                {
                    return null;
                }
                if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface)
                {
                    if ((TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface).ControlPointCount == 0)
                    {
                        return null;
                    }
                }
                return TuberculumAlveolareMandibulaeRight.Location;
            }
        }

        /// <summary>
        /// The plane contains the line from the first premolar to the reference point and the
        /// occlusal axis. Example: premolar (0,0,0), reference (0,10,0), axis (0,0,1) give midpoint
        /// (0,5,0) and normal (10,0,0) normalized to (1,0,0). If both points coincide, the normal
        /// has no defined direction.
        /// </summary>
        public CPlane? BasicStaticLowerLeft
        {
            get
            {
                // Abhängig davon, ob die Eingabe für die erste Zahnplanung (Duplikat => SingleArch) oder Total Prothesis (Advanced/Basic) erfolgt, die Berechnung der Basic/Static anpassen.
                var basicStaticForDefaultMode = TuberculumAlveolareMandibulaeLeftCenterOrNull;
                var basicStaticForSingleArchMode = MolarPointLowerLeft;
                // SingleArch uses the molar point where the other modes use the tuberculum centre.
                var basicStaticToUse = Mode == ModelAnalyseType.SingleArch ? basicStaticForSingleArchMode : basicStaticForDefaultMode;

                // OcclusalPlane is required even though only AxisOcclusal is used below. This
                // makes the axis always the plane normal here, never the lower jaw's fallback
                // axis.
                if (FirstPremolarPositionLowerLeft.HasValue && basicStaticToUse.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionLowerLeft.GetValueOrDefault() + (basicStaticToUse.Value - FirstPremolarPositionLowerLeft.GetValueOrDefault()) / 2;
                    var normal = basicStaticToUse.Value - FirstPremolarPositionLowerLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? BasicStaticLowerRight
        {
            get
            {
                // Abhängig davon, ob die Eingabe für die erste Zahnplanung (Duplikat => SingleArch) oder Total Prothesis (Advanced/Basic) erfolgt, die Berechnung der Basic/Static anpassen.
                var basicStaticForDefaultMode = TuberculumAlveolareMandibulaeRightCenterOrNull;
                var basicStaticForSingleArchMode = MolarPointLowerRight;
                var basicStaticToUse = Mode == ModelAnalyseType.SingleArch ? basicStaticForSingleArchMode : basicStaticForDefaultMode;

                if (FirstPremolarPositionLowerRight.HasValue && basicStaticToUse.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionLowerRight.GetValueOrDefault() + (basicStaticToUse.Value - FirstPremolarPositionLowerRight.GetValueOrDefault()) / 2;
                    var normal = basicStaticToUse.Value - FirstPremolarPositionLowerRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? BasicStaticUpperLeft
        {
            get
            {
                // Abhängig davon, ob die Eingabe für die erste Zahnplanung (Duplikat => SingleArch) oder Total Prothesis (Advanced/Basic) erfolgt, die Berechnung der Basic/Static anpassen.
                var staticForDefaultMode = TuberLeftCenterOrNull;
                var staticForSingleArchMode = MolarPointUpperLeft;
                // Upper planes use the tuber instead of the tuberculum, and the upper molar point
                // in SingleArch.
                var staticToUse = Mode == ModelAnalyseType.SingleArch ? staticForSingleArchMode : staticForDefaultMode;

                if (FirstPremolarPositionUpperLeft.HasValue && staticToUse.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperLeft.GetValueOrDefault() + (staticToUse.Value - FirstPremolarPositionUpperLeft.GetValueOrDefault()) / 2;
                    var normal = staticToUse.Value - FirstPremolarPositionUpperLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? BasicStaticUpperRight
        {
            get
            {
                // Abhängig davon, ob die Eingabe für die erste Zahnplanung (Duplikat => SingleArch) oder Total Prothesis (Advanced/Basic) erfolgt, die Berechnung der Basic/Static anpassen.
                var staticForDefaultMode = TuberRightCenterOrNull;
                var staticForSingleArchMode = MolarPointUpperRight;
                var staticToUse = Mode == ModelAnalyseType.SingleArch ? staticForSingleArchMode : staticForDefaultMode;

                if (FirstPremolarPositionUpperRight.HasValue && staticToUse.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperRight.GetValueOrDefault() + (staticToUse.Value - FirstPremolarPositionUpperRight.GetValueOrDefault()) / 2;
                    var normal = staticToUse.Value - FirstPremolarPositionUpperRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// MolarPointLowerLeft is required even when PlaceSecondMolar replaces it with the
        /// tuberculum. Returns null when PlaceSecondMolar is set but no tuberculum centre exists.
        /// </summary>
        public CPlane? OuterCorrectionLowerLeft
        {
            get
            {
                if (MolarPointLowerLeft.HasValue && FirstPremolarPositionLowerLeft.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 thirdPoint;
                    if (PlaceSecondMolar)
                    {
                        if (!TuberculumAlveolareMandibulaeLeftCenterOrNull.HasValue)
                        {
                            return null;
                        }
                        // The auxiliary plane contains the premolar-tuberculum line and the
                        // occlusal axis. Only its normal and midpoint matter for the outmost-point
                        // search.
                        Vec3 pointOnJunctionLine = FirstPremolarPositionLowerLeft.GetValueOrDefault() + (TuberculumAlveolareMandibulaeLeft.Location - FirstPremolarPositionLowerLeft.GetValueOrDefault()) / 2;
                        var junctionLine = TuberculumAlveolareMandibulaeLeft.Location - FirstPremolarPositionLowerLeft.GetValueOrDefault();
                        junctionLine = junctionLine.Cross(AxisOcclusal);
                        Vec3 junctionLineDirection = junctionLine.GetNormalized();

                        // A spline tuberculum is searched for its render point with the largest
                        // GetDistance to the auxiliary plane; a sphere contributes just its
                        // centre.
                        if (TuberculumAlveolareMandibulaeLeftCenterOrNull.HasValue && TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface spline)
                        {
                            thirdPoint = ProstheticModelAnalysisData.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface, new CPlane(junctionLineDirection, pointOnJunctionLine));
                        }
                        else
                        {
                            thirdPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;
                        }
                    }
                    else
                    {
                        thirdPoint = MolarPointLowerLeft.GetValueOrDefault();
                    }
                    Vec3 pointOnPlane = FirstPremolarPositionLowerLeft.GetValueOrDefault() + (thirdPoint - FirstPremolarPositionLowerLeft.GetValueOrDefault()) / 2;
                    var normal = thirdPoint - FirstPremolarPositionLowerLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? OuterCorrectionLowerRight
        {
            get
            {
                if (MolarPointLowerRight.HasValue && FirstPremolarPositionLowerRight.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 thirdPoint;
                    if (PlaceSecondMolar)
                    {
                        if (!TuberculumAlveolareMandibulaeRightCenterOrNull.HasValue)
                        {
                            return null;
                        }
                        Vec3 pointOnJunctionLine = FirstPremolarPositionLowerRight.GetValueOrDefault() + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.GetValueOrDefault()) / 2;
                        var junctionLine = TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.GetValueOrDefault();
                        junctionLine = junctionLine.Cross(AxisOcclusal);
                        // Outer correction uses the plain direction on the left and the negated
                        // one on the right. Inner correction reverses both signs, so the outer and
                        // inner searches pick opposite extremes of the same tuberculum.
                        Vec3 junctionLineDirection = -junctionLine.GetNormalized();

                        if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface spline)
                        {
                            thirdPoint = ProstheticModelAnalysisData.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface, new CPlane(junctionLineDirection, pointOnJunctionLine));
                        }
                        else
                        {
                            thirdPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;
                        }
                    }
                    else
                    {
                        thirdPoint = MolarPointLowerRight.GetValueOrDefault();
                    }
                    Vec3 pointOnPlane = FirstPremolarPositionLowerRight.GetValueOrDefault() + (thirdPoint - FirstPremolarPositionLowerRight.GetValueOrDefault()) / 2;
                    Vec3 normal = thirdPoint - FirstPremolarPositionLowerRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Upper outer correction always uses the upper molar point; PlaceSecondMolar has no effect
        /// here.
        /// </summary>
        public CPlane? OuterCorrectionUpperLeft
        {
            get
            {
                if (MolarPointUpperLeft.HasValue && FirstPremolarPositionUpperLeft.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperLeft.GetValueOrDefault() + (MolarPointUpperLeft.GetValueOrDefault() - FirstPremolarPositionUpperLeft.GetValueOrDefault()) / 2;
                    Vec3 normal = MolarPointUpperLeft.GetValueOrDefault() - FirstPremolarPositionUpperLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? OuterCorrectionUpperRight
        {
            get
            {
                if (MolarPointUpperRight.HasValue && FirstPremolarPositionUpperRight.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperRight.GetValueOrDefault() + (MolarPointUpperRight.GetValueOrDefault() - FirstPremolarPositionUpperRight.GetValueOrDefault()) / 2;
                    Vec3 normal = MolarPointUpperRight.GetValueOrDefault() - FirstPremolarPositionUpperRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Inner correction always uses the tuberculum and ignores PlaceSecondMolar. pointOnPlane
        /// only anchors the search plane; the returned plane runs through the midpoint toward the
        /// point found (pointOnPlane2).
        /// </summary>
        public CPlane? InnerCorrectionLowerLeft
        {
            get
            {
                if (TuberculumAlveolareMandibulaeLeftCenterOrNull.HasValue && FirstPremolarPositionLowerLeft.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionLowerLeft.GetValueOrDefault() + (TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - FirstPremolarPositionLowerLeft.GetValueOrDefault()) / 2;
                    Vec3 normal;
                    Vec3 junctionLineDirection;
                    Vec3 thirdPoint;
                    var junctionLine = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - FirstPremolarPositionLowerLeft.GetValueOrDefault();
                    junctionLine = junctionLine.Cross(AxisOcclusal);
                    // Negated here but not in InnerCorrectionLowerRight, mirroring the
                    // outer-correction signs the other way round.
                    junctionLineDirection = -junctionLine.GetNormalized();

                    if (TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface spline)
                    {
                        thirdPoint = ProstheticModelAnalysisData.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface, new CPlane(junctionLineDirection, pointOnPlane));
                    }
                    else
                    {
                        thirdPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;
                    }
                    Vec3 pointOnPlane2 = FirstPremolarPositionLowerLeft.GetValueOrDefault() + (thirdPoint - FirstPremolarPositionLowerLeft.GetValueOrDefault()) / 2;
                    normal = thirdPoint - FirstPremolarPositionLowerLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);
                    return new CPlane(normal.GetNormalized(), pointOnPlane2);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? InnerCorrectionLowerRight
        {
            get
            {
                if (TuberculumAlveolareMandibulaeRightCenterOrNull.HasValue && FirstPremolarPositionLowerRight.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionLowerRight.GetValueOrDefault() + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.GetValueOrDefault()) / 2;
                    Vec3 normal;
                    Vec3 junctionLineDirection;
                    Vec3 thirdPoint;
                    var junctionLine = TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.GetValueOrDefault();
                    junctionLine = junctionLine.Cross(AxisOcclusal);
                    junctionLineDirection = junctionLine.GetNormalized();

                    if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface spline)
                    {
                        thirdPoint = ProstheticModelAnalysisData.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface, new CPlane(junctionLineDirection, pointOnPlane));
                    }
                    else
                    {
                        thirdPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;
                    }
                    Vec3 pointOnPlane2 = FirstPremolarPositionLowerRight.GetValueOrDefault() + (thirdPoint - FirstPremolarPositionLowerRight.GetValueOrDefault()) / 2;
                    normal = thirdPoint - FirstPremolarPositionLowerRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);
                    return new CPlane(normal.GetNormalized(), pointOnPlane2);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the raphe pterygomandibularis point, which RestoreFromMeshMetaData reads only in
        /// Default mode. In other modes this is null unless a caller sets the field.
        /// </summary>
        public CPlane? InnerCorrectionUpperLeft
        {
            get
            {
                if (RaphePterygomandibularisLeft.HasValue && FirstPremolarPositionUpperLeft.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperLeft.GetValueOrDefault() + (RaphePterygomandibularisLeft.GetValueOrDefault() - FirstPremolarPositionUpperLeft.GetValueOrDefault()) / 2;
                    Vec3 normal = RaphePterygomandibularisLeft.GetValueOrDefault() - FirstPremolarPositionUpperLeft.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        public CPlane? InnerCorrectionUpperRight
        {
            get
            {
                if (RaphePterygomandibularisRight.HasValue && FirstPremolarPositionUpperRight.HasValue && OcclusalPlane.HasValue && this.AxisOcclusal != Vec3.NaN)
                {
                    Vec3 pointOnPlane = FirstPremolarPositionUpperRight.GetValueOrDefault() + (RaphePterygomandibularisRight.GetValueOrDefault() - FirstPremolarPositionUpperRight.GetValueOrDefault()) / 2;
                    Vec3 normal = RaphePterygomandibularisRight.GetValueOrDefault() - FirstPremolarPositionUpperRight.GetValueOrDefault();
                    normal = normal.Cross(AxisOcclusal);

                    return new CPlane(normal.GetNormalized(), pointOnPlane);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// This is the premolar-to-molar length after both points are projected onto the final
        /// setup plane and then onto the occlusal plane. Example: occlusal plane z=0, setup plane
        /// x=0, molar (0,10,2) and premolar (0,0,0) give 10.
        /// </summary>
        public double Distance3436
        {
            get
            {
                double distance = double.NaN;
                // All points must be present and finite and both planes valid. Otherwise the upper
                // quadrant is tried, but only in SingleArch; if neither applies, the result is
                // NaN.
                if (MolarPointLowerLeft.HasValue && MolarPointLowerLeft.Value.isNaN_Or_Infinity == false && FirstPremolarPositionLowerLeft.HasValue && FirstPremolarPositionLowerLeft.Value.isNaN_Or_Infinity == false && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineLowerLeft.HasValue && FinalSetupLineLowerLeft.Value.IsValid)
                {
                    distance = OcclusalPlane.Value.projectPoint(FinalSetupLineLowerLeft.Value.projectPoint(MolarPointLowerLeft.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineLowerLeft.Value.projectPoint(FirstPremolarPositionLowerLeft.Value)));
                } else if (this.Mode == ModelAnalyseType.SingleArch && MolarPointUpperLeft.HasValue && MolarPointUpperLeft.Value.isNaN_Or_Infinity == false && FirstPremolarPositionUpperLeft.HasValue && FirstPremolarPositionUpperLeft.Value.isNaN_Or_Infinity == false && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineUpperLeft.HasValue && FinalSetupLineUpperLeft.Value.IsValid)
                {
                    distance = OcclusalPlane.Value.projectPoint(FinalSetupLineUpperLeft.Value.projectPoint(MolarPointUpperLeft.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineUpperLeft.Value.projectPoint(FirstPremolarPositionUpperLeft.Value)));
                }
                return distance;
            }
        }

        public double Distance4446
        {
            get
            {
                double distance = double.NaN;
                if (MolarPointLowerRight.HasValue && MolarPointLowerRight.Value.isNaN_Or_Infinity == false && FirstPremolarPositionLowerRight.HasValue && FirstPremolarPositionLowerRight.Value.isNaN_Or_Infinity == false && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineLowerRight.HasValue && FinalSetupLineLowerRight.Value.IsValid)
                {
                    distance = OcclusalPlane.Value.projectPoint(FinalSetupLineLowerRight.Value.projectPoint(MolarPointLowerRight.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineLowerRight.Value.projectPoint(FirstPremolarPositionLowerRight.Value)));
                }
                else if (this.Mode == ModelAnalyseType.SingleArch && MolarPointUpperRight.HasValue && MolarPointUpperRight.Value.isNaN_Or_Infinity == false && FirstPremolarPositionUpperRight.HasValue && FirstPremolarPositionUpperRight.Value.isNaN_Or_Infinity == false && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineUpperRight.HasValue && FinalSetupLineUpperRight.Value.IsValid)
                {
                    distance = OcclusalPlane.Value.projectPoint(FinalSetupLineUpperRight.Value.projectPoint(MolarPointUpperRight.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineUpperRight.Value.projectPoint(FirstPremolarPositionUpperRight.Value)));
                }
                return distance;
            }
        }

        /// <summary>
        /// A positive NoseWidth overrides any measurement; 0 or a negative value falls through.
        /// Projection onto the occlusal plane removes height differences. Example: (-15,0,3) and
        /// (15,0,-1) on plane z=0 give 30.
        /// </summary>
        public double Distance1323
        {
            get
            {
                // In basic mode, nose width can be directly entered, and should be used as the distance if available
                // otherwise, compute distance between first ruga lateral points
                if (NoseWidth != null && NoseWidth > 0)
                {
                    return NoseWidth.GetValueOrDefault();
                }

                double distance = double.NaN;
                if (FirstRugaLateralLeft.HasValue && FirstRugaLateralLeft.Value.isNaN_Or_Infinity == false && FirstRugaLateralRight.HasValue && FirstRugaLateralRight.Value.isNaN_Or_Infinity == false && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid)
                {
                    distance = OcclusalPlane.Value.projectPoint(FirstRugaLateralLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstRugaLateralRight.Value));
                }
                else if (this.Mode == ModelAnalyseType.SingleArch &&  OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid)
                {
                    if (FirstPremolarPositionUpperLeft.HasValue && FirstPremolarPositionUpperLeft.Value.isNaN_Or_Infinity == false && FirstPremolarPositionUpperRight.HasValue && FirstPremolarPositionUpperRight.Value.isNaN_Or_Infinity == false)
                    {
                        distance = OcclusalPlane.Value.projectPoint(FirstPremolarPositionUpperLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstPremolarPositionUpperRight.Value));
                    }
                    else if (FirstPremolarPositionLowerLeft.HasValue && FirstPremolarPositionLowerLeft.Value.isNaN_Or_Infinity == false && FirstPremolarPositionLowerRight.HasValue && FirstPremolarPositionLowerRight.Value.isNaN_Or_Infinity == false)
                    {
                        distance = OcclusalPlane.Value.projectPoint(FirstPremolarPositionLowerLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstPremolarPositionLowerRight.Value));
                    }
                }
                return distance;
            }
        }

        public ToothPart UpperJaw
        {
            get
            {
                // Cached after the first successful lookup. A null result is not cached, so the
                // search repeats until a part is found. Dispose drops the cache and the next
                // access resolves it again.
                if (m_upperJaw == null)
                {
                    m_upperJaw = GetJaw(m_jaw, false);
                }
                return m_upperJaw;
            }
        }

        public ToothPart LowerJaw
        {
            get
            {
                if (m_lowerJaw == null)
                {
                    m_lowerJaw = GetJaw(m_jaw, true);
                }
                return m_lowerJaw;
            }
        }

        public ToothPart ToothPartForStorage
        {
            // Not cached, so every access searches the jaw again.
            get
            {
                return GetToothPartForStorage(m_jaw);
            }
        }

        /// <summary>
        /// Precedence is the occlusal plane normal, then the lower jaw part's own axis, then
        /// Vec3.NaN when no lower jaw part is found. The lower jaw is used even for upper-jaw
        /// cases.
        /// </summary>
        public Vec3 AxisOcclusal
        {
            get
            {
                if (this.OcclusalPlane.HasValue)
                    return this.OcclusalPlane.Value.Normal;

                if( LowerJaw == null )
                    return Vec3.NaN;

                return LowerJaw.AxisOcclusal;
            }
        }


        public ModelAnalyseType Mode
        {
            get
            {
                if (ToothPartForStorage != null)
                {
                    // Mode is read from metadata on every access. A missing key gives Default,
                    // which is 0, the same value as Advanced. A stored integer outside 0..2 yields
                    // an unnamed enum value that matches none of the mode checks.
                    return (ModelAnalyseType)(ToothPartForStorage.GetMeshData_Int("ModelAnalysis.Mode") ?? (int)ModelAnalyseType.Default);
                }
                // Without a storage part the result is Advanced, which is the same value as the
                // missing-key fallback above.
                return ModelAnalyseType.Advanced;
            }
        }

        // for planning one tooth we only plan the first premolar and adjust just after doing it

        public bool PlaceSecondMolar = true;

        // helper classes
        public class Style
        {
            /// <summary>
            /// Colours use =&gt; and are read from Config on every access. The other members are
            /// static fields set once when Style is first used, so SplineThickness does not follow
            /// later setting changes.
            /// </summary>
            public static Color SplineColor => Config.ColorParams.GetColor("ProstheticBaseMargin");
            public static Color SplineControlPointColor => Config.ColorParams.GetColor("ProstheticBaseMarginControlPoints");
            public static double SphereMarkerPointOpacity = 1.0;
            public static double SphereMarkerRadius = 0.035;
            public static double PlaneOpacity = 0.3;
            public static double IntersectionLinesThickness = 2.0;
            public static double IntersectionLinesOpacity = 1.0;
            public static double SplineThickness = Config.ApplicationSettings.PreparationMarginSplineThickness;
            public static double SplineControlPointRadius = 0.2;
            public static double SplineControlPointRadiusNearMouse = 0.25;
            public static double PlaneBorderThickness = 2.0;
            public static double PlaneRadiusFactor = 0.4;
            public static double PapillaIncisivaSphereRadius = 0.025;
            public static Color SphereMarkerColorRed = Color.Red;
            public static Color SphereMarkerColorBlue = Color.Blue;
            public static Color SphereMarkerColorGreen = Color.LightGreen;
            public static Color PlaneColor = Color.Red;
            public static Color OcclusalPlaneColor = Color.Green;
            public static Color LabialSurfaceLimitColor = Color.Red;
            public static Color InnerCorrectionAreaLinesColor = Color.Green;
            public static Color OuterCorrectionAreaLinesColor = Color.Blue;
            public static Color BasicStaticLinesColor = Color.Red;
            public static Color FinalSetupPlaneColor = Color.Red;
            public static Color RapheMedianPlaneColor = Color.Red;
            public static bool SphereLighting = true;
        }

        /// <summary>
        /// Default is an alias of Advanced (both 0), so every comparison with Default also matches
        /// Advanced. These numbers are stored as integers under ModelAnalysis.Mode; renumbering
        /// would change how saved cases are read.
        /// </summary>
        public enum ModelAnalyseType
        {
            Advanced = 0,
            Basic = Advanced + 1,
            Default = Advanced,
            SingleArch = Advanced + 2
        }

        public ProstheticModelAnalysisData(Viewer viewer, Jaw jaw, bool? ApplicapleTeethAreLowerOrUpper)
        {
            // Only stores references; nothing is read from metadata until RestoreFromMeshMetaData
            // is called.
            this.m_jaw = jaw;
            this.m_viewer = viewer;
            this.m_applicapleTeethAreLowerOrUpper = ApplicapleTeethAreLowerOrUpper;
        }

        /// <summary>
        /// The finalizer path releases nothing; viewer objects are freed only through Dispose().
        /// </summary>
        ~ProstheticModelAnalysisData()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the spline and sphere fields listed here are disposed. The cached jaw parts are
        /// just dropped, not disposed. A second call does nothing because of the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.RelievedPapillaeArea != null)
                    {
                        this.RelievedPapillaeArea.Dispose();
                        this.RelievedPapillaeArea = null;
                    }
                    if (this.PapillaIncisiva != null)
                    {
                        this.PapillaIncisiva.Dispose();
                        this.PapillaIncisiva = null;
                    }
                    if (this.PapillaIncisivaSphere != null)
                    {
                        this.PapillaIncisivaSphere.Dispose();
                        this.PapillaIncisivaSphere = null;
                    }
                    if (this.TuberculumAlveolareMandibulaeLeft != null)
                    {
                        this.TuberculumAlveolareMandibulaeLeft.Dispose();
                        this.TuberculumAlveolareMandibulaeLeft = null;
                    }
                    if (this.TuberculumAlveolareMandibulaeRight != null)
                    {
                        this.TuberculumAlveolareMandibulaeRight.Dispose();
                        this.TuberculumAlveolareMandibulaeRight = null;
                    }
                    if (this.TuberLeft != null)
                    {
                        this.TuberLeft.Dispose();
                        this.TuberLeft = null;
                    }
                    if (this.TuberRight != null)
                    {
                        this.TuberRight.Dispose();
                        this.TuberRight = null;
                    }
                    if (this.AlveolarRidgeLineLower != null)
                    {
                        this.AlveolarRidgeLineLower.Dispose();
                        this.AlveolarRidgeLineLower = null;
                    }
                    if (this.AlveolarRidgeLineUpper != null)
                    {
                        this.AlveolarRidgeLineUpper.Dispose();
                        this.AlveolarRidgeLineUpper = null;
                    }

                    // HINT: Since the projection plane visualizations are completely created at recompute points, they should be ok to forget.
                    if (this.m_lowerJaw != null)
                    {
                        this.m_lowerJaw = null;
                    }
                    if (this.m_upperJaw != null)
                    {
                        this.m_upperJaw = null;
                    }
                }
            }
            // Set on both paths, so even a finalizer run marks the instance as disposed.
            this.disposed = true;
        } // Dispose(bool disposing)

        // Shorted version of: Viewer.getToothPartForStorage
        private static ToothPart GetFirstToothPartOfGivenType(Jaw jaw, bool isLowerJaw, ToothPartType type)
        {
            // Returns the first part of the type flagged for the requested jaw. Parts with neither
            // flag set are never returned.
            if (jaw == null)
                return null;

            foreach (var toothPart in jaw.AllPartsOfType(type))
            {
                if (isLowerJaw && toothPart.IsLower.GetValueOrDefault(false))
                {
                    return toothPart;
                }

                if (!isLowerJaw && toothPart.IsUpper.GetValueOrDefault(false))
                {
                    return toothPart;
                }
            }
            return null;
        }

        // Shorted version of: Viewer.getToothPartForStorage
        public static ToothPart GetJaw(Jaw jaw, bool isLowerJaw)
        {
            // Prefers the unsegmented jaw and falls back to the antagonist; null when neither
            // exists or jaw is null.
            ToothPart unseg = GetFirstToothPartOfGivenType(jaw, isLowerJaw, ToothPartType.UnsegmentedJaw);
            if (unseg == null)
            {
                ToothPart antag = GetFirstToothPartOfGivenType(jaw, isLowerJaw, ToothPartType.Antagonist);
                unseg = antag;
            }
            return unseg;
        }

        // Shorted version of: Viewer.getToothPartForStorage
        public static ToothPart GetToothPartForStorage(Jaw jaw)
        {
            // Analysis metadata lives on the lower jaw part for lower-jaw denture cases and for
            // bite-template cases, otherwise on the upper jaw part. A null jaw gives null.
            if (jaw == null)
                return null;

            if (jaw.IsFullDentureOrSingleArchDentureCaseOnLowerJaw == false && jaw.IsProstheticBiteTemplateCase == false)
            {
                return GetJaw(jaw, false);// false => unsegmented upper jaw
            }
            return GetJaw(jaw, true);//true => unsegmented lower jaw
        }

        /// <summary>
        /// Reads only the keys that belong to the type. Fields it does not read keep their current
        /// values, so a second call does not clear landmarks of another mode. Returns without
        /// change when no storage part exists.
        /// </summary>
        public void RestoreFromMeshMetaData(ModelAnalyseType? modelAnalyseType = null)
        {
            ToothPart tp = ToothPartForStorage;
            if (tp == null) return;

            // A passed type overrides the stored Mode for this call only; the Mode property still
            // reads the key.
            ModelAnalyseType type = modelAnalyseType ?? this.Mode;

            var storedNormal = tp.GetMeshData_Direction("ModelAnalysis.OcclusalPlane.Normal");
            // The stored normal wins. Otherwise AxisOcclusal is used, which here is the current
            // OcclusalPlane normal or the lower jaw's axis. This normal builds the occlusal plane
            // below and is the ray direction for re-projecting tuber points.
            Vec3 normal = (storedNormal == null || storedNormal.Value.isNaN_Or_Infinity) ? this.AxisOcclusal : storedNormal.Value;
            Vec3? x;

            // Handles => OcclusalPlane, SelectedArticulator
            if (type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                x = tp.GetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane");
                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    this.OcclusalPlane = new CPlane(normal, x.GetValueOrDefault(Vec3.Zero));
                }

                this.SelectedArticulator = tp.GetMeshData_String("ModelAnalysis.OcclusalPlane.SelectedArticulator");
            }

            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                x = tp.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center");
                // A stored centre point takes precedence. The outline is read only when the centre
                // is absent or not finite, and only to derive a point from it.
                if (x == null || x.Value.isNaN_Or_Infinity == true)
                {
                    SplineCurveDrawingInterface spline = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.PapillaIncisiva");

                    // Hack for migration in pritaTraduct.cpp => TotalProsthesisRestoreCurve
                    if (spline != null)
                    {
                        // The temporary outline is bound to the upper jaw and recomputed before
                        // its Location is read. With no control points, x keeps the value read
                        // from the centre key.
                        spline.CurrentClickTargetObjectSingle = this.UpperJaw;
                        spline.RecomputeRenderPoints();
                        if (spline.ControlPointCount > 0)
                        {
                            x = spline.Location;
                            // The outline's location is snapped to the nearest point on the upper
                            // jaw surface.
                            if (x != null && this.UpperJaw != null)
                                x = this.UpperJaw.findNearestPoint(x.Value).LocationGlobal;
                        }

                        // Only the sphere survives; the temporary outline is disposed in every
                        // case.
                        spline.Dispose();
                    }
                }

                // For a missing or non-finite point, PapillaIncisivaSphere is left as it is.
                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    this.CreateOrUpdatePapillaIncisivaSphereVisualization(x.Value, type);
                }
            }
            else if (type == ModelAnalyseType.Default)
            {
                // Taken from C++ code
                SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.PapillaIncisiva");
                if (restored != null)
                {
                    // Default mode keeps the outline itself as PapillaIncisiva, with its control
                    // points hidden.
                    ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\PapillaIncisiva$", UpperJaw, restored);
                    restored.HideControlPoints = true;

                    // Hack for migration in
                    // pritaTraduct.cpp => RestoreFromMetaData => state = TotalProsthesisMovePapillaIncisiva
                    // The data in the ModelAnalysis.PapillaIncisiva.Center MetaData is the old format, which also worked
                    // but this will not be overwritten in later revisions, so hack it
                    if (PapillaIncisivaSphere == null)
                    {
                        // A sphere that already exists is not moved by this older centre key.
                        if (tp.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center") is Vec3 center)
                        {
                            CreateOrUpdatePapillaIncisivaSphereVisualization(center, type);

                            Vec3 renderPointCenter = restored.RenderPointCenter;
                            // The plane passes through the outline's render centre, with its
                            // normal pointing from there to the stored centre. Example: render
                            // centre (0,0,0) and centre (0,0,1) give normal (0,0,1).
                            PapillaIncisivaPlane = new CPlane(center - renderPointCenter, renderPointCenter);
                        }
                    }

                    PapillaIncisiva = restored;
                }
            }

            // A setting can switch this step off. ConfigureSplineCurveDrawingInterface ignores a
            // null restore result, so a missing outline leaves RelievedPapillaeArea null.
            if (type == ModelAnalyseType.Default && !Config.ApplicationSettings.TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea)
            {
                RelievedPapillaeArea = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.RelievedPapillaeArea");
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\RelievedPapillaArea$", UpperJaw, RelievedPapillaeArea);
                if (RelievedPapillaeArea != null)
                {
                    RelievedPapillaeArea.HideControlPoints = true;
                }
            }

            // Handles => TuberLeft, TuberRight
            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                x = tp.GetMeshData_Point("ModelAnalysis.Tuber_Left_Center");
                // Older data without a centre key is read from the outline and reduced to its
                // location; the outline is disposed afterwards.
                if (x == null || x.Value.isNaN_Or_Infinity == true)
                {
                    SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.Tuber_Left");

                    // Hack for migration in pritaTraduct.cpp => TotalProsthesisRestoreCurve
                    if (restored != null)
                    {
                        restored.CurrentClickTargetObjectSingle = this.UpperJaw;
                        restored.RecomputeRenderPoints();
                        if (restored.ControlPointCount > 0)
                        {
                            x = restored.Location;
                        }

                        restored.Dispose();
                    }
                }

                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    // A null result means the point is already within 0.01 of the upper jaw, or no
                    // ray hit it; the restored point is then kept.
                    x = ProjectPointOnMeshIfTooFar(x.Value, normal, this.UpperJaw) ?? x.GetValueOrDefault(x.Value); // This is needed to fix projection in multi headed armados (Head[0] was used to place this tuber)
                                                                                                                    // Existing possibility for inconsistency if mesh does not get re-projected
                                                                                                                    // (not a problem; alveolar ridge line projection works with edit point, and thats the old behavior as well)

                    this.CreateOrUpdateSphereVisualization(x.Value, ref TuberLeft, Style.SphereMarkerColorRed, Style.SphereMarkerRadius, Style.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$",
                            true, true);
                }
            }
            else if (type == ModelAnalyseType.Default)
            {
                // In Default mode the tubers stay splines, so the runtime type of TuberLeft
                // depends on the mode. The CenterOrNull getters handle both forms.
                SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.Tuber_Left");
                if (restored != null)
                {
                    ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\Tubers$", UpperJaw, restored);
                    if (restored != null)
                    {
                        restored.HideControlPoints = true;
                    }
                    TuberLeft = restored;
                }
            }

            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                x = tp.GetMeshData_Point("ModelAnalysis.Tuber_Right_Center");
                if (x == null || x.Value.isNaN_Or_Infinity == true)
                {
                    SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.Tuber_Right");

                    // Hack for migration in pritaTraduct.cpp => TotalProsthesisRestoreCurve
                    if (restored != null)
                    {
                        restored.CurrentClickTargetObjectSingle = this.UpperJaw;
                        restored.RecomputeRenderPoints();
                        if (restored.ControlPointCount > 0)
                        {
                            x = restored.Location;
                        }

                        restored.Dispose();
                    }
                }

                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    x = ProjectPointOnMeshIfTooFar(x.Value, normal, this.UpperJaw) ?? x.GetValueOrDefault(x.Value); // This is needed to fix projection in multi headed armados (Head[0] was used to place this tuber)
                                                                                                                    // Existing possibility for inconsistency if mesh does not get re-projected
                                                                                                                    // (not a problem; alveolar ridge line projection works with edit point, and thats the old behavior as well)

                    this.CreateOrUpdateSphereVisualization(x.Value, ref TuberRight, Style.SphereMarkerColorRed, Style.SphereMarkerRadius, Style.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$",
                            true, false);
                }
            }
            else if (type == ModelAnalyseType.Default)
            {
                SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.Tuber_Right");
                if (restored != null)
                {
                    ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\Tubers$", UpperJaw, restored);
                    restored.HideControlPoints = true;
                    TuberRight = restored;
                }
            }

            // Handles => TuberculumAlveolareMandibulaeLeft, TuberculumAlveolareMandibulaeRight
            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                // Tubercula belong to the lower jaw: outlines are bound to LowerJaw and points are
                // re-projected onto it. Passing null as isLeft gives these spheres no side label.
                x = tp.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center");
                if (x == null || x.Value.isNaN_Or_Infinity == true)
                {
                    SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.TuberculumAlveolareMandibulae_Left");

                    // Hack for migration in pritaTraduct.cpp => TotalProsthesisRestoreCurve
                    if (restored != null)
                    {
                        restored.CurrentClickTargetObjectSingle = this.LowerJaw;
                        restored.RecomputeRenderPoints();
                        if (restored.ControlPointCount > 0)
                        {
                            x = restored.Location;
                        }

                        restored.Dispose();
                    }
                }

                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    x = ProjectPointOnMeshIfTooFar(x.Value, normal, this.LowerJaw) ?? x.GetValueOrDefault(x.Value); // This is needed to fix projection in multi headed armados (Head[0] was used to place this tuber)
                                                                                                                   // Existing possibility for inconsistency if mesh does not get re-projected
                                                                                                                   // (not a problem; alveolar ridge line projection works with edit point, and thats the old behavior as well)

                    string sphereVisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
                    this.CreateOrUpdateSphereVisualization(x.Value, ref TuberculumAlveolareMandibulaeLeft, Style.SphereMarkerColorRed,
                        Style.SphereMarkerRadius, Style.SphereLighting, sphereVisibilityGroupName, true, null);
                }
            }
            else if (type == ModelAnalyseType.Default)
            {
                // Unlike the tuber branch, the field is assigned even when nothing was stored, so
                // a missing outline sets it to null.
                SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.TuberculumAlveolareMandibulae_Left");
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$", this.LowerJaw, restored);
                if (restored != null)
                {
                    restored.HideControlPoints = true;
                }
                TuberculumAlveolareMandibulaeLeft = restored;
            }

            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.SingleArch)
            {
                x = tp.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center");
                if (x == null || x.Value.isNaN_Or_Infinity == true)
                {
                    SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.TuberculumAlveolareMandibulae_Right");

                    // Hack for migration in pritaTraduct.cpp => TotalProsthesisRestoreCurve
                    if (restored != null)
                    {
                        restored.CurrentClickTargetObjectSingle = this.LowerJaw;
                        restored.RecomputeRenderPoints();
                        if (restored.ControlPointCount > 0)
                        {
                            x = restored.Location;
                        }

                        restored.Dispose();
                    }
                }

                if (x != null && x.Value.isNaN_Or_Infinity == false)
                {
                    x = ProjectPointOnMeshIfTooFar(x.Value, normal, this.LowerJaw) ?? x.GetValueOrDefault(x.Value); // This is needed to fix projection in multi headed armados (Head[0] was used to place this tuber)
                                                                                                                   // Existing possibility for inconsistency if mesh does not get re-projected
                                                                                                                   // (not a problem; alveolar ridge line projection works with edit point, and thats the old behavior as well)

                    string sphereVisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
                    this.CreateOrUpdateSphereVisualization(x.Value, ref TuberculumAlveolareMandibulaeRight, Style.SphereMarkerColorRed,
                        Style.SphereMarkerRadius, Style.SphereLighting, sphereVisibilityGroupName, true, null);
                }
            }
            else if (type == ModelAnalyseType.Default)
            {
                SplineCurveDrawingInterface restored = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "ModelAnalysis.TuberculumAlveolareMandibulae_Right");
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$", this.LowerJaw, restored);
                if (restored != null)
                {
                    restored.HideControlPoints = true;
                }
                TuberculumAlveolareMandibulaeRight = restored;
            }

            if (type == ModelAnalyseType.Default)
            {
                // The upper ridge line is restored only in Default, the lower one in Default and
                // Basic; SingleArch restores neither.
                AlveolarRidgeLineUpper = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.AlveolarRidgeLine_Upper");
                if (AlveolarRidgeLineUpper != null)
                    AlveolarRidgeLineUpper = ConfigureAlveolarRidgeLine(UpperJaw, AlveolarRidgeLineUpper, true);
            }
            if (type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic)
            {
                AlveolarRidgeLineLower = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(ToothPartForStorage, "ModelAnalysis.AlveolarRidgeLine_Lower");
                if (AlveolarRidgeLineLower != null)
                    AlveolarRidgeLineLower = ConfigureAlveolarRidgeLine(LowerJaw, AlveolarRidgeLineLower, false);
            }

            // Hides control points on every spline found by reflection, overriding what the steps
            // above set.
            SetVisibilityOfSplineControlPoints(hideControlPoints: true);

            if (type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic)
            {
                // Only Default and Basic read the ruga points, which is why Distance1323 falls
                // back to premolar pairs in SingleArch.
                this.FirstRugaLateralLeft = tp.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Left");
                this.FirstRugaLateralRight = tp.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Right");
            }
            if (type == ModelAnalyseType.Default)
            {
                this.RaphePterygomandibularisLeft = tp.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Left");
                this.RaphePterygomandibularisRight = tp.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Right");
            }

            // Despite its name, this only chooses the arch for SingleArch. true reads the upper
            // premolars, upper molars and upper raphe plane. false or null reads the lingual
            // frenulum, lower molars and lower raphe plane.
            bool isSingleArch = this.m_applicapleTeethAreLowerOrUpper.GetValueOrDefault(false);
            if ((type == ModelAnalyseType.SingleArch && isSingleArch) || type == ModelAnalyseType.Default)
            {
                this.FirstPremolarPositionUpperLeft = tp.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftUpper");
                this.FirstPremolarPositionUpperRight = tp.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightUpper");
            }
            // Lower premolar positions are read in every mode. Distance1323 and the lower guide
            // planes rely on them being present even in SingleArch.
            this.FirstPremolarPositionLowerLeft = tp.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftLower");
            this.FirstPremolarPositionLowerRight = tp.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightLower");

            if (type == ModelAnalyseType.Default)
            {
                this.CheekFraenumLeft = tp.GetMeshData_Point("ModelAnalysis.CheekFraenum_Left");
                this.CheekFraenumRight = tp.GetMeshData_Point("ModelAnalysis.CheekFraenum_Right");
            }

            // && binds tighter than ||, so this reads as (SingleArch and not isSingleArch) or
            // Default.
            if (type == ModelAnalyseType.SingleArch && isSingleArch == false || type == ModelAnalyseType.Default)
            {
                this.LingualFrenulum = tp.GetMeshData_Point("ModelAnalysis.LingualFrenulum");
            }

            if (type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic)
            {
                this.FrontalRidgeLineCenter = tp.GetMeshData_Point("ModelAnalysis.FrontalRidgeLineCenter");
            }

            if (type == ModelAnalyseType.SingleArch && isSingleArch || type == ModelAnalyseType.Default)
            {
                this.MolarPointUpperLeft = tp.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperLeft");
                this.MolarPointUpperRight = tp.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperRight");
            }
            if ((type == ModelAnalyseType.SingleArch && isSingleArch == false || type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic))
            {
                this.MolarPointLowerLeft = tp.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerLeft");
                this.MolarPointLowerRight = tp.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerRight");
            }

            if (type == ModelAnalyseType.Basic || type == ModelAnalyseType.Default)
            {
                this.StopLineLeft = tp.GetMeshData_Point("ModelAnalysis.StopLine_Left");
                this.StopLineRight = tp.GetMeshData_Point("ModelAnalysis.StopLine_Right");
            }

            if (((type == ModelAnalyseType.SingleArch && isSingleArch) || type == ModelAnalyseType.Default || type == ModelAnalyseType.Basic))
            {
                // Read in Basic as well. This is the only raphe plane Basic has, and placement
                // uses it for both arches.
                x = tp.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneUpperJaw.Center");
                var dir = tp.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal");
                if (x != null && x.Value.isNaN_Or_Infinity == false && dir != null && dir.Value.isNaN_Or_Infinity == false)
                {
                    this.RapheMedianPlaneUpperJaw = new CPlane(dir.GetValueOrDefault(), x.GetValueOrDefault());
                }
            }

            if ((type == ModelAnalyseType.SingleArch && isSingleArch == false || type == ModelAnalyseType.Default))
            {
                x = tp.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneLowerJaw.Center");
                var dir = tp.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneLowerJaw.Normal");
                if (x != null && x.Value.isNaN_Or_Infinity == false && dir != null && dir.Value.isNaN_Or_Infinity == false)
                {
                    this.RapheMedianPlaneLowerJaw = new CPlane(dir.GetValueOrDefault(), x.GetValueOrDefault());
                }
            }

            if (type == ModelAnalyseType.Default)
            {
                // Only Default stores labial limits. Basic and SingleArch derive the upper one in
                // LabialSurfacesLimitUpperJawUsedForPlacement.
                x = tp.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitUpperJaw.Center");
                var dir = tp.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitUpperJaw.Normal");
                if (x != null && x.Value.isNaN_Or_Infinity == false && dir != null && dir.Value.isNaN_Or_Infinity == false)
                {
                    this.LabialSurfacesLimitUpperJaw = new CPlane(dir.GetValueOrDefault(), x.GetValueOrDefault());
                }

                x = tp.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitLowerJaw.Center");
                dir = tp.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitLowerJaw.Normal");
                if (x != null && x.Value.isNaN_Or_Infinity == false && dir != null && dir.Value.isNaN_Or_Infinity == false)
                {
                    this.LabialSurfacesLimitLowerJaw = new CPlane(dir.GetValueOrDefault(), x.GetValueOrDefault());
                }
            }

            // Final setup lines are read in every mode and are not recomputed during restore.
            RestoreFinalSetupLines(tp);

            // Read in every mode. A missing key leaves null, which Distance1323 ignores.
            this.NoseWidth = tp.GetMeshData_Double("ModelAnalysis.NoseWidth");

            // Runs last because it needs every landmark above; it keeps the stored final setup
            // lines.
            UpdateCommonCorrectionAreas();
        }

        /// <summary>
        /// A normal plus a centre is the current format for each quadrant. The older
        /// normal-plus-distance form is tried only when the centre key is absent. A present but
        /// non-finite centre, or an invalid normal, leaves the field unchanged.
        /// </summary>
        private void RestoreFinalSetupLines(ToothPart tp)
        {
            if (tp == null)
                return;

            Vec3? x;
            var normal = tp.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Left_Normal");

            x = tp.GetMeshData_Point("ModelAnalysis.FinalSetupLineLower_Left_Center");
            if (normal != null && normal.Value.isNaN_Or_Infinity == false && x != null && x.Value.isNaN_Or_Infinity == false)
            {
                this.FinalSetupLineLowerLeft = new CPlane(normal.Value, x.Value);
            }
            else if (normal != null && normal.Value.isNaN_Or_Infinity == false && x == null)
            {
                // compatibility: Only distance to origin (old format)
                // Is also used in Dental64bit
                var dist = tp.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Left_DistanceToOrigin");
                if (dist != null)
                {
                    this.FinalSetupLineLowerLeft = new CPlane(normal.GetValueOrDefault(), dist.GetValueOrDefault());
                }
            }

            normal = tp.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Right_Normal");
            x = tp.GetMeshData_Point("ModelAnalysis.FinalSetupLineLower_Right_Center");
            if (normal != null && normal.Value.isNaN_Or_Infinity == false && x != null && x.Value.isNaN_Or_Infinity == false)
            {
                this.FinalSetupLineLowerRight = new CPlane(normal.Value, x.Value);
            }
            else if (normal != null && normal.Value.isNaN_Or_Infinity == false && x == null)
            {
                // compatibility: Only distance to origin (old format)
                // Is also used in Dental64bit
                var dist = tp.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Right_DistanceToOrigin");
                if (dist != null)
                {
                    this.FinalSetupLineLowerRight = new CPlane(normal.GetValueOrDefault(), dist.GetValueOrDefault());
                }
            }

            normal = tp.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Left_Normal");
            x = tp.GetMeshData_Point("ModelAnalysis.FinalSetupLineUpper_Left_Center");
            if (normal != null && normal.Value.isNaN_Or_Infinity == false && x != null && x.Value.isNaN_Or_Infinity == false)
            {
                this.FinalSetupLineUpperLeft = new CPlane(normal.Value, x.Value);
            }
            else if (normal != null && normal.Value.isNaN_Or_Infinity == false && x == null)
            {
                // compatibility: Only distance to origin (old format)
                // Is also used in Dental64bit
                var dist = tp.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Left_DistanceToOrigin");
                if (dist != null)
                {
                    this.FinalSetupLineUpperLeft = new CPlane(normal.GetValueOrDefault(), dist.GetValueOrDefault());
                }
            }

            normal = tp.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Right_Normal");
            x = tp.GetMeshData_Point("ModelAnalysis.FinalSetupLineUpper_Right_Center");
            if (normal != null && normal.Value.isNaN_Or_Infinity == false && x != null && x.Value.isNaN_Or_Infinity == false)
            {
                this.FinalSetupLineUpperRight = new CPlane(normal.Value, x.Value);
            }
            else if (normal != null && normal.Value.isNaN_Or_Infinity == false && x == null)
            {
                // compatibility: Only distance to origin (old format)
                // Is also used in Dental64bit
                var dist = tp.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Right_DistanceToOrigin");
                if (dist != null)
                {
                    this.FinalSetupLineUpperRight = new CPlane(normal.GetValueOrDefault(), dist.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Every key the model analysis writes must appear in this list. Outlines use the _Points,
        /// _Directions, _Types, _closedCurve and _splineType suffixes. Removing ModelAnalysis.Mode
        /// makes Mode fall back to Default afterwards.
        /// </summary>
        public static void DiscardPreviousAnalysis(List<ToothPart> toothParts)
        {
            List<string> removeKeys = new List<string>()
            {
                "ModelAnalysis.Mode",
                "ModelAnalysis.OcclusalPlane.PointOnPlane",
                "ModelAnalysis.OcclusalPlane.SelectedArticulator",
                "ModelAnalysis.OcclusalPlane.Normal",
                "ModelAnalysis.NoseWidth",
                "ModelAnalysis.PapillaIncisiva_Points",
                "ModelAnalysis.PapillaIncisiva_Directions",
                "ModelAnalysis.PapillaIncisiva_Types",
                "ModelAnalysis.PapillaIncisiva_closedCurve",
                "ModelAnalysis.PapillaIncisiva_splineType",
                "ModelAnalysis.PapillaIncisiva.Center",
                "ModelAnalysis.Tuber_Left_Points",
                "ModelAnalysis.Tuber_Left_Directions",
                "ModelAnalysis.Tuber_Left_Types",
                "ModelAnalysis.Tuber_Left_closedCurve",
                "ModelAnalysis.Tuber_Left_splineType",
                "ModelAnalysis.Tuber_Left_Center",
                "ModelAnalysis.Tuber_Right_Points",
                "ModelAnalysis.Tuber_Right_Directions",
                "ModelAnalysis.Tuber_Right_Types",
                "ModelAnalysis.Tuber_Right_closedCurve",
                "ModelAnalysis.Tuber_Right_splineType",
                "ModelAnalysis.Tuber_Right_Center",
                "ModelAnalysis.FirstRugaLateral_Left",
                "ModelAnalysis.FirstRugaLateral_Right",
                "ModelAnalysis.RaphePterygomandibularis_Left",
                "ModelAnalysis.RaphePterygomandibularis_Right",
                "ModelAnalysis.FirstPremolarPosition_LeftUpper",
                "ModelAnalysis.FirstPremolarPosition_RightUpper",
                "ModelAnalysis.FirstPremolarPosition_LeftLower",
                "ModelAnalysis.FirstPremolarPosition_RightLower",
                "ModelAnalysis.RapheMedianPlaneUpperJaw.Center",
                "ModelAnalysis.RapheMedianPlaneUpperJaw.Normal",
                "ModelAnalysis.RapheMedianPlaneLowerJaw.Center",
                "ModelAnalysis.RapheMedianPlaneLowerJaw.Normal",
                "ModelAnalysis.LabialSurfacesLimitUpperJaw.Center",
                "ModelAnalysis.LabialSurfacesLimitUpperJaw.Normal",
                "ModelAnalysis.LabialSurfacesLimitLowerJaw.Center",
                "ModelAnalysis.LabialSurfacesLimitLowerJaw.Normal",
                "ModelAnalysis.CheekFraenum_Left",
                "ModelAnalysis.CheekFraenum_Right",
                "ModelAnalysis.LingualFrenulum",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_Points",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_Directions",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_Types",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_closedCurve",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_splineType",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_Points",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_Directions",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_Types",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_closedCurve",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_splineType",
                "ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center",
                "ModelAnalysis.FrontalRidgeLineCenter",
                "ModelAnalysis.AlveolarRidgeLine_Lower_Points",
                "ModelAnalysis.AlveolarRidgeLine_Lower_Directions",
                "ModelAnalysis.AlveolarRidgeLine_Lower_Types",
                "ModelAnalysis.AlveolarRidgeLine_Lower_closedCurve",
                "ModelAnalysis.AlveolarRidgeLine_Lower_splineType",
                "ModelAnalysis.AlveolarRidgeLine_Upper_Points",
                "ModelAnalysis.AlveolarRidgeLine_Upper_Directions",
                "ModelAnalysis.AlveolarRidgeLine_Upper_Types",
                "ModelAnalysis.AlveolarRidgeLine_Upper_closedCurve",
                "ModelAnalysis.AlveolarRidgeLine_Upper_splineType",
                "ModelAnalysis.MolarPoint_UpperLeft",
                "ModelAnalysis.MolarPoint_UpperRight",
                "ModelAnalysis.MolarPoint_LowerLeft",
                "ModelAnalysis.MolarPoint_LowerRight",
                "ModelAnalysis.StopLine_Left",
                "ModelAnalysis.StopLine_Right",
                "ModelAnalysis.FinalSetupLineLower_Left_Normal",
                "ModelAnalysis.FinalSetupLineLower_Left_Center",
                "ModelAnalysis.FinalSetupLineLower_Right_Normal",
                "ModelAnalysis.FinalSetupLineLower_Right_Center",
                "ModelAnalysis.FinalSetupLineUpper_Left_Normal",
                "ModelAnalysis.FinalSetupLineUpper_Left_Center",
                "ModelAnalysis.FinalSetupLineUpper_Right_Normal",
                "ModelAnalysis.FinalSetupLineUpper_Right_Center",

                "ModelAnalysis.FinalSetupLineUpper_Right_DistanceToOrigin",
                "ModelAnalysis.FinalSetupLineUpper_Left_DistanceToOrigin",
                "ModelAnalysis.FinalSetupLineLower_Left_DistanceToOrigin",
                "ModelAnalysis.FinalSetupLineLower_Right_DistanceToOrigin",

                "ModelAnalysis.RelievedPapillaeArea_splineType",
                "ModelAnalysis.RelievedPapillaeArea_Points",
                "ModelAnalysis.RelievedPapillaeArea_closedCurve",
                "ModelAnalysis.RelievedPapillaeArea_Directions",
                "ModelAnalysis.RelievedPapillaeArea_Types",
            };
            foreach (ToothPart tp in toothParts)
            {
                foreach (string key in removeKeys)
                {
                    // Each key is cleared by writing null through the int setter, whatever type it
                    // was stored with.
                    tp.SetMeshData_Int(key, null);
                }
                // When Viewer.CustomerID is 0, any key still starting with "modelanalysis."
                // (case-insensitive) is listed in a message box. This flags keys that are written
                // elsewhere but missing from the list above.
                if (Viewer.CustomerID == 0)
                {
                    var leftOvers = tp.GetMeshDataKeys().Where(key => key.ToLowerInvariant().StartsWith("modelanalysis."));
                    if (leftOvers.Any())
                    {
                        SolverenMessageBox.Show("Dear developer, why is there still ModelAnalysis related metadata? The following keywords were found:\n\n" + string.Join("\n", leftOvers));
                    }
                }
            }
        }

        public void SetVisibilityOfSplineControlPoints(bool hideControlPoints)
        {
            // ExistingViewerObjects never returns null. A new public spline field is therefore
            // covered without changes here.
            List<ViewerObject> allSplines = ExistingViewerObjects;
            foreach (var splineObject in allSplines?.Where(vo => vo is SplineCurveDrawingInterface))
            {
                if (splineObject != null)
                {
                    (splineObject as SplineCurveDrawingInterface).HideControlPoints = hideControlPoints;
                }
            }
        }

        private void InvalidateCommonCorrectionAreas()
        {
            this.CommonInnerCorrectionUpperRight = this.CommonInnerCorrectionUpperLeft = this.CommonInnerCorrectionLowerRight = this.CommonInnerCorrectionLowerLeft = this.CommonOuterCorrectionUpperRight = this.CommonOuterCorrectionUpperLeft = this.CommonOuterCorrectionLowerRight = this.CommonOuterCorrectionLowerLeft = null;
        }

        /// <summary>
        /// Clears all common planes first, so an early return or an exception never leaves results
        /// computed from older landmarks.
        /// </summary>
        private void UpdateCommonCorrectionAreas(bool saveFinalSetupLineComputation = false)
        {
            InvalidateCommonCorrectionAreas();

            // Any missing input ends the method here, after all eight common planes were already
            // cleared, so they are null rather than left over from older landmarks. Basic and
            // SingleArch restore the tubercula as spheres, not splines, so this check fails in
            // those modes and the common areas stay null. Only the lower-left premolar is checked;
            // other missing landmarks reach FindFinalSetupLines as default(CPlane) values.
            if (!this.OcclusalPlane.HasValue || this.AxisOcclusal.isNaN || !this.RapheMedianPlaneLowerJaw.HasValue || !this.RapheMedianPlaneUpperJaw.HasValue || this.UpperJaw == null || this.LowerJaw == null ||
                     !this.FirstPremolarPositionLowerLeft.HasValue || TuberculumAlveolareMandibulaeLeft == null || (TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface) == false || TuberculumAlveolareMandibulaeRight == null || (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface) == false)
                return;

            try
            {
                // Projection Planes
                CPlane out_FinalSetupLineLowerLeft = CPlane.NaN, out_FinalSetupLineLowerRight = CPlane.NaN, out_FinalSetupLineUpperLeft = CPlane.NaN, out_FinalSetupLineUpperRight = CPlane.NaN;
                CPlane out_CommonOuterCorrectionLowerLeft = CPlane.NaN, out_CommonOuterCorrectionLowerRight = CPlane.NaN, out_CommonOuterCorrectionUpperLeft = CPlane.NaN, out_CommonOuterCorrectionUpperRight = CPlane.NaN;
                CPlane out_CommonInnerCorrectionLowerLeft = CPlane.NaN, out_CommonInnerCorrectionLowerRight = CPlane.NaN, out_CommonInnerCorrectionUpperLeft = CPlane.NaN, out_CommonInnerCorrectionUpperRight = CPlane.NaN;
                // The guide planes are read through their getters, so each is computed from the
                // current landmarks. Missing ones are passed as default(CPlane).
                ProstheticModelAnalysisData.FindFinalSetupLines(this.OcclusalPlane.GetValueOrDefault(), this.RapheMedianPlaneLowerJaw.GetValueOrDefault(), this.RapheMedianPlaneUpperJaw.GetValueOrDefault(), this.BasicStaticLowerLeft.GetValueOrDefault(),
                    this.BasicStaticLowerRight.GetValueOrDefault(), this.BasicStaticUpperLeft.GetValueOrDefault(), this.BasicStaticUpperRight.GetValueOrDefault(), this.OuterCorrectionLowerLeft.GetValueOrDefault(), this.OuterCorrectionLowerRight.GetValueOrDefault(),
                    this.OuterCorrectionUpperLeft.GetValueOrDefault(), this.OuterCorrectionUpperRight.GetValueOrDefault(), this.InnerCorrectionLowerLeft.GetValueOrDefault(), this.InnerCorrectionLowerRight.GetValueOrDefault(),
                    this.InnerCorrectionUpperLeft.GetValueOrDefault(), this.InnerCorrectionUpperRight.GetValueOrDefault(), this.LowerJaw, this.UpperJaw, out out_FinalSetupLineLowerLeft, out out_FinalSetupLineLowerRight, out out_FinalSetupLineUpperLeft, out out_FinalSetupLineUpperRight,
                    out out_CommonOuterCorrectionLowerLeft, out out_CommonOuterCorrectionLowerRight, out out_CommonOuterCorrectionUpperLeft, out out_CommonOuterCorrectionUpperRight,
                    out out_CommonInnerCorrectionLowerLeft, out out_CommonInnerCorrectionLowerRight, out out_CommonInnerCorrectionUpperLeft, out out_CommonInnerCorrectionUpperRight);

                // Restore passes false, so the stored final setup lines survive and only the
                // common planes are recomputed.
                if (saveFinalSetupLineComputation)
                {
                    FinalSetupLineLowerLeft = out_FinalSetupLineLowerLeft;
                    FinalSetupLineLowerRight = out_FinalSetupLineLowerRight;
                    FinalSetupLineUpperLeft = out_FinalSetupLineUpperLeft;
                    FinalSetupLineUpperRight = out_FinalSetupLineUpperRight;
                }

                CommonOuterCorrectionLowerLeft = out_CommonOuterCorrectionLowerLeft;
                CommonOuterCorrectionLowerRight = out_CommonOuterCorrectionLowerRight;
                CommonOuterCorrectionUpperLeft = out_CommonOuterCorrectionUpperLeft;
                CommonOuterCorrectionUpperRight = out_CommonOuterCorrectionUpperRight;
                CommonInnerCorrectionLowerLeft = out_CommonInnerCorrectionLowerLeft;
                CommonInnerCorrectionLowerRight = out_CommonInnerCorrectionLowerRight;
                CommonInnerCorrectionUpperLeft = out_CommonInnerCorrectionUpperLeft;
                CommonInnerCorrectionUpperRight = out_CommonInnerCorrectionUpperRight;
            }
            catch (System.Exception ex)
            {
                SolverenMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the stored final setup lines with freshly computed ones, as well as the
        /// common planes.
        /// </summary>
        public void UpdateFinalSetupLineAndCommonCorrectionAreasInternal()
        {
            UpdateCommonCorrectionAreas(true);
        }

        public void UpdateCommonCorrectionAreas()
        {
            UpdateCommonCorrectionAreas(false);
        }

        public void HideAllParts()
        {
            // Only viewer objects held in public fields are hidden. The CPlane values have no
            // visual here, and the jaws are private.
            foreach (ViewerObject vo in ExistingViewerObjects)
            {
                vo.Visible = false;
            }
        }

        public void CreateOrUpdatePapillaIncisivaVisualization()
        {
            // Reuses PapillaIncisiva when it holds a spline. When it is null or another kind of
            // object, a new degree-3 spline is created and stored.
            SplineCurveDrawingInterface spline = (PapillaIncisiva as SplineCurveDrawingInterface) ?? new SplineCurveDrawingInterface(m_viewer, true, true, 3);
            ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\PapillaIncisiva$", UpperJaw, spline);
            PapillaIncisiva = spline;
        }

        private void ConfigureSplineCurveDrawingInterface(string splineVisibilityGroupName, ToothPart splineCurrentClickTargetObjectSingle, SplineCurveDrawingInterface spline)
        {
            // Does nothing for null, so callers may pass a restore result unchecked.
            if (spline == null)
                return;

            spline.ControlPointRadius = Style.SplineControlPointRadius;
            spline.ControlPointRadiusNearMouse = Style.SplineControlPointRadiusNearMouse;
            spline.ColorOfLine = spline.ColorOfErrors = Style.SplineColor;
            spline.ColorOfControlPoints = Style.SplineControlPointColor;
            spline.LineThickness = Style.SplineThickness;
            // The click target is set before RecomputeRenderPoints, so render points are computed
            // against this jaw.
            spline.CurrentClickTargetObjectSingle = splineCurrentClickTargetObjectSingle;
            spline.RecomputeRenderPoints();
            spline.VisibilityGroupName = splineVisibilityGroupName;
        }

        public void CreateOrUpdateRelievedPapillaVisualization()
        {
            if (RelievedPapillaeArea == null)
            {
                RelievedPapillaeArea = new SplineCurveDrawingInterface(m_viewer, true, true, 3);
            }
            ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\RelievedPapillaArea$", this.UpperJaw, RelievedPapillaeArea);
        }

        public void CreateOrUpdatePapillaIncisivaSphereVisualization(Vec3 position, ModelAnalyseType mode)
        {
            // The visibility group follows the stored Mode property, while the colour below
            // follows the mode argument. The two can differ when RestoreFromMeshMetaData is called
            // with an explicit type.
            var visibilityGroupName = Mode == ModelAnalyseType.SingleArch ? "TotalProsthesis.ModelAnalysis\\CentralIncisors$" : "TotalProsthesis.ModelAnalysis\\PapillaIncisiva$";
            Color color = mode == ModelAnalyseType.Basic || mode == ModelAnalyseType.SingleArch ? Style.SphereMarkerColorRed : Style.SphereMarkerColorBlue;
            // 0.025 * 20 gives a radius of 0.5. Because radiusRelativeToView is false, this is an
            // absolute size, unlike the view-relative 0.035 used for tubers.
            double radius = Style.PapillaIncisivaSphereRadius * 20;

            this.CreateOrUpdateSphereVisualization(position, ref this.PapillaIncisivaSphere, color, radius, Style.SphereLighting, 
                visibilityGroupName, false, null);
        }

        /// <summary>
        /// An existing sphere is only moved; the colour, radius, label and visibility group passed
        /// in are ignored. isLeft adds a translated Left/Right label, and null adds none. With
        /// alwaysCreate, a new marker is added and stored in sphere.
        /// </summary>
        public void CreateOrUpdateSphereVisualization(Vec3 position, ref ViewerObject sphere, Color sphereColor, double radius, bool sphereLighting, string sphereVisibilityGroupName,
            bool radiusRelativeToView, bool? isLeft, bool alwaysCreate = false)
        {
            if (sphere == null || alwaysCreate)
            {
                sphere = m_viewer.AddSphereMarker(position, radius, sphereColor, radiusRelativeToView);
                sphere.Lighting = sphereLighting;
                sphere.VisibilityGroupName = sphereVisibilityGroupName;
                sphere.Opacity = Style.SphereMarkerPointOpacity;
                if (isLeft != null)
                {
                    (sphere as SphereObject).FontSize = 0.05;
                    (sphere as SphereObject).Text = isLeft.Value ? ConfigBase.Translation["Left"] : ConfigBase.Translation["Right"];
                }
            }
            else
            {
                sphere.Location = position;
            }
        }

        /// <summary>
        /// tuberLeft and tuberRight must be non-null splines. Their render points nearest to the
        /// centre start and end the ridge line.
        /// </summary>
        private SplineCurveDrawingInterface DetectAlveolarRidgeLine(ToothPart jaw, SplineCurveDrawingInterface tuberLeft, SplineCurveDrawingInterface tuberRight, Vec3 splineCenterPoint, Vec3 positionLeftOfCenter, Vec3 positionRightOfCenter)
        {
            SplineCurveDrawingInterface ret = new SplineCurveDrawingInterface(jaw.Scene, addToScene: true, selectable: false, degree: 3);
            ret.CurrentClickTargetObjectSingle = jaw;

            // The control point direction follows the occlusal axis for the upper jaw and points
            // against it for the lower jaw.
            Vec3 direction = jaw.IsLower.GetValueOrDefault(false) ? -this.AxisOcclusal : this.AxisOcclusal;

            // The index variables are shared by both lookups and their values are not used
            // afterwards.
            int indexInOneSpline = 0, indexInOtherSpline = 0;
            Vec3 nearestPointOnTuberLeft = tuberLeft.GetNearestRenderPoint(splineCenterPoint, ref indexInOneSpline, ref indexInOtherSpline);
            Vec3 nearestPointOnTuberRight = tuberRight.GetNearestRenderPoint(splineCenterPoint, ref indexInOneSpline, ref indexInOtherSpline);

            // The order is left tuber, left point, centre, right point, right tuber. Reordering
            // changes the spline's shape and running direction.
            ret.AddControlPoint(nearestPointOnTuberLeft, direction);
            ret.AddControlPoint(positionLeftOfCenter, direction);
            ret.AddControlPoint(splineCenterPoint, direction);
            ret.AddControlPoint(positionRightOfCenter, direction);
            ret.AddControlPoint(nearestPointOnTuberRight, direction);

            ret.AllowAddingPointsAfterLast = false; // Keep this spline isolated

            // With the setting on, render points follow a directional projection onto the jaw;
            // otherwise the default click-target projection stays active.
            if (Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine)
            {
                this.ProjectAlveolarRidgeLineOnToothPartInGivenDirection(jaw, ret);
            }
            else
            {
                ret.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
            }
            ret.RecomputeRenderPoints();
            return ret;
        }

        private void ProjectAlveolarRidgeLineOnToothPartInGivenDirection(ToothPart jaw, SplineCurveDrawingInterface spline)
        {
            // Turns off the click-target projection of render points and installs a directional
            // evaluator along the occlusal axis, flipped for the lower jaw.
            spline.CurrentClickTargetObjectDoNotProjectRenderPoints = true;
            Vec3 direction = jaw.IsLower.GetValueOrDefault(false) ? -this.AxisOcclusal : this.AxisOcclusal;
            spline.SetDirectionalProjectionToMeshSplineEvaluator(jaw, direction);
        }

        /// <summary>
        /// The upper line runs through the papilla sphere, the tubers and the first ruga points.
        /// The lower line runs through the frontal ridge centre, the tubercula and the lower
        /// premolars.
        /// </summary>
        public void CreateOrUpdateAlveolarRidgeLineVisualization(bool isUpper)
        {
            SplineCurveDrawingInterface spline;
            ToothPart jaw;
            Vec3? splineCenterPoint = null;
            Vec3? tuberLeftCenter, tuberRightCenter;
            ViewerObject tuberLeft, tuberRight;
            Vec3? positionLeftOfCenter, positionRightOfCenter;

            if (isUpper)
            {
                jaw = this.UpperJaw;
                if (PapillaIncisivaSphere != null)
                {
                    splineCenterPoint = PapillaIncisivaSphere.Location;
                }
                tuberLeft = this.TuberLeft;
                tuberRight = this.TuberRight;
                tuberLeftCenter = this.TuberLeftCenterOrNull;
                tuberRightCenter = this.TuberRightCenterOrNull;

                positionLeftOfCenter = this.FirstRugaLateralLeft;
                positionRightOfCenter = this.FirstRugaLateralRight;
            }
            else
            {
                jaw = this.LowerJaw;
                splineCenterPoint = this.FrontalRidgeLineCenter;
                tuberLeft = this.TuberculumAlveolareMandibulaeLeft;
                tuberRight = this.TuberculumAlveolareMandibulaeRight;
                tuberLeftCenter = this.TuberculumAlveolareMandibulaeLeftCenterOrNull;
                tuberRightCenter = this.TuberculumAlveolareMandibulaeRightCenterOrNull;

                positionLeftOfCenter = this.FirstPremolarPositionLowerLeft;
                positionRightOfCenter = this.FirstPremolarPositionLowerRight;
            }

            // A missing or zero axis or a missing jaw returns silently, as does any missing
            // landmark below; the current ridge line is left unchanged.
            if (this.AxisOcclusal.isNaN_Or_Infinity || this.AxisOcclusal.isZeroVector || jaw == null)
            {
                return;
            }

            if (!tuberLeftCenter.HasValue || !tuberRightCenter.HasValue || !splineCenterPoint.HasValue || !OcclusalPlane.HasValue || !positionLeftOfCenter.HasValue || !positionRightOfCenter.HasValue ||
                tuberLeft == null || tuberRight == null)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                Vec3 direction = jaw.IsLower.GetValueOrDefault(false) ? -this.AxisOcclusal : this.AxisOcclusal;
                Scene scene = jaw.Scene;
                scene.EnforceDrawNow();

                // Sphere tubers have no render points, so hidden closed helper splines stand in
                // for them during detection.
                bool createdSplines1 = !(tuberLeft is SplineCurveDrawingInterface);
                bool createdSplines2 = !(tuberRight is SplineCurveDrawingInterface);
                SplineCurveDrawingInterface splineInTuberLeft = tuberLeft is SplineCurveDrawingInterface ? tuberLeft as SplineCurveDrawingInterface : null;
                SplineCurveDrawingInterface splineInTuberRight = tuberRight is SplineCurveDrawingInterface ? tuberRight as SplineCurveDrawingInterface : null;

                if (createdSplines1)
                {
                    splineInTuberLeft = new SplineCurveDrawingInterface(scene, false, true, 3);
                    splineInTuberLeft.Visible = false;
                    splineInTuberLeft.CurrentClickTargetObjectSingle = jaw;
                    splineInTuberLeft.ClosedSpline = true;
                    // All three control points sit at the sphere centre, so the nearest-point
                    // search works on a spline placed at the sphere's location.
                    for (int i = 0; i < 3; i++)
                    {
                        splineInTuberLeft.AddControlPoint(tuberLeftCenter.Value, direction);
                    }
                    splineInTuberLeft.RecomputeRenderPoints();
                }

                if (createdSplines2)
                {
                    splineInTuberRight = new SplineCurveDrawingInterface(scene, false, true, 3);
                    splineInTuberRight.Visible = false;
                    splineInTuberRight.CurrentClickTargetObjectSingle = jaw;
                    splineInTuberRight.ClosedSpline = true;
                    for (int i = 0; i < 3; i++)
                    {
                        splineInTuberRight.AddControlPoint(tuberRightCenter.Value, direction);
                    }
                    splineInTuberRight.RecomputeRenderPoints();
                }

                spline = DetectAlveolarRidgeLine(jaw, splineInTuberLeft, splineInTuberRight, splineCenterPoint.Value, positionLeftOfCenter.Value, positionRightOfCenter.Value);

                // Only the helper splines made here are disposed; real tuber splines are left
                // untouched.
                if (createdSplines1)
                    splineInTuberLeft.Dispose();
                if (createdSplines2)
                    splineInTuberRight.Dispose();

                // After the message, a line without control points is still kept, with adding
                // points allowed so it can be drawn by hand.
                if (spline == null ||spline.ControlPointCount == 0)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ProstheticModelAnalysis.AlveolarRidgeLine.AutodetectError"]);
                    if (spline == null)
                    {
                        return; // Drop out
                    }
                    else
                    {
                        spline.AllowAddingPointsAfterLast = true; // Allow setting points, so the user can set some
                    }
                }
            }
            

            // Restored and detected lines get the same configuration, including the occlusal
            // projection setting.
            spline = ConfigureAlveolarRidgeLine(jaw, spline, isUpper);

            // Assignments
            if (isUpper)
            {
                if (AlveolarRidgeLineUpper != null && AlveolarRidgeLineUpper != spline)
                    AlveolarRidgeLineUpper.Dispose();
                AlveolarRidgeLineUpper = spline;
            }
            else
            {
                if (AlveolarRidgeLineLower != null && AlveolarRidgeLineLower != spline)
                    AlveolarRidgeLineLower.Dispose();
                AlveolarRidgeLineLower = spline;
            }
        }

        private SplineCurveDrawingInterface ConfigureAlveolarRidgeLine(ToothPart jaw, SplineCurveDrawingInterface spline, bool isUpper)
        {
            // Example: isUpper true gives the group
            // "TotalProsthesis.ModelAnalysis\AlveolarRidgeLines\AlveolarRidgeLinesUpper$".
            string upperOrLower = isUpper ? "Upper" : "Lower";
            ConfigureSplineCurveDrawingInterface($"TotalProsthesis.ModelAnalysis\\AlveolarRidgeLines\\AlveolarRidgeLines{upperOrLower}$", jaw, spline);
            if (Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine)
            {
                this.ProjectAlveolarRidgeLineOnToothPartInGivenDirection(jaw, spline);
            }
            else
            {
                spline.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
            }
            spline.RecomputeRenderPoints();

            return spline;
        }

        public void CreateTuberculumAlveolareMandibulaeVisualization(bool isLeft)
        {
            // Expects the field to be null or a spline. A sphere in the field casts to null,
            // configuration is then skipped and the field ends up null.
            if (isLeft)
            {
                SplineCurveDrawingInterface spline = TuberculumAlveolareMandibulaeLeft == null ? new SplineCurveDrawingInterface(this.m_viewer, true, true, 3) : (TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface);
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$", this.LowerJaw, spline);
                TuberculumAlveolareMandibulaeLeft = spline;
            }
            else
            {
                SplineCurveDrawingInterface spline = TuberculumAlveolareMandibulaeRight == null ? new SplineCurveDrawingInterface(this.m_viewer, true, true, 3) : (TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface);
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$", this.LowerJaw, spline);
                TuberculumAlveolareMandibulaeRight = spline;
            }
        }

        // Hint: At the moment, we agreed to use spheres, not Splines for Tuber detection.
        public void CreateTuberVisualization(bool isLeft, Vec3? sphereLocation = null)
        {
            // With a location, the tuber is shown as a labelled, view-relative sphere. Without
            // one, it is shown as an active spline with visible control points on the upper jaw.
            if (sphereLocation != null)
            {
                if (isLeft)
                {
                    this.CreateOrUpdateSphereVisualization(sphereLocation.Value, ref this.TuberLeft, Style.SphereMarkerColorRed, Style.SphereMarkerRadius, Style.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$",
                        true, isLeft);
                }
                else
                {
                    this.CreateOrUpdateSphereVisualization(sphereLocation.Value, ref this.TuberRight, Style.SphereMarkerColorRed, Style.SphereMarkerRadius, Style.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$",
                        true, isLeft);
                }
            }
            else
            {
                SplineCurveDrawingInterface spline = isLeft ? this.TuberLeft as SplineCurveDrawingInterface : this.TuberRight as SplineCurveDrawingInterface;
                if (spline == null)
                {
                    spline = new SplineCurveDrawingInterface(this.m_viewer, true, true, 3);
                }
                ConfigureSplineCurveDrawingInterface("TotalProsthesis.ModelAnalysis\\Tubers$", this.UpperJaw, spline);
                spline.Visible = true;
                spline.IsActive = true;
                spline.HideControlPoints = false;

                if (isLeft)
                {
                    TuberLeft = spline;
                }
                else
                {
                    TuberRight = spline;
                }
            }
        }

        /// <summary>
        /// Returns a new point only when the nearest mesh point is farther than tooFar and a ray
        /// hits the mesh. Otherwise it returns null and callers keep their point. Example with the
        /// default 0.01: a point 0.02 off the surface is re-projected, a point 0.005 off is not.
        /// </summary>
        public static Vec3? ProjectPointOnMeshIfTooFar(Vec3 point, Vec3 projectionDirection, ViewerObject meshToProjectOnto, double tooFar = 0.01)
        {
            if (point.isNaN_Or_Infinity || meshToProjectOnto == null)
                return null;

            ObjectPartInfo info = meshToProjectOnto.findNearestPoint(point);
            if (info != null)
            {
                if ((info.LocationGlobal - point).Length > tooFar)
                {
                    if (!projectionDirection.isNaN_Or_Infinity && !projectionDirection.isZeroVector)
                    {
                        // The forward ray is tried first and the backward ray only when it misses;
                        // the first hit wins, not the nearer one.
                        ObjectPartInfo info2 = meshToProjectOnto.findRayIntersection(new Ray(point, projectionDirection));
                        if (info2 == null)
                        {
                            info2 = meshToProjectOnto.findRayIntersection(new Ray(point, -projectionDirection));
                        }
                        if (info2 != null)
                        {
                            return info2.LocationGlobal;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the render point with the largest GetDistance to the plane. Starting at
        /// double.MinValue lets a point be chosen even if every distance is negative. An empty
        /// render point list gives Vec3.NaN.
        /// </summary>
        public static Vec3 FindTuberculumAlveolareMandibulaeOutmostPoint(SplineCurveDrawingInterface tuberculumAlveolareMandibulae, CPlane basicStatic)
        {
            List<Vec3> pointsToPermute = tuberculumAlveolareMandibulae.RenderPoints;
            double maxDist = double.MinValue;
            Vec3 maxPoint = Vec3.NaN;
            foreach (Vec3 point in pointsToPermute)
            {
                double dist = basicStatic.GetDistance(point);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    maxPoint = point;
                }
            }
            return maxPoint;
        }

        public static Vec3 FindMostFarAwayPointFromPlane(CPlane plane, ViewerObject obj)
        {
            // Gibt den weitesten Punkt aus dem vg-Kiefer an(zu finden in der Basic - Static - Plane ebene(Eben parallel zur Raphemedianebene).Wenn dieser gefunden wurde, kann die Finale Setup plane so verschoben werden, dass dieser Punkt gerade nicht im OK - Kiefer berührt wird.
            // Die Berechung des weitesten Punktes findet entsprechend im OK - Kiefer in der Basic Static plane Ebene des links - unten - Zustandes statt.
            Vec3 result = Vec3.NaN;
            if (obj == null || obj.VertexCount == 0)
            {
                return result;
            }
            // Starting at 0 means only vertices on the positive side of the plane count; with none
            // there, Vec3.NaN is returned. Every vertex is visited, so the cost grows with mesh
            // size.
            double maxDist = 0.0;
            for (int i = 0; i < obj.VertexCount; i++)
            {
                Vec3 pointOnTheMesh = obj.GetVertexPosition(i, true);
                double dist = plane.GetDistance(pointOnTheMesh);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    result = pointOnTheMesh;
                }
            }
            return result;
        }

        /*
         This function computes the 8 final setup planes for total prostheses, given the various setup guides and
         the intersecting raphe median plane (whose vertical height is expected to be raised above
         the occlusal plane by the palatal approximate distance).
         The FinalSetupPlane - objects for the planes in the left upper and lower quadrant are assigned to
         out_FinalSetupLineUpperLeft and out_FinalSetupLineLowerLeft, respectively.The same thing for right side, but with out_FinalSetupLineUpperRight and
         out_FinalSetupLineLowerRight.

         The algorithm in the right quadrants is analogous.
         */

    public static void FindFinalSetupLines(
            CPlane occlusalPlane,
            CPlane rapheMedianPlaneLower,
            CPlane rapheMedianPlaneUpper,
            CPlane basicStaticLowerLeft,
            CPlane basicStaticLowerRight,
            CPlane basicStaticUpperLeft,
            CPlane basicStaticUpperRight,
            CPlane outerCorrectionLowerLeft,
            CPlane outerCorrectionLowerRight,
            CPlane outerCorrectionUpperLeft,
            CPlane outerCorrectionUpperRight,
            CPlane innerCorrectionLowerLeft,
            CPlane innerCorrectionLowerRight,
            CPlane innerCorrectionUpperLeft,
            CPlane innerCorrectionUpperRight,
            ViewerObject lowerJaw,
            ViewerObject upperJaw,
            out CPlane out_FinalSetupLineLowerLeft,
            out CPlane out_FinalSetupLineLowerRight,
            out CPlane out_FinalSetupLineUpperLeft,
            out CPlane out_FinalSetupLineUpperRight,
            out CPlane out_CommonOuterCorrectionLowerLeft,
            out CPlane out_CommonOuterCorrectionLowerRight,
            out CPlane out_CommonOuterCorrectionUpperLeft,
            out CPlane out_CommonOuterCorrectionUpperRight,
            out CPlane out_CommonInnerCorrectionLowerLeft,
            out CPlane out_CommonInnerCorrectionLowerRight,
            out CPlane out_CommonInnerCorrectionUpperLeft,
            out CPlane out_CommonInnerCorrectionUpperRight)
    {
            // Both jaws must be non-null because their bounding boxes are read first. The combined
            // box centre, dropped onto the occlusal plane, is the common origin for the cut plane
            // and the projection plane built next.
            ABox3 bBox = ABox3.EmptyBox;
            bBox.ExtendBy(upperJaw.BoundingBox);
            bBox.ExtendBy(lowerJaw.BoundingBox);
            Vec3 point = occlusalPlane.projectPoint(bBox.Center);
            // The cut plane's normal is the average of both raphe normals. Example: lower (1,0,0)
            // and upper (0.8,0.6,0) sum to (1.8,0.6,0), which normalizes to about (0.949,0.316,0).
            CPlane planeOfCut = new CPlane((rapheMedianPlaneLower.Normal + rapheMedianPlaneUpper.Normal).GetNormalized(), point);
            Vec3 normal = planeOfCut.Normal.Cross(occlusalPlane.Normal);
            // The normal is minus (cut normal × occlusal normal). Flipping this sign flips which
            // side FindMostFarAwayPointFromPlane searches, because only positive distances count
            // there.
            CPlane setup_buster_projectionPlane = new CPlane(-normal.GetNormalized(), point);
            Vec3 lower = FindMostFarAwayPointFromPlane(setup_buster_projectionPlane, lowerJaw);
            Vec3 upper = FindMostFarAwayPointFromPlane(setup_buster_projectionPlane, upperJaw);
            // Of the two jaws' extreme vertices, the one farther from the projection plane wins.
            // The plane is then moved onto that point with its normal unchanged.
            Vec3 anyPointOnJaw = (setup_buster_projectionPlane.GetDistance(lower) > setup_buster_projectionPlane.GetDistance(upper)) ? lower : upper;
            CPlane setup_buster_PointOnCorrectJaw = new CPlane(setup_buster_projectionPlane.Normal, anyPointOnJaw);

            Vec3 pointOnBasicStaticLowerLeft = Vec3.NaN;
            Vec3 pointOnBasicStaticUpperLeft = Vec3.NaN;
            Vec3 pointOnBasicStaticLowerRight = Vec3.NaN;
            Vec3 pointOnBasicStaticUpperRight = Vec3.NaN;
            Vec3 pointOnOuterLowerLeft = Vec3.NaN;
            Vec3 pointOnOuterLowerRight = Vec3.NaN;
            Vec3 pointOnOuterUpperLeft = Vec3.NaN;
            Vec3 pointOnOuterUpperRight = Vec3.NaN;
            Vec3 pointOnInnerLowerLeft = Vec3.NaN;
            Vec3 pointOnInnerLowerRight = Vec3.NaN;
            Vec3 pointOnInnerUpperLeft = Vec3.NaN;
            Vec3 pointOnInnerUpperRight = Vec3.NaN;
            // Each intersect is a three-plane intersection: this plane, the occlusal plane and one
            // guide plane. When the three do not meet in a single point, an exception is thrown,
            // and UpdateCommonCorrectionAreas catches it and shows it to the user.
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, basicStaticLowerLeft, ref pointOnBasicStaticLowerLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnBasicStaticLowerLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, basicStaticUpperLeft, ref pointOnBasicStaticUpperLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnBasicStaticUpperLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, basicStaticLowerRight, ref pointOnBasicStaticLowerRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnBasicStaticLowerRight");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, basicStaticUpperRight, ref pointOnBasicStaticUpperRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnBasicStaticUpperRight");
            }

            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, outerCorrectionLowerLeft, ref pointOnOuterLowerLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnOuterLowerLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, outerCorrectionLowerRight, ref pointOnOuterLowerRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnOuterLowerRight");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, outerCorrectionUpperLeft, ref pointOnOuterUpperLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnOuterUpperLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, outerCorrectionUpperRight, ref pointOnOuterUpperRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnOuterUpperRight");
            }

            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, innerCorrectionLowerLeft, ref pointOnInnerLowerLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnInnerLowerLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, innerCorrectionLowerRight, ref pointOnInnerLowerRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnInnerLowerRight");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, innerCorrectionUpperLeft, ref pointOnInnerUpperLeft))
            {
                throw new System.Exception("Failed to calculate intersection pointOnInnerUpperLeft");
            }
            if (!setup_buster_PointOnCorrectJaw.intersect(occlusalPlane, innerCorrectionUpperRight, ref pointOnInnerUpperRight))
            {
                throw new System.Exception("Failed to calculate intersection pointOnInnerUpperRight");
            }

            // On the left the smaller GetDistance to the cut plane wins, on the right the larger.
            // The two sides therefore pick opposite extremes relative to planeOfCut, and swapping
            // an operator moves a final setup line to the other extreme.
            Vec3 leftMost = planeOfCut.GetDistance(pointOnOuterLowerLeft) < planeOfCut.GetDistance(pointOnOuterUpperLeft) ? pointOnOuterLowerLeft : pointOnOuterUpperLeft;
            Vec3 rightMost = planeOfCut.GetDistance(pointOnOuterLowerRight) > planeOfCut.GetDistance(pointOnOuterUpperRight) ? pointOnOuterLowerRight : pointOnOuterUpperRight;
            // rightInner is built from the left-side inner planes and leftInner from the
            // right-side ones. It is paired with leftMost and rightMost in that way below.
            Vec3 rightInner = planeOfCut.GetDistance(pointOnInnerLowerLeft) > planeOfCut.GetDistance(pointOnInnerUpperLeft) ? pointOnInnerLowerLeft : pointOnInnerUpperLeft;
            Vec3 leftInner = planeOfCut.GetDistance(pointOnInnerLowerRight) < planeOfCut.GetDistance(pointOnInnerUpperRight) ? pointOnInnerLowerRight : pointOnInnerUpperRight;
            Vec3 firstPremolarPositionLowerLeft = Vec3.NaN;
            Vec3 firstPremolarPositionUpperLeft = Vec3.NaN;
            Vec3 firstPremolarPositionLowerRight = Vec3.NaN;
            Vec3 firstPremolarPositionUpperRight = Vec3.NaN;

            // The premolar point of each quadrant is where its basic static plane, the occlusal
            // plane and its outer correction plane meet.
            if (!basicStaticLowerLeft.intersect(occlusalPlane, outerCorrectionLowerLeft, ref firstPremolarPositionLowerLeft))
            {
                throw new System.Exception("Failed to calculate firstPremolarPositionLowerLeft");
            }

            // Both left final setup planes pass through the midpoint of the outer and inner
            // extremes. Example: leftMost (-20,10,0) and rightInner (-10,10,0) give (-15,10,0).
            Vec3 pointOnPlane = (leftMost + rightInner) / 2;
            Vec3 normalBelow = (pointOnPlane - firstPremolarPositionLowerLeft).GetNormalized();
            // Crossing the in-plane direction with the occlusal normal gives a plane that contains
            // both the premolar-to-midpoint line and the occlusal axis. This overwrites normal, so
            // the projection plane must already be built.
            normal = normalBelow.Cross(occlusalPlane.Normal);
            out_FinalSetupLineLowerLeft = new CPlane(normal, pointOnPlane);
            if (!basicStaticUpperLeft.intersect(occlusalPlane, outerCorrectionUpperLeft, ref firstPremolarPositionUpperLeft))
            {
                throw new System.Exception("Failed to calculate firstPremolarPositionUpperLeft");
            }

            // This reuses the left pointOnPlane, so it must run before the right side reassigns
            // pointOnPlane.
            normalBelow = (pointOnPlane - firstPremolarPositionUpperLeft).GetNormalized();
            normal = normalBelow.Cross(occlusalPlane.Normal);
            out_FinalSetupLineUpperLeft = new CPlane(normal, pointOnPlane);

            if (!basicStaticLowerRight.intersect(occlusalPlane, outerCorrectionLowerRight, ref firstPremolarPositionLowerRight))
            {
                throw new System.Exception("Failed to calculate firstPremolarPositionLowerRight");
            }

            pointOnPlane = (rightMost + leftInner) / 2;
            normalBelow = (pointOnPlane - firstPremolarPositionLowerRight).GetNormalized();
            normal = normalBelow.Cross(occlusalPlane.Normal);
            out_FinalSetupLineLowerRight = new CPlane(normal, pointOnPlane);

            if (!basicStaticUpperRight.intersect(occlusalPlane, outerCorrectionUpperRight, ref firstPremolarPositionUpperRight))
            {
                throw new System.Exception("Failed to calculate firstPremolarPositionUpperRight");
            }

            normalBelow = (pointOnPlane - firstPremolarPositionUpperRight).GetNormalized();
            normal = normalBelow.Cross(occlusalPlane.Normal);
            out_FinalSetupLineUpperRight = new CPlane(normal, pointOnPlane);

            // Gemittelt
            normalBelow = (leftMost - firstPremolarPositionLowerLeft).GetNormalized();
            out_CommonOuterCorrectionLowerLeft = new CPlane(normalBelow.Cross(occlusalPlane.Normal), leftMost);
            normalBelow = (leftMost - firstPremolarPositionUpperLeft).GetNormalized();
            out_CommonOuterCorrectionUpperLeft = new CPlane(normalBelow.Cross(occlusalPlane.Normal), leftMost);
            normalBelow = (rightMost - firstPremolarPositionLowerRight).GetNormalized();
            out_CommonOuterCorrectionLowerRight = new CPlane(normalBelow.Cross(occlusalPlane.Normal), rightMost);
            normalBelow = (rightMost - firstPremolarPositionUpperRight).GetNormalized();
            out_CommonOuterCorrectionUpperRight = new CPlane(normalBelow.Cross(occlusalPlane.Normal), rightMost);

            normalBelow = (rightInner - firstPremolarPositionLowerLeft).GetNormalized();
            out_CommonInnerCorrectionLowerLeft = new CPlane(normalBelow.Cross(occlusalPlane.Normal), rightInner);
            normalBelow = (rightInner - firstPremolarPositionUpperLeft).GetNormalized();
            out_CommonInnerCorrectionUpperLeft = new CPlane(normalBelow.Cross(occlusalPlane.Normal), rightInner);
            normalBelow = (leftInner - firstPremolarPositionLowerRight).GetNormalized();
            out_CommonInnerCorrectionLowerRight = new CPlane(normalBelow.Cross(occlusalPlane.Normal), leftInner);
            normalBelow = (leftInner - firstPremolarPositionUpperRight).GetNormalized();
            out_CommonInnerCorrectionUpperRight = new CPlane(normalBelow.Cross(occlusalPlane.Normal), leftInner);
    }

    public static Vec3 EstimateApproximalContactBetweenTwoTeeth(ViewerObject firstTooth, ViewerObject secondTooth)
    {
        if (firstTooth == null || secondTooth == null)
        {
            return Vec3.NaN;
        }
        Vec3 normal1 = Vec3.NaN, normal2 = Vec3.NaN;
        MeshFactoryDotNet.HeuristicDistanceAndNearestPointsBetweenTwoMeshes(firstTooth, secondTooth, out normal1, out normal2);
        // Returns the midpoint of the two out values. Example: (0,0,0) and (0,2,0) give (0,1,0).
        return (normal1 + normal2) * 0.5;
    }

    public static Tooth FindMostDistalToothWhichAlsoExistsInOpposingQuadrant(Jaw jaw, Func<Tooth, bool> acceptCriteria)
    {
            // jaw must not be null. A null acceptCriteria accepts every tooth.
            var jawOrdered = acceptCriteria == null ? jaw.TeethSortedAlongJaw : jaw.TeethSortedAlongJaw.Where(t => acceptCriteria(t));
            List<Tooth> jawOrderedList = new List<Tooth>(jawOrdered);
            // Fewer than two accepted teeth gives null.
            if (jawOrderedList.Count < 2)
            {
                return null;
            }
            int i = 0;
            Tooth firstTooth = jawOrderedList[i];
            Tooth opposingTooth = null;
            // Walks from the first entry of TeethSortedAlongJaw and returns the first tooth whose
            // counterpart in the opposed quadrant is also in the list. The walk stops at a tooth
            // with position 1 in its quadrant, so only teeth before it are tried, and reaching
            // that tooth first gives null.
            for (; i < jawOrderedList.Count; i++)
            {
                if (Tooth.GetPositionInQuadrant(jawOrderedList[i].ToothNumber) == 1)
                {
                    break;
                }
                firstTooth = jawOrderedList[i];
                opposingTooth = jawOrderedList.Where(t => t.ToothNumber == Tooth.GetToothNumberInOpposedQuadrant(firstTooth.ToothNumber)).FirstOrDefault();
                if (opposingTooth != null)
                {
                    break;
                }
            }

            if (firstTooth != null && opposingTooth != null)
            {
                return firstTooth;
            }
            
            return null;
        }

        /// <summary>
        /// Returns the labial direction as Key and the limit point as Value. Returns null when a
        /// tooth, a prosthetic part or the contact is missing. Needs either occlusalPlane or a set
        /// with its own occlusal plane.
        /// </summary>
        public static KeyValuePair<Vec3, Vec3>? EstimateLabialSurfaceLimit(ProstheticToothSet anteriorToothSet, Jaw jaw, CPlane? occlusalPlane, Vec3? optionalLabialDir = null)
        {
            if (jaw == null || anteriorToothSet == null || !occlusalPlane.HasValue && !anteriorToothSet.OcclusalPlaneSpecified)
                return null;

            // Find central tooth positions
            bool anteriorIsUpper = anteriorToothSet.GetType() == typeof(ProstheticToothSet.AnteriorUpperSet);
            // The exact type check means only AnteriorUpperSet itself counts as upper; any other
            // set, including a subclass, uses the lower pair.
            Tooth toothMost = jaw[anteriorIsUpper ? 11 : 41];
            Tooth toothNext = jaw[anteriorIsUpper ? 21 : 31];
            if (toothMost == null || toothNext == null)
                return null;

            ToothPart prothMost = toothMost[ToothPartType.ProstheticTooth];
            ToothPart prothNext = toothNext[ToothPartType.ProstheticTooth];
            if (prothMost == null || prothNext == null)
                return null;

            // Estimate the approximal contact between the central incisors
            Vec3 approximalContact = EstimateApproximalContactBetweenTwoTeeth(prothNext, prothMost);
            if (approximalContact.isNaN_Or_Infinity)
                return null;

            Vec3 labialDirection;
            if (!occlusalPlane.HasValue)
            {
                // Without an occlusal plane, the set's plane is moved into world space. It is
                // transformed by ToothModelBowMatrix (identity when absent) combined with the
                // reference tooth's world matrix.
                Matrix4 matrix = prothMost.GetMeshData_Matrix4("ToothModelBowMatrix") ?? Matrix4.Identity;
                matrix *= prothMost.MatrixToWorld;
                occlusalPlane = anteriorToothSet.OcclusalPlane.GetTransformed(matrix);
            }

            if (optionalLabialDir == null)
            {
                // Estimate direction away from reference central incisor
                // Try most distal tooth
                ProstheticToothSet.Tooth mostDistalAnterior = anteriorToothSet.FindMostDistalToothWhichAlsoExistsInOpposingQuadrant();
                if (mostDistalAnterior == null)
                {
                    return null;
                }
                int mostDistalAnteriorNumber = mostDistalAnterior.Number;
                int mostDistalAnteriorNumberOpposing = Tooth.GetToothNumberInOpposedQuadrant(mostDistalAnteriorNumber);
                Tooth mostDistalLower = jaw[mostDistalAnteriorNumber];
                Tooth mostDistalUpper = jaw[mostDistalAnteriorNumberOpposing];
                if (mostDistalLower == null || mostDistalUpper == null)
                {
                    return null;
                }
                ToothPart anteriorToothMostDistalLower = mostDistalLower[ToothPartType.ProstheticTooth];
                ToothPart anteriorToothMostDistalUpper = mostDistalUpper[ToothPartType.ProstheticTooth];
                if (anteriorToothMostDistalLower == null || anteriorToothMostDistalUpper == null)
                {
                    return null;
                }
                Vec3 supportPoint = (anteriorToothMostDistalLower.Location + anteriorToothMostDistalUpper.Location) * 0.5;
                // The direction points from the midpoint of the most distal pair toward the
                // contact. It is flattened into the occlusal plane before being normalized.
                labialDirection = approximalContact - supportPoint;
                labialDirection = occlusalPlane.Value.projectVector(labialDirection.GetNormalized());
                labialDirection = labialDirection.GetNormalized();
            }
            else
            {
                // A supplied direction is only normalized, not flattened into the occlusal plane.
                labialDirection = optionalLabialDir.Value;
                labialDirection = labialDirection.GetNormalized();
            }

            // Test both units
            OBox3 boundingBoxO_XY_of_first = prothMost.GetBoundingBoxO_XY(occlusalPlane.Value.Normal.GetNormalized(), labialDirection);
            OBox3 boundingBoxO_XY_of_second = prothNext.GetBoundingBoxO_XY(occlusalPlane.Value.Normal.GetNormalized(), labialDirection);
            // Find reference planes
            CPlane firstUnitProjectionPlane = boundingBoxO_XY_of_first.GetPlane(labialDirection);
            CPlane secondUnitProjectionPlane = boundingBoxO_XY_of_second.GetPlane(labialDirection);
            firstUnitProjectionPlane.projectPoint(prothMost.Location);
            secondUnitProjectionPlane.projectPoint(prothNext.Location);

            // Of the two bounding-box planes for labialDirection, the one nearer to the contact
            // becomes the reference.
            CPlane referencePlane = (firstUnitProjectionPlane.distanceTo(approximalContact) < secondUnitProjectionPlane.distanceTo(approximalContact)) ? firstUnitProjectionPlane : secondUnitProjectionPlane;
            // Project approximal contact point onto the reference plane
            Vec3 b = referencePlane.projectPoint(occlusalPlane.Value.projectPoint(approximalContact));

            return new KeyValuePair<Vec3, Vec3>(labialDirection, b);
        }

    }
}
