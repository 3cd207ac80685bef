// Part H. Missing class of this assembly.
namespace EvreNor;

public partial class ApplicationSettingsProviderCAD
{
}
