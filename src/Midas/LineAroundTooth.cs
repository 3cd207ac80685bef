/*
 * Produces a tooth's line around the tooth as two ordered lists of 3D control points, one labial
 * and one lingual. If the tooth part already stores both lists in its mesh metadata, they are read
 * back as they are. Otherwise a gingiva margin spline is built from the cervical border feature
 * label, after first refreshing that label from the gingiva mesh intersection when a gingiva is
 * given. The spline's control points are then cut where they cross from the labial to the lingual
 * side of the tooth. If either side has too few points, the spline is densified once and split
 * again, and the temporary spline is always removed from the scene afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.Midas.Exceptions;

namespace EvreNor.Midas
{
    public class LineAroundTooth
    {
        /// <summary>
        /// Points on the buccal side of the tooth, in spline order; the list is empty by default,
        /// not null.
        /// </summary>
        public List<Vec3> LabialControlPoints { get; set; } = new List<Vec3>();
        /// <summary>
        /// Points on the lingual side, in spline order, continuing from where the labial run stops.
        /// </summary>
        public List<Vec3> LingualControlPoints { get; set; } = new List<Vec3>();

        /// <summary>
        /// Each side needs at least this many points; otherwise the spline is densified once, and
        /// if a side is still short, GetLineAroundTooth returns null.
        /// </summary>
        private const int MinControlPointsGingivaSplinePart = 5;
        /// <summary>
        /// IncreaseNumberOfControlPoints compares the spline's segment count against this value and
        /// does nothing while the count is 6 or fewer, that is, 7 or fewer control points.
        /// </summary>
        private const int MaxSplineRecalculationCount = 6;
        private const double SplineReductionFactor = 2.0;

        /// <summary>
        /// Gets the stored cutline data (labial and lingual) from metadata.
        /// </summary>
        public static LineAroundTooth GetLineAroundToothFromMetaData(ToothPart toothPart)
        {
            var labial = toothPart.GetMeshData_PointArray(ToothPart.Alf_LineAroundToothLabial, logError: false);
            var lingual = toothPart.GetMeshData_PointArray(ToothPart.Alf_LineAroundToothLingual, logError: false);
            // Create object, even if the points are empty !
            var lineAroundTooth = new LineAroundTooth() { LabialControlPoints = labial, LingualControlPoints = lingual };
            return lineAroundTooth;
        }

        /// <summary>
        /// Calculates the cutline data from a GingivaMarginSpline and a tooth.
        /// </summary>
        private static LineAroundTooth GetLineAroundToothFromGingiva(ToothPart toothPart, ToothPart gingiva)
        {
            // GetLineAroundTooth takes over the spline built here and removes it from the scene
            // once the points are extracted.
            var gingivaLine = CreateGingivaLine(toothPart, gingiva);
            var lineAroundTooth = GetLineAroundTooth(toothPart, gingivaLine);
            return lineAroundTooth;
        }

        public static LineAroundTooth GetLineAroundToothFromFeatureLabel(ToothPart toothPart)
        {
            // Unlike CreateGingivaLine, this uses the cervical border label as it stands, with no
            // update from a gingiva mesh.
            var (success, gingiva) = GingivaMarginSplineDotNet.CreateGingivalMarginSplineFromFeatureLabel(
                toothPart,
                FeatureLabel.FeatureLabelCervicalBorder,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointInitialDistanceStepDistance,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinedDistanceStepDistance,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinementDeviation,
                toothPart.Tooth.ToothNumber
            );

            // A failure is only logged; if the spline comes back null, GetLineAroundTooth logs
            // again and returns null.
            if (!success)
            {
                ErrorReporting.AddSessionEvent($"{nameof(LineAroundTooth)}.{nameof(GetLineAroundToothFromFeatureLabel)}: " +
                    "Failed to create gingiva margin spline");
            }

            var lineAroundTooth = GetLineAroundTooth(toothPart, gingiva);
            return lineAroundTooth;
        }

        /// <summary>
        /// Splits the spline into labial and lingual lists, retries once with doubled points when a
        /// side is short, and returns null on a null spline or too few points.
        /// </summary>
        private static LineAroundTooth GetLineAroundTooth(ToothPart toothPart, SplineCurveDrawingInterface gingivaLine)
        {
            // The scene is taken before the try block so the finally block can remove the spline
            // from it.
            var scene = toothPart.Scene;

            LineAroundTooth lineAroundTooth = null;

            // This returns before the try block, so RemoveObject is never called with a null
            // spline.
            if (gingivaLine is null)
            {
                ErrorReporting.AddSessionEvent($"{nameof(LineAroundTooth)}.{nameof(GetLineAroundTooth)}: " +
                    $"Failed to create gingiva line for tooth {toothPart.Tooth.ToothNumber}: it is null");
                return null;
            }

            // A LatNotAroundToothException from SplitControlPoints reaches the caller, but the
            // finally block still removes the spline first.
            try
            {
                var (labialControlPoints, lingualControlPoints) = SplitControlPoints(gingivaLine, toothPart);

                if (labialControlPoints.Count < MinControlPointsGingivaSplinePart || lingualControlPoints.Count < MinControlPointsGingivaSplinePart)
                {
                    ErrorReporting.AddSessionEvent($"{nameof(LineAroundTooth)}.{nameof(GetLineAroundTooth)}: " +
                        $"Increasing number of control points for tooth {toothPart.Tooth.ToothNumber}" +
                        $"from {labialControlPoints.Count} (labial) and {lingualControlPoints.Count} (lingual)");

                    // Inserting points shifts every index, so the split has to be recomputed from
                    // scratch rather than patched.
                    IncreaseNumberOfControlPoints(gingivaLine);
                    (labialControlPoints, lingualControlPoints) = SplitControlPoints(gingivaLine, toothPart);
                }

                if (labialControlPoints.Count < MinControlPointsGingivaSplinePart ||
                    lingualControlPoints.Count < MinControlPointsGingivaSplinePart)
                {
                    ErrorReporting.AddSessionEvent($"{nameof(LineAroundTooth)}.{nameof(GetLineAroundTooth)}: " +
                        "Failed to create gingiva line with sufficient number of " +
                        $"control points for tooth number {toothPart.Tooth.ToothNumber} " +
                        $"(labial: {labialControlPoints.Count}, lingual: {lingualControlPoints.Count})");

                    return null;
                }

                lineAroundTooth = new LineAroundTooth()
                {
                    LabialControlPoints = labialControlPoints,
                    LingualControlPoints = lingualControlPoints,
                };
            }
            finally
            {
                // Gingiva line is the state of the TS3Viewer, and thus should not be added now.
                scene.RemoveObject(gingivaLine, true);
            }

            return lineAroundTooth;
        }

        /// <summary>
        /// Doubles the number of control points
        /// The resulting control points are between the two original ones
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static void IncreaseNumberOfControlPoints(SplineCurveDrawingInterface spline)
        {
            // Linear search for the nearest render point. On equal distances it keeps the earliest
            // index, it stops at an exact match, and it returns -1 when there are no render
            // points.
            int GetIndexOfClosestRenderPoint(Vec3 controlPoint, IReadOnlyList<Vec3> renderPoints)
            {
                var minDistance = double.MaxValue;
                int indexMin = -1;
                for (var i = 0; i < renderPoints.Count; i++)
                {
                    var distance = controlPoint.distanceTo(renderPoints[i]);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        indexMin = i;
                    }

                    // ReSharper disable once CompareOfFloatsByEqualityOperator
                    if (distance == 0d)
                    {
                        break;
                    }
                }

                return indexMin;
            }

            // n is the number of segments between consecutive control points; for example, 10
            // control points give n = 9 and therefore 9 new points.
            var n = spline.ControlPoints.Count - 1;

            if (n <= MaxSplineRecalculationCount)
            {
                return;
            }

            var newControlPointsRaw = new List<Vec3>(n);

            for (var i = 0; i < n; i++)
            {
                var cp1 = spline.ControlPoints[i];
                var cp2 = spline.ControlPoints[i + 1];

                var i1 = GetIndexOfClosestRenderPoint(cp1, spline.RenderPoints);
                var i2 = GetIndexOfClosestRenderPoint(cp2, spline.RenderPoints);

                // The new point is the render point halfway by index between the two nearest
                // render points; for example, i1 = 10 and i2 = 15 pick render point 12.
                var newControlPoint = spline.RenderPoints[(i2 + i1) / 2];
                newControlPointsRaw.Add(newControlPoint);
            }

            for (var i = 0; i < newControlPointsRaw.Count; i++)
            {
                // Each insertion pushes later points one place back, so index 2i+1 always lands
                // between originals i and i+1. Starting from A,B,C, inserting m0 at 1 and then m1
                // at 3 gives A,m0,B,m1,C. The second argument is the point's normalized position
                // vector.
                spline.AddControlPoint(newControlPointsRaw[i], newControlPointsRaw[i].GetNormalized(), i * 2 + 1);
            }
        }

        /// <summary>
        /// Stored metadata is used only when both the labial and the lingual key are present; if
        /// either is missing, the line is recomputed from the gingiva.
        /// </summary>
        public static LineAroundTooth CreateAroundTooth(ToothPart toothPart, ToothPart gingiva)
        {
            if (toothPart.GetMeshDataKeys().Contains(ToothPart.Alf_LineAroundToothLabial) && toothPart.GetMeshDataKeys().Contains(ToothPart.Alf_LineAroundToothLingual))
            {
                return GetLineAroundToothFromMetaData(toothPart);
            }

            return GetLineAroundToothFromGingiva(toothPart, gingiva);
        }

        private static SplineCurveDrawingInterface CreateGingivaLine(ToothPart tooth, ToothPart gingiva)
        {
            // 0 is passed as the tooth number when the part has no tooth.
            int toothNumber = tooth.Tooth?.ToothNumber ?? 0;

            // Rewrites the cervical border label from where the tooth meets the gingiva mesh. A
            // failure is only logged, and the spline is then built from whatever label already
            // exists.
            var status = GingivaMarginSpline.SetGingivaMarginFeatureLabelByGingivaMeshIntersection(tooth.Tooth, tooth,
                gingiva, FeatureLabel.FeatureLabelCervicalBorder,
                FeatureLabel.FeatureLabelCervicalBorderEntireGingivaIntersection, null);

            if (status != RetVal.S_OK)
            {
                ErrorReporting.AddSessionEvent(
                    $"{nameof(LineAroundTooth)}.{nameof(CreateGingivaLine)}: " +
                    "Failed to update cervical border using the gingiva");
            }

            var (success, gingivaMarginSpline) = GingivaMarginSplineDotNet.CreateGingivalMarginSplineFromFeatureLabel(tooth,
                FeatureLabel.FeatureLabelCervicalBorder,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointInitialDistanceStepDistance,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinedDistanceStepDistance,
                Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinementDeviation, toothNumber);

            if (!success)
            {
                ErrorReporting.AddSessionEvent(
                    $"{nameof(LineAroundTooth)}.{nameof(CreateGingivaLine)}: Failed to create gingiva margin spline");
            }

            return gingivaMarginSpline;
        }

        private static (List<Vec3> labialControlPoints, List<Vec3> lingualControlPoints) SplitControlPoints(SplineCurveDrawingInterface gingivaLine, ToothPart tooth)
        {
            // Empty lists fall below the minimum count, so the caller ends up returning null.
            if (gingivaLine?.ControlPoints is null || gingivaLine.ControlPoints.Count == 0)
            {
                return (new List<Vec3>(), new List<Vec3>());
            }

            var controlPoints = gingivaLine.ControlPoints;

            // ReSharper disable once InconsistentNaming
            var boundingBox = new ABox3(controlPoints);

            // A point is labial when its offset from the centre of the control points' bounding
            // box has a positive component along the tooth's buccal axis.
            bool IsLabial(Vec3 point, Vec3 toothCenter)
            {
                return (point - toothCenter).Dot(tooth.Tooth.AxisBuccal) > 0;
            }

            // Records each index where the side differs from the previous point's side. For
            // example, the sides L,L,B,B,B,L give [2,5].
            List<int> GetIndicesOfLabialLingualChange(List<Vec3> points)
            {
                var isLabial = IsLabial(points.First(), boundingBox.Center);
                List<int> ret = new List<int>();
                for (int i = 1; i < points.Count; ++i)
                {
                    if (IsLabial(points[i], boundingBox.Center) != isLabial)
                    {
                        isLabial = !isLabial;
                        ret.Add(i);
                    }
                }

                return ret;
            }

            // If the occlusal or mesial axis is invalid, the points are halved by position and no
            // side test is done.
            if (tooth.AxisOcclusal.isNaN_Or_Infinity || tooth.AxisMesial.isNaN_Or_Infinity)
            {
                return SplitEvenly(controlPoints);
            }

            var indices = GetIndicesOfLabialLingualChange(controlPoints);

            // No crossing means every point lies on one side, so the line does not enclose the
            // tooth.
            if (!indices.Any())
            {
                throw new LatNotAroundToothException(tooth);
            }

            // With crossings [3,8] and 12 points, first is points 3..7 and second is points 8..11
            // followed by 0..2. With a single crossing [4], first is 0..3 and second is 4..11. Any
            // crossings after the second one are ignored.
            var minIndex = indices.Count == 1 ? 0 : indices.First();
            var maxIndex = indices.Count == 1 ? indices.First() : indices[1];
            var first = controlPoints.GetRange(minIndex, maxIndex - minIndex);
            var second = controlPoints.GetRange(maxIndex, controlPoints.Count - maxIndex);
            if (minIndex != 0)
            {
                second.AddRange(controlPoints.GetRange(0, minIndex));
            }

            // The part that starts with a labial point is returned as the labial list.
            if (IsLabial(first.First(), boundingBox.Center))
            {
                return (first, second);
            }
            else
            {
                return (second, first);
            }
        }

        /// <summary>
        /// Splits the given list evenly into two parts.
        /// </summary>
        private static (List<T> first, List<T> second) SplitEvenly<T>(List<T> list)
        {
            // An odd count puts the extra element in the second part; for example, 7 splits into 3
            // and 4.
            var countFirst = list.Count / 2;
            var countSecond = list.Count - countFirst;

            var first = list.GetRange(0, countFirst);
            var second = list.GetRange(countFirst, countSecond);
            return (first, second);
        }
    }
}
