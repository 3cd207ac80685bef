/*
 * A named material preset with a mapping id and a set of construction parameter settings. Because
 * settings compare by their parameter alone, the set holds one entry per parameter. Clone copies
 * every setting so that the copy can be edited on its own.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using EvreNor.DataFormat.Default;

namespace EvreNor.PrinterPresetXML
{
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class MaterialPreset : ICloneable
    {
        [XmlElement]
        public string Name { get; set; }
        [XmlElement]
        public HashSet<ConstructionParamSetting> ConstructionParameters { get; set; }
        [XmlElement]
        public string MappingId { get; set; }

        public MaterialPreset(string name, string mappingId, HashSet<ConstructionParamSetting> parameters)
        {
            Name = name;
            MappingId = mappingId;
            ConstructionParameters = parameters;
        }

        private MaterialPreset()
        {
        }

        public bool ContainsConstructionParam(ConstructionParam param_)
        {
            return ConstructionParameters.Any(e => e.Param == param_);
        }

        /// <summary>
        /// True when at least one stored setting's parameter appears in params_; false for an empty
        /// params_.
        /// </summary>
        public bool ContainsConstructionParam(IEnumerable<ConstructionParam> params_)
        {
            return ConstructionParameters.Any(e => params_.Contains(e.Param));
        }

        public object Clone()
        {
            HashSet<ConstructionParamSetting> tmpConstructionParameters = new HashSet<ConstructionParamSetting>();
            // Each setting is cloned into a new set, so changes to the copy do not reach this
            // preset's settings.
            this.ConstructionParameters.ToList().ForEach(e => tmpConstructionParameters.Add((ConstructionParamSetting)e.Clone()));
            return new MaterialPreset(Name, MappingId, tmpConstructionParameters);
        }
    }
}
