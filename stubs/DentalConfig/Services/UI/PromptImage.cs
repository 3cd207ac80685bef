// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.PromptImage.
namespace DentalConfig.Services.UI;

public partial class PromptImage
{
}
