// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData: surgical guide data of a jaw,
// holding the design information per jaw type. The jaw and design objects are types of the calling assembly, so they are kept as object/dynamic here.
namespace DentalBaseDotNet;

[Serializable]
public partial class SurgicalGuideData
{
    public SurgicalGuideData(object jaw) { Jaw = jaw; }

    public object Jaw { get; set; }
    public DesignInformationPerJaw SurgicalGuideDesignInformation { get; } = new DesignInformationPerJaw();

    [Serializable]
    public class DesignInformationPerJaw
    {
        private readonly Dictionary<string, object> _byJaw = new Dictionary<string, object>();
        public dynamic GetForJaw(object jawType) => jawType != null && _byJaw.TryGetValue(jawType.ToString(), out var v) ? v : null;
        public void SetForJaw(object jawType, object designInformation)
        {
            if (jawType == null) throw new ArgumentNullException(nameof(jawType));
            if (designInformation == null) _byJaw.Remove(jawType.ToString()); else _byJaw[jawType.ToString()] = designInformation;
        }
    }

    public static class SurgicalGuideLayerInformation
    {
        // Mesh meta data key that stores the name of a surgical guide layer (design).
        public const string MeshMetaData_SurgicalGuideLayerName = "SurgicalGuideLayerName";
    }
}
