/*
 * Builds display lists of DICOM tag values for patient, study and series views, and reads
 * spline-curve parts (a panoramic curve and left and right nerve canals) from a JSON payload
 * stored in one private series tag. DicomDataProvider loads an XML file at construction that maps
 * "gggg,eeee" tag keys to labels, and its GetAdditional* methods look those keys up on the given
 * DICOM object. The curve parts parse the tag JSON in LoadCurvePoints, which sets IsPartLoaded.
 * Only after that can LoadOrDiscardExternalPart build or dispose their scene objects.
 * DicomDataSettings holds viewing thresholds and density references and raises change events from
 * their setters.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.ImplantPlanning;

namespace EvreNor
{
    /// <summary>
    /// Holds the tag-to-label tables read once at construction and the three curve parts last
    /// loaded from a series. The parts are replaced by LoadAllExternalParts or, one at a time, by
    /// LoadPart.
    /// </summary>
    public class DicomDataProvider : IDicomInfoDataProvider
    {
        private const int BASE_16 = 16;

        /// <summary>
        /// Key is the tag text "gggg,eeee" in hex and value is the display label. These
        /// dictionaries are filled only by GetTagsToBeDisplayed and are not cleared afterwards.
        /// </summary>
        private Dictionary<string, string> _dicomTagsToBeDisplayedForPatient = new Dictionary<string, string>();
        private Dictionary<string, string> _dicomTagsToBeDisplayedForStudy = new Dictionary<string, string>();
        private Dictionary<string, string> _dicomTagsToBeDisplayedForSeries = new Dictionary<string, string>();
        
        public Dictionary<string, string> PatientInfo => _dicomTagsToBeDisplayedForPatient;
        public Dictionary<string, string> StudyInfo => _dicomTagsToBeDisplayedForStudy;
        public Dictionary<string, string> SeriesInfo => _dicomTagsToBeDisplayedForSeries;
        /// <summary>
        /// Set by LoadAllExternalParts and also through reflection in LoadPart, which finds these
        /// properties by their exact type.
        /// </summary>
        public PanoramaCurvePartInDicomData ExternalPanoramaCurve { get; private set; }
        public LeftNervePartInDicomData ExternalLeftNerve { get; private set; }
        public RightNervePartInDicomData ExternalRightNerve { get; private set; }

        /// <summary>
        /// The XML is read synchronously here, so a missing file or a malformed entry throws out of
        /// the constructor and no provider is created.
        /// </summary>
        public DicomDataProvider(string fileWithTagsToBeDisplayed)
        {
            GetTagsToBeDisplayed(fileWithTagsToBeDisplayed);
        }

        public List<DicomInformationItem> GetAdditionalDicomFileInformationPatient(DicomPatient patient)
        {
            var resultList = new List<DicomInformationItem>();
            foreach (var keyValuePair in _dicomTagsToBeDisplayedForPatient)
            {
                // The key must have four hex digits, one separator and four more hex digits. For
                // example, "0010,0020" gives group 0x0010 (16) and element 0x0020 (32). A key
                // shorter than nine characters throws ArgumentOutOfRangeException, and non-hex
                // text throws FormatException.
                uint group = System.Convert.ToUInt32(keyValuePair.Key.Substring(0, 4), BASE_16);
                uint element = System.Convert.ToUInt32(keyValuePair.Key.Substring(5, 4), BASE_16);

                // Tags the patient does not carry are skipped, so the result can be shorter than
                // the configured list. It keeps the dictionary's enumeration order.
                var tag = patient.GetTag(group, element);
                if (tag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForPatient[keyValuePair.Key], tag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Same lookup as the patient version, driven by the study table.
        /// </summary>
        public List<DicomInformationItem> GetAdditionalDicomFileInformationStudy(DicomStudy study)
        {
            var resultList = new List<DicomInformationItem>();
            foreach (var keyValuePair in _dicomTagsToBeDisplayedForStudy)
            {
                uint group = System.Convert.ToUInt32(keyValuePair.Key.Substring(0, 4), BASE_16);
                uint element = System.Convert.ToUInt32(keyValuePair.Key.Substring(5, 4), BASE_16);

                var tag = study.GetTag(group, element);
                if (tag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForStudy[keyValuePair.Key], tag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Same lookup as the patient version, driven by the series table.
        /// </summary>
        public List<DicomInformationItem> GetAdditionalDicomFileInformationSeries(DicomSeries series)
        {
            var resultList = new List<DicomInformationItem>();
            foreach (var keyValuePair in _dicomTagsToBeDisplayedForSeries)
            {
                uint group = System.Convert.ToUInt32(keyValuePair.Key.Substring(0, 4), BASE_16);
                uint element = System.Convert.ToUInt32(keyValuePair.Key.Substring(5, 4), BASE_16);

                var tag = series.GetTag(group, element);
                if (tag != null)
                {
                    resultList.Add(new DicomInformationItem(_dicomTagsToBeDisplayedForSeries[keyValuePair.Key], tag.Value));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Lists every tag the patient defines, whether or not it is configured, and includes the
        /// tag text so the item can show it.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationPatient(DicomPatient patient)
        {
            var resultList = new List<DicomInformationItem>();
            var listOfTags = patient.GetListOfDefinedTagIDs();
            foreach (var tagId in listOfTags)
            {
                // "{0:x4}" pads to four lowercase hex digits. For example, group 0x10 and element
                // 0x20 give "(0010,0020) ", with a trailing space.
                var groupString = "(" + string.Format("{0:x4}", tagId.group) + ","
                                      + string.Format("{0:x4}", tagId.element) + ") ";
                // GetTag is called twice per id, once for the description and once for the value.
                resultList.Add(new DicomInformationItem(patient.GetTag(tagId).Description,patient.GetTag(tagId).Value, groupString));
            }
            return resultList;
        }


        /// <summary>
        /// Same as the patient version, applied to a study.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationStudy(DicomStudy study)
        {
            var resultList = new List<DicomInformationItem>();
            var listOfTags = study.GetListOfDefinedTagIDs();
            foreach (var tagId in listOfTags)
            {
                var groupString = "(" + string.Format("{0:x4}", tagId.group) + ","
                                      + string.Format("{0:x4}", tagId.element) + ") ";
                resultList.Add(new DicomInformationItem(study.GetTag(tagId).Description, study.GetTag(tagId).Value, groupString));
            }
            return resultList;
        }


        /// <summary>
        /// Same as the patient version, applied to a series. The tag text variable is only declared
        /// outside the loop.
        /// </summary>
        public List<DicomInformationItem> GetAllAvailableDicomFileInformationSeries(DicomSeries series)
        {
            var resultList = new List<DicomInformationItem>();
            var groupString = "";
            var listOfTags = series.GetListOfDefinedTagIDs();
            foreach (var tagId in listOfTags)
            {
                groupString = "(" + string.Format("{0:x4}", tagId.group) + ","
                                      + string.Format("{0:x4}", tagId.element) + ") ";
                resultList.Add(new DicomInformationItem(series.GetTag(tagId).Description, series.GetTag(tagId).Value, groupString));
            }
            return resultList;
        }


        /// <summary>
        /// Reports whether the series carries a parsable part of type T. It returns false unless
        /// the matching import setting is on: the panoramic-curve flag for
        /// PanoramaCurvePartInDicomData, and the nerve-canal flag for either nerve type.
        /// </summary>
        public bool HasSplineCurveInfoInDICOMData<T>(DicomSeries dicomSeries) where T : SplineCurvePartInDicomData, new()
        {
            if (!((typeof(T) == typeof(PanoramaCurvePartInDicomData) && ApplicationSettingsProviderImplantPlanning.Instance.EnableImportOfPanoramicCurveInformationFromDuerrDICOMData)
                || ((typeof(T) == typeof(LeftNervePartInDicomData)|| typeof(T) == typeof(RightNervePartInDicomData)) && ApplicationSettingsProviderImplantPlanning.Instance.EnableImportOfNerveCanalInformationFromDuerrDICOMData)))
            {
                return false;
            }

            // The payload is only trusted when this tag holds the fixed string checked below,
            // compared ignoring case.
            var dicomTag = dicomSeries.GetTag(0x0009, 0x0010);

            //DUERR DICOM files have the string "DUERR DENTAL" as the content
            if (dicomTag != null && String.Equals(dicomTag.Value, "DUERR DENTAL", StringComparison.InvariantCultureIgnoreCase))
            {
                dicomTag = dicomSeries.GetTag(0x0009, 0x10dd);
                if (dicomTag != null)
                {
                    // This is a throwaway part built with the parameterless constructor, so no
                    // Scene or translation is touched. Only its IsPartLoaded result is kept, and
                    // the JSON is parsed again when the real part loads.
                    T tempObj = new T();
                    tempObj.LoadCurvePoints(dicomTag.Value);
                    return tempObj.IsPartLoaded;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the payload into a new T and stores it in the provider property of exactly type
        /// T. Unlike HasSplineCurveInfoInDICOMData, it checks neither the import settings nor the
        /// identifying string.
        /// </summary>
        public T LoadPart<T>(DicomSeries dicomSeries) where T : SplineCurvePartInDicomData, new()
        {
            // This stays null when the payload tag is missing, and that null is still written to
            // the property below, replacing any part loaded before.
            T outVal = default(T);

            var dicomTag = dicomSeries.GetTag(0x0009, 0x10dd);
            if (dicomTag != null)
            {
                outVal = new T();
                
                outVal.LoadCurvePoints(dicomTag.Value);
            }

            // set instance property
            var property = typeof(DicomDataProvider).GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.PropertyType == typeof(T));
            // For T = LeftNervePartInDicomData this finds ExternalLeftNerve, because the three
            // External* properties have distinct types. A T with no such property is only
            // returned.
            if (property != null)
            {
                property.SetValue(this, outVal);
            }

            return outVal;
        }

        /// <summary>
        /// Replaces all three parts whenever a series is given, even if it has no payload tag;
        /// those parts then stay with IsPartLoaded false. A null series leaves the current parts
        /// untouched.
        /// </summary>
        public void LoadAllExternalParts(DicomSeries currentLoadedSeriesForPatientHeadScan, Scene scene = null)
        {
            if (currentLoadedSeriesForPatientHeadScan != null)
            {
                if (scene != null)
                {
                    // With a scene, the parts get translated names and configured colours, so
                    // LoadExternalPart can later draw them.
                    ExternalPanoramaCurve = new PanoramaCurvePartInDicomData(scene, "Dicom.ExternalLoadedParts.PanoramaCurve", Config.ColorParams.GetColor("JawRidgeDefinitionSplineCurveColor"), Config.ColorParams.GetColor("JawRidgeDefinitionControlPointColor"));
                    ExternalLeftNerve = new LeftNervePartInDicomData(scene, "Dicom.ExternalLoadedParts.LeftNerveCanal", Config.ColorParams.GetColor("MandibularNerveLeft"), Config.ColorParams.GetColor("MandibularNerveLeft"));
                    ExternalRightNerve = new RightNervePartInDicomData(scene, "Dicom.ExternalLoadedParts.RightNerveCanal", Config.ColorParams.GetColor("MandibularNerveRight"), Config.ColorParams.GetColor("MandibularNerveRight"));
                }
                else
                {
                    // Without a scene, the parts can be parsed but LoadExternalPart returns early
                    // for them.
                    ExternalPanoramaCurve = new PanoramaCurvePartInDicomData();
                    ExternalLeftNerve = new LeftNervePartInDicomData();
                    ExternalRightNerve = new RightNervePartInDicomData();
                }


                // All three parts parse the same JSON, and each one selects its own annotation
                // through GetAnnotation.
                var tag = currentLoadedSeriesForPatientHeadScan.GetTag(0x0009, 0x10dd);
                if (tag != null)
                {
                    var tagContent = tag.Value;
                    ExternalPanoramaCurve.LoadCurvePoints(tagContent);
                    ExternalLeftNerve.LoadCurvePoints(tagContent);
                    ExternalRightNerve.LoadCurvePoints(tagContent);
                }
            }
        }

        /// <summary>
        /// Disposes only the scene objects and keeps the parsed points and IsPartLoaded, so
        /// LoadOrDiscardExternalPart can build them again. The null checks cover parts never
        /// created.
        /// </summary>
        public void DiscardExternalParts()
        {
            ExternalPanoramaCurve?.DiscardExternalPart();
            ExternalLeftNerve?.DiscardExternalPart();
            ExternalRightNerve?.DiscardExternalPart();
        }

        private void GetTagsToBeDisplayed(string fileName)
        {
            var tagsToBeDisplayed = new XmlDocument();
            tagsToBeDisplayed.Load(fileName);

            var patientTagsToBeDisplayed = tagsToBeDisplayed.SelectNodes("/ElementsToBeDisplayed/PatientInfo/*");
            foreach (XmlNode node in patientTagsToBeDisplayed)
            {
                _dicomTagsToBeDisplayedForPatient[node["Tag"].InnerText] = node["Description"].InnerText;
            }

            var studyTagsToBeDisplayed = tagsToBeDisplayed.SelectNodes("/ElementsToBeDisplayed/StudyInfo/*");
            foreach (XmlNode node in studyTagsToBeDisplayed)
            {
                _dicomTagsToBeDisplayedForStudy[node["Tag"].InnerText] = node["Description"].InnerText;
            }

            var seriesTagsToBeDisplayed = tagsToBeDisplayed.SelectNodes("/ElementsToBeDisplayed/SeriesInfo/*");
            foreach (XmlNode node in seriesTagsToBeDisplayed)
            {
                _dicomTagsToBeDisplayedForSeries[node["Tag"].InnerText] = node["Description"].InnerText;
            }
        }

        /// <summary>
        /// Replaces every caret with a comma and a space, so "A^B" becomes "A, B".
        /// </summary>
        private string ParsePatientName(string name)
        {
            return name.Replace("^", ", ");
        }

    }

    /// <summary>
    /// Base for parts read from DICOM data, holding the scene they draw into and their translated
    /// display name.
    /// </summary>
    public abstract class GenericPartInDicomData
    {
        public Scene Scene { get; }
        public string PartName { get; }

        public bool IsPartLoaded { get; protected set; }

        public GenericPartInDicomData(Scene scene, string partName)
        {
            this.Scene = scene;
            // PartName stores the translated text for the key, not the key itself, and
            // LoadExternalPart uses it in object names.
            this.PartName = ConfigBase.Translation[partName];
        }

        /// <summary>
        /// Leaves Scene and PartName null. This is the parse-only form used for checks and for
        /// parts created without a scene.
        /// </summary>
        public GenericPartInDicomData()
        {
        }
    }

    public abstract partial class SplineCurvePartInDicomData : GenericPartInDicomData
    {
        /// <summary>
        /// Applied only by the base LoadExternalPart. The nerve override uses SplineColor alone.
        /// </summary>
        private Color _controlPointsColor;
        protected Color SplineColor { get; private set; }

        private SplineCurveDrawingInterface _loadedPartSplineCurve;

        /// <summary>
        /// Points relative to the volume's bounding-box centre. They are null until a parse reads
        /// them.
        /// </summary>
        public List<Vec3> LoadedPartPoints { get; private set; }

        /// <summary>
        /// Picks the object holding this part's points out of the main presentation state.
        /// </summary>
        public abstract JObject GetAnnotation(JObject state);

        public SplineCurveDrawingInterface LoadedPartSplineCurve
        {
            get
            {
                if (Scene == null)
                {
                    return _loadedPartSplineCurve;
                }
                // With a Scene and no curve of its own, this returns the first viewer object named
                // "Dicom.LoadedCurve" if that object is a SplineCurveDrawingInterface.
                // LoadOrDiscardExternalPart and DiscardExternalPart then act on that object too.
                return _loadedPartSplineCurve ?? Scene.ViewerObjects.FirstOrDefault(v=>v.NameShort == "Dicom.LoadedCurve") as SplineCurveDrawingInterface;
            }
            set { _loadedPartSplineCurve = value; }
        }

        public SplineCurvePartInDicomData(Scene scene, string partName, Color splineColor, Color controlPointsColor) : base(scene, partName)
        {
            this.SplineColor = splineColor;
            this._controlPointsColor = controlPointsColor;
        }

        public SplineCurvePartInDicomData()
        {
        }

        /// <summary>
        /// Expects a JSON object with a "PresentationStates" array. The first entry containing
        /// "NumberOfAnnotations" is the main state passed to GetAnnotation.
        /// </summary>
        public void LoadCurvePoints(string tagContent)
        {
            // The points are cleared first, so a parse that fails before they are read leaves null
            // rather than the previous points.
            LoadedPartPoints = null;
            try
            {
                JObject wholTag = JsonConvert.DeserializeObject(tagContent) as JObject;

                var presentationStates = wholTag.GetValue("PresentationStates") as JArray;

                // This hook runs before the main state is chosen, so an override that throws fails
                // the whole load.
                LoadAddtionalInfo(presentationStates);

                var mainNode = presentationStates.First(p => ((JObject)p).ContainsKey("NumberOfAnnotations")) as JObject;

                JObject annotation = GetAnnotation(mainNode);

                LoadedPartPoints = GetPointsFromAnnotation(annotation);

                LoadAddtionalInfo(annotation);

                // Reached only when every step above succeeded. A later failed call resets this to
                // false.
                IsPartLoaded = true;
            }
            catch
            {
                // Any exception ends up here, including invalid JSON, a missing key, First finding
                // no match, or ElementAt running past the end. Nothing escapes to the caller.
                IsPartLoaded = false;
            }
        }

        /// <summary>
        /// Hook that receives the selected annotation after the points are read. The base does
        /// nothing.
        /// </summary>
        public virtual void LoadAddtionalInfo(JObject annotation)
        {

        }

        /// <summary>
        /// Hook that receives the whole presentation-state array. The base does nothing.
        /// </summary>
        public virtual void LoadAddtionalInfo(JArray presentationStates)
        {

        }

        /// <summary>
        /// Draws the parsed points as a visible, inactive spline with hidden control points. It
        /// needs LoadedPartPoints to be set, which LoadOrDiscardExternalPart ensures by checking
        /// IsPartLoaded.
        /// </summary>
        public virtual void LoadExternalPart(DicomObject dicomObject)
        {
            if (Scene == null)
            {
                return;
            }

            LoadedPartSplineCurve = new SplineCurveDrawingInterface(Scene, false, false, 4);
            LoadedPartSplineCurve.ControlPointRadius = 1.0;
            LoadedPartSplineCurve.ColorOfControlPoints = _controlPointsColor;
            LoadedPartSplineCurve.ColorOfLine = SplineColor;
            LoadedPartSplineCurve.ColorOfErrors = SplineColor;
            LoadedPartSplineCurve.OpacityIsFixedForUsers = true;
            LoadedPartSplineCurve.NameShort = ConfigBase.Translation["Dicom.ExternalLoadedParts.External"] + " " + PartName.ToLower();
            LoadedPartSplineCurve.VisibilityGroupName = "ImplantPlanningAdditionalItemsVisibilityGroupName";
            LoadedPartSplineCurve.IsActive = false;
            LoadedPartSplineCurve.IsAddedToViewer = true;
            LoadedPartSplineCurve.HideControlPoints = true;

            var bBox = dicomObject.BoundingBox;
            // Stored points are offset by the volume centre. For example, (1,2,3) with centre
            // (50,50,40) becomes the control point (51,52,43).
            for (int i = 0; i < LoadedPartPoints.Count; i++)
            {
                LoadedPartSplineCurve.AddControlPoint(LoadedPartPoints[i] + bBox.Center, Vec3.AxisZ);
            }
        }

        /// <summary>
        /// Disposes the drawn spline and clears it so the next toggle draws again.
        /// </summary>
        public virtual void DiscardExternalPart()
        {
            if (LoadedPartSplineCurve != null)
            {
                LoadedPartSplineCurve.Dispose();
                LoadedPartSplineCurve = null;
            }
        }

        /// <summary>
        /// Toggles the drawing: it builds the drawing when none exists and disposes it otherwise.
        /// It does nothing when the last parse failed.
        /// </summary>
        public void LoadOrDiscardExternalPart(DicomObject dicomObject)
        {
            if (IsPartLoaded)
            {
                if (LoadedPartSplineCurve == null)
                {
                    LoadExternalPart(dicomObject);
                }
                else
                {
                    DiscardExternalPart();
                }
            }
        }
    }

    /// <summary>
    /// Panoramic curve part. Its points come from the "PanoramaCurve" object of the main state, and
    /// it also reads a thickness value.
    /// </summary>
    public class PanoramaCurvePartInDicomData : SplineCurvePartInDicomData
    {
        private const string _tag = "PanoramaCurve";
        /// <summary>
        /// Null until a load reaches LoadAddtionalInfo. A failed load does not reset it.
        /// </summary>
        public float? PanoramaThickness { get; set; }

        public PanoramaCurvePartInDicomData(Scene scene, string partName, Color splineColor, Color controlPointsColor) : base(scene, partName, splineColor, controlPointsColor)
        {
        }

        public PanoramaCurvePartInDicomData()
        {
        }

        public override void LoadAddtionalInfo(JArray presentationStates)
        {
            // Takes the first presentation state that has "PanoramaThickness". If none has it,
            // First throws and the part is marked not loaded.
            var mainNode = presentationStates.First(p => ((JObject)p).ContainsKey("PanoramaThickness")) as JObject;

            // The token's text is parsed as a float. For example, a JSON 12.5 gives 12.5f, and
            // unparsable text fails the load.
            this.PanoramaThickness = float.Parse(mainNode.GetValue("PanoramaThickness").ToString());
        }

        public override JObject GetAnnotation(JObject state)
        {
            // Returns null when the main state has no "PanoramaCurve" object.
            return state.GetValue(_tag) as JObject;
        }
    }

    /// <summary>
    /// Nerve canal part that draws its points as a tube mesh around a hidden spline, instead of as
    /// a visible curve.
    /// </summary>
    public abstract class NervePartInDicomData : SplineCurvePartInDicomData
    {
        public ImplantPlanningNerveObject NerveObject { get; private set; }
        /// <summary>
        /// Only read here as the source of the tube radius, which is half of it.
        /// </summary>
        private double _nerveDiameter = 0.0;

        protected abstract ToothPartType ToothPartType { get; }
        protected abstract int NerveId { get; }

        /// <summary>
        /// Decides which configured render material the tube gets.
        /// </summary>
        private bool IsLeft => ToothPartType == ToothPartType.MandibularNerveLeft;

        public double NerveDiameter => _nerveDiameter;

        public NervePartInDicomData(Scene scene, string partName, Color splineColor, Color controlPointsColor) : base(scene, partName, splineColor, controlPointsColor)
        {
        }

        public NervePartInDicomData()
        {
        }

        // The NerveId-th nerve canal annotation (a guess: the tree does not show how NerveId picks it). Throws when there is
        // none, which fails the load.
        public override JObject GetAnnotation(JObject state)
        {
            // Only entries of the "Annotations" array that are objects and whose AnnotationName
            // equals "NerveCanalAnnotation" exactly are counted. Left (NerveId 1) takes
            // ElementAt(0) and right (NerveId 2) takes ElementAt(1). A missing array also throws.
            return ((JArray)state.GetValue("Annotations")).OfType<JObject>()
                .Where(a => (string)a.GetValue("AnnotationName") == "NerveCanalAnnotation").ElementAt(NerveId - 1);
        }


        /// <summary>
        /// Needs a Scene and parsed points, like the base. The spline is kept out of the viewer and
        /// invisible because it serves only as the centreline for NerveObject's tube.
        /// </summary>
        public override void LoadExternalPart(DicomObject dicomObject)
        {
            if (Scene == null)
            {
                return;
            }

            LoadedPartSplineCurve = new SplineCurveDrawingInterface(Scene, false, false, 4);
            LoadedPartSplineCurve.IsAddedToViewer = false;
            LoadedPartSplineCurve.Visible = false;
            LoadedPartSplineCurve.ColorOfLine = SplineColor;

            var bBox = dicomObject.BoundingBox;
            for (int i = 0; i < LoadedPartPoints.Count; i++)
            {
                LoadedPartSplineCurve.AddControlPoint(LoadedPartPoints[i] + bBox.Center, Vec3.AxisZ);
            }

            NerveObject = new ImplantPlanningNerveObject(Scene, LoadedPartSplineCurve, ToothPartType, true);
            // The radius is half the diameter; for example, a diameter of 2.0 gives a radius of
            // 1.0.
            NerveObject.Radius = _nerveDiameter * 0.5;
            NerveObject.Visible = true;
            NerveObject.RenderMaterial = Config.ColorParams.GetRenderMaterial(IsLeft ? "MandibularNerveLeft" : "MandibularNerveRight");
            NerveObject.ColorSpecular = Color.Black;
            // The tube cannot be picked with the mouse.
            NerveObject.IsMouseCollider = MouseColliderState.None;
            NerveObject.SetRenderEffect("ClipCap");
            NerveObject.NameShort = ConfigBase.Translation["Dicom.ExternalLoadedParts.External"] + " " + PartName.ToLower();
            NerveObject.VisibilityGroupName = "ImplantPlanningAdditionalItemsVisibilityGroupName";
            NerveObject.UpdateVisualization();
            NerveObject.MeshWasUpdated();
            NerveObject.DrawSplineCurve = true;
            // The tube is generated after Radius is assigned, so it uses that radius, and the
            // colour is applied to the finished mesh.
            LoadedPartSplineCurve.GenerateTubeMeshAndSetItToViewerObject(NerveObject.Radius, NerveObject);
            NerveObject.SetColorDiffuseAndSpecular(SplineColor);
        }

        /// <summary>
        /// Disposes both the tube object and the hidden spline and clears both, so the next toggle
        /// rebuilds them.
        /// </summary>
        public override void DiscardExternalPart()
        {
            NerveObject?.Dispose();
            LoadedPartSplineCurve?.Dispose();
            NerveObject = null;
            LoadedPartSplineCurve = null;
        }
    }

    /// <summary>
    /// Right canal: takes the second matching nerve annotation and the right-nerve material.
    /// </summary>
    public class RightNervePartInDicomData : NervePartInDicomData
    {
        protected override int NerveId => 2;
        protected override ToothPartType ToothPartType => ToothPartType.MandibularNerveRight;

        public RightNervePartInDicomData(Scene scene, string partName, Color splineColor, Color controlPointsColor) : base(scene, partName, splineColor, controlPointsColor)
        {
        }

        public RightNervePartInDicomData()
        {
        }
    }

    /// <summary>
    /// Left canal: takes the first matching nerve annotation and the left-nerve material.
    /// </summary>
    public class LeftNervePartInDicomData : NervePartInDicomData
    {
        protected override int NerveId => 1;
        protected override ToothPartType ToothPartType => ToothPartType.MandibularNerveLeft;

        public LeftNervePartInDicomData(Scene scene, string partName, Color splineColor, Color controlPointsColor) : base(scene, partName, splineColor, controlPointsColor)
        {
        }

        public LeftNervePartInDicomData()
        {
        }
    }

    /// <summary>
    /// Serializable viewing settings. The events and DicomScanBackup are excluded, so subscribers
    /// and the backup scan are not written and are null after deserialization.
    /// </summary>
    [Serializable]
    public class DicomDataSettings
    {
        #region properties
        /// <summary>
        /// NaN until first assigned, so the first change event reports an oldValue of NaN.
        /// </summary>
        private double _currentXRayThreshold = Double.NaN;

        VoxelationObject.VisualizationMode _currentViewMode;
        public VoxelationObject.VisualizationMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                // This equality guard is the only one in the class; the other setters raise their
                // event on every assignment.
                if (_currentViewMode == value)
                {
                    return;
                }

                _currentViewMode = value;

                this.LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(_currentViewMode);

            }

        }

        [NonSerialized]
        public DicomScan DicomScanBackup = null;

        public int SelectedTabIndex { get; set; }

        #endregion properties

        #region events
        /// <summary>
        /// The field: target puts NonSerialized on the delegate field behind the event.
        /// </summary>
        [field: NonSerialized]
        public event XRayThresholdChangedEventHandler XRayThresholdChanged;

        /// <summary>
        /// Raises XRayThresholdChanged on every assignment, even with an equal value. Both values
        /// are narrowed to float in the args, so for example 1234.56789 arrives as the nearest
        /// float.
        /// </summary>
        public double CurrentXRayThreshold
        {
            get { return _currentXRayThreshold; }
            set
            {
                XRayThresholdChangedEventArgs args = new XRayThresholdChangedEventArgs();
                args.oldValue = (float)this._currentXRayThreshold;
                args.newValue = (float)value;
                _currentXRayThreshold = value;
                if (XRayThresholdChanged != null)
                    XRayThresholdChanged(this, args);

            }
        }

        public delegate void XRayThresholdChangedEventHandler(object sender, XRayThresholdChangedEventArgs args);

        public delegate void OpacityInfluencingDicomVisualizationParametersChangedEventHandler(object sender, OpacityInfluencingDicomVisualizationParametersChangedEventArgs args);

        public delegate void ReferenceChangedEventHandler(object sender, DensityReferenceChangedEventArgs args);

        [field: NonSerialized]
        public event OpacityInfluencingDicomVisualizationParametersChangedEventHandler
            OpacityInfluencingDicomVisualizationParametersChanged;
        /// <summary>
        /// Public, so callers can also push the current mode to listeners without changing it.
        /// </summary>
        public void LaunchOpacityInfluencingDicomVisualizationParametersChangedEvent(VoxelationObject.VisualizationMode currentVisualizationMode)
        {
            OpacityInfluencingDicomVisualizationParametersChangedEventArgs args =
                new OpacityInfluencingDicomVisualizationParametersChangedEventArgs();
            args.NewVisualizationMode = currentVisualizationMode;

            if (OpacityInfluencingDicomVisualizationParametersChanged != null)
                OpacityInfluencingDicomVisualizationParametersChanged(this, args);
        }


        [field: NonSerialized]
        public event ReferenceChangedEventHandler DensityReferenceChanged;

        /// <summary>
        /// Null means the reference is undefined, as the Any/All properties below assume.
        /// </summary>
        private float? _referenceForTissue;
        public float? ReferenceForTissue
        {
            get { return _referenceForTissue; }
            set
            {
                // All four references and the iso-surface value share DensityReferenceChanged, and
                // ChangedReference tells listeners which one changed.
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.Tissue;
                args.oldValue = _referenceForTissue;
                args.newValue = value;
                _referenceForTissue = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);

            }
        }

        private float? _referenceForBone;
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

        private float? _referenceForTooth;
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

        private float? _referenceForThreshold;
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

        private double? _currentIsoSurfaceThresholdValue;
        public double? CurrentIsoSurfaceThresholdValue
        {
            get { return _currentIsoSurfaceThresholdValue; }
            set
            {
                // The double value is narrowed to float? in the args. It is not counted by
                // AnyReferencesDefined or AllReferencesDefined.
                DensityReferenceChangedEventArgs args = new DensityReferenceChangedEventArgs();
                args.ChangedReference = DensityReferenceType.IsoSurfaceThresholdValue;
                args.oldValue = (float?)_currentIsoSurfaceThresholdValue;
                args.newValue = (float?)value;
                _currentIsoSurfaceThresholdValue = value;
                if (DensityReferenceChanged != null)
                    DensityReferenceChanged(this, args);

            }
        }

        #endregion events

        #region get properties
        /// <summary>
        /// True as soon as any of the four references is set. Checks run in order and stop at the
        /// first one set.
        /// </summary>
        public bool AnyReferencesDefined
        {
            get
            {
                if (this.ReferenceForTissue != null)
                    return true;

                if (this.ReferenceForBone != null)
                    return true;

                if (this.ReferenceForTooth != null)
                    return true;

                if (this.ReferenceForThreshold != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// False as soon as tissue, bone or tooth is unset; the threshold is ignored.
        /// </summary>
        public bool AllReferencesDefinedExceptThreshold
        {
            get
            {
                if (this.ReferenceForTissue == null)
                    return false;

                if (this.ReferenceForBone == null)
                    return false;

                if (this.ReferenceForTooth == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Adds the threshold check on top of AllReferencesDefinedExceptThreshold.
        /// </summary>
        public bool AllReferencesDefined
        {
            get
            {
                if (this.AllReferencesDefinedExceptThreshold == false)
                    return false;

                if (this.ReferenceForThreshold == null)
                    return false;

                return true;
            }
        }
        #endregion get properties
    }

    /// <summary>
    /// Args for DensityReferenceChanged. The old and new values are null when a reference was or
    /// becomes undefined.
    /// </summary>
    [Serializable]
    public class DensityReferenceChangedEventArgs
    {
        public DensityReferenceType ChangedReference;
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


    /// <summary>
    /// One display row. Tag stays null when built with the two-argument constructor, as the
    /// GetAdditional* methods do, and holds "(gggg,eeee) " text from the GetAllAvailable* methods.
    /// IncognitoBlurActive is false unless set elsewhere.
    /// </summary>
    public class DicomInformationItem
    {
        public string Description { get; set; }
        public string Information { get; set; }
        public string Tag { get; set; }
        public bool IncognitoBlurActive { get; set; }

        public DicomInformationItem(string description, string information)
        {
            this.Description = description;
            this.Information = information;
        }
        public DicomInformationItem(string description, string information, string tag)
        {
            this.Description = description;
            this.Information = information;
            this.Tag = tag;
        }
    }
}
