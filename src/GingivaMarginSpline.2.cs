using DentalBaseDotNet;
using DentalBaseDotNet.GeometryTraits;
using DentalBaseDotNet.Matching;

namespace EvreNor
{
    /// <summary>
    /// Static helper that builds a preparation margin spline for one tooth part from its
    /// margin-line feature labels.
    /// </summary>
    public class GingivaMarginSpline
    {
        /// <summary>
        /// Tries to create a margin line along the gingiva and the preparation finish line.
        /// ToothPart needs to be transformed using the jaw coordinate system before this operation starts.
        /// </summary>
        /// <param name="distanceStepFactor">can be used to reduce DistanceStepDistance etc. settings, 1 is the normal default value, 2 would reduce it to a half</param>
        public static SplineCurveDrawingInterface CreateGingivaMarginSplineFromFeatureLabel(ToothPart toothPart, double distanceStepFactor = 1.0)
        {
            // Must run before the spline is built, because the native builder reads the mesh in
            // jaw coordinates.
            toothPart.ApplyTransformationToMeshUsingJawMatrix();
            // A tooth part with no owning tooth passes tooth number 0. The factor scales both step
            // distances, so 2.0 with an initial step of 1.0 gives 2.0; the refinement deviation is
            // not scaled.
            SplineCurveDrawingInterface retVal = GingivaMarginSplineDotNet.CreateGingivalMarginSplineFromFeatureLabel(toothPart,
                Config.ApplicationSettings.PreparationMarginControlPointInitialDistanceStepDistance * distanceStepFactor,
                Config.ApplicationSettings.PreparationMarginControlPointRefinedDistanceStepDistance * distanceStepFactor,
                Config.ApplicationSettings.PreparationMarginControlPointRefinementDeviation,
                toothPart.Tooth?.ToothNumber ?? 0);
            return retVal;
        }
    }
}
