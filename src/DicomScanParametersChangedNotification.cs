/*
 * Callback signature that takes one DicomScan argument and returns nothing.
 */
namespace EvreNor
{
    public delegate void DicomScanParametersChangedNotification(DicomScan obj);
}
