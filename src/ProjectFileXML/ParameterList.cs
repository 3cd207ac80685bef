/*
 * Defines XML-serializable construction parameters with a value, bounds and an optional step size,
 * and a list type holding them. The Type enum is written and read as text through
 * TypeForXmlDeserialization. Names that do not parse as the enum get negative placeholder values.
 * Two static maps shared by the whole process keep those placeholders, so writing such a parameter
 * back yields the original name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EvreNor;
using System.Diagnostics;
using welnodor;
namespace ProjectFileXML
{
    [GenerateXmlSerializerInclude]
    public class ToothLibraryPreselection
    {
        public string Default;

    }

    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Defaults: value 0, NaN bounds, Type unknown.
        /// </summary>
        public Parameter()
        {
            Type = ConstructionParam.UnknownParameter;
            Value = 0.0;
            MinValue = Double.NaN;
            MaxValue = Double.NaN;
        }

        [XmlIgnore]
        public ConstructionParam Type;

        /// <summary>
        /// True for every placeholder created by ConvertFromString, since those are negative.
        /// </summary>
        public bool IsUnkownParameter
        {
            get { return (int)Type <= 0; }
        }

        /// <summary>
        /// Reads the inverse map under the lock that also guards the forward map; falls back to the
        /// enum text.
        /// </summary>
        public string GetOriginalUnknownParameterName
        {
            get
            {
                lock(UnknownParameterAfterDeserializationMap)
                { 
                    string name;
                    if (UnknownParameterAfterDeserializationMapInverse.TryGetValue(Type, out name))
                        return name;
                    return Type.ToString();
                }
            }
        }

        /// <summary>
        /// XmlSerializer reads and writes Type only through this string.
        /// </summary>
        [XmlElement("Type")]
        public string TypeForXmlDeserialization
        {
            get { return ConvertToString(Type); }
            set { Type = ConvertFromString(value); }
        }

        public static ConstructionParam ConvertFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return ConstructionParam.UnknownParameter;

            ConstructionParam res;
            // Enum.TryParse also accepts numeric text, so such values parse without a placeholder.
            if (Enum.TryParse(value, out res) == false)
            {
                lock (UnknownParameterAfterDeserializationMap)
                {
                    if (!UnknownParameterAfterDeserializationMap.TryGetValue(value, out res))
                    {
                        // Placeholders count down from -1000 in order of first appearance: the
                        // first unknown name gets -1000, the second -1001, and a name seen again
                        // reuses its value.
                        ConstructionParam newKey = (ConstructionParam)(-(UnknownParameterAfterDeserializationMap.Count + 1000));
                        UnknownParameterAfterDeserializationMap[value] = newKey;
                        res = newKey;

                        UnknownParameterAfterDeserializationMapInverse[newKey] = value;

                    }
                }
                // Logged on every occurrence, including repeats of an already mapped name.
                Trace.WriteLine("ConstructionParamXML error deserializing Type=" + value + " mapping to " + res.ToString());
                Console.WriteLine("ConstructionParamXML error deserializing Type=" + value + " mapping to " + res.ToString());

                DentalConfig.ErrorReporting.AddSessionEvent("UnknownConstructionParamWarning(" + value + "->" + res.ToString() + ")");
            }
            return res;
        }

        public static string ConvertToString(ConstructionParam Type)
        {
            // Non-negative values are written as enum names; negative ones are found by scanning
            // the forward map, e.g. -1000 writes back the first unknown name seen.
            if ((int)Type >= 0)
            {
                //the given construction params are already valid 
                return Type.ToString();
            }
        
        
            lock (UnknownParameterAfterDeserializationMap)
            {
                foreach (var k in UnknownParameterAfterDeserializationMap.Keys)
                {
                    if (UnknownParameterAfterDeserializationMap[k] == Type)
                        return k;
                }
            }

                    
            return Type.ToString();
        }
        /// <summary>
        /// Static and shared across threads; both maps are locked through this instance.
        /// </summary>
        private static Dictionary<string, ConstructionParam> UnknownParameterAfterDeserializationMap =
            new Dictionary<string, ConstructionParam>();
        private static Dictionary<ConstructionParam, string> UnknownParameterAfterDeserializationMapInverse =
            new Dictionary<ConstructionParam, string>();
        [XmlElement("Value")]
        public double Value;
        [XmlElement("MinValue")]
        public double MinValue;
        [XmlElement("MaxValue")]
        public double MaxValue;
        [XmlElement("StepSize")]
        public System.Nullable<double> StepSize;
        [XmlIgnore]
        public bool StepSizeSpecified { get { return StepSize.HasValue && !Double.IsNaN(StepSize.Value) && StepSize.Value > 0.0; } }

        [XmlIgnore]
        public string XMLError;

        [XmlAttribute]
        public string IsRequiredFor;


        /// <summary>
        /// Field-by-field copy; every field is a value type or a string, so the copy shares no
        /// mutable state with the original.
        /// </summary>
        public Parameter DeepCopy()
        {
            return new Parameter { Type = Type, XMLError = XMLError, Value = Value, MinValue = MinValue, MaxValue = MaxValue, StepSize = StepSize, IsRequiredFor = IsRequiredFor };
        }
    }

    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ParameterList : List<Parameter>
    {
        public ParameterList()
            : base()
        {
        }
    }
}
