// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FiposRxData: an entry of the ortho prescription data list (no members are used).
namespace DentalBaseDotNet;

[Serializable]
public partial class FiposRxData
{
}
