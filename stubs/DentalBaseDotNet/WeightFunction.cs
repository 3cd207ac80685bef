// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.WeightFunction: a weight curve over [0, 1]
// (used for stylus pressure): w(x) = scale * ((1 - influence) + influence * s(x)), s a smooth step from param1 to param2.
namespace DentalBaseDotNet;

[Serializable]
public partial struct WeightFunction
{
    public double Scale;
    public double Influence;
    public double Param1;
    public double Param2;

    public static WeightFunction smoothDistribution(double scale, double influence, double param1, double param2)
        => new WeightFunction { Scale = scale, Influence = Math.Max(0, Math.Min(1, influence)), Param1 = param1, Param2 = param2 };
}
