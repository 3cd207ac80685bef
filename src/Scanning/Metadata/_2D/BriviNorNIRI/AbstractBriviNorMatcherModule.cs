/*
 * Groups the jaw image pairs with the matrices and distortion coefficients that relate mesh, JSON,
 * camera and pixel coordinates.
 */
using System.Collections.Generic;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using welnodor;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI
{
	public struct ScanDataMatrices
	{
		public Matrix4 MeshCoordinatesToJsonCoordinates;
		public Matrix4 CameraToPixel;
		public Matrix4 RegionOfInterestAndRotation;
		public IList<double> RadialDistortionCoefficients;
		public IList<double> TangentialDistortionCoefficients;
	}

	/// <summary>
	/// Copying this struct copies only the list references, so every copy shares the same image
	/// lists.
	/// </summary>
	public struct ScanDataLoadResult
	{
		public IList<ImagePair> UpperJawImages;
		public IList<ImagePair> LowerJawImages;
		public ScanDataMatrices Matrices;
	}
}
