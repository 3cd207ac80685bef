// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Config.Sydavia.XmlSetting.Object3DRef.
namespace DentalConfig.Config.Sydavia.XmlSetting;

public partial class Object3DRef
{
}
