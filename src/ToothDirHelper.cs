using System;
using DentalBaseDotNet;

namespace EvreNor
{
	/// <summary>
	/// Sorts tooth directions into mesial or distal using the nasal axis and, where that is
	/// ambiguous, the occlusal axis and quadrant.
	/// </summary>
	public class ToothDirHelper
	{
		public static ToothDir distinguishMesialDistal(Vec3 mesialDistalEstimate, Vec3 axisOcclusal, Vec3 axisNasal, int quadrant)
		{
			if (mesialDistalEstimate.isNaN_Or_Infinity || mesialDistalEstimate.isZeroVector || axisNasal.isNaN_Or_Infinity || axisNasal.isZeroVector)
			{
				return ToothDir.Unknown;
			}
			// an extremely short but valid axis with over 10^(20) scale down factor lost all precision in these normalizations although most information for equality or approximate equality decisions are still there
			// however NaN or infinity of any kind in cross products, dot products and orthogonalizations cause issues though so we accept this precision loss. 
			if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
			{
				// Both vectors are projected into the occlusal plane so only their in-plane angle
				// is compared.
				axisNasal = axisNasal.GetOrthogonalized(axisOcclusal);
				axisNasal.Normalize();
				mesialDistalEstimate = mesialDistalEstimate.GetOrthogonalized(axisOcclusal);
				mesialDistalEstimate.Normalize();

				if (axisNasal.isNaN_Or_Infinity || axisNasal.isZeroVector || mesialDistalEstimate.isNaN_Or_Infinity || mesialDistalEstimate.isZeroVector)
				{
					if (Viewer.CustomerID == 0)
					{
						System.Diagnostics.Trace.Assert(false, "given axis occlusal was linear dependent on other vectors");
					}
					return ToothDir.Unknown;
				}
			}
			var meAxNasalInnerAngle = mesialDistalEstimate.GetNormalized().Dot(axisNasal.GetNormalized());
			// Below an absolute cosine of 0.4, roughly beyond 66 degrees from the nasal axis, the
			// sign alone is too unreliable, so the quadrant-aware rotation sense decides.
			if (!(Math.Abs(meAxNasalInnerAngle) >= 0.4))
			{
				if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector && quadrant >= 1 && quadrant <= 4)
				{
					// what we try to calculate is if we have a direction left of diretion 90° in a way that the motion from tip of mesialDistalEstiamate to axisNasal to axisOcclusal is a circle ( doing this sign is enough, angles rotating around the same way don't need to be analyzed)
					var signedInnerAngle = mesialDistalEstimate.CalculateInnerAngleRightHandedSigned(axisNasal, axisOcclusal);
					if (quadrant == 1 || quadrant == 3)
					{
						return signedInnerAngle > 0 ? ToothDir.Mesial : ToothDir.Distal;
					}
					else
					{
						return signedInnerAngle > 0 ? ToothDir.Distal : ToothDir.Mesial;
					}
				}
				else
				{
					return ToothDir.Unknown;
				}
			}
			else
			{
				return meAxNasalInnerAngle < 0 ? ToothDir.Distal : ToothDir.Mesial;
			}
		}

		/// <summary>
		/// Buccal axis as mesial cross occlusal, negated for quadrants 1 and 3 so that it points
		/// buccally on both sides; flipped reports that negation.
		/// </summary>
		public static Vec3 CalculateAxisBuccal(Vec3 mes, Vec3 oc, int Quadrant, out bool flipped)
		{
			// this specific use of CalculateAxisBuccal will assume positive z axis, the given mes and OC vector are unrelated of the model they belong to
			flipped = false;
			if (mes.isNaN || oc.isNaN)
			{
				return Vec3.NaN;
			}
			var bucc = mes.Cross(oc);
			// bucco lingual by handedness is flipped of what lingual buccal would expect in these two cases
			if (Quadrant == 1 || Quadrant == 3)
			{
				bucc *= -1;
				flipped = true;
			}
			bucc.Normalize();
			return bucc;
		}
	}
}
