/*
 * Labels the gingiva margin on a tooth mesh and builds margin splines from that kind of label. The
 * label setter picks a gingiva mesh with the single-tooth lookup and marks tooth vertices above or
 * below it along the negative occlusal axis. It then grows a below region from one seed vertex and
 * writes the requested label onto the longest boundary of that region. The spline path reads the
 * gingiva margin label and retries with the open-border label when too few points result. The list
 * lookup runs the single-tooth lookup for each part and drops duplicates and empty meshes.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor
{
    public class GingivaMarginSpline
    {
        /// <summary>
        /// Transforms the mesh by the jaw matrix, optionally closes border holes, then builds the
        /// spline. A tooth part without a Tooth passes tooth number 0.
        /// </summary>
        private static SplineCurveDrawingInterface CreateGingivaMarginSplineFromFeatureLabelForTooth(ToothPart toothPart, double PointInitialDistanceStepDistance, double PointRefinedDistanceStepDistance, 
            double PointRefinementDeviation, int closeHolesInBorderMorphologically)
        {
            toothPart.ApplyTransformationToMeshUsingJawMatrix();
            //unclear why this is needed. closes the holes in the fitted 5000 triangle meshes
            if (closeHolesInBorderMorphologically > 0)
                GingivaMarginSplineDotNet.CloseHolesInBorderMorphologically(toothPart, FeatureLabel.featureLabelGingivaMargin, closeHolesInBorderMorphologically);
            (bool enough, var spline) = GingivaMarginSplineDotNet.CreateGingivalMarginSplineFromFeatureLabel(toothPart, FeatureLabel.featureLabelGingivaMargin, PointInitialDistanceStepDistance, PointRefinedDistanceStepDistance, PointRefinementDeviation, toothPart.Tooth?.ToothNumber ?? 0);
            // Second attempt uses the open-border label, with the same hole closing and step
            // settings.
            if (!enough)
            {
                if (closeHolesInBorderMorphologically > 0)
                    GingivaMarginSplineDotNet.CloseHolesInBorderMorphologically(toothPart, FeatureLabel.featureLabelGingivaMarginWithOpenBorder, closeHolesInBorderMorphologically);
                (enough, spline) = GingivaMarginSplineDotNet.CreateGingivalMarginSplineFromFeatureLabel(toothPart, FeatureLabel.featureLabelGingivaMarginWithOpenBorder, PointInitialDistanceStepDistance, PointRefinedDistanceStepDistance, PointRefinementDeviation, toothPart.Tooth?.ToothNumber ?? 0);
            }
            // The spline is returned whether or not the last attempt reported enough points.
            return spline;
        }

        /// <summary>
        /// distanceFactor scales only the two step distances; deviation and closure count come
        /// unscaled from settings, so a factor of 0.5 halves both steps and nothing else.
        /// </summary>
        public static SplineCurveDrawingInterface CreateGingivaMarginSplineFromFeatureLabelForSmileDesignTooth(ToothPart toothPart, double distanceFactor = 1.0)
        {
            return CreateGingivaMarginSplineFromFeatureLabelForTooth(toothPart, Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointInitialDistanceStepDistance * distanceFactor, Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinedDistanceStepDistance * distanceFactor,
                            Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointRefinementDeviation, Config.ApplicationSettings.SmileDesignToothGingivaMarginControlPointMorphologicalClosure);
        }


        /// <summary>
        /// Throws on a null tooth or part. A null preference is replaced by whether the part type
        /// is a segmented type. When preferred, the design base is tried first, with the ortho-plan
        /// base taken first for ortho parts. Segmented gingiva, plain gingiva and the design base
        /// follow.
        /// </summary>
        public static ToothPart FindCorrespondingGingivaMeshForToothPartForGingivaLine(Tooth tooth, ToothPart toothPart, bool? preferSegmentedGingivaOverDesignedGingiva)
        {
            if (toothPart == null)
                throw (new ArgumentNullException("toothPart"));
            if (tooth == null)
                throw (new ArgumentNullException("tooth"));

            // Ortho parts are ortho planned teeth or ortho-plan restorative models.
            bool isP_Ortho = toothPart.PartType == ToothPartType.OrthoPlannedTooth || ToothPartTypeCollection.OrthoPlanRestorativeToothModels.Contains(toothPart.PartType);

            if (preferSegmentedGingivaOverDesignedGingiva is null)
                preferSegmentedGingivaOverDesignedGingiva = ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth.Contains(toothPart.PartType);

            ToothPart resultPart = null;
            if (preferSegmentedGingivaOverDesignedGingiva!=null && preferSegmentedGingivaOverDesignedGingiva.Value)
            {
                if (isP_Ortho && tooth[ToothPartType.VirtualGingivaDesignBaseForOrthoPlan] != null)
                    resultPart = tooth[ToothPartType.VirtualGingivaDesignBaseForOrthoPlan];
                if(resultPart==null)
                    resultPart = tooth[ToothPartType.VirtualGingivaDesignBase];
            }

            if (resultPart == null)
                resultPart = tooth[ToothPartType.GingivaSegmented];

            if (resultPart == null)
                resultPart = tooth[ToothPartType.Gingiva];

            if (resultPart == null)
                resultPart = tooth[ToothPartType.VirtualGingivaDesignBase];

            // This runs after every fallback, so for an ortho part the ortho-plan base replaces
            // any earlier pick, even when segmented gingiva was not preferred.
            if (isP_Ortho && tooth[ToothPartType.VirtualGingivaDesignBaseForOrthoPlan] != null)
                resultPart = tooth[ToothPartType.VirtualGingivaDesignBaseForOrthoPlan];

            return resultPart;
        }

        /// <summary>
        /// Each part is resolved against its own Tooth, so a part with a null Tooth makes the
        /// lookup throw. Results keep first-seen order.
        /// </summary>
        public static List<ToothPart> FindCorrespondingGingivaMeshForToothPartsForGingivaLine(IEnumerable<ToothPart> toothPartsThatShareAGingivaInTheirTeeth, bool? preferSegmentedGingivaOverDesignedGingiva)
        {
            var res = new List<ToothPart>();
            foreach (var x in toothPartsThatShareAGingivaInTheirTeeth)
            {
                var result = FindCorrespondingGingivaMeshForToothPartForGingivaLine(x.Tooth, x, preferSegmentedGingivaOverDesignedGingiva);
                // Null results and meshes with zero triangles are skipped, and a gingiva shared by
                // several teeth is added once.
                if (result != null && result.TriangleCount != 0 && result != null && !res.Contains(result))
                { res.Add(result); }
                    
            }
            return res;
        }

        /// <summary>
        /// Returns DataIsMissing for an empty tooth part, an unusable axis or a missing gingiva,
        /// OperationCanceled on cancellation, NoData when no seed or boundary is found, and Success
        /// once a boundary is labeled.
        /// </summary>
        public static RetVal SetGingivaMarginFeatureLabelByGingivaMeshIntersection(Tooth tooth, ToothPart toothPart, ToothPart gingivaPartOrNullForAutoDetect, FeatureLabel featureLabelToSetForTheGingivaMargin, 
            FeatureLabel featureLabelToAlwaysAssumeAsAreaBelowGingiva, AsyncOperationWatchDog watchDog = null)
        {
            if (toothPart == null || toothPart.TriangleCount == 0)
                return RetVal.DataIsMissing;

            toothPart.UpdateMesialAndOcclusalAxisFromMetaData(tooth);
            Vec3 axisOcclusal = toothPart.AxisOcclusal;
            // The tooth's segmentation axis stands in when the part's own occlusal axis is NaN,
            // infinite or zero.
            if (axisOcclusal.isNaN_Or_Infinity || axisOcclusal.isZeroVector)
            {
                axisOcclusal = tooth.AxisOcclusalForSegmentation;
            }
            if (axisOcclusal.isNaN_Or_Infinity || axisOcclusal.isZeroVector)
                return RetVal.DataIsMissing;

            // The target label is cleared before any early return can occur, so a failed call
            // leaves the part without it.
            toothPart.SetFeatureLabels(FeatureLabel.none, featureLabelToSetForTheGingivaMargin);
            var gingivaPart = (gingivaPartOrNullForAutoDetect != null ? gingivaPartOrNullForAutoDetect: FindCorrespondingGingivaMeshForToothPartForGingivaLine(tooth, toothPart, null));
            // A local watchdog lets the cancellation checks below run without null tests.
            if (watchDog == null)
                watchDog = new AsyncOperationWatchDog();
            if (watchDog.CancellationPending)
                return RetVal.OperationCanceled;
            if (gingivaPart == null || gingivaPart.TriangleCount == 0)
                return RetVal.DataIsMissing;
            // The backup's mask is every label bit except the target, so the target is the one bit
            // it leaves out.
            using (var backup = new FeatureLabelBackup(toothPart, false, ~(int)featureLabelToSetForTheGingivaMargin))
            {
                FeatureLabel aboveFl = FeatureLabel.featureLabelMeshAboveBelow_above;
                FeatureLabel belowFl = FeatureLabel.featureLabelMeshAboveBelow_below;
                // Above and below serve as scratch labels that are cleared and rewritten, so
                // letting either caller label share those bits would erase it.
                if(((featureLabelToSetForTheGingivaMargin | featureLabelToAlwaysAssumeAsAreaBelowGingiva) & aboveFl) != 0)
                    throw(new ArgumentException("featureLabelToSetForTheGingivaMargin|featureLabelToAlwaysAssumeAsAreaBelowGingiva must not contain areaLabel=" + aboveFl));
                if (((featureLabelToSetForTheGingivaMargin | featureLabelToAlwaysAssumeAsAreaBelowGingiva) & belowFl) != 0)
                    throw (new ArgumentException("featureLabelToSetForTheGingivaMargin|featureLabelToAlwaysAssumeAsAreaBelowGingiva must not contain areaLabel=" + belowFl));
                toothPart.SetFeatureLabels(FeatureLabel.none, belowFl | aboveFl);
                // The tooth is classified against the gingiva looking along the negative occlusal
                // axis, over distances from 0 to double.MaxValue.
                Registration3D.MarkAboveOrBelowVertices(new List<ViewerObject>() { gingivaPart }, new List<ViewerObject>() { toothPart }, -axisOcclusal, 0.0, double.MaxValue, false, aboveFl, unchecked((int)belowFl),
                    Config.ApplicationSettings.SmileDesignToothGingivaMarginIntersectionNormalWeightOrNaN,
                    Config.ApplicationSettings.SmileDesignToothGingivaMarginIntersectionDiletationOrErosion, Config.ApplicationSettings.SmileDesignToothGingivaMarginIntersectionDiletationOrErosionDistance, null, true, watchDog);
                if (watchDog.CancellationPending)
                    return RetVal.OperationCanceled;

                // The seed is searched near the part center projected onto a plane of the oriented
                // box that is taken along the occlusal axis.
                OBox3 oBox = toothPart.GetBoundingBoxO_XY(axisOcclusal, toothPart.AxisMesial);
                 CPlane plane = oBox.GetPlane(axisOcclusal);
                Vec3 projectedCenter = plane.projectPoint(toothPart.GetCenter());
                var closestPoint = toothPart.findNearestPoint(projectedCenter, double.MaxValue, belowFl| featureLabelToAlwaysAssumeAsAreaBelowGingiva, FeatureLabel.areaCutOff );//prefer below vertices
                if(closestPoint == null)
                {
                    // The retry passes 0 in place of areaCutOff, so vertices excluded the first
                    // time may now be found.
                    closestPoint = toothPart.findNearestPoint(projectedCenter, double.MaxValue, belowFl| featureLabelToAlwaysAssumeAsAreaBelowGingiva, 0);//allow all vertices (above gingiva seems to be the best as fallback for rubber reticolator)
                    if (closestPoint == null)
                        return RetVal.NoData;
                }
                // Only the seed keeps the below label, so the growth covers the patch reachable
                // from it rather than every vertex the intersection marked.
                toothPart.SetFeatureLabels(FeatureLabel.none, belowFl);
                closestPoint.Vertex.ActivateFeatureLabel(belowFl);
                // Growth passes above and the always-below label as its stop labels, and with
                // int.MaxValue as the counter the patch size is the only real limit.
                toothPart.RegionGrowingOfFeatureLabels(belowFl, int.MaxValue, aboveFl | featureLabelToAlwaysAssumeAsAreaBelowGingiva, FeatureLabel.none, double.MaxValue);//int.MaxValue seems a good counter value since meshes are usually below 10000 or 100000 vertex count
                
                List<MeshWay> allBoundaries = MeshWay.GetAllBoundariesOfFeatureLabelIslands(toothPart, belowFl, /*doNotEnterNeighborMeshesMode: forbid*/3, /*onlyTakeMeshBoundariesUnder:*/ FeatureLabel.none,1);
                if (allBoundaries?.Count > 0)
                {
                    // With an outer margin of 40 and a hole boundary of 3, the 40 boundary is
                    // chosen and the hole is ignored.
                    var boundaryLongestEdge = allBoundaries.MaxBy(x => x.EuclideanLength);
                    boundaryLongestEdge.SetFeatureLabels(featureLabelToSetForTheGingivaMargin, FeatureLabel.none);
                    return RetVal.Success;
                }
            }

            // Reached when the grown region yields no boundary.
            return RetVal.NoData;
        }
    }
}
