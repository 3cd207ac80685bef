// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.IXmlConvertible.
namespace DentalConfig.Utils;

public partial interface IXmlConvertible
{
}
