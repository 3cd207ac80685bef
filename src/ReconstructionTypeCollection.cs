/*
 * Holds ordered lists of reconstruction types and builds the program's named groups of them. Each
 * group property passes a builder to Cached, which keys a shared concurrent dictionary by the
 * calling property's name, stores the built list as an array and hands every caller a new
 * collection over that array. Groups can be built from other groups:
 * TeethMissingOrWithoutReconstruction extends TeethWithoutReconstruction through Join, and
 * TeethWithReconstructions takes every enum value that is not in that wider group.
 */
using R = EvreNor.ReconstructionType;

namespace EvreNor;

/// <summary>
/// A list of reconstruction types, plus the named groups of reconstruction types the program works with.
/// </summary>
[Serializable]
public partial class ReconstructionTypeCollection : List<ReconstructionType>
{
    public ReconstructionTypeCollection() { }

    public ReconstructionTypeCollection(params ReconstructionType[] types) : base(types ?? Array.Empty<ReconstructionType>()) { }

    public ReconstructionTypeCollection(IEnumerable<ReconstructionType> types) : base(types ?? Enumerable.Empty<ReconstructionType>()) { }

    /// <summary>
    /// Returns a new collection holding this one's items in their order, with its own duplicates
    /// kept, followed by each item of other that is not yet present, in other's order; a null other
    /// gives a plain copy. For example, {HealthyTooth, Antagonist}.Join(Antagonist, MissingTooth,
    /// MissingTooth) gives {HealthyTooth, Antagonist, MissingTooth}.
    /// </summary>
    public ReconstructionTypeCollection Join(IEnumerable<ReconstructionType> other)
    {
        var result = new ReconstructionTypeCollection(this);
        if (other != null)
            foreach (var t in other)
                if (!result.Contains(t))
                    result.Add(t);
        return result;
    }

    public ReconstructionTypeCollection Join(params ReconstructionType[] other) => Join((IEnumerable<ReconstructionType>)other);

    /// <summary>
    /// Enum names joined by a comma and a space, for example "PrimaryTelescope,
    /// SecondaryTelescope".
    /// </summary>
    public override string ToString() => string.Join(", ", this);

    /// <summary>
    /// Drops repeated arguments and keeps each type where it first occurs, so a group lists each
    /// type once.
    /// </summary>
    private static ReconstructionTypeCollection C(params ReconstructionType[] types) => new ReconstructionTypeCollection(types.Distinct());

    /// <summary>
    /// Keyed by the name of the group property. The values are arrays, so no caller can change what
    /// is cached.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, ReconstructionType[]> _groups = new System.Collections.Concurrent.ConcurrentDictionary<string, ReconstructionType[]>();

    /// <summary>
    /// Each group is worked out once; every read returns a fresh copy, so callers may change what they get.
    /// </summary>
    private static ReconstructionTypeCollection Cached(Func<ReconstructionTypeCollection> build, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        => new ReconstructionTypeCollection(_groups.GetOrAdd(name, _ => build().ToArray()));

    public static ReconstructionTypeCollection HealthyToothOrPreviouslyReconstructedTooth => Cached(() => C(R.HealthyTooth, R.PreviouslyReconstructedTooth));

    public static ReconstructionTypeCollection TeethWithoutReconstruction => Cached(() => C(R.UnknownDueToParseError, R.Undefined, R.HealthyTooth, R.Antagonist, R.PreviouslyReconstructedTooth,
        R.BrokenTooth, R.DecayedTooth, R.Preparation, R.ModelHealthy_Legacy, R.ModelStump_Legacy, R.DataLabelingOnlayPreparation, R.DataLabelingOverlayPreparation,
        R.DataLabelingInlayPreparation, R.DataLabelingVeneerPreparation, R.DataLabelingImplant, R.ImplantPlanningTooth));

    public static ReconstructionTypeCollection TeethMissingOrWithoutReconstruction => Cached(() => TeethWithoutReconstruction.Join(R.MissingTooth, R.ModelMissing_Legacy, R.NestingOnly));

    /// <summary>
    /// Every enum value that is not negative, is not in TeethMissingOrWithoutReconstruction and
    /// whose name does not contain "_INTERNAL_PLACEHOLDER". Distinct removes the repeats that
    /// Enum.GetValues returns when enum members share one value.
    /// </summary>
    public static ReconstructionTypeCollection TeethWithReconstructions => Cached(() => new ReconstructionTypeCollection(
        Enum.GetValues(typeof(ReconstructionType)).Cast<ReconstructionType>().Distinct()
            .Where(t => t >= 0 && !TeethMissingOrWithoutReconstruction.Contains(t) && !t.ToString().Contains("_INTERNAL_PLACEHOLDER"))));

    public static ReconstructionTypeCollection Pontics => Cached(() => C(R.AnatomicPontic, R.ReducedPontic, R.OverpressPontic, R.PreManufacturedPontic, R.PreManufacturedPonticFramework,
        R.HybridPontic, R.WaxupPontic, R.ProvisionalPontic, R.SmilePlanningPontic));

    public static ReconstructionTypeCollection Waxups => Cached(() => C(R.AnatomicWaxup, R.ReducedWaxup, R.WaxupPontic, R.WaxupSecondary));

    public static ReconstructionTypeCollection Telescopes => Cached(() => C(R.PrimaryTelescope, R.SecondaryTelescope));

    public static ReconstructionTypeCollection Hybrid => Cached(() => C(R.HybridCrown, R.HybridPontic, R.HybridInlay));

    /// <summary>
    /// Types that can be joined to a neighbour by a connector.
    /// </summary>
    public static ReconstructionTypeCollection ConnectorPossible => Cached(() => C(R.AnatomicCrown, R.Coping, R.OffsetCoping, R.AnatomicPontic, R.ReducedPontic, R.AnatomicInlay, R.ReducedInlay,
        R.AnatomicWaxup, R.ReducedWaxup, R.WaxupPontic, R.OverpressCrown, R.OverpressPontic, R.OverpressInlay, R.OffsetInlay, R.PrettauBridge, R.PreManufacturedCrown,
        R.PreManufacturedPontic, R.PreManufacturedCrownFramework, R.PreManufacturedPonticFramework, R.PreManufacturedBridge, R.HybridCrown, R.HybridPontic, R.HybridInlay,
        R.TorontoBridge, R.Veneer, R.ProvisionalCrown, R.ProvisionalPontic, R.OffsetSubstructure, R.OverlayCrown, R.MockupTooth));
}
