/*
 * Plain data holder: four public fields and no logic of its own.
 */
namespace EvreNor
{
	public class DRMCertCacheEntry
	{
		public string forFile;
		public long timeOfFile;
		public string KeyFile;
		public bool IsUnlocked;


		public DRMCertCacheEntry()
		{
		}
	}
}
