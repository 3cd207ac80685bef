using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Diagnostics;
using System.Xml.Serialization;

using DentalConfig.Utils;
using DentalConfig;
using DentalBaseDotNet;

namespace EvreNor
{
    /// <summary>
    /// One reference tooth of a tooth bow: its number, position and local axes, plus optional
    /// landmark points that stay NaN until set.
    /// </summary>
    public class ModelTooth
    {
        public int Number;
        public Vec3 Position;
        public Vec3 AxisOcclusal;
        public Vec3 AxisMesial;
        public Vec3 BuccoocclusalCusp1;
        public Vec3 BuccoocclusalCusp2;
        public Vec3 LinguoocclusalCusp1;
        public Vec3 LinguoocclusalCusp2;
        public Vec3 AntagonistCuspContact1;
        public Vec3 AntagonistCuspContact2;
        public Vec3 ContactPoint1;
        public Vec3 ContactPoint2;
        public Vec3 BuccalPoint;
        public Vec3 BuccocervicalPoint;
        public Vec3 LingualPoint;
        public Vec3 LinguocervicalPoint;

        /// <summary>
        ///	Constructor.
        /// </summary>
        public ModelTooth()
        {
            Number = 0;
            Position = new Vec3(0, 0, 0);
            AxisMesial = new Vec3(1, 0, 0);
            AxisOcclusal = new Vec3(0, 0, 1);

            // NaN marks a landmark as not present; callers must test for NaN rather than for zero.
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
        /// Landmark fields are left at their type defaults here, not at NaN as in the parameterless
        /// constructor.
        /// </summary>
        public ModelTooth(int number, Vec3 position, Vec3 axismesial, Vec3 axisocclusal)
        {
            Number = number;
            Position = position;
            AxisMesial = axismesial;
            AxisOcclusal = axisocclusal;
        }
    }

