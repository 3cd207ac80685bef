// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RangeImageObject: a height field (range image) shown as a mesh;
// saving by the user first asks listeners for the output matrix.
namespace DentalBaseDotNet;

public delegate void OnSaveToFileByUserQueryMatrixEvent(ViewerObject objThatShallBeSavedByUser, MeshFileFormat fmt, string targetFileName, ref bool out_cancel, ref Matrix4 outputMatrix);

public partial class RangeImageObject : ViewerObject
{
    public RangeImageObject(Viewer viewer) : base(viewer) { }

    [field: NonSerialized] public event OnSaveToFileByUserQueryMatrixEvent OnSaveToFileByUserQueryMatrix;
    public double[,] Heights { get; private set; }
    public double CellSize { get; private set; }
    public bool HasImage => Heights != null && TriangleCount > 0;

    public void SetImage(double[,] heights, double cellSize)
    {
        Heights = heights; CellSize = cellSize;
        if (heights == null) { ClearMesh(); return; }
        int rows = heights.GetLength(0), cols = heights.GetLength(1);
        var verts = new List<Vec3>(); var idx = new int[rows, cols]; var tris = new List<int>();
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                idx[r, c] = -1;
                if (double.IsNaN(heights[r, c])) continue;
                idx[r, c] = verts.Count; verts.Add(new Vec3(c * cellSize, r * cellSize, heights[r, c]));
            }
        for (int r = 0; r + 1 < rows; r++)
            for (int c = 0; c + 1 < cols; c++)
            {
                int a = idx[r, c], b = idx[r, c + 1], d = idx[r + 1, c], e = idx[r + 1, c + 1];
                if (a >= 0 && b >= 0 && e >= 0) tris.AddRange(new[] { a, b, e });
                if (a >= 0 && e >= 0 && d >= 0) tris.AddRange(new[] { a, e, d });
            }
        SetMesh(verts, tris);
    }

    public override RetVal SaveToFileByUser(MeshFileFormat fmt, string fileName)
    {
        bool cancel = false; var m = MatrixToWorld;
        OnSaveToFileByUserQueryMatrix?.Invoke(this, fmt, fileName, ref cancel, ref m);
        return cancel ? RetVal.Cancelled : SaveToFile(fmt, fileName, m);
    }
}
