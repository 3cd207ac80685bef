// Stand-in for the maker's DentalConfig assembly, type DentalConfig.DicomObject: a DICOM volume in the scene. It holds the loaded
// DicomSeries (voxels in patient coordinates, placed by MatrixToWorld), the visualisation parameters, and computes the density histogram
// and the gradient magnitude map. Drawing (the volume renderer object, SetObject3D) is a plain stand-in: nothing is rendered.
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class DicomObject : ViewerObject
{
    [NonSerialized] private DicomSeries _series;

    public DicomObject(Viewer viewer) : base(viewer) { }

    public DicomSeries LoadedSeries => _series;
    public bool IsPopulated => _series != null && _series.VolumeLoaded;
    public double MaxSlicePositioningError { get; private set; }
    public MinMaxDouble XRayRange { get; private set; } = new MinMaxDouble(0, 0);
    public MinMaxDouble DensityWindow { get; set; } = new MinMaxDouble(0, 0);

    // Visualisation parameters (grey values unless stated otherwise).
    public VoxelationObject.VisualizationMode VisualizationType { get; set; }
    public float IsoInnerThreshold { get; set; }
    public float IsoOuterThreshold { get; set; }
    public float IsoOuterOpacity { get; set; } = 1;
    public float MediaThreshold { get; set; }
    public float MediaDenseThreshold { get; set; }
    public float MediaScale { get; set; } = 1;
    public float SolidHighlightValue { get; set; }
    public float SolidHighlightWidth { get; set; }
    public float XRayBlacklevel { get; set; }
    // Fraction of the full resolution used for the preview (1 = full).
    public float SubsamplingFactor { get; set; } = 1;
    public virtual bool StippleAlpha { get; set; }

    // The render object of this volume (kept only; this stand-in draws nothing).
    private VoxelationObject Object3D { get; set; }
    public void SetObject3D(VoxelationObject object3D) => Object3D = object3D;

    // Takes over the series (its volume is loaded first if needed). False when the volume cannot be read.
    public virtual bool LoadSeries(DicomSeries series)
    {
        if (series == null) return false;
        if (!series.VolumeLoaded && !series.LoadVolumeData(null)) return false;
        _series = series;
        MaxSlicePositioningError = series.MaxSlicePositioningError;
        XRayRange = new MinMaxDouble(series.MinValue, series.MaxValue);
        _histogram = null; _gradient = null;
        return true;
    }

    // Voxel grid corners in world coordinates.
    private List<Vec3> WorldCorners()
    {
        var r = new List<Vec3>();
        if (!IsPopulated) return r;
        var m = _series.VoxelToPatientMatrix * MatrixToWorld;
        for (int i = 0; i < 8; i++) r.Add(m.Mult(new Vec3((i & 1) == 0 ? 0 : _series.SizeX - 1, (i & 2) == 0 ? 0 : _series.SizeY - 1, (i & 4) == 0 ? 0 : _series.SizeZ - 1)));
        return r;
    }
    public new BoundingBox BoundingBox => IsPopulated ? new BoundingBox(WorldCorners()) : base.BoundingBox;
    public new OBox3 BoundingBoxO
    {
        get
        {
            if (!IsPopulated) return base.BoundingBoxO;
            var m = _series.VoxelToPatientMatrix * MatrixToWorld;
            var half = new Vec3((_series.SizeX - 1) * 0.5, (_series.SizeY - 1) * 0.5, (_series.SizeZ - 1) * 0.5);
            return new OBox3(m.Mult(half), m.MultDirMatrix(new Vec3(half.x, 0, 0)), m.MultDirMatrix(new Vec3(0, half.y, 0)), m.MultDirMatrix(new Vec3(0, 0, half.z)));
        }
    }

    // ---- density histogram ----
    [NonSerialized] private int[] _histogram;
    private const int DensityHistogramBins = 256;

    // Histogram of the grey values over XRayRange (recomputed when forced or missing).
    public bool InitDensityMap(bool force, AsyncOperationWatchDog watchDog)
    {
        if (!IsPopulated) return false;
        if (_histogram != null && !force) return true;
        var h = new int[DensityHistogramBins];
        var v = _series.Voxels;
        double lo = XRayRange.Min, range = Math.Max(1e-9, XRayRange.Max - XRayRange.Min);
        for (long i = 0; i < v.LongLength; i++)
        {
            if ((i & 0xFFFFF) == 0 && watchDog != null && watchDog.CancellationPending) return false;
            double g = v[i] * _series.Slope + _series.Intercept;
            int b = (int)((g - lo) / range * (DensityHistogramBins - 1));
            h[Math.Max(0, Math.Min(DensityHistogramBins - 1, b))]++;
        }
        _histogram = h;
        return true;
    }

    // ---- gradient map ----
    [NonSerialized] private float[] _gradient;

    // |grad| of the grey values per mm (central differences), one value per voxel (recomputed when forced or missing).
    public bool InitGradientMap(bool force, AsyncOperationWatchDog watchDog)
    {
        if (!IsPopulated) return false;
        if (_gradient != null && !force) return true;
        int nx = _series.SizeX, ny = _series.SizeY, nz = _series.SizeZ;
        var s = _series.Spacing;
        var g = new float[(long)nx * ny * nz];
        for (int z = 0; z < nz; z++)
        {
            if (watchDog != null && watchDog.CancellationPending) return false;
            for (int y = 0; y < ny; y++)
                for (int x = 0; x < nx; x++)
                {
                    double dx = (_series.GetValue(Math.Min(nx - 1, x + 1), y, z) - _series.GetValue(Math.Max(0, x - 1), y, z)) / (Math.Max(1, Math.Min(nx - 1, x + 1) - Math.Max(0, x - 1)) * s.x);
                    double dy = (_series.GetValue(x, Math.Min(ny - 1, y + 1), z) - _series.GetValue(x, Math.Max(0, y - 1), z)) / (Math.Max(1, Math.Min(ny - 1, y + 1) - Math.Max(0, y - 1)) * s.y);
                    double dz = (_series.GetValue(x, y, Math.Min(nz - 1, z + 1)) - _series.GetValue(x, y, Math.Max(0, z - 1))) / (Math.Max(1, Math.Min(nz - 1, z + 1) - Math.Max(0, z - 1)) * s.z);
                    g[((long)z * ny + y) * nx + x] = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
        }
        _gradient = g;
        return true;
    }
}
