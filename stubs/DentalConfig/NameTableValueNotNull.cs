// Stand-in for the maker's DentalConfig assembly, type DentalConfig.NameTableValueNotNull.
namespace DentalConfig;

public partial class NameTableValueNotNull
{
}
