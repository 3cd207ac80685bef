/*
 * Groups material presets under an XML root element as a printer preset. Name and IsCustomPreset
 * are not serialized, so Clone copies them explicitly while deep-copying every material preset.
 * After loading, ValidateAfterDeserialization runs each setting's Validate, which also fills in
 * missing default values.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using EvreNor.DataFormat.Default;

namespace EvreNor.PrinterPresetXML
{
    /// <summary>
    /// Class defines a Printer Preset 
    /// that sets a material-depended parametrization of a printer,
    /// as well as a manual change of settings.
    /// </summary>
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    [XmlRoot(ElementName = "PrinterPreset", Namespace = "http://welnodor.com/library/production")]
    public class PrinterPreset : ICloneable
    {
        /// <summary>
        /// Left out of the XML, so a deserialized preset has no name until one is assigned.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        [XmlIgnore]
        public bool IsCustomPreset = false;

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

        /// <summary>
        /// The only serialized member of this class; it is a public field, not a property.
        /// </summary>
        public List<MaterialPreset> MaterialParameterPresets;

        public object Clone()
        {
            return new PrinterPreset(MaterialParameterPresets.Select(e => (MaterialPreset)e.Clone()).ToList()) { Name = this.Name, IsCustomPreset = this.IsCustomPreset };
        }

        /// <summary>
        /// Stops at the first setting that fails. Because Validate fills NaN values as it goes,
        /// settings after that one keep their NaN values.
        /// </summary>
        public bool ValidateAfterDeserialization()
        {
            foreach (var preset in MaterialParameterPresets)
            {
                foreach (var cPSetting in preset.ConstructionParameters)
                {
                    if (!cPSetting.Validate())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if there is a preset that contains the given construction parameter.
        /// </summary>
        public bool HasMaterialPresetWithConstructionParam(ConstructionParam param_)
        {
            // Checks the parameter across all material presets and returns true on the first
            // match.
            return MaterialParameterPresets.Any(e => e.ContainsConstructionParam(param_));
        }
    }
}
