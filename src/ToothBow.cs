/*
 * Models a dental arch as numbered teeth with positions and axes, loads and saves it as XML, and
 * offers static helpers that fill unknown positions by interpolating displacements and rescale
 * gaps between position pairs. ToothBowCurve.Estimate ties much of this together: it loads a
 * library bow for the chosen jaw, fits it onto the teeth found in a Jaw by plane alignment and 2D
 * point registration, and returns the fitted library positions ordered along the jaw. The estimate
 * moves the loaded library bow in place through successive Transform calls and reads teeth back
 * through the tooth-number indexer. ToothDirHelper separately classifies a direction as mesial or
 * distal and derives a buccal axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    public class ModelTooth
    {
        public int          Number;
        public Vec3         Position;
        public Vec3         AxisOcclusal;
        public Vec3         AxisMesial;

        public Vec3         PositionTop;

        public Vec3         BuccoocclusalCusp1;
        public Vec3         BuccoocclusalCusp2;
        public Vec3         LinguoocclusalCusp1;
        public Vec3         LinguoocclusalCusp2;

        public Vec3         AntagonistCuspContact1;
        public Vec3         AntagonistCuspContact2;

        public Vec3         ContactPoint1;                     // mesial
        public Vec3         ContactPoint2;                     // distal

        public Vec3         BuccalPoint;
        public Vec3         BuccocervicalPoint;

        public Vec3         LingualPoint;
        public Vec3         LinguocervicalPoint;
        
        /// <summary>
        /// Places the tooth at the origin with mesial along x and occlusal along z, and marks the
        /// cusp, contact, buccal and lingual points unknown by filling them with NaN; PositionTop
        /// is not assigned here.
        /// </summary>
        public ModelTooth()
        {
            Number = 0;
            Position = new Vec3(0.0,0.0,0.0);
            AxisMesial = new Vec3(1.0,0.0,0.0);
            AxisOcclusal = new Vec3(0.0,0.0,1.0);

            BuccoocclusalCusp1 = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            BuccoocclusalCusp2 = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            LinguoocclusalCusp1 = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            LinguoocclusalCusp2 = new Vec3(Double.NaN, Double.NaN, Double.NaN);

            AntagonistCuspContact1 = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            AntagonistCuspContact2 = new Vec3(Double.NaN, Double.NaN, Double.NaN);

            ContactPoint1 = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            ContactPoint2 = new Vec3(Double.NaN, Double.NaN, Double.NaN);

            BuccalPoint = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            BuccocervicalPoint = new Vec3(Double.NaN, Double.NaN, Double.NaN);

            LingualPoint = new Vec3(Double.NaN, Double.NaN, Double.NaN);
            LinguocervicalPoint = new Vec3(Double.NaN, Double.NaN, Double.NaN);
        }
        /// <summary>
        /// Sets only the number, position and two axes, so the landmark fields keep their type's
        /// default instead of the NaN used by the parameterless constructor.
        /// </summary>
        public ModelTooth(int number, Vec3 position, Vec3 axismesial, Vec3 axisocclusal)
        {
            Number = number;
            Position = position;
            AxisMesial = axismesial;
            AxisOcclusal = axisocclusal;
        } 
    }

    [welnodor.GenerateXmlSerializerInclude]
    public class ToothBow
    {
        public List<ModelTooth> ModelTeeth;
        public String           Shortname;

        public ToothBow()
        {
            ModelTeeth = new List<ModelTooth>();
        }
        /// <summary>
        /// Looks a tooth up by its Number, not by list position, scanning linearly and returning
        /// the first match; it throws when no tooth carries that number, so Estimate fails on a
        /// number absent from the library.
        /// </summary>
        public ModelTooth this[int index]
        {
            get
            {
                foreach (ModelTooth t in ModelTeeth)
                {
                    if (t.Number == index)
                        return t;
                }
                throw new Exception("Attempted to retrieve info for tooth no. " + index.ToString() + " from tooth bow, but no info was present for this tooth");
            }
        }

        public static ToothBow LoadFromFile(String fName)
        {
            try
            {
                // Read access with FileShare.ReadWrite lets the file be opened even while another
                // handle holds it open for writing.
                using (FileStream stream = new FileStream(fName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return (ToothBow) ConfigBase.GetXmlSerializer(typeof(ToothBow)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or malformed XML, is shown in a message box
                // and turned into a null result that callers must check.
                MessageBox.Show("Error Loading tooth bow file name " + fName + Environment.NewLine + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                return null;
            }
        }

        public void FixIncorrectZOrientation()
        {
            // A half turn (π) about the x direction, applied through Transform, turns the whole
            // bow's positions and axes over.
            Transform(Matrix4.Rotation(new Vec3(1.0, 0.0, 0.0), Math.PI));
        }

        /// <summary>
        /// Axes go through MultDirMatrix, the call used here for directions, while positions use
        /// the full matrix product; landmark points and PositionTop are not transformed.
        /// </summary>
        public void Transform(Matrix4 trafo)
        {
            foreach (ModelTooth t in ModelTeeth)
            {
                t.AxisMesial = trafo.MultDirMatrix(t.AxisMesial);

                t.AxisOcclusal = trafo.MultDirMatrix(t.AxisOcclusal);

                t.Position = trafo * t.Position;
            }
        }

        /// <summary>
        /// Fills the NaN entries of newPositionsSomeNaN in place from the displacements (new minus
        /// model) of known neighbours; both lists correspond by index. Example with model x
        /// positions 0, 10, 20 and new 1, NaN, 23: entry 1 takes the inverse-distance mean of
        /// displacements 1 and 3, each weighted 1/10, giving 2, so its x becomes 12.
        /// </summary>
        public static void InterpolatePositions(List<Vec3> modelPositionsComplete, List<Vec3> newPositionsSomeNaN)
        {
            foreach (var newPos in newPositionsSomeNaN)
            {
                // just to make sure...
                var isnan = newPos.isNaN;
            }
            // Lists of different lengths throw, and an empty list is returned unchanged.
            if(modelPositionsComplete.Count != newPositionsSomeNaN.Count)
            {
                throw new Exception("Improper use of ToothBow::InterpolatePositions. Both lists supplied must have same count!");
            }
            if(newPositionsSomeNaN.Count == 0)
            {
                return;
            }
            // The first entry anchors the left-to-right sweep, so when it is unknown it borrows
            // the displacement of the first known entry: new[0] = model[0] + (new[i] - model[i]).
            if (newPositionsSomeNaN[0].isNaN)
            {   // need at least the first position to be known
                for(int i = 0; i < newPositionsSomeNaN.Count; i++)
                {
                    if(!newPositionsSomeNaN[i].isNaN)
                    {
                        newPositionsSomeNaN[0] = modelPositionsComplete[0] + newPositionsSomeNaN[i] - modelPositionsComplete[i];
                        break;
                    }
                }
            }
            // With every entry unknown, new[0] becomes model[0] and each later entry falls through
            // to the zero-displacement fallback below, so the whole list ends up equal to the
            // model positions.
            if(newPositionsSomeNaN[0].isNaN)
            {   // if there is no known position at all, leave the tooth bow as is
                newPositionsSomeNaN[0] = modelPositionsComplete[0];
            }

            Vec3 leftNeighborNewPos = newPositionsSomeNaN[0];
            Vec3 leftNeighborOriginalPos = modelPositionsComplete[0];
            // Each filled entry becomes the next left neighbour, so a run of unknowns is filled
            // one by one, each step leaning on the value just computed.
            for (int i = 1; i < newPositionsSomeNaN.Count; i++)
            {
                if(newPositionsSomeNaN[i].isNaN)
                {   // need to find next non NaN position and then interpolate inbetween
                    var originalPos = modelPositionsComplete[i];
                    // Model positions of the unknowns between i and the next known entry; they
                    // make the right-hand distance follow the bow instead of a straight line.
                    var originalWaypointsToNextKnownPosition = new List<Vec3>();
                    for(int j=i+1; j<newPositionsSomeNaN.Count; j++)
                    {
                        if(newPositionsSomeNaN[j].isNaN)
                        {
                            originalWaypointsToNextKnownPosition.Add(modelPositionsComplete[j]);
                        }
                        else
                        {
                            var nextKnownOriginalPos = modelPositionsComplete[j];
                            var nextKnownNewPos = newPositionsSomeNaN[j];
                            newPositionsSomeNaN[i] = InterpolateBetweenTwoKnownPositions(leftNeighborOriginalPos, leftNeighborNewPos, originalPos, originalWaypointsToNextKnownPosition, nextKnownOriginalPos, nextKnownNewPos);
                            break;
                        }
                    }
                    if(newPositionsSomeNaN[i].isNaN)
                    {   // there is no original position with known position after i, move it towards leftNeighbor und continue to prevent a crash
                        // Copies the left neighbour's displacement, so every unknown after the
                        // last known entry shifts with it.
                        newPositionsSomeNaN[i] = modelPositionsComplete[i] + (leftNeighborNewPos - leftNeighborOriginalPos);
                        Debug.Assert(false);
                        // we continue on if-scope and in next iteration detect one tooth neighbor is known and one of the other not
                    }
                }
                leftNeighborNewPos = newPositionsSomeNaN[i];
                leftNeighborOriginalPos = modelPositionsComplete[i];
            }
        }

        /// <summary>
        /// Tooth index k owns positions 2k and 2k+2 (the loop's currIdx is 2k+1), and its scale is
        /// the new distance between them divided by the original. The ratios of listed teeth are
        /// averaged: original gaps 8 and 10 becoming 10 and 11 give 1.25 and 1.1, averaging 1.175.
        /// A repeated index is counted once, and indexes past the last pair are ignored.
        /// </summary>
        public static double CalcAverageScale(List<Vec3> originalPositions, List<Vec3> newPositions, List<int> onlyAtTheseToothIndexes)
        {
            int usedPoints = 0;
            double avgFactor = 0.0;
            for (int currIdx = 1, toothIdx = 0;
                     currIdx < originalPositions.Count - 1;
                     currIdx+=2, toothIdx++)
            {
                double oldDist   = originalPositions[currIdx-1].distanceTo(originalPositions[currIdx+1]);
                double newDist   =      newPositions[currIdx-1].distanceTo(     newPositions[currIdx+1]);
                double scaleFact = newDist / oldDist;

                if (onlyAtTheseToothIndexes.Contains(toothIdx))
                {
                    avgFactor += scaleFact;
                    usedPoints++;
                }
            }
            // With no listed tooth matched, the neutral factor 1.0 is returned.
            if (usedPoints <= 0) return 1.0;

            avgFactor /= usedPoints;

            return avgFactor;
        }

        /// <summary>
        /// Rescales the gap of every listed tooth to the average factor times its original length.
        /// Entries are rewritten in list order, and each call reads newPositions after the earlier
        /// writes, so adjacent listed teeth that share position 2k+2 affect each other; a repeated
        /// index is applied again.
        /// </summary>
        public static void AverageScaleBetweenPositions(List<Vec3> originalPositions, List<Vec3> newPositions, List<Tooth> teeth, List<int> onlyAtTheseToothIndexes)
        {
            double avgFactor = CalcAverageScale(originalPositions, newPositions, onlyAtTheseToothIndexes);

            foreach (int toothIdx in onlyAtTheseToothIndexes)
            {
                Tooth t = teeth[toothIdx];
                // Uses the same pairing as CalcAverageScale, and teeth[k] supplies the quadrant
                // that decides which end moves.
                int currIdx = toothIdx * 2;

                Vec3 changedValue;
                int changedIdx;
                ChangeScaleAtPosition(originalPositions, newPositions, avgFactor, t, currIdx, out changedValue, out changedIdx);
                newPositions[changedIdx] = changedValue;
            }
        }
        /// <summary>
        /// Keeps the current direction between new positions i and i+2 but sets their distance to
        /// avgScale times the original distance, moving one end only. For quadrants 1 and 3, i
        /// stays and i+2 moves; otherwise i+2 stays and i moves. Example: original distance 8 and
        /// avgScale 1.25 give 10, so in quadrant 2 position i becomes new[i+2] minus 10 along the
        /// unit direction. The caller writes the result.
        /// </summary>
        public static void ChangeScaleAtPosition(List<Vec3> originalPositions, List<Vec3> newPositions, double avgScale, Tooth t, int i, out Vec3 changedValue, out int changedIndex)
        {
            Vec3 vecOppsit1 = newPositions[i];
            Vec3 vecOppsit2 = newPositions[i + 2];
            Vec3 o = vecOppsit2 - vecOppsit1;
            o.Normalize();

            double oldLength  = originalPositions[i].distanceTo(originalPositions[i + 2]);
            float  distToMove = (float) (avgScale * oldLength);

            changedIndex = (t.Quadrant == 1 || t.Quadrant == 3) ? i + 2 : i;

            if (t.Quadrant == 1 || t.Quadrant == 3)
            {
                 changedValue = vecOppsit1 + o * distToMove;
            }
            else
            {
                 changedValue = vecOppsit2 - o * distToMove;
            }
        }

        /// <summary>
        /// Blends the displacements of the left neighbour and of the next known entry, with weights
        /// inversely proportional to their distances from this entry's model position. The left
        /// distance is a straight line, while the right one runs along the model waypoints, so the
        /// nearer known tooth dominates; equal distances give the plain mean of both displacements.
        /// </summary>
        private static Vec3 InterpolateBetweenTwoKnownPositions(Vec3 leftNeighborOriginalPosition, Vec3 leftNeighborNewPosition, Vec3 originalPosition, List<Vec3> originalWaypointsToNextKnownPosition, Vec3 nextKnownOriginalPosition, Vec3 nextKnownNewPosition)
        {
            Vec3 moveVecLeftNeighbor = leftNeighborNewPosition - leftNeighborOriginalPosition;
            double dist = 0.0, distLeft = (leftNeighborOriginalPosition - originalPosition).GetLength();
            Vec3 moveVecNextKnown = nextKnownNewPosition - nextKnownOriginalPosition;
            Vec3 pos = originalPosition;
            foreach (var p in originalWaypointsToNextKnownPosition)
            {
                dist += (pos - p).GetLength();
                pos   = p;
            }
            dist += (pos - nextKnownOriginalPosition).GetLength();
            double distRight = dist;

            Debug.Assert(distLeft > 0.0);
            Debug.Assert(distRight > 0.0);
            // Reciprocals turn distances into weights, and dividing by their sum below makes the
            // weights add up to one.
            distLeft  = 1.0 / distLeft;
            distRight = 1.0 / distRight;

            return originalPosition + (moveVecLeftNeighbor * distLeft + moveVecNextKnown * distRight) / (distLeft + distRight);
        }

        /// <summary>
        /// Builds a pure translation from teeth whose number ends in 7 and teeth whose number ends
        /// in 1: 7 units along the normalized sum of their occlusal axes plus 5 units along the
        /// normalized difference of the two averaged positions. Exactly two teeth of each kind are
        /// required; otherwise, or with no teeth, the identity is returned.
        /// </summary>
        public Matrix4 GetTransformationToOtherJaw()
        {
            if (ModelTeeth == null || ModelTeeth.Count <= 0)
                return Matrix4.Identity;

            // Only the first tooth's number decides upper or lower; the per-tooth check below
            // reports a mix but does not change the result.
            bool upper = ModelTeeth[0].Number <= 28; // assume the tooth list was approximately ordered 18..11, 21..28, 38..31, 41..48

            Vec3 toothInMandible = Vec3.Zero;
            Vec3 XAxisRefEstimate = Vec3.Zero;
            Vec3 leftMolarPos = Vec3.Zero;
            Vec3 rightMolarPos = Vec3.Zero;
            int leftMolarCount = 0;
            int rightMolarCount = 0;

            foreach (ModelTooth mt in ModelTeeth)
            {
                Trace.Assert(mt != null, "something wrong with toothbow. Contains null ModelTeeth");
                if (mt != null)
                {
                    if (mt.Number % 10 == 7)
                    {
                        leftMolarPos  += mt.Position;
                        XAxisRefEstimate += mt.AxisOcclusal;
                        leftMolarCount += 1;
                    }
                    if (mt.Number % 10 == 1)
                    {
                        rightMolarPos  += mt.Position;
                        XAxisRefEstimate += mt.AxisOcclusal;
                        rightMolarCount += 1;
                    }
                    Trace.Assert((upper && mt.Number <= 28) || (!upper && mt.Number > 28), "something wrong with toothbow. Upper and lower teeth exist");
                }
            }
            if (leftMolarCount != 2 || rightMolarCount != 2)
            {
                Trace.Assert(false, "something wrong with toothbow. duplicate ModelTeeth?");
                return Matrix4.Identity;
            }

            // Each sum holds exactly two positions at this point, so halving gives the averages.
            leftMolarPos /= 2; rightMolarPos /= 2;
            toothInMandible = leftMolarPos - rightMolarPos;

            // Negating for the upper jaw gives upper and lower bows offsets of opposite sign along
            // this vector.
            if (upper)
                toothInMandible *= -1;

            XAxisRefEstimate.Normalize();
            toothInMandible.Normalize();
            // these estimation of the reference axis
            return Matrix4.Translation(XAxisRefEstimate * 7.0 + toothInMandible * 5.0);
        }

        public bool SaveToFile(String fName)
        {
            try
            {
                // FileMode.Create replaces any existing file; a failure goes to
                // ErrorReporting.HandleException and is reported as false instead of thrown.
                using (FileStream stream = new FileStream(fName, FileMode.Create))
                {
                    ConfigBase.GetXmlSerializer(typeof(ToothBow)).Serialize(stream, this);
                    return true;
                }
            }
            catch(Exception e)
            {
                ErrorReporting.HandleException(e, true);
                return false;
            }
        }
    }

    public class ToothBowCurve
    {
        /// <summary>
        /// Returns null on null inputs, when no usable tooth position or occlusal axis is found,
        /// when the library bow fails to load, when a single tooth lacks data for a second anchor,
        /// or when registration fails; a missing library file throws instead. On success it returns
        /// every library tooth, whether present in the jaw or not, with its fitted position, sorted
        /// along the jaw.
        /// </summary>
        static public List<KeyValuePair<int, Vec3>> Estimate(Jaw jaw, bool lower, Scene scene)
        {
            if (jaw == null || scene == null)
                return null;

            List<ToothPositionEstimate> estimatesList = new List<ToothPositionEstimate>();

            // Axis markers plus all scan-data and marker part types; parts of these types do not
            // count as evidence that a tooth is present.
            var ignoredPartTypes = new ToothPartTypeCollection(
                                                ToothPartType.Marker_AxisO,
                                                ToothPartType.Marker_AxisM, 
                                                ToothPartType.Marker_AxisB).
                                                 Join(ToothPartTypeCollection.ScanData).
                                                 Join(ToothPartTypeCollection.Marker);
            
            var jawTeeth = lower ? jaw.LowerTeeth : jaw.UpperTeeth;
            // Sorting the copy leaves the jaw's own tooth order untouched while the estimates are
            // built in jaw order.
            var jawTeethSorted = new ToothList(jawTeeth); // make a copy
            ToothSorter.SortTeethAlongJaw(jawTeethSorted);
            foreach (Tooth t in jawTeethSorted)
            {
                // Counts parts that belong to this tooth alone and are not of an ignored type;
                // parts shared with other teeth do not count.
                int scanPartsCountExcludingMarkers = t.Parts.Where(p => (p.Teeth.Count == 1 && !ignoredPartTypes.Contains(p.PartType))).Count();
                if (scanPartsCountExcludingMarkers == 0) continue; // tooth consists only of markers and pontic, etc... no position known
                if (t.IsMultidie) continue; // multidie (more than one place) part means not a single tooth -> no position known

                int toothNr = t.ToothNumber;

                ToothPositionEstimate currenTootheEstimate = new ToothPositionEstimate(toothNr, null, null);
                // A value is kept only when finite, and an axis also only when non-zero; axes are
                // normalized so each tooth weighs the same in the occlusal sum.
                if (t.Center.HasValue && !t.Center.Value.isNaN_Or_Infinity)
                    currenTootheEstimate.Position = t.Center;
                if (!t.AxisOcclusal.isNaN_Or_Infinity && !t.AxisOcclusal.isZeroVector)
                    currenTootheEstimate.AxisOcclusal = t.AxisOcclusal.GetNormalized();
                if (!t.AxisMesial.isNaN_Or_Infinity && !t.AxisMesial.isZeroVector)
                    currenTootheEstimate.AxisMesial = t.AxisMesial.GetNormalized();

                // A mesial axis alone is not enough to keep the estimate.
                if (currenTootheEstimate.Position.HasValue || currenTootheEstimate.AxisOcclusal.HasValue)
                {
                    estimatesList.Add(currenTootheEstimate);
                }
            }

            var existingPositionEstimates = estimatesList.Where(x => x.Position.HasValue).ToList();
            if (existingPositionEstimates.Count < 1)
                return null;  // (a) jaw does not contain any teeth
                              // (b) all teeth are missing -> no estimates
                              // in either case nothing to instantiate the tooth bow here

            Vec3 occlusalEstimate = estimatesList
                                        .Where(x => x.AxisOcclusal.HasValue)
                                        .Aggregate(Vec3.Zero, (sum, next) => sum + next.AxisOcclusal.Value);
            // The occlusal sum covers every kept estimate, with or without a position, and
            // opposite axes can cancel to zero, which ends the estimate here.
            if (occlusalEstimate.isZeroVector)
                return null; // did not find any axis
            occlusalEstimate.Normalize();

            Vec3 avgToothPos = existingPositionEstimates.Aggregate(Vec3.Zero, (sum, next) => sum + next.Position.Value);
            avgToothPos /= existingPositionEstimates.Count;
            // Plane through the mean of the known positions, normal to the estimated occlusal
            // direction; the estimates are projected onto it below.
            CPlane estimateJawPlane = new CPlane(occlusalEstimate, avgToothPos);

            // The library bow is read from the metadata folder of the DefaultToothLibrary under
            // LibDir, choosing lowerjaw.xml or upperjaw.xml by the lower flag.
            string estimationToothLibXmlPath = Path.Combine(Config.ApplicationSettings.LibDir, "metadata", Config.ApplicationSettings.DefaultToothLibrary, lower ? "lowerjaw.xml" : "upperjaw.xml");
            if (!File.Exists(estimationToothLibXmlPath))
            {
                throw new FileNotFoundException("DefaultToothLibrary application settings points to invalid tooth library : " + estimationToothLibXmlPath);
            }
            var estimationLibrary = ToothBow.LoadFromFile(estimationToothLibXmlPath);
            if (estimationLibrary == null)
                return null; // library could not be loaded, already reported by LoadFromFile
            // This is the library's own list, so sorting it here and transforming the library
            // later move the same ModelTooth objects that the result is read from.
            List<ModelTooth> bowScenarioSortedToothEstims = estimationLibrary.ModelTeeth;
            bowScenarioSortedToothEstims.Sort((x, y) => ToothSorter.SortTeethAlongJawCompare(x.Number, y.Number));

            Vec3 estAvgBowCenter = Vec3.Zero;
            Vec3 estAvgBowOccAxis = Vec3.Zero;
            foreach(var est in bowScenarioSortedToothEstims)
            {
                estAvgBowCenter  += est.Position;
                estAvgBowOccAxis += est.AxisOcclusal;
            }
            estAvgBowCenter /= bowScenarioSortedToothEstims.Count;
            // Only the direction of the summed library occlusal axes is needed, so it is
            // normalized rather than divided by the count.
            estAvgBowOccAxis.Normalize();
            CPlane libraryJawPlane = new CPlane(estAvgBowOccAxis, estAvgBowCenter);

            // A single tooth gives one anchor pair, too few for registration, so a second anchor
            // is created for a neighbouring tooth number.
            if (existingPositionEstimates.Count == 1) // special case: only one tooth, no MCP represented in estimate data
            {
                var tooth = existingPositionEstimates[0];
                if (!tooth.AxisMesial.HasValue)
                    return null; // not enough data given to make reliable estimates
                int nextNo = Tooth.TOOTH_NUMBER_NEXT(tooth.ToothNumber);
                int prevNo = Tooth.TOOTH_NUMBER_PREV(tooth.ToothNumber);
                // A zero from either side makes the minimum zero, and the larger of the two is
                // tried instead; when both are zero no second anchor can be made.
                int mcpNo = Math.Min(nextNo, prevNo);
                if (mcpNo == 0) // out of range. could be MCP is next tooth, but not unique estimate if 1 is missing...
                {
                    mcpNo = Math.Max(nextNo, prevNo);
                    if (mcpNo == 0) // out of range. MCP is next tooth, but not unique estimate if 1 is missing...
                        return null; // not enough data given to make reliable estimates     
                }

                // Library distance between the tooth and that neighbour; the indexer throws if
                // either number is missing from the library.
                double mcpDist = estimationLibrary[tooth.ToothNumber].Position.distanceTo(estimationLibrary[mcpNo].Position);
                // The new anchor also takes the tooth's occlusal axis and is added to both lists,
                // so it takes part in registration like a measured tooth.
                Vec3 MCPEstimatePosition = tooth.Position.Value + tooth.AxisMesial.Value * mcpDist; // worst case estimate: straigt line to next tooth
                ToothPositionEstimate MCPEstimate = new ToothPositionEstimate(mcpNo, MCPEstimatePosition, tooth.AxisOcclusal);
                estimatesList.Add(MCPEstimate);
                existingPositionEstimates.Add(MCPEstimate);
            }


            foreach (var t in bowScenarioSortedToothEstims)
            {
                // Both point sets are flattened onto their own fitted planes before they are
                // aligned.
                t.Position = libraryJawPlane.projectPoint(t.Position);
            }
            foreach (var te in existingPositionEstimates)
            {
                te.Position = estimateJawPlane.projectPoint(te.Position.Value);
            }

            // combining translation and rotation to a trafo and having rotation across occlusal axis of the bow and not global occlusal axis...
            // seems to not work correctly... so do both transformations seperatly
            estimationLibrary.Transform(Matrix4.Translation(avgToothPos - estAvgBowCenter));
            // Turns the library's averaged occlusal axis onto the estimated one about avgToothPos,
            // where the preceding translation placed the library center.
            estimationLibrary.Transform(Matrix4.Rotation(estAvgBowOccAxis, occlusalEstimate, avgToothPos));

            Matrix4 trafo = Matrix4.Identity;
            List<KeyValuePair<Vec3, Vec3>> registrationAnchorPairs = new List<KeyValuePair<Vec3, Vec3>>();
            foreach (var estimate in existingPositionEstimates)
            {
                // Each anchor pairs the aligned library position of a tooth number with the
                // projected estimated position of that same tooth.
                registrationAnchorPairs.Add(new KeyValuePair<Vec3, Vec3>(estimationLibrary[estimate.ToothNumber].Position, estimate.Position.Value));
            }

            // trafo starts as identity and receives the registration result by ref; a NaN score,
            // an all-zero matrix or any non-finite entry counts as failure.
            if ( double.IsNaN(Registration3D.PointToPointRegistration2D(registrationAnchorPairs, ref trafo, true, occlusalEstimate)) ||
                 trafo.isZero || trafo.isNaN_Or_Infinity)
                return null; // NaNs in trafo due to missing/wrong scandata...
            estimationLibrary.Transform(trafo);

            // Positions are read from the library teeth after all three transforms and ordered
            // with the same comparison used for the library list.
            List<KeyValuePair<int, Vec3>> toothPositions = bowScenarioSortedToothEstims.Select(x => new KeyValuePair<int, Vec3>(x.Number, x.Position)).ToList();
            toothPositions.Sort((x,y) => ToothSorter.SortTeethAlongJawCompare(x.Key, y.Key));

            if(Config.ApplicationSettings.DebugEstimateToothBowCurveVisualize)
            {
                // Draws an arrow between each consecutive pair of positions, coloured by the index
                // along the list.
                for (int i = 0; i < toothPositions.Count - 1; i++)
                {
                    Vec3 pos = toothPositions[i].Value;
                    Vec3 ipos = toothPositions[i + 1].Value;
                    scene.AddDebugArrow(pos, ipos, DentalBaseDotNet.DentalBaseNatives.FalseColor(i, 0, toothPositions.Count));
                }
            }
            return toothPositions;
        } // ::Estimate
                

        /// <summary>
        /// Collects what is known about one tooth; a null field marks a value that was missing or
        /// non-finite, and AxisMesial is set only after construction.
        /// </summary>
        private class ToothPositionEstimate
        {
            public int   ToothNumber;
            public Vec3? Position;
            public Vec3? AxisOcclusal;
            public Vec3? AxisMesial;

            public ToothPositionEstimate(int number, Vec3? position, Vec3? axisOcclusal)
            {
                ToothNumber = number;
                Position = position;
                AxisOcclusal = axisOcclusal;
            }
        }

    }

    public class ToothDirHelper
    {
        /// <summary>
        /// Classifies mesialDistalEstimate as mesial or distal relative to axisNasal. When the
        /// occlusal axis is usable, both vectors are first flattened onto the plane perpendicular
        /// to it, so only their in-plane directions are compared.
        /// </summary>
        public static ToothDir distinguishMesialDistal(Vec3 mesialDistalEstimate, Vec3 axisOcclusal, Vec3 axisNasal, int quadrant)
        {
            if(mesialDistalEstimate.isNaN_Or_Infinity || mesialDistalEstimate.isZeroVector || axisNasal.isNaN_Or_Infinity || axisNasal.isZeroVector)
            {
                return ToothDir.Unknown;
            }
            if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
            {   // there are cases when the tooth is already close to tooth bows position, then a divergence
                // is leaving distinction up to RMS score which is not always constant when direction varies slightly
                axisNasal = axisNasal.GetOrthogonalized(axisOcclusal); axisNasal.Normalize();
                mesialDistalEstimate = mesialDistalEstimate.GetOrthogonalized(axisOcclusal); mesialDistalEstimate.Normalize();
                if (axisNasal.isNaN_Or_Infinity || axisNasal.isZeroVector || mesialDistalEstimate.isNaN_Or_Infinity || mesialDistalEstimate.isZeroVector) // linear dependent occlusal vector
                {
                    // The assert fires only when Viewer.CustomerID is 0; in every case the result
                    // is Unknown.
                    if (Viewer.CustomerID == 0)
                    {
                        Trace.Assert(false, "given axis occlusal was linear dependent on other vectors");
                    }
                    return ToothDir.Unknown;
                }
            }

            // A dot product of at least 0.4 in magnitude, that is an angle under about 66 degrees
            // from axisNasal or from its opposite, decides directly: 60 degrees gives 0.5 and
            // Mesial, 120 degrees gives -0.5 and Distal.
            double distinction = mesialDistalEstimate.GetNormalized().Dot(axisNasal.GetNormalized());
            if (Math.Abs(distinction) >= 0.4)
            {
                return distinction > 0 ? ToothDir.Mesial : ToothDir.Distal;
            }
            else if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector && quadrant > 0 && quadrant < 5) // check helix ring one more time
            {
                // Otherwise the signed angle about the occlusal axis decides; quadrants 1 and 3
                // read a positive angle as mesial, and quadrants 2 and 4 read it as distal.
                double deltaAngle = mesialDistalEstimate.CalculateInnerAngleRightHandedSigned(axisNasal, axisOcclusal);

                if (quadrant == 1 || quadrant == 3)
                    return deltaAngle > 0.0 ? ToothDir.Mesial : ToothDir.Distal;
                else
                    return deltaAngle > 0.0 ? ToothDir.Distal : ToothDir.Mesial;
            }
            // Reached when the dot product is inconclusive and either the occlusal axis is
            // unusable or the quadrant lies outside 1 to 4.
            return ToothDir.Unknown;
        }

        /// <summary>
        /// CalculateAxisBuccal : Use for drawing in global (common) coordinate system only!
        /// </summary>
        public static Vec3 CalculateAxisBuccal(Vec3 mes, Vec3 oc, int Quadrant, out bool flipped)
        {
            flipped = false;
            // Only NaN inputs are caught here; the result is then Vec3.NaN with flipped left
            // false.
            if (mes.isNaN || oc.isNaN) return Vec3.NaN;
            // Cross product of the mesial and occlusal axes, negated for quadrants 1 and 3, where
            // flipped reports that sign change, then scaled to unit length.
            Vec3 b = mes.Cross(oc);
            if (Quadrant == 1 || Quadrant == 3)
            {
                b *= -1;
                flipped = true;
            }
            b.Normalize();
            return b;
        }
    }
}
