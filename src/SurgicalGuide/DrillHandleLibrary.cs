namespace EvreNor.SurgicalGuide;

/// <summary>
/// The DrillHandle entries of all kits in the kit library, as a library of their own.
/// </summary>
public partial class DrillHandleLibrary : KitComponentLibrary<DrillHandle>
{
    public DrillHandleLibrary(KitLibrary kitLibrary) : base(kitLibrary, k => k.Handles) { }
}
