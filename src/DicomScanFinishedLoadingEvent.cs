/*
 * Callback signature reporting a finished DICOM scan load, with success, cancellation and
 * exception.
 */
namespace EvreNor
{
    public delegate void DicomScanFinishedLoadingEvent(DentalBaseDotNet.DicomInfo dicomInfo, DicomScan dicomScan, bool success, bool canceled, System.Exception exception);
}
