// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.Threading.Tasks.Debouncer.
namespace DentalConfig.Utils.Threading.Tasks;

public partial class Debouncer
{
}
