// Stand-in for the maker's Dental.Legacy assembly: extension methods of Dental.Legacy.ImplantLibrary for angles.
namespace Dental.Legacy.ImplantLibrary;

public static partial class AngleExtensions
{
    public static double DegToRad(this double degrees) => degrees * Math.PI / 180.0;
}
