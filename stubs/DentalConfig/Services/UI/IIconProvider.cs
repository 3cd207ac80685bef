// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.IIconProvider.
using System.Windows.Media.Imaging;

namespace DentalConfig.Services.UI;

public partial interface IIconProvider
{
    BitmapSource this[string key] { get; }
}
