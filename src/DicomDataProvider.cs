/*
 * Turns DICOM tag data into display rows and reads spline-curve parts stored as JSON in a series
 * tag. The constructor loads an XML file that lists, for the patient, study and series levels,
 * which tags to show and under which description. The GetAdditional… methods look up only those
 * tags, while the GetAllAvailable… methods list every tag that is defined.
 * HasSplineCurveInfoInDICOMData checks whether a curve can be read without storing it, and
 * LoadPart reads the curve and stores it in the matching External… property. DicomDataSettings
 * holds viewing state such as the view mode, the thresholds and the density references, and raises
 * events when they change.
 */
using DentalBaseDotNet;
using EvreNor.ImplantPlanning;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EvreNor
{
    /// <summary>
    /// The three tag dictionaries are filled once by the constructor and are read-only after that
    /// unless a caller edits them through the public properties.
    /// </summary>
    public class DicomDataProvider : IDicomInfoDataProvider
    {
        /// <summary>
        /// Tag keys hold their group and element as hexadecimal digits, so both halves are parsed
        /// in base 16.
        /// </summary>
        private const int BASE_16 = 16;

        /// <summary>
        /// The key is the tag text from the XML, read as four hex digits, one separator character
        /// and four hex digits. For example, "ABCD,0012" gives group 43981 and element 18. The
        /// value is the description that is shown.
        /// </summary>
        private Dictionary<string, string> _dicomTagsToBeDisplayedForPatient = new Dictionary<string, string>();
        /// <summary>
        /// Returns the dictionary itself, not a copy, so any changes a caller makes affect later
        /// lookups.
        /// </summary>
        public Dictionary<string, string> PatientInfo
        {
            get { return _dicomTagsToBeDisplayedForPatient; }
        }

        private Dictionary<string, string> _dicomTagsToBeDisplayedForStudy = new Dictionary<string, string>();
        public Dictionary<string, string> StudyInfo
        {
            get { return _dicomTagsToBeDisplayedForStudy; }
        }

        private Dictionary<string, string> _dicomTagsToBeDisplayedForSeries = new Dictionary<string, string>();
        public Dictionary<string, string> SeriesInfo
        {
            get { return _dicomTagsToBeDisplayedForSeries; }
        }

        /// <summary>
        /// Copied onto each part before its points are loaded. Changing it later does not touch
        /// parts that are already loaded.
        /// </summary>
        public Vec3 DicomAxisXForExternalParts { get; set; } = Vec3.AxisX;

        /// <summary>
        /// Assigned only by LoadPart, through reflection, whenever T is
        /// PanoramaCurvePartInDicomData. It is null if the curve tag was missing.
        /// </summary>
        public PanoramaCurvePartInDicomData ExternalPanoramaCurve { get; private set; }

        public LeftNervePartInDicomData ExternalLeftNerve { get; private set; }
        public RightNervePartInDicomData ExternalRightNerve { get; private set; }

        /// <summary>
        /// The XML is read right away, so a missing or malformed file makes the constructor throw.
        /// </summary>
        public DicomDataProvider(string fileWithTagsToBeDisplayed)
        {
            GetTagsToBeDisplayed(fileWithTagsToBeDisplayed);
        }

        /// <summary>
        /// Returns one row per configured tag that the patient actually has, in the dictionary's
        /// enumeration order. Tags that are absent are skipped without notice, so the list can be
        /// shorter than the configuration.
        /// </summary>
        public List<DicomInformationItem> GetAdditionalDicomFileInformationPatient(DicomPatient patient)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (string tag in _dicomTagsToBeDisplayedForPatient.Keys)
            {
                // Substring throws if the key is shorter than nine characters, and Convert throws
                // FormatException on characters that are not hex digits. Both errors reach the
                // caller.
                uint group = Convert.ToUInt32(tag.Substring(0, 4), BASE_16);
                uint element = Convert.ToUInt32(tag.Substring(5, 4), BASE_16);
                DicomTag dicomTag = patient.GetTag(group, element);
                if (dicomTag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForPatient[tag], dicomTag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Works the same way as the patient version, but uses the study dictionary and the study's
        /// tags.
        /// </summary>
        public List<DicomInformationItem> GetAdditionalDicomFileInformationStudy(DicomStudy study)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (string tag in _dicomTagsToBeDisplayedForStudy.Keys)
            {
                uint group = Convert.ToUInt32(tag.Substring(0, 4), BASE_16);
                uint element = Convert.ToUInt32(tag.Substring(5, 4), BASE_16);
                DicomTag dicomTag = study.GetTag(group, element);
                if (dicomTag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForStudy[tag], dicomTag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Works the same way as the patient version, but uses the series dictionary and the
        /// series's tags.
        /// </summary>
        public List<DicomInformationItem> GetAdditionalDicomFileInformationSeries(DicomSeries series)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (string tag in _dicomTagsToBeDisplayedForSeries.Keys)
            {
                uint group = Convert.ToUInt32(tag.Substring(0, 4), BASE_16);
                uint element = Convert.ToUInt32(tag.Substring(5, 4), BASE_16);
                DicomTag dicomTag = series.GetTag(group, element);
                if (dicomTag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForSeries[tag], dicomTag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Lists every tag that the patient reports as defined, with its own description, and adds
        /// a tag label. It ignores the XML configuration.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationPatient(DicomPatient patient)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (DicomTagID element in patient.GetListOfDefinedTagIDs())
            {
                // Builds the label as lowercase hex padded to four digits, with a trailing space.
                // For example, group 16 and element 32 give "(0010,0020) ".
                string tagItem = "(" + string.Format("{0:x4}", element.group) + "," + string.Format("{0:x4}", element.element) + ") ";
                resultList.Add(new DicomInformationItem(patient.GetTag(element).Description, patient.GetTag(element).Value, tagItem));
            }
            return resultList;
        }

        /// <summary>
        /// Works the same way as the patient version, for study tags.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationStudy(DicomStudy study)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (DicomTagID element in study.GetListOfDefinedTagIDs())
            {
                string tagItem = "(" + string.Format("{0:x4}", element.group) + "," + string.Format("{0:x4}", element.element) + ") ";
                resultList.Add(new DicomInformationItem(study.GetTag(element).Description, study.GetTag(element).Value, tagItem));
            }
            return resultList;
        }

        /// <summary>
        /// Works the same way as the patient version, for series tags.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationSeries(DicomSeries series)
        {
            List<DicomInformationItem> resultList = new List<DicomInformationItem>();
            foreach (DicomTagID element in series.GetListOfDefinedTagIDs())
            {
                string tagItem = "(" + string.Format("{0:x4}", element.group) + "," + string.Format("{0:x4}", element.element) + ") ";
                resultList.Add(new DicomInformationItem(series.GetTag(element).Description, series.GetTag(element).Value, tagItem));
            }
            return resultList;
        }

        /// <summary>
        /// Returns true only when four things hold: the import setting for this kind of curve is
        /// on, tag (9, 16) has the expected manufacturer text, tag (9, 4317) exists, and its JSON
        /// parses. The parsed part is thrown away; LoadPart has to be called to keep it.
        /// </summary>
        public bool HasSplineCurveInfoInDICOMData<T>(DicomSeries dicomSeries)
            where T : SplineCurvePartInDicomData, new()
        {

            // Because && binds tighter than ||, the panorama type needs the panoramic setting and
            // either nerve type needs the nerve-canal setting. Any other T returns false.
            if (!(typeof(T) == typeof(PanoramaCurvePartInDicomData) && ApplicationSettingsProviderImplantPlanning.Instance.EnableImportOfPanoramicCurveInformationFromDuerrDICOMData ||
                        (typeof(T) == typeof(LeftNervePartInDicomData) || typeof(T) == typeof(RightNervePartInDicomData)) && ApplicationSettingsProviderImplantPlanning.Instance.EnableImportOfNerveCanalInformationFromDuerrDICOMData))
                return false;

            //This information is stored in DDR-Series not in DDR-Study..
            var tag = dicomSeries.GetTag(9, 16);
            // The comparison ignores case and culture, so a value in any letter case passes.
            if (tag == null || !string.Equals(tag.Value, "DUERR DENTAL", StringComparison.InvariantCultureIgnoreCase))
                return false;

            //<...> here we are only looking for the shape of the tag containing curve infos
            tag = dicomSeries.GetTag(9, 4317);
            if (tag == null)
                return false;
            // LoadCurvePoints catches its own parse errors and sets IsPartLoaded to false, so bad
            // JSON returns false here instead of throwing.
            T externalPart = new T();
            externalPart.DicomAxisX = DicomAxisXForExternalParts;
            externalPart.LoadCurvePoints(tag.Value);
            return externalPart.IsPartLoaded;
        }

        /// <summary>
        /// Unlike HasSplineCurveInfoInDICOMData, this skips the settings and manufacturer checks.
        /// It returns the part even when parsing failed, so callers should check IsPartLoaded.
        /// </summary>
        public T LoadPart<T>(DicomSeries dicomSeries) where T : SplineCurvePartInDicomData, new()
        {
            var tag = dicomSeries.GetTag(9, 4317);
            T result = default(T);
            // If the tag is missing, result stays null. That null is still written to the property
            // below, which clears any part loaded earlier.
            if (tag != null)
            {
                result = new T();
                result.DicomAxisX = DicomAxisXForExternalParts;
                result.LoadCurvePoints(tag.Value);
            }
            // Finds the first public property whose type is exactly T. The panorama type maps to
            // ExternalPanoramaCurve and the left and right nerve types map to their nerve
            // properties. For any other T nothing matches and nothing is stored.
            var pInfo = typeof(DicomDataProvider).GetProperties().FirstOrDefault(p => p.PropertyType == typeof(T));
            if (pInfo != default(System.Reflection.PropertyInfo))
                pInfo.SetValue(this, result);
            return result;
        }

        /// <summary>
        /// Expects a root ElementsToBeDisplayed with PatientInfo, StudyInfo and SeriesInfo
        /// sections. Each child element of a section must have Tag and Description child elements.
        /// </summary>
        private void GetTagsToBeDisplayed(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);


            // If a section is missing, SelectNodes yields no nodes and that dictionary stays
            // empty.
            XmlNodeList patientTagList = doc.SelectNodes("/ElementsToBeDisplayed/PatientInfo/*");

            foreach (XmlNode tagNode in patientTagList)
            {
                // The indexer overwrites existing keys, so when a tag appears twice the later
                // description wins. A child with no Tag or Description element leads to a
                // NullReferenceException.
                _dicomTagsToBeDisplayedForPatient[tagNode["Tag"].InnerText] = tagNode["Description"].InnerText;
            }


            XmlNodeList studyTagList = doc.SelectNodes("/ElementsToBeDisplayed/StudyInfo/*");

            foreach (XmlNode tagNode in studyTagList)
            {
                _dicomTagsToBeDisplayedForStudy[tagNode["Tag"].InnerText] = tagNode["Description"].InnerText;
            }

            XmlNodeList seriesTagList = doc.SelectNodes("/ElementsToBeDisplayed/SeriesInfo/*");

            foreach (XmlNode tagNode in seriesTagList)
            {
                _dicomTagsToBeDisplayedForSeries[tagNode["Tag"].InnerText] = tagNode["Description"].InnerText;
            }
        }

        /// <summary>
        /// Replaces every "^" separator with ", ". For example, "A^B" becomes "A, B".
        /// </summary>
        private string ParsePatientName(string name)
        {
            return name.Replace("^", ", ");
        }
    }

    #region DICOM_FILE_INFORMATION

    /// <summary>
    /// On serialization the events and DicomScanBackup are skipped. After deserialization they are
    /// null until new handlers or a new backup are assigned.
    /// </summary>
    [Serializable]
    public class DicomDataSettings
    {
        public delegate void OpacityInfluencingDicomVisualizationParametersChangedEventHandler(object sender, OpacityInfluencingDicomVisualizationParametersChangedEventArgs args);

        public delegate void ReferenceChangedEventHandler(object sender, DensityReferenceChangedEventArgs args);

        public delegate void XRayThresholdChangedEventHandler(object sender, XRayThresholdChangedEventArgs args);

        private VoxelationObject.VisualizationMode _currentViewMode;

        /// <summary>
        /// field: puts NonSerialized on the event's backing field, so handlers are not written out
        /// with the settings.
        /// </summary>
        [field: NonSerialized]
        public event OpacityInfluencingDicomVisualizationParametersChangedEventHandler
        OpacityInfluencingDicomVisualizationParametersChanged;

        public VoxelationObject.VisualizationMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                // Raises the event only when the mode actually changes. Setting the same mode
                // again does nothing.
                if (_currentViewMode != value)
                {
                    _currentViewMode = value;

                    LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(_currentViewMode);
                }
            }
        }

        [NonSerialized]
        public DicomScan DicomScanBackup;

        [field: NonSerialized]
        public event XRayThresholdChangedEventHandler XRayThresholdChanged;

        /// <summary>
        /// NaN means no threshold has been set yet, so the first event carries NaN as oldValue.
        /// </summary>
        private double _currentXRayThreshold = double.NaN;

        public double CurrentXRayThreshold
        {
            get
            {
                return _currentXRayThreshold;
            }
            set
            {
                // The event fires on every assignment, even when the value does not change. Its
                // args narrow the values to float, while the property keeps the full double.
                XRayThresholdChangedEventArgs args = new XRayThresholdChangedEventArgs();
                args.oldValue = (float)_currentXRayThreshold;
                args.newValue = (float)value;
                _currentXRayThreshold = value;
                if (XRayThresholdChanged != null)
                    XRayThresholdChanged(this, args);
            }
        }

        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Public, so callers can fire the notification for a given mode even when CurrentViewMode
        /// has not changed.
        /// </summary>
        public void LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(VoxelationObject.VisualizationMode currentVisualizationMode)
        {
            OpacityInfluencingDicomVisualizationParametersChangedEventArgs args = new OpacityInfluencingDicomVisualizationParametersChangedEventArgs();
            args.NewVisualizationMode = currentVisualizationMode;

            if (OpacityInfluencingDicomVisualizationParametersChanged != null)
            {
                OpacityInfluencingDicomVisualizationParametersChanged.Invoke(this, args);
            }
        }

        /// <summary>
        /// A null reference means that density reference is not defined yet, and the Any… and All…
        /// properties below test for this.
        /// </summary>
        private float? _referenceForTissue;
        private float? _referenceForBone;
        private float? _referenceForTooth;

        private float? _referenceForThreshold;
        private double? _currentIsoSurfaceThresholdValue;

        [field: NonSerialized]
        public event ReferenceChangedEventHandler DensityReferenceChanged;

        /// <summary>
        /// Like the setters that follow, it fires DensityReferenceChanged on every assignment,
        /// including an unchanged value or null. ChangedReference tells handlers which value
        /// changed.
        /// </summary>
        public float? ReferenceForTissue
        {
            get { return _referenceForTissue; }
            set
            {
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.Tissue;
                args.oldValue = _referenceForTissue;
                args.newValue = value;
                _referenceForTissue = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);
            }
        }

        public float? ReferenceForBone
        {
            get { return _referenceForBone; }
            set
            {
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.Bone;
                args.oldValue = _referenceForBone;
                args.newValue = value;
                _referenceForBone = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);
            }
        }

        public float? ReferenceForTooth
        {
            get { return _referenceForTooth; }
            set
            {
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.Tooth;
                args.oldValue = _referenceForTooth;
                args.newValue = value;
                _referenceForTooth = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);
            }
        }

        public float? ReferenceForThreshold
        {
            get { return _referenceForThreshold; }
            set
            {
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.Threshold;
                args.oldValue = _referenceForThreshold;
                args.newValue = value;
                _referenceForThreshold = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);
            }
        }

        /// <summary>
        /// Uses the same DensityReferenceChanged event with its own reference type. newValue is
        /// narrowed from double? to float?.
        /// </summary>
        public double? CurrentIsoSurfaceThresholdValue
        {
            get { return _currentIsoSurfaceThresholdValue; }
            set
            {
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.IsoSurfaceThresholdValue;
                args.oldValue = _referenceForThreshold;
                args.newValue = (float?)value;
                _currentIsoSurfaceThresholdValue = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);
            }
        }

        /// <summary>
        /// Only the four float references are checked; CurrentIsoSurfaceThresholdValue does not
        /// count.
        /// </summary>
        public bool AnyReferencesDefined
        {
            get
            {
                if (ReferenceForTissue.HasValue)
                    return true;
                if (ReferenceForBone.HasValue)
                    return true;
                if (ReferenceForTooth.HasValue)
                    return true;
                if (ReferenceForThreshold.HasValue)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True only when tissue, bone and tooth are all set, whatever the threshold is.
        /// </summary>
        public bool AllReferencesDefinedExceptThreshold
        {
            get
            {
                if (!ReferenceForTissue.HasValue)
                    return false;
                if (!ReferenceForBone.HasValue)
                    return false;
                if (!ReferenceForTooth.HasValue)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Adds the threshold to the three checks above, so it is true only when all four
        /// references are set.
        /// </summary>
        public bool AllReferencesDefined
        {
            get
            {
                if (!AllReferencesDefinedExceptThreshold)
                    return false;
                if (ReferenceForThreshold.HasValue)
                    return true;
                return false;
            }
        }
    }

    [Serializable]
    public class DensityReferenceChangedEventArgs
    {
        public DensityReferenceType ChangedReference;

        /// <summary>
        /// Null means the reference was not defined before, or is being cleared.
        /// </summary>
        public float? oldValue;

        public float? newValue;
    }

    [Serializable]
    public class XRayThresholdChangedEventArgs
    {
        public float? oldValue;

        public float? newValue;
    }

    [Serializable]
    public class OpacityInfluencingDicomVisualizationParametersChangedEventArgs
    {
        public VoxelationObject.VisualizationMode NewVisualizationMode;
    }

    #endregion
}
