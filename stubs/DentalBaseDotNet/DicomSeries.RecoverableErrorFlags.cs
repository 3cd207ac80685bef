// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomSeries+RecoverableErrorFlags: problems in the DICOM
// data that were worked around while reading.
namespace DentalBaseDotNet;

public partial class DicomSeries
{
    [Flags]
    public enum RecoverableErrorFlags : uint
    {
        None = 0,
        // A file had no DICOM file meta information (no preamble/"DICM"); it was read as a raw data set.
        WrongDicomReadTypeFileMetaInfoAttribute = 1u << 0,
        // A DICOMDIR entry named a different instance UID than the file; the file's own UID was used.
        DICOMDIRCorrectedMismatchInstanceUID = 1u << 1,
        // Slices are not evenly spaced; the volume uses the mean spacing.
        UnevenSliceSpacing = 1u << 2,
        // Some files of the series could not be read and were left out.
        UnreadableFilesSkipped = 1u << 3,
        // Slices with a different size than the first one were left out.
        InconsistentSliceSizeSkipped = 1u << 4,
    }
}
