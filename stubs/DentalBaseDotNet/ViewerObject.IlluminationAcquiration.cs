// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObject+IlluminationAcquiration.
namespace DentalBaseDotNet;

public partial class ViewerObject
{
    public partial class IlluminationAcquiration
    {
    }
}
