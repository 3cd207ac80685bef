// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.XmlConvertibleWriteType.
namespace DentalConfig.Utils;

public enum XmlConvertibleWriteType
{
}