    /// <summary>
    /// A reference arch of model teeth, serialized to and from XML.
    /// </summary>
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class ToothBow
    {
        public List<ModelTooth> ModelTeeth;
        public string Shortname;

        public ToothBow()
        {
            ModelTeeth = new List<ModelTooth>();
        }

        /// <summary>
        /// Looks a tooth up by its tooth number, not by list position; the first match wins and an
        /// absent number throws.
        /// </summary>
        public ModelTooth this[int index]
        {
            get
            {
                foreach (var tooth in this.ModelTeeth)
                {
                    if (tooth.Number == index)
                    {
                        return tooth;
                    }
                }
                throw new Exception("Attempted to retrieve info for tooth no. " + index + " from tooth bow, but no info was present for this tooth");
            }
        }

        /// <summary>
        /// Returns null after showing a message box on any failure, so callers must check for null
        /// and this must run where a UI is available.
        /// </summary>
        public static ToothBow LoadFromFile(string fName)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                using (FileStream fStrm = new FileStream(fName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    ToothBow tb = ((ToothBow)(ConfigBase.GetXmlSerializer(typeof(ToothBow)).Deserialize(fStrm)));
                    return tb;
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Error Loading tooth bow file name " + fName + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                return null;
            }
        }

        /** transforms the tooth bow in a way that before the transformation the tooth bow looked like a rotated mirrored version of iteself
         * at creation time this function was used to fix erroneously created tooth bows that were created by mirroring real tooth bows in anterior direction while leaving
         * the tooth and jaw axes unaffected.
         * This is not required to fix they application for users but might be helpful for future data created internally.*/
        public void FixIncorrectZOrientation()
        {
            // A half turn about the x axis flips both y and z.
            Transform(Matrix4.Rotation(new Vec3(1, 0, 0), System.Math.PI));
        }

        /// <summary>
        /// Axes go through the direction part only, so translations move positions but never the
        /// axes.
        /// </summary>
        public void Transform(Matrix4 trafo)
		{
            foreach (var tooth in this.ModelTeeth)
            {
                tooth.AxisMesial = trafo.MultDirMatrix(tooth.AxisMesial);
                tooth.AxisOcclusal = trafo.MultDirMatrix(tooth.AxisOcclusal);
                tooth.Position = trafo * tooth.Position;
            }
        }

        /** tries to interpolate values in list of vectors between leftmost and rightmost pos where each pos is NaN or not also taking into account
         * relative distances to modelPositionsComplete. modelPositionsComplete and newPositionsSomeNaN are of the same size and for each index
         * if the second up NaN takes the distance to the first pos into account but also moves the interpolated positions in a way that
         * the distance between all corresponding pairs of the list of models and this instance where both contain something non NaN do
         * not necessarily match.
         * The idea here is to provide an already existing list containing mostly valid positions but a few NaN. This list/these vectors
         * might even be anatomically more correct if created individually per tooth than what can be generated here, but maybe
         * fail for outliers. This function then accepts the values most of these lists are filled with and returns a version of 
         * the supplied list modifying it in a way that it contains no NaN anymore. */
        public static void InterpolatePositions(List<Vec3> modelPositionsComplete, List<Vec3> newPositionsSomeNaN)
        {
            var ns0 = Vec3.Zero;
            var m0 = Vec3.Zero;

            if (modelPositionsComplete.Count != newPositionsSomeNaN.Count)
            {
                throw new Exception("Improper use of ToothBow::InterpolatePositions. Both lists supplied must have same count!");
            }
            if (newPositionsSomeNaN.Count == 0)
            {
                return;
            }
            else
            {
                // A missing first entry is taken from the first known entry shifted by the model
                // offset at that index. Example: model 0 at (0,0,0), model 2 at (10,0,0), new 2 at
                // (11,1,0) gives new 0 at (1,1,0).
                if (newPositionsSomeNaN[0].isNaN)
                {
                    for (int i = 0; i < newPositionsSomeNaN.Count; i++)
                    {
                        if (!newPositionsSomeNaN[i].isNaN)
                        {
                            newPositionsSomeNaN[0] = modelPositionsComplete[0] + newPositionsSomeNaN[i] - modelPositionsComplete[i];
                            break;
                        }
                    }
                }
                // With no known entry at all, the first entry falls back to the model position
                // itself.
                if (newPositionsSomeNaN[0].isNaN)
                {
                    newPositionsSomeNaN[0] = modelPositionsComplete[0];
                }
                ns0 = newPositionsSomeNaN[0];
                m0 = modelPositionsComplete[0];
                for (int i = 1; i < newPositionsSomeNaN.Count; i++)
                {
                    if (newPositionsSomeNaN[i].isNaN)
                    {
                        var originalPos = modelPositionsComplete[i];
                        var originalPosBetweenModelPoints = new List<Vec3>();
                        // Collects the model points of the remaining NaN run so the distance to
                        // the next known entry follows the model path rather than a straight line.
                        for (int j = i + 1; j < newPositionsSomeNaN.Count; j++)
                        {
                            if (newPositionsSomeNaN[j].isNaN)
                            {
                                originalPosBetweenModelPoints.Add(modelPositionsComplete[j]);
                                continue;
                            }
                            else
                            {
                                var mk = modelPositionsComplete[j];
                                var sk = newPositionsSomeNaN[j];
                                newPositionsSomeNaN[i] = InterpolateBetweenTwoKnownPositions(m0, ns0, originalPos, originalPosBetweenModelPoints, mk, sk);
                                break;
                            }
                        }
                        // A trailing NaN run has no known right neighbour, so it keeps the offset
                        // of the previous entry.
                        if (newPositionsSomeNaN[i].isNaN)
                        {
                            newPositionsSomeNaN[i] = modelPositionsComplete[i] + (ns0 - m0);
                        }
                    }
                    // The entry just filled becomes the left anchor for the next one, so a NaN run
                    // is filled left to right in a chain.
                    ns0 = newPositionsSomeNaN[i];
                    m0 = modelPositionsComplete[i];
                }
            }
        }

        /** returns the average scale of all points except for invalid ones for which neighbors are missing or broken */
        public static double CalcAverageScale(List<Vec3> originalPositions, List<Vec3> newPositions, List<int> onlyAtTheseToothIndexes)
        {
            int N = 0;
            double avgScale = 0.0;
            
            for (int i = 1; i < originalPositions.Count - 1; i += 2)
            {
                var tDist = originalPositions[i - 1].distanceTo(originalPositions[i + 1]);
                // A zero model distance gives an infinite or NaN scale, which is averaged in
                // unchanged.
                var scale = newPositions[i - 1].distanceTo(newPositions[i + 1]) / tDist;
                var toothIndex = (i - 1) / 2;
                if (onlyAtTheseToothIndexes.Contains(toothIndex))
                {
                    avgScale += scale;
                    ++N;
                }
            }
            if (N <= 0)
            {
                return 1.0;
            }
            avgScale /= N;

            return avgScale;
        }

        /** scale up general coarse preparation scan to fit average non-NaN tooth distance in teeth list */
        public static void AverageScaleBetweenPositions(List<Vec3> originalPositions, List<Vec3> newPositions, List<Tooth> teeth, List<int> onlyAtTheseToothIndexes)
        {
            // create normalized directions and calculate distances in rest ownPos

            // adjust the dist still not directly between neighbors by scaling by a factor s = average of all known
            // dist / desired dist where all distances inbetween are scaled by s in original direction

            var avgScale = CalcAverageScale(originalPositions, newPositions, onlyAtTheseToothIndexes);

            foreach (var i in onlyAtTheseToothIndexes)
            {
                var t = teeth[i];
                // Tooth index i owns the neighbour pair at new indexes 2i and 2i+2.
                var iNew = i * 2;

                ChangeScaleAtPosition(originalPositions, newPositions, avgScale, t, iNew, out Vec3 changedValue, out int changedIndex);

                newPositions[changedIndex] = changedValue;
            }
        }

        /// <summary>
        /// Quadrants 1 and 3 keep the lower index fixed and move the upper point; the others keep
        /// the upper index fixed and move the lower point.
        /// </summary>
        public static void ChangeScaleAtPosition(List<Vec3> originalPositions, List<Vec3> newPositions, double avgScale, Tooth t, int i, out Vec3 changedValue, out int changedIndex)
        {
            var cpiLower = newPositions[i];
            var cpiUpper = newPositions[i + 2];

            var cpUpperLowerDirNonnormalized = cpiUpper - cpiLower;
            var normalized = cpUpperLowerDirNonnormalized;
            normalized.Normalize();

            var tOrigDist = originalPositions[i].distanceTo(originalPositions[i + 2]);
            // extend or shorten distance in ownPos to represent average scale factor between guide positions
            var desiredScaledDist = (float)(avgScale * tOrigDist);

            changedIndex = (t.Quadrant == 1 || t.Quadrant == 3) ? i + 2 : i;

            if (t.Quadrant == 1 || t.Quadrant == 3)
            {
                changedValue = cpiLower + normalized * desiredScaledDist;
            }
            else
            {
                changedValue = cpiUpper - normalized * desiredScaledDist;
            }
        }

        /// <summary>
        /// Offsets the point by an inverse-distance weighted mix of the left and right neighbour
        /// moves. Example: left 1 away moved by (2,0,0), right 3 away moved by (0,0,0) gives an
        /// offset of (1.5,0,0). A zero distance divides by zero.
        /// </summary>
        private static Vec3 InterpolateBetweenTwoKnownPositions(Vec3 leftNeighborOriginalPosition, Vec3 leftNeighborNewPosition, Vec3 originalPosition, List<Vec3> originalWaypointsToNextKnownPosition, Vec3 nextKnownOriginalPosition, Vec3 nextKnownNewPosition)
        {
            var moveFromLeftNeighborOriginal = leftNeighborNewPosition - leftNeighborOriginalPosition;
            var leftDist = (leftNeighborOriginalPosition - originalPosition).GetLength();
            
            var moveToNextKnownOriginal = nextKnownNewPosition - nextKnownOriginalPosition;
            double rightDist = 0.0;
            var prev = originalPosition;
            foreach (var wp in originalWaypointsToNextKnownPosition)
            {
                rightDist += (prev - wp).GetLength();
                prev = wp;
            }
            rightDist += (prev - nextKnownOriginalPosition).GetLength();

            leftDist = 1.0 / leftDist;
            rightDist = 1.0 / rightDist;

            var r = originalPosition + (moveFromLeftNeighborOriginal * leftDist + moveToNextKnownOriginal * rightDist) / (leftDist + rightDist);
            
            return r;
        }

        /// <summary>
        /// Returns a translation of 7 along the mean occlusal axis plus 5 along the line between
        /// the x7 and x1 teeth. Needs exactly two x7 and two x1 teeth, else identity.
        /// </summary>
        public Matrix4 GetTransformationToOtherJaw()
        {
            if (ModelTeeth == null || ModelTeeth.Count <= 0)
            {
                return Matrix4.Identity;
            }
            // Numbers up to 28 count as upper jaw; the first tooth decides for the whole bow.
            var upper = ModelTeeth[0].Number <= 28;
            Vec3 middleTransVector = Vec3.Zero;
            Vec3 averageOcclAxis = Vec3.Zero;
            Vec3 averageLeftPos = Vec3.Zero;
            Vec3 averageRightPos = Vec3.Zero;
            int m = 0;
            int M = 0;
            foreach (var di in this.ModelTeeth)
            {
                Trace.Assert(di != null, "something wrong with toothbow. Contains null ModelTeeth");
                if (di != null)
                {
                    if (di.Number % 10 == 7)
                    {
                        averageLeftPos += di.Position;
                        averageOcclAxis += di.AxisOcclusal;
                        ++m;
                    }
                    if (di.Number % 10 == 1)
                    {
                        averageRightPos += di.Position;
                        averageOcclAxis += di.AxisOcclusal;
                        ++M;
                    }
                    Trace.Assert((upper && di.Number <= 28) || ((!upper) && di.Number > 28), "something wrong with toothbow. Upper and lower teeth exist");
                }
            }

            if (m != 2 || M != 2)
            {
                Trace.Assert(false, "something wrong with toothbow. duplicate ModelTeeth?");
                return Matrix4.Identity;
            }
            averageLeftPos /= 2;
            averageRightPos /= 2;
            middleTransVector = averageLeftPos - averageRightPos;
            // Reversed for the upper jaw so the sideways shift has the opposite sign from the
            // lower jaw.
            if (upper)
            {
                middleTransVector *= -1;
            }
            averageOcclAxis.Normalize();
            middleTransVector.Normalize();
            return Matrix4.Translation(averageOcclAxis * 7 + middleTransVector * 5);
        }

        public bool SaveToFile(string fName)
        {
            try
            {
                // FileMode.Create truncates an existing file, so a failed write can leave it
                // partly written.
                using (FileStream fStrm = new FileStream(fName, FileMode.Create))
                {
                    ConfigBase.GetXmlSerializer(typeof(ToothBow)).Serialize(fStrm, this);
                    return true;
                }
            }
            catch (Exception exc)
            {
                ErrorReporting.HandleException(exc, true);
                return false;
            }
        }
    }
}
