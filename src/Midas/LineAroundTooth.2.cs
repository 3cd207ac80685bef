/*
 * Produces the control points of a line around a tooth, split into labial and lingual lists.
 * Stored point arrays in the tooth part's mesh data are used when both keys exist; otherwise a
 * gingiva margin spline is generated from the feature label, regenerated at smaller input-point
 * scales until it reaches the minimum control-point count, split into halves and removed from the
 * scene again. Failures are traced and yield null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Model;

namespace EvreNor.Midas
{
    public class LineAroundTooth
    {
        /// <summary>
        /// A spline with fewer control points than this is rejected; up to
        /// MaxSplineRecalculationCount attempts are made, each dividing the input-point scale by
        /// SplineReductionFactor.
        /// </summary>
        private const int MinControlPointsGingivaSpline = 24;
        private const int MaxSplineRecalculationCount = 4;
        private const double SplineReductionFactor = 2.0;

        public List<Vec3> LabialControlPoints { get; set; } = new List<Vec3>();

        public List<Vec3> LingualControlPoints { get; set; } = new List<Vec3>();

        private static LineAroundTooth GetLineAroundToothFromMetaData(ToothPart toothPart)
        {
            var labialControlPoints = toothPart.GetMeshData_PointArray("Alf_LineAroundToothLabial");
            var lingualControlPoints = toothPart.GetMeshData_PointArray("Alf_LineAroundToothLingual");

            return new LineAroundTooth
            {
                LabialControlPoints = labialControlPoints,
                LingualControlPoints = lingualControlPoints
            };
        }

        private static LineAroundTooth GetLineAroundToothFromFeatureLabel(ToothPart toothPart)
        {
            var scene = toothPart.Scene;
            var gingivaLine = CreateGingivaLine(toothPart);
            if (gingivaLine == null)
            {
                Trace.WriteLine("Failed to create gingiva line: it is null");
                // default is null here, so callers must handle a missing line.
                return default;
            }

            try
            {
                if (gingivaLine.ControlPoints?.Count < MinControlPointsGingivaSpline)
                {
                    Trace.WriteLine($"Failed to create gingiva line with sufficient number of control points for tooth number {DentalConfig.I18nProvider.GetToothNumberForDisplay(toothPart.Tooth.ToothNumber)}");
                    return default;
                }

                gingivaLine.Visible = true;
                var (labialControlPoints, lingualControlPoints) = SplitControlPoints(gingivaLine);
                return new LineAroundTooth
                {
                    LabialControlPoints = labialControlPoints,
                    LingualControlPoints = lingualControlPoints
                };
            }
            finally
            {
                // Runs on every path after creation, so the temporary spline leaves the scene even
                // when splitting throws.
                scene.RemoveObject(gingivaLine);
            }
        }

        public static LineAroundTooth CreateAroundTooth(ToothPart toothPart)
        {
            // Both stored arrays are required; with only one present the line is regenerated from
            // the feature label.
            if (toothPart.GetMeshDataKeys().Contains("Alf_LineAroundToothLabial")
                    && toothPart.GetMeshDataKeys().Contains("Alf_LineAroundToothLingual"))
            {
                return GetLineAroundToothFromMetaData(toothPart);
            }

            return GetLineAroundToothFromFeatureLabel(toothPart);
        }

        private static SplineCurveDrawingInterface CreateGingivaLine(ToothPart toothPart)
        {
            SplineCurveDrawingInterface gingivaLine = null;
            var scene = toothPart.Scene;
            for (int recalculationCount = 0; recalculationCount < MaxSplineRecalculationCount; recalculationCount++)
            {
                // Attempts 0 to 3 use scales 1, 0.5, 0.25 and 0.125.
                var inputPointScale = 1d / Math.Pow(SplineReductionFactor, recalculationCount);
                // Drops the previous, too sparse attempt before creating the next one.
                scene.RemoveObject(gingivaLine);
                gingivaLine = GingivaMarginSpline.CreateGingivaMarginSplineFromFeatureLabel(toothPart, inputPointScale);

                // Retrying stops when creation fails outright or the spline has enough points;
                // only a too-low count triggers another attempt.
                if (gingivaLine is null
                        || gingivaLine.ControlPoints is null
                        || gingivaLine.ControlPoints.Count >= MinControlPointsGingivaSpline)
                {
                    break;
                }

                Trace.WriteLine($"{typeof(LineAroundTooth)}: "
                    + "Recalculation of gingiva line started! "
                    + $"Expected ControlPointCount={MinControlPointsGingivaSpline} "
                    + $"Current ControlPointCount={gingivaLine.ControlPoints.Count} ");
            }

            // A spline still too sparse after the last attempt is rejected.
            if (gingivaLine?.ControlPoints is null || gingivaLine.ControlPoints.Count < MinControlPointsGingivaSpline)
            {
                return null;
            }

            return gingivaLine;
        }

        private static Tuple<List<Vec3>, List<Vec3>> SplitControlPoints(SplineCurveDrawingInterface gingivaLine)
        {
            // Points are copied into Vec3 with single-precision components; a missing line gives
            // two empty lists.
            var controlPoints = gingivaLine?.ControlPoints?.Select(contactPoint => new Vec3
            {
                x = (float)contactPoint.x,
                y = (float)contactPoint.y,
                z = (float)contactPoint.z
            }).ToList();

            if (controlPoints is null)
            {
                controlPoints = new List<Vec3>();
            }

            int numberOfPoints = controlPoints.Count;
            int firstHalfCount = numberOfPoints / 2;
            // Integer halving puts the extra point of an odd count in the second, lingual half: 25
            // points split into 12 labial and 13 lingual.
            int secondHalfCount = numberOfPoints - firstHalfCount;
            var firstHalf = controlPoints.GetRange(0, firstHalfCount);
            var secondHalf = controlPoints.GetRange(firstHalfCount, secondHalfCount);

            return Tuple.Create(firstHalf, secondHalf);
        }
    }
}
