/*
 * Sets whether an availability check only tests that the metadata exists or also tests that it can
 * be read.
 */
namespace EvreNor.Scanning.Metadata._2D.Common
{
	public enum ImageMatcherAvailabilityCheckDepth
	{
		CheckMetadataExistence,
		CheckMetadataReadability
	}
}
