// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.UserInputFloat.
namespace DentalConfig;

public partial class UserInputFloat
{
}
