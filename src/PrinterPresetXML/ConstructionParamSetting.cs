/*
 * Holds one named construction parameter with its value and optional bounds for XML presets.
 * Setting ParamName parses the matching ConstructionParam enum value, which is what the setting
 * uses for equality, hashing and default lookup. Validate fills a NaN value from
 * Config.DefaultParameters and then checks the value against the bounds that are set.
 */
using System;
using System.Xml.Serialization;
using DentalConfig;
using EvreNor.DataFormat.Default;

namespace EvreNor.PrinterPresetXML
{
    /// <summary>
    /// Class defines a DMLS setting
    /// </summary>
    [Serializable]
    public class ConstructionParamSetting : IEquatable<ConstructionParamSetting>, ICloneable
    {
        /// <summary>
        /// This is derived from ParamName and left out of the XML; only the name string is written.
        /// </summary>
        [XmlIgnore]
        public ConstructionParam Param;
        private string _paramName;
        [XmlElement("Param")]
        public string ParamName
        {
            get { return _paramName; }
            set
            {
                _paramName = value;
                ConstructionParam param;
                // A name that does not parse leaves Param at enum value 0.
                Param = Enum.TryParse(value, out param) ? param : 0;
            }
        }
        /// <summary>
        /// NaN marks a value that was never supplied; Validate replaces it with the parameter's
        /// default.
        /// </summary>
        public double Value = Double.NaN;
        public double? MinValue;
        /// <summary>
        /// XmlSerializer's Specified convention: MinValue is written only when it is non-null, and
        /// the same applies to MaxValue below.
        /// </summary>
        [XmlIgnore]
        public bool MinValueSpecified { get { return MinValue != null; } }
        public double? MaxValue;
        [XmlIgnore]
        public bool MaxValueSpecified { get { return MaxValue != null; } }
        public object Clone()
        {
            // Setting ParamName already parses Param; Param is then copied explicitly, so a clone
            // keeps the same Param even when the name did not parse.
            return new ConstructionParamSetting() { ParamName = ParamName, Param = Param, Value = Value, MinValue = MinValue, MaxValue = MaxValue };
        }

        /// <summary>
        /// Equality and the hash code depend only on Param, so a HashSet keeps at most one setting
        /// per parameter whatever its value or bounds.
        /// </summary>
        public bool Equals(ConstructionParamSetting param_)
        {
            return Param == param_.Param;
        }

        public override int GetHashCode()
        {
            return (int)Param;
        }

        public ConstructionParamSetting(ConstructionParam param_, double value_, double min_, double max_)
        {
            ParamName = Enum.GetName(typeof(ConstructionParam), param_);
            Param = param_;
            Value = value_;
            MinValue = min_;
            MaxValue = max_;
        }

        /// <summary>
        /// Unlike the overload above, either bound may be null, and a null bound is left out of
        /// serialization and range checks.
        /// </summary>
        public ConstructionParamSetting(ConstructionParam param_, double value_, double? min_, double? max_)
        {
            ParamName = Enum.GetName(typeof(ConstructionParam), param_);
            Param = param_;
            Value = value_;
            MinValue = min_;
            MaxValue = max_;
        }

        private ConstructionParamSetting()
        {
        }

        /// <summary>
        /// Sets value to its  default, if it's NaN, after deserialization, if necessary.
        /// Checks if value is within a certain range.
        /// </summary>
        public bool Validate()
        {
            // This changes the setting in place, so Validate both normalizes and checks.
            if (Double.IsNaN(Value))
            {
                // Set default for value which could be saved as NaN into the JSON file.
                Value = Config.DefaultParameters[Param];
            }

            // Bounds are inclusive; for example, a value of 5 with MinValue 5 passes, and a null
            // bound is not checked.
            if ((MaxValue != null && Value > MaxValue) || (MinValue != null && Value < MinValue))
            {
                return false;
            }

            return true;
        }
    }
}
