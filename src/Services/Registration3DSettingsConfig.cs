/*
 * Immutable bundle of the four Registration3DSettings constructor arguments, which
 * Registration3DSettingsFactoryService unpacks in the same order. It does no validation of its
 * own; a default instance holds zeros.
 */
namespace EvreNor.Services
{
    public readonly struct Registration3DSettingsConfig
    {
        public int NIterations { get; }
        public double StopError { get; }
        public double MaxDistance { get; }
        public double OverlapFactor { get; }

        public Registration3DSettingsConfig(int nIterations, double stopError, double maxDistance, double overlapFactor)
        {
            NIterations = nIterations;
            StopError = stopError;
            MaxDistance = maxDistance;
            OverlapFactor = overlapFactor;
        }
    }
}
