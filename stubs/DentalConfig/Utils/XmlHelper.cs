// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.XmlHelper.
namespace DentalConfig.Utils;

public partial class XmlHelper
{
}
