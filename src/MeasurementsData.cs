/*
 * Holds user measurements in serializable form. MeasurementsData owns a list of Measurement
 * objects, and each one pairs display state (image bytes, description, note, visibility, frozen
 * flag) with a BaseMeasurementInformation. Subclasses of that information type add geometry and
 * supply a default description key plus a formatted value. The validity change event is excluded
 * from serialization, so handlers are not carried along with the data.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable]
    public class MeasurementsData
    {
        /// <summary>
        /// Get-only, so the list instance is fixed and changed only through its own methods.
        /// </summary>
        public List<Measurement> Measurements { get; } = new List<Measurement>();
    }

    [Serializable]
    public class Measurement
    {
        public byte[] ImageData { get; set; }
        public String Description { get; set; } = String.Empty;
        public String Note { get; set; } = String.Empty;
        public Boolean IsVisible { get; set; } = true;
        public Boolean IsFrozen { get; set; } = false;
        
        /// <summary>
        /// Any assignment, even of the same value, clears IsFrozen and IsVisible and raises
        /// OnIsValidChanged.
        /// </summary>
        public Boolean IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                if (IsFrozen) IsFrozen = false;
                if (IsVisible) IsVisible = false;
                OnIsValidChanged?.Invoke();
            }
        }

        /// <summary>
        /// Without field:NonSerialized the compiler-generated delegate field would be serialized
        /// with the object, including its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event Action OnIsValidChanged;

        public BaseMeasurementInformation MeasurementInformation { get; private set; }

        public BaseMeasurementViewInformation MeasurementViewInformation { get; set; }

        private Boolean _isValid = true;

        public Measurement(BaseMeasurementInformation measurementInformation)
        {
            MeasurementInformation = measurementInformation;
            // The description starts as the information's key, such as "Measurements.Distance".
            Description = measurementInformation.DefaultDescription;
        }

        public void Update(BaseMeasurementInformation newInformation)
        {
            // Must be read before the information is replaced. A description still equal to
            // "Measurements.Distance" follows the new default, while a user-edited text such as
            // "Gap left" is kept.
            Boolean isDefaultDescription = Description == MeasurementInformation.DefaultDescription;

            MeasurementInformation = newInformation;

            if (isDefaultDescription)
                Description = MeasurementInformation.DefaultDescription;
        }
    }

    [Serializable]
    public class BaseMeasurementInformation
    {
        public BaseMeasurementInformation() { }

        public BaseMeasurementInformation(Vec3 startPoint)
        {
            StartPoint = startPoint;
        }

        /// <summary>
        /// Copy constructor that carries over only StartPoint.
        /// </summary>
        public BaseMeasurementInformation(BaseMeasurementInformation info) : this(info.StartPoint) { }

        public Vec3 StartPoint { get; set; }

        public virtual String DefaultDescription => "Measurements.Base";

        public virtual String MeasureAndUnits => String.Empty;
    }

    [Serializable]
    public class DistanceMeasurementInformation : BaseMeasurementInformation
    {
        public DistanceMeasurementInformation() { }
        public DistanceMeasurementInformation(BaseMeasurementInformation baseMeasurement, Vec3 endPoint, Double distance) : base(baseMeasurement)
        {
            EndPoint = endPoint;
            Distance = distance;
        }

        /// <summary>
        /// Copies through the full constructor, reusing the source both as the base information and
        /// as the source of end point and distance.
        /// </summary>
        public DistanceMeasurementInformation(DistanceMeasurementInformation info) : this(info, info.EndPoint, info.Distance) { }

        public Vec3 EndPoint { get; set; }
        public Double Distance { get; set; }

        public override String DefaultDescription => "Measurements.Distance";
        /// <summary>
        /// The number of decimals shown comes from the application's 3D space ruler setting.
        /// </summary>
        public override String MeasureAndUnits => UserInputFloat.ToString(Distance, Config.ApplicationSettings.SpaceRulerDisplayDecimals3D, withUnits: true) + " mm";
    }
}
