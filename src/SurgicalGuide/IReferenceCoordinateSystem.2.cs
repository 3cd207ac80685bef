using DentalBaseDotNet;

namespace EvreNor.SurgicalGuide
{
	/// <summary>
	/// Each axis exists twice, once in the STL coordinates of the library file and once with the
	/// "InCurrentScene" suffix in scene coordinates. A null value means the axis is not defined.
	/// </summary>
	public interface IReferenceCoordinateSystem
	{
		/// <summary>
		/// Used for getting the actual transformation of the object
		/// in the present scene.
		/// </summary>
		Matrix4 TransformationOfPartInCurrentScene { get; }

		//STL coordinates in the library file       //location of defined snapshot in dental scene coordinates
		Vec3? AxisOcclusal                          { get; }
		Vec3? AxisOcclusalInCurrentScene            { get; }

		Vec3? AxisAsymmetric                        { get; }
		Vec3? AxisAsymmetricInCurrentScene          { get; }

		Vec3? AxisRotationMarker                    { get; }
		Vec3? AxisRotationMarkerInCurrentScene      { get; }

		Vec3? ReferencePoint                        { get; }
		Vec3? ReferencePointInCurrentScene          { get; }
	}
}
