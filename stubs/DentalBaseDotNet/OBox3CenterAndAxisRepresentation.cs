// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OBox3CenterAndAxisRepresentation.
namespace DentalBaseDotNet;

public partial struct OBox3CenterAndAxisRepresentation
{
}
