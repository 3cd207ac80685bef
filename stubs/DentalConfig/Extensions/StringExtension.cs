// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Extensions.StringExtension.
namespace DentalConfig.Extensions;

public partial class StringExtension
{
}
