// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FeatureLabelBackup: saves an object's vertex labels and on Dispose
// restores the bits in 'restoreMask' (the other bits keep their current values).
namespace DentalBaseDotNet;

public partial class FeatureLabelBackup : IDisposable
{
    private ViewerObject _obj;
    private readonly FeatureLabel[] _labels;
    private readonly Vec3[] _positions;
    private readonly FeatureLabel _restoreMask;

    public FeatureLabelBackup(ViewerObject obj, bool alsoRestorePositions, int restoreMask) : this(obj, alsoRestorePositions, (FeatureLabel)(ulong)(uint)restoreMask | (restoreMask < 0 ? (FeatureLabel)0xFFFFFFFF00000000UL : 0)) { }
    private FeatureLabelBackup(ViewerObject obj, bool alsoRestorePositions, FeatureLabel restoreMask)
    {
        _obj = obj; _restoreMask = restoreMask;
        if (obj == null) return;
        _labels = Enumerable.Range(0, obj.VertexCount).Select(obj.GetVertexFeatureLabel).ToArray();
        if (alsoRestorePositions) _positions = obj.GetVertexPositions();
    }
    public void Dispose()
    {
        var o = _obj; _obj = null;
        if (o == null || o.IsDisposedViewerObject || o.VertexCount != _labels.Length) return;
        for (int i = 0; i < _labels.Length; i++) o.SetVertexFeatureLabel(i, (o.GetVertexFeatureLabel(i) & ~_restoreMask) | (_labels[i] & _restoreMask));
        if (_positions != null) for (int i = 0; i < _positions.Length; i++) o.SetVertexPosition(i, _positions[i]);
    }
}
