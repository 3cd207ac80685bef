// Stand-in for the maker's Teeth assembly, type Teeth.ToothSorter.
namespace Teeth;

public partial class ToothSorter
{
    // Valid are the FDI numbers of permanent teeth (11-18, 21-28, 31-38, 41-48).
    public static bool INVALID_TOOTH_NUMBER(int toothNumber)
    {
        int quadrant = toothNumber / 10, position = toothNumber % 10;
        return quadrant < 1 || quadrant > 4 || position < 1 || position > 8;
    }
}
