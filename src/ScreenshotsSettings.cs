/*
 * Serializable screenshot settings: an output folder and a resolution step count that never drops
 * below 1.
 */
namespace EvreNor
{
	[System.Serializable]
    public class ScreenshotsSettings
	{
        public int ResolutionSteps
        {
            get { return _resolutionSteps; }
            set
            {
                // Values below 1 are ignored and the old value stays.
                if (value < 1)
                    return;
                _resolutionSteps = value;
            }
        }

        public string OutputFolder { get; set; }

        private int _resolutionSteps=1;

	}
}
