// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ITranslationProvider.
namespace DentalConfig;

public partial interface ITranslationProvider
{
}
