// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.TextObject.
namespace DentalBaseDotNet;

public partial class TextObject
{
}
