/*
 * Creates matcher modules for each jaw, checks data availability at a chosen depth, and describes
 * where that data lives.
 */
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public interface IImageMatcherFactory
	{
		IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform);

		bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth);

		string DescribeDataLocation(IJaw jaw);
	}
}
