// Stand-in for the maker's DentalConfig assembly, type DentalConfig.VoxelationObject: the volume renderer object of a DICOM scan (nothing is rendered);
// it keeps the scan it shows, the visualisation mode and the scan's placement.
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class VoxelationObject : ViewerObject
{
    public VoxelationObject(Viewer viewer, DicomObject dicom) : base(viewer)
    {
        Dicom = dicom;
        Type = ViewerObjectType.Volume;
        if (dicom != null) { MatrixToWorld = dicom.MatrixToWorld; Mode = dicom.VisualizationType; }
    }
    private DicomObject Dicom { get; }
    public VisualizationMode Mode { get; set; }
    // Shaded iso surfaces and gradient based volume rendering need the gradient magnitude map of the volume.
    public static bool VisualizationModeRequiresGradientMap(VisualizationMode mode) =>
        mode == VisualizationMode.IsoSurfaceShaded || mode == VisualizationMode.VolumeRenderingGradient;
}
