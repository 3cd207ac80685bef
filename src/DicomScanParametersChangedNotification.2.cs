/*
 * Callback signature that receives the single DicomScan affected by a parameter change.
 */
namespace EvreNor
{
    public delegate void DicomScanParametersChangedNotification(DicomScan obj);
}
