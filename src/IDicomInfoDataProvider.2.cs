/*
 * Contract that returns lists of DICOM information items for a patient, a study or a series, with
 * an additional variant and an all-available variant at each level.
 */
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor
{
    public interface IDicomInfoDataProvider
    {
        /// <summary>
        /// This is the patient-level pair, and the study and series pairs below follow the same
        /// shape.
        /// </summary>
        List<DicomInformationItem> GetAdditionalDicomFileInformationPatient(DicomPatient patient);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationPatient(DicomPatient patient);
        
        List<DicomInformationItem> GetAdditionalDicomFileInformationStudy(DicomStudy study);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationStudy(DicomStudy study);
        
        List<DicomInformationItem> GetAdditionalDicomFileInformationSeries(DicomSeries series);
        List<DicomInformationItem> GetAllAvailableDicomFileInformationSeries(DicomSeries series);
    }
}
