// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RangeImageObject: a height field (range image) shown as a mesh;
// saving by the user first asks listeners for the output matrix.
namespace DentalBaseDotNet;

public delegate void OnSaveToFileByUserQueryMatrixEvent(ViewerObject objThatShallBeSavedByUser, MeshFileFormat fmt, string targetFileName, ref bool out_cancel, ref Matrix4 outputMatrix);

[Serializable]
public partial class RangeImageObject : ViewerObject
{
    public RangeImageObject(Viewer viewer) : base(viewer) { }

    [field: NonSerialized] public event OnSaveToFileByUserQueryMatrixEvent OnSaveToFileByUserQueryMatrix;
    private double[,] Heights { get; set; }
    public double CellSize { get; private set; }
    public bool HasImage => Heights != null && TriangleCount > 0;

    public override RetVal SaveToFileByUser(MeshFileFormat fmt, string fileName)
    {
        bool cancel = false; var m = Matrix4.Identity;
        OnSaveToFileByUserQueryMatrix?.Invoke(this, fmt, fileName, ref cancel, ref m);
        return cancel ? RetVal.Cancelled : SaveToFile(fmt, fileName, m);
    }
}
