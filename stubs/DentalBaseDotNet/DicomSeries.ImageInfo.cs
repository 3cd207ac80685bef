// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomSeries+ImageInfo: one image (slice) of a DicomSeries: file, position of its first pixel and voxel spacing (column, row, slice).
namespace DentalBaseDotNet;

public partial class DicomSeries
{
    [Serializable]
    public class ImageInfo
    {
        public string FileName { get; set; }
        public int Frame { get; set; }
        public Vec3 Position { get; set; }
        public Vec3 Spacing { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public double InstanceNumber { get; set; }
    }
}
