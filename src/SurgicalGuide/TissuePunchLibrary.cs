namespace EvreNor.SurgicalGuide;

/// <summary>
/// The TissuePunch entries of all kits in the kit library, as a library of their own.
/// </summary>
public partial class TissuePunchLibrary : KitComponentLibrary<TissuePunch>
{
    public TissuePunchLibrary(KitLibrary kitLibrary) : base(kitLibrary, k => k.TissuePunches) { }
}
