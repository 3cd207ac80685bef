// Stand-in for the maker's DentalConfig assembly, type DentalConfig.NameTableValue.
namespace DentalConfig;

public partial class NameTableValue
{
}
