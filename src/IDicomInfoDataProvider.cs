/*
 * Supplies lists of DICOM information items at three levels, patient, study and series. Each level
 * has a pair of methods that take the same entity: one for additional items and one for all
 * available items.
 */
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor
{
    public interface IDicomInfoDataProvider
    {
        /// <summary>
        /// Both methods in each pair take the same DICOM entity and return a List of
        /// DicomInformationItem.
        /// </summary>
        List<DicomInformationItem> GetAdditionalDicomFileInformationPatient(DicomPatient patient);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationPatient(DicomPatient patient);

        List<DicomInformationItem> GetAdditionalDicomFileInformationStudy(DicomStudy study);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationStudy(DicomStudy study);

        List<DicomInformationItem> GetAdditionalDicomFileInformationSeries(DicomSeries series);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationSeries(DicomSeries series);
    }
}
