namespace EvreNor.SurgicalGuide;

/// <summary>
/// The Drill entries of all kits in the kit library, as a library of their own.
/// </summary>
public partial class DrillLibrary : KitComponentLibrary<Drill>
{
    public DrillLibrary(KitLibrary kitLibrary) : base(kitLibrary, k => k.Drills) { }
}
