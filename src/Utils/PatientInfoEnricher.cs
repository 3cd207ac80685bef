/*
 * Loads the patient's first and last name from an XML patient info file into a jaw when the
 * application setting allows it and the file exists.
 */
using System.IO;
using System.Xml.Serialization;

using DentalConfig;
using DentalBaseDotNet;
using DentalConfig.Utils;
using Config = DentalConfig.ConfigBase;

namespace EvreNor.Utils
{
    public class PatientInfoEnricher
    {
        /// <summary>
        /// Does nothing, and logs nothing, when the setting is off or the file is missing; a failed
        /// read is logged as a session event and never thrown.
        /// </summary>
        public static void FillPatientInfo (Jaw jaw, string patientInfoFile)
        {
            if(Config.ApplicationSettings.UsePatientInfoFile && File.Exists(patientInfoFile))
            {
                // session start event

                ErrorReporting.AddSessionEvent ($"PatientInfoLoadingFile(FileName=\"{patientInfoFile}\")");
                var result = XmlHelper.DeserializeFromXml<DataExchange.PatientInfo> (patientInfoFile);
                if(result.Success)
                {
                    jaw.PatientNameNonSerializing = result.Result.LastName;
                    jaw.PatientNameFirstNonSerializing = result.Result.FirstName;
                    // Runs after both names are set on the jaw.
                    jaw.AnonymizationForNamesRegisterToErrorReporting ();
                }
                else
                {
                    // session start fail event
                    ErrorReporting.AddSessionEvent ($"PatientInfoLoadingFileFailed(FileName=\"{patientInfoFile}\", error=\"{result.GetFullErrorDetails()}\")");
                    //   no exception thrown for error tracing 
                    // but error logging
                }
            }
        }
       
    }
}
