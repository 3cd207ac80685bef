// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ITranslationProvider.
namespace DentalConfig;

public partial interface ITranslationProvider
{
    string this[string key] { get; }
    bool TryTranslate(string key, ref string translation);
    string StringFormat(string keyOrFormat, params object[] args);
}
