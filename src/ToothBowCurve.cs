using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalBaseDotNet;

namespace EvreNor
{
	/// <summary>
	/// Fits a reference tooth bow from the tooth library onto the scanned teeth of one jaw.
	/// </summary>
	public class ToothBowCurve
	{
		private class ToothPositionEstimate
		{
			public int ToothNumber;
			public Vec3? Position;
			public Vec3? AxisOcclusal;
			public Vec3? AxisMesial;

			public ToothPositionEstimate(int number, Vec3? position, Vec3? ac)
			{
				ToothNumber = number;
				Position = position;
				AxisOcclusal = ac;
			}
		}

		/** returns null if estimation of tooth bow failed otherwise
		 * returns a list where each line is a pair of tooth number
		 * and the 3D point that represents its position in jaw bow mesh space */
		public static List<KeyValuePair<int, Vec3>> Estimate(Jaw jaw, bool lower, Scene scene)
		{
			if(jaw == null || scene == null)
            {
				return null;
            }

			List<ToothPositionEstimate> estimatedPositions = new List<ToothPositionEstimate>();

			var ignoredPartTypes = (new ToothPartTypeCollection(ToothPartType.Marker_AxisO, ToothPartType.Marker_AxisM, ToothPartType.Marker_AxisB)).Join(ToothPartTypeCollection.ScanData).Join(ToothPartTypeCollection.Marker);
			// sort passed into jaw (reduced to only teeth that are available in that piece of the jaw) from left to right along jaw geometry
			ToothList cleanSortedTeethReduced = new ToothList(( lower ? jaw.LowerTeeth : jaw.UpperTeeth));
			ToothSorter.SortTeethAlongJaw(cleanSortedTeethReduced);

			foreach (Tooth tooth in cleanSortedTeethReduced)
			{
				if (tooth.Parts.Where(p => p.Teeth.Count == 1 && !ignoredPartTypes.Contains(p.PartType)).Count() == 0)
				{
					continue;
				}
				// multidie tooths tend to be wrong position estimation more than they help
				if (tooth.IsMultidie)
				{
					continue;
				}
				int number = tooth.ToothNumber;
				var se = new ToothPositionEstimate(number, null, null);
				// but the cleaned up teeth in the sorted jaw pieces used to achieve estimatedPositions
				if (tooth.Center.HasValue && !tooth.Center.Value.isNaN_Or_Infinity)
				{
					se.Position = tooth.Center;
				}
				//. if good tooth AxisOcclusal and tooth bow jaw bow AxisOcclusal do not align more or less its curve estimation fails, ( depends of range of tooth bow axis range used and of individual jaw used
				if (!tooth.AxisOcclusal.isNaN_Or_Infinity && !tooth.AxisOcclusal.isZeroVector)
				{
					se.AxisOcclusal = tooth.AxisOcclusal.GetNormalized();
				}
				if (!tooth.AxisMesial.isNaN_Or_Infinity && !tooth.AxisMesial.isZeroVector)
				{
					se.AxisMesial = tooth.AxisMesial.GetNormalized();
				}
				// would have been invalid anyway so do not add stuff without any valid info
				if (!se.Position.HasValue && !se.AxisOcclusal.HasValue)
				{
					continue;
				}
				estimatedPositions.Add(se);
			}
			List<ToothPositionEstimate> hasPosesti = estimatedPositions.Where(x => x.Position.HasValue).ToList();
			// At least one known position is needed; the returned positions come from the
			// reference bow, not from the scan.
			if (hasPosesti.Count < 1)
			{
				// do not support this case since display pos not known
				return null;
			}
			var averageAxOccl = estimatedPositions.Where(x => x.AxisOcclusal.HasValue).Aggregate(Vec3.Zero, (sum, next) => sum + next.AxisOcclusal.Value);
			// Occlusal axes that cancel out leave no plane normal, so the estimate gives up.
			if(averageAxOccl.isZeroVector)
			{
				return null;
			}
			averageAxOccl.Normalize();
			var averagePos = hasPosesti.Aggregate(Vec3.Zero, (sum, next) => sum + next.Position.Value) / hasPosesti.Count;

			CPlane plane = new CPlane(averageAxOccl, averagePos);
			string referenceToothLibraryPath = Path.Combine(Config.ApplicationSettings.LibDir, "metadata", Config.ApplicationSettings.DefaultToothLibrary, lower ? "lowerjaw.xml" : "upperjaw.xml");
			if (!File.Exists(referenceToothLibraryPath))
			{
				throw new FileNotFoundException("DefaultToothLibrary application settings points to invalid tooth library : " + referenceToothLibraryPath);
			}
			// LoadFromFile returns null on failure, which it has already reported.
			var toothBow = ToothBow.LoadFromFile(referenceToothLibraryPath);
			if (toothBow == null)
				return null;
			// if this fails something is wrong with the metadata
			var modelTeeth = toothBow.ModelTeeth;

			modelTeeth.Sort((x, y) =>
			{
				return ToothSorter.SortTeethAlongJawCompare(x.Number, y.Number);
			});

			Vec3 posSum = Vec3.Zero;
			Vec3 axSum = Vec3.Zero;
			foreach (var toothBowTooth in modelTeeth)
			{
				posSum += toothBowTooth.Position;
				axSum += toothBowTooth.AxisOcclusal;
			}
			posSum /= modelTeeth.Count;
			axSum.Normalize();
			CPlane toothBowJawPlane = new CPlane(axSum, posSum);

			// A single position cannot fix the in-plane rotation, so a second point is made one
			// reference spacing along the mesial axis, using the lower numbered neighbour.
			if ( hasPosesti.Count == 1 )
			{
				var only = hasPosesti[0];
				if (!only.AxisMesial.HasValue)
				{
					// abort due to missing info and insufficient redundancy
					return null;
				}
				var toothNumNext = Tooth.TOOTH_NUMBER_NEXT(only.ToothNumber);
				var toothNumPrev = Tooth.TOOTH_NUMBER_PREV(only.ToothNumber);
				var lowerNum = Math.Min(toothNumNext, toothNumPrev);
				if (lowerNum == 0)
				{
					lowerNum = Math.Max(toothNumNext, toothNumPrev);
				}
				if (lowerNum == 0)
				{
					return null;
				}

				var dist = toothBow[only.ToothNumber].Position.distanceTo(toothBow[lowerNum].Position);
				var newPos = only.Position.Value + only.AxisMesial.Value * dist;
				var newEst = new ToothPositionEstimate(lowerNum, newPos, only.AxisOcclusal);
				estimatedPositions.Add(newEst);
				hasPosesti.Add(newEst);
			}
			// project model onto jaw plane
			foreach (var p in modelTeeth)
			{
				p.Position = toothBowJawPlane.projectPoint(p.Position);
			}
			// project estimated positions onto jaw plane
			foreach (var est in hasPosesti)
			{
				est.Position = plane.projectPoint(est.Position.Value);
			}

			// align estimation positions to tooth bow positions
			toothBow.Transform(Matrix4.Translation(averagePos - posSum));
			toothBow.Transform(Matrix4.Rotation(axSum, averageAxOccl, averagePos));

			Matrix4 registrationTrafo = Matrix4.Identity;
			List<KeyValuePair<Vec3, Vec3>> positionPairs = new List<KeyValuePair<Vec3, Vec3>>();
			foreach (var est in hasPosesti)
			{
				positionPairs.Add(new KeyValuePair<Vec3, Vec3>(toothBow[est.ToothNumber].Position, est.Position.Value));
			}
			// A NaN result means the point registration was underconstrained.
			if (double.IsNaN(Registration3D.PointToPointRegistration2D(positionPairs, ref registrationTrafo, true, averageAxOccl)))
			{
				// underconstrained and potentially useless result
				return null;
			}
			if(registrationTrafo.isZero || registrationTrafo.isNaN_Or_Infinity)
			{
				// potentially useless result
				return null;
			}

			toothBow.Transform(registrationTrafo);
			var sortedEstimatedPositions = modelTeeth.Select(x => new KeyValuePair<int, Vec3>(x.Number, x.Position)).ToList();
			sortedEstimatedPositions.Sort((x, y) =>
			{
				return ToothSorter.SortTeethAlongJawCompare(x.Key, y.Key);
			});
			if (Config.ApplicationSettings.DebugEstimateToothBowCurveVisualize)
			{
				for (int i = 0; i < sortedEstimatedPositions.Count - 1; ++i)
				{
					var p0 = sortedEstimatedPositions[i].Value;
					var p1 = sortedEstimatedPositions[i + 1].Value;
					scene.AddDebugArrow(p0, p1, DentalBaseNatives.FalseColor(i, 0, sortedEstimatedPositions.Count));
				}
			}

			return sortedEstimatedPositions;
		}
	}
}
