// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Registration3DSettings: parameters of the ICP best fit.
namespace DentalBaseDotNet;

[Serializable]
public partial class Registration3DSettings
{
    public int NIterations { get; set; } = 100;
    // Stop when the RMS error changes by less than this between iterations.
    public double StopError { get; set; } = 1e-4;
    // Point pairs farther apart than this are not used (unless too few pairs remain, see OverlapFactor).
    public double MaxDistance { get; set; } = 1.0;
    // Minimum fraction of the moving points used per iteration: when fewer pairs are within MaxDistance, the closest fraction is used.
    public double OverlapFactor { get; set; } = 0.2;
    // Sampling: without it all vertices are used; with it at most MaxSamplePoints evenly spread vertices.
    public bool disable_model_sampling_moving { get; set; }
    public bool disable_model_sampling_static { get; set; }
    public int MaxSamplePoints { get; set; } = 5000;
    // How the registration should be visualised (not drawn by this stand-in).
    public int visualizationType { get; set; }

    public Registration3DSettings() { }
    public Registration3DSettings(int nIterations, double stopError, double maxDistance, double overlapFactor)
    {
        NIterations = nIterations; StopError = stopError; MaxDistance = maxDistance; OverlapFactor = overlapFactor;
    }
}
