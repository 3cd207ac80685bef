// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.OnlyDefineInLevelAttribute.
namespace DentalConfig.GenericLibrary;

// The member may only be given in the listed levels of a generic library file (0 = the top level).
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class OnlyDefineInLevelAttribute : Attribute
{
    public OnlyDefineInLevelAttribute(params int[] levels)
    {
        Levels = levels ?? new int[0];
    }

    public int[] Levels { get; }

    public bool AllowsLevel(int level) => Array.IndexOf(Levels, level) >= 0;
}
