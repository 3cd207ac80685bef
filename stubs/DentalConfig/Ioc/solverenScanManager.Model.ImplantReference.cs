// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Ioc.solverenScanManager+Model+ImplantReference.
namespace DentalConfig.Ioc;

public partial class solverenScanManager
{
    public partial class Model
    {
        [Serializable]
        public partial class ImplantReference
        {
        }
    }
}
