using DentalBaseDotNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Content of a part of a DICOM file which is seen as inconsistent to the DICOM standard
    /// </summary>
    public abstract class GenericPartInDicomData
    {
        /// <summary>
        /// Returns true when a part is loaded
        /// </summary>
        public bool IsPartLoaded { get; protected set; }
    }

    /// <summary>
    /// Content a spline-curve part from a DICOM file. Eg: The DUERR-DICOM PanCurve, AutomaticNerveDetection 
    /// </summary>
    /// <remarks>
    /// Will be initialized, if applicable, in method DicomDataProvider.LoadPart
    /// </remarks>
    public abstract partial class SplineCurvePartInDicomData : GenericPartInDicomData
    {
        /// <summary>
        /// Contains the points of the curve
        /// </summary>
        public List<Vec3> LoadedPartPoints { get; private set; }

        /// <summary>
        /// Axis X in the DICOM-system
        /// </summary>
        /// <remarks>
        /// Must be set before call method <see cref="LoadCurvePoints"/>
        /// </remarks>
        public Vec3 DicomAxisX { get; set; } = Vec3.AxisX;

        /// <summary>
        /// Loads curve points from text in a dicom tag
        /// </summary>
        /// <param name="tagContent"> Content in a dicom tag</param>
        /// <remarks>
        /// <para>The method does extract points from the curve</para>
        /// <para>Pan-curve points can be accessed via LoadedPartPoints</para>
        /// </remarks>
        public void LoadCurvePoints(string tagContent)
        {
            // Cleared first so a failed parse leaves no stale points. Points can still be set when
            // IsPartLoaded ends up false, because the last step may throw after they are assigned.
            this.LoadedPartPoints = null;
            try
            {
                //This is the JSON stored in a DICOM tag by DUERRDENTAL-Software
                JArray presentationStates = (JsonConvert.DeserializeObject(tagContent) as JObject).GetValue("PresentationStates") as JArray;
                //Get additional information from JSON
                LoadAddtionalInfo(presentationStates);

                // Only the first editable state is used. If none exists, First throws and the load
                // counts as failed.
                JObject firstPresentationState = presentationStates.
                    First(pr => ((JObject)pr).GetValue("PresentationStateType").ToString() == "EditablePresentationState") as JObject;
                JObject annotation = GetAnnotation(firstPresentationState);
                //Get the coordinates of the curve-points (in DICOM-resolution) into LoadedPartPoints
                LoadedPartPoints = GetPointsFromAnnotation(annotation);

                //Get additional information from JSON
                LoadAddtionalInfo(annotation);
                IsPartLoaded = true;
            }
            catch
            {
                // Any failure here (invalid JSON, missing keys, a subclass throwing) is reported
                // only through IsPartLoaded being false.
                IsPartLoaded = false;
            }
        }

        /// <summary>
        /// Selects the JSON object holding the curve points within the chosen state. It may throw
        /// to reject the data.
        /// </summary>
        public abstract JObject GetAnnotation(JObject state);

        public virtual void LoadAddtionalInfo(JObject annotation)
        {

        }

        public virtual void LoadAddtionalInfo(JArray presentationStates)
        {

        }
    }

    /// <summary>
    /// Content a panorama-curve part from a DICOM file
    /// </summary>
    public class PanoramaCurvePartInDicomData : SplineCurvePartInDicomData
    {
        private const string _tag = "PanoramaCurve";


        /// <summary>
        /// Thickness of the pan-curve  in [mm]
        /// </summary>
        public float? PanoramaThickness { get; set; }

        /// <summary>
        /// Runs before the points are read. A missing projector state or thickness value throws and
        /// fails the whole load. float.Parse uses the current culture.
        /// </summary>
        public override void LoadAddtionalInfo(JArray presentationStates)
        {
            JObject parameterLimitStates = presentationStates.
                  First(pr => ((JObject)pr).GetValue("PresentationStateType").ToString() == "PanoramaProjectorPresentationStateInformation") as JObject;
            //Get additional information: Panorama-Thickness
            PanoramaThickness = float.Parse(parameterLimitStates.GetValue("PanoramaThickness").ToString());
        }

        public override JObject GetAnnotation(JObject state)
        {
            return state.GetValue(_tag) as JObject;
        }
    }

    public abstract class NervePartInDicomData : SplineCurvePartInDicomData
    {
        private double _nerveDiameter;

        protected abstract ToothPartType ToothPartType { get; }

        /// <summary>
        /// Only the left type counts as left. Every other part type is handled as right.
        /// </summary>
        private bool IsLeft => ToothPartType == ToothPartType.MandibularNerveLeft;

        public double NerveDiameter => _nerveDiameter;

        public ImplantPlanningNerveObject NerveObject { get; private set; }

        public override JObject GetAnnotation(JObject state)
        {
            foreach (JObject annotation in state.GetValue("Annotations") as JArray)
            {
                if (((JObject)annotation).GetValue("AnnotationName").ToString() != "NerveCanalAnnotation")
                    continue;

                var points = GetPointsFromAnnotation(annotation);
                // The sign of the summed x along DicomAxisX decides the side. Points at x -3 and 5
                // sum to 2, which is left. A sum of exactly 0 counts as right.
                var sumX = points.Select(point => point.MultiplyComponents(DicomAxisX).x).Sum();
                //left: positive
                if ((sumX > 0) == IsLeft)
                    return ((JObject)annotation);
            }
            // Reached when no nerve canal annotation lies on this side, making LoadCurvePoints
            // report failure.
            throw new Exception();
        }
    }

    public class RightNervePartInDicomData : NervePartInDicomData
    {
        protected override ToothPartType ToothPartType => ToothPartType.MandibularNerveRight;
    }

    public class LeftNervePartInDicomData : NervePartInDicomData
    {
        protected override ToothPartType ToothPartType => ToothPartType.MandibularNerveLeft;
    }
}
