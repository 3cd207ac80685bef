// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CaptionTextObject.
namespace DentalConfig;

public partial class CaptionTextObject
{
}
