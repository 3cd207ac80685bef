/*
 * Top-level treatment record of a project: scanner axis, tooth color, antagonist type, practice,
 * technician and patient data with their identifiers, database and project identifiers, user
 * hashes, notes and the list of teeth. Several members are paired with XmlIgnore'd Specified
 * properties that decide whether the value is written, so NaN, null or empty values are left out.
 * The antagonist type passes through a string property that keeps the raw XML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectFileXML;
using DentalBaseDotNet;
using welnodor;
using DentalBaseDotNet.ImageLoading;

namespace ProjectFileXML
{
    [Serializable, welnodor.GenerateXmlSerializerInclude()]
    public class Treatment
    {
        public Vec3 ScannerAxisNasal = Vec3.NaN;

        [System.Xml.Serialization.XmlIgnore]
        public bool ScannerAxisNasalSpecified { get => ! ScannerAxisNasal.isNaN_Or_Infinity; }

        public string ToothColor = "";

        public bool? MovementMarkerScan;

        [System.Xml.Serialization.XmlIgnore]
        public EvreNor.AntagonistType AntagonistType;

        string _AntagonistTypeForXmlDeserialization;

        /// <summary>
        /// The getter returns the kept XML text when it is not blank, and otherwise converts the
        /// enum to text. A value read from XML is therefore written back as read, apart from any
        /// '=' suffix, even if conversion mapped it differently.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AntagonistType")]
        public string AntagonistTypeForXmlDeserialization
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization) )
                {
                    return EvreNor.AntagonistTypeExtensionMethods.ConvertToString(AntagonistType);
                }
                else
                {
                    return _AntagonistTypeForXmlDeserialization;
                }
            }
            set
            {
                _AntagonistTypeForXmlDeserialization = value;
                // Only the part before the first '=' is kept as raw text, e.g. "A=B" becomes "A";
                // the conversion below still receives the full original value.
                if( _AntagonistTypeForXmlDeserialization != null && _AntagonistTypeForXmlDeserialization.Contains("="))
                {
                    _AntagonistTypeForXmlDeserialization = _AntagonistTypeForXmlDeserialization.Split('=')[0];
                }
                AntagonistType = EvreNor.AntagonistTypeExtensionMethods.ConvertFromString(value);
            }
        }

        /// <summary>
        /// True once a non-blank value was set through the XML property, which is also when the
        /// getter returns the kept text.
        /// </summary>
        public bool AntagonistTypeForXmlDeserializationWasProvided => ! string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization);

        public bool? UseFaceScan = null;

        [System.Xml.Serialization.XmlIgnore]
        public bool UseFaceScanSpecified { get => UseFaceScan != null; }

        public bool? TiltProjectRequired;

        public string Dicom_GenericHeadScan;

        [System.Xml.Serialization.XmlIgnore]
        public bool Dicom_GenericHeadScanSpecified { get => Dicom_GenericHeadScan != null && Dicom_GenericHeadScan != ""; }

        public DateTime? DateTime = null;

        public string DentalDBBuildDate;
        public string DentalDBProductName;
        public string DatabaseGUID;
        public string WorkParamsSHA;

        public string ProjectGUID;
        public string ProjectGUIDHistory;
        public Practice Practice { get; set; }
        public Technician Technician { get; set; }
        public Patient Patient { get; set; }
        public int PatientId { get; set; }
        public string PatientIdForSyriBexBackend { get; set; }
        public string ImportedOrderId;
        public int? TechnicianId { get; set; }
        public int PracticeId { get; set; }
        public string WorkParamsSignature;
        public string ImportedFromDevice;
        public string LoggedInUserHashWhoCreatedTheCase { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool LoggedInUserHashWhoCreatedTheCaseSpecified => ! string.IsNullOrEmpty( LoggedInUserHashWhoCreatedTheCase );

        public string LoggedInUserHashWhoLastSavedTheCase { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool LoggedInUserHashWhoLastSavedTheCaseSpecified => !string.IsNullOrEmpty( LoggedInUserHashWhoLastSavedTheCase );

        public string RegulatoryMarketComplianceRequiredForAbutmentCAD;

        public EvreNor.EvreNorSoftwareVersionConstraint SoftwareVersionConstraintDentalCADApp;

        /// <summary>
        /// True only when a constraint object exists and reports HasValue.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private bool SoftwareVersionConstraintDentalCADAppSpecified => SoftwareVersionConstraintDentalCADApp != null && SoftwareVersionConstraintDentalCADApp.HasValue;

        public string OrthoArchTreatmentType;
        public string OrthoRxData;

        public string Notes = "";

        public List<Tooth> Teeth = new List<Tooth>();
    }
}
