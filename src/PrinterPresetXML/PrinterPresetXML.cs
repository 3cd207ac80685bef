/*
 * Models printer presets for XML serialization: a preset holds material presets, each with a set
 * of construction-parameter settings carrying a value and optional bounds. Clone copies the whole
 * tree down to each setting. ValidateAfterDeserialization walks every setting, filling NaN values
 * from the configured defaults and failing at the first unknown parameter or out-of-range value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DentalConfig;
using welnodor;

namespace EvreNor.PrinterPresetXML
{
    public class ConstructionParamSetting : IEquatable<ConstructionParamSetting>, ICloneable
    {
        /// <summary>
        /// Follows the XmlSerializer Specified convention, so a null bound is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool MinValueSpecified { get { return MinValue.HasValue; } }
        [XmlIgnore]
        public bool MaxValueSpecified { get { return MaxValue.HasValue; } }
        public double? MinValue;
        public double? MaxValue;
        /// <summary>
        /// NaN marks a value to be filled from the defaults during Validate.
        /// </summary>
        public double Value = Double.NaN;
        public ConstructionParam Param;

        public ConstructionParamSetting(ConstructionParam param_, double value_, double min_, double max_)
        {
            Param = param_;
            Value = value_;
            MinValue = min_;
            MaxValue = max_;
        }

        public ConstructionParamSetting(ConstructionParam param_, double value_, double? min_, double? max_)
        {
            Param = param_;
            Value = value_;
            MinValue = min_;
            MaxValue = max_;
        }

        private ConstructionParamSetting()
        {
        }
        
        public object Clone()
        {
            return new ConstructionParamSetting(Param, Value, MinValue, MaxValue);
        }

        /// <summary>
        /// Equality and the hash code use only Param, so the HashSet in MaterialPreset keeps at
        /// most one setting per parameter and ignores later additions of the same parameter.
        /// </summary>
        public bool Equals(ConstructionParamSetting param_)
        {
            return Param == param_.Param;
        }

        public override int GetHashCode()
        {
            return (int)Param;
        }

        /// <summary>
        /// Replaces a NaN value with the default for Param before checking the inclusive bounds, so
        /// the setting changes even when validation then fails. Example: a NaN value with default
        /// 0.2 and MaxValue 0.15 becomes 0.2 and fails.
        /// </summary>
        public bool Validate()
        {
            if (Param.Equals(ConstructionParam.UnknownParameter))
            {
                return false;
            }
            if (Double.IsNaN(Value))
            {
                Value = Config.DefaultParameters[Param];
            }
            if (MaxValue.HasValue)
            {
                if (Value > MaxValue)
                {
                    return false;
                }
            }
            if (MinValue.HasValue)
            {
                if (Value < MinValue)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class MaterialPreset : ICloneable
    {
        [XmlElement(Order = 1)]
        public string Name { get; set; }
        [XmlElement(Order = 2)]
        public HashSet<ConstructionParamSetting> ConstructionParameters;

        public MaterialPreset(string name_, HashSet<ConstructionParamSetting> parameters_)
        {
            Name = name_;
            ConstructionParameters = parameters_;
        }

        private MaterialPreset()
        {
        }

        public bool ContainsConstructionParam(ConstructionParam param_)
        {          
            return ConstructionParameters.Any(e => e.Param == param_);
        }

        public bool ContainsConstructionParam(IEnumerable<ConstructionParam> params_)
        {
            return ConstructionParameters.Any(e => params_.Contains(e.Param));
        }

        public object Clone()
        {
            var tmpConstructionParameters = new HashSet<ConstructionParamSetting>();         
            ConstructionParameters.ToList().ForEach(e => tmpConstructionParameters.Add((ConstructionParamSetting)e.Clone()));
            return new MaterialPreset(Name, tmpConstructionParameters);
        }            
    }

    [GenerateXmlSerializerIncludeAttribute]
    [XmlRoot(ElementName = "PrinterPreset", Namespace = "http://welnodor.com/library/production")]
    public class PrinterPreset : ICloneable
    {
        /// <summary>
        /// Name and IsCustomPreset are not written to XML, so Clone copies them explicitly.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        [XmlIgnore]
        public bool IsCustomPreset;

        public List<MaterialPreset> MaterialParameterPresets;

        public PrinterPreset(List<MaterialPreset> materialPresets_)
        {
            MaterialParameterPresets = materialPresets_;
        }

        public PrinterPreset(MaterialPreset materialPreset_)
        {
            MaterialParameterPresets = new List<MaterialPreset> { materialPreset_ };
        }

        protected PrinterPreset()
        {
        }

        public object Clone()
        {
            return new PrinterPreset(MaterialParameterPresets.Select(e => (MaterialPreset)e.Clone()).ToList())
            {
                Name = Name,
                IsCustomPreset = IsCustomPreset
            };
        }

        /// <summary>
        /// Stops at the first failing setting; settings visited before it may already have had NaN
        /// values replaced.
        /// </summary>
        public bool ValidateAfterDeserialization()
        {
            foreach (MaterialPreset tmpMaterialPreset in MaterialParameterPresets)
            {
                foreach (ConstructionParamSetting tmpParamSetting in tmpMaterialPreset.ConstructionParameters)
                {
                    if (!tmpParamSetting.Validate())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool HasMaterialPresetWithConstructionParam(ConstructionParam param_)
        {
            return MaterialParameterPresets.Any(e => e.ContainsConstructionParam(param_));
        }
    }
}
