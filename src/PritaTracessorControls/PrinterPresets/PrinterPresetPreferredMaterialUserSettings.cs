using System.Collections.Generic;
using System.Xml;
using DentalConfig.Utils;
using DentalConfig.Utils.XmlConverterLogging;
using welnodor;

namespace PritaTracessorControls.PrinterPresets
{
    /// <summary>
    /// <para>
    /// Holds the user's preferred printer preset - material preset combination for printer presets with
    /// multi-materials.
    /// </para>
    /// <para>
    /// The main purpose of this class is to be instantiated on deserialization when reading UserSettings.xml.
    /// </para>
    /// </summary>
    [System.Serializable, GenerateXmlSerializerInclude, System.Xml.Serialization.XmlRoot("PrinterPresetPreferredMaterialUserSettings")]
    public class PrinterPresetPreferredMaterialUserSettings : List<PrinterPresetPreferredMaterialUserSetting>,
        IXmlConvertible
    {
        /// <summary>
        /// Parameterless, as XmlSerializer needs when reading UserSettings.xml.
        /// </summary>
        public PrinterPresetPreferredMaterialUserSettings() : base()
        {
        }

        /// <summary>
        /// Copies the given settings; a null sequence makes the List constructor throw.
        /// </summary>
        public PrinterPresetPreferredMaterialUserSettings(IEnumerable<PrinterPresetPreferredMaterialUserSetting> settings) : base(settings)
        {
        }

        public bool IsConvertible => true;
        public XmlConvertibleWriteType WriteType => XmlConvertibleWriteType.Node;

        /// <summary>
        /// Entries that are null or have a null printer or material preset name are left out; empty
        /// names are still written.
        /// </summary>
        public string GetObjectAsXML()
        {
            return XmlHelper.SerializeEnumerableToXml(this, SkipSerializeSetting);
        }

        /// <summary>
        /// Allows us to strip printer/material preset names that are null.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private bool SkipSerializeSetting(PrinterPresetPreferredMaterialUserSetting setting)
        {
            return setting == null ||
                   setting.PrinterPresetName == null ||
                   setting.MaterialPresetName == null;
        }

        public void WriteObjectInNode(XmlElement xmlElement)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// One printer preset and material preset pair, shown as Printer/Material in the debugger.
    /// </summary>
    [System.Serializable, GenerateXmlSerializerInclude, System.Diagnostics.DebuggerDisplay("{PrinterPresetName}/{MaterialPresetName}")]
    public class PrinterPresetPreferredMaterialUserSetting
    {
        /// <summary>
        /// Needed by XmlSerializer. Both names stay null until set, and such entries are skipped on
        /// save.
        /// </summary>
        public PrinterPresetPreferredMaterialUserSetting()
        {
        }

        public PrinterPresetPreferredMaterialUserSetting(string printerPresetName, string materialPresetName)
        {
            PrinterPresetName = printerPresetName;
            MaterialPresetName = materialPresetName;
        }

        public string PrinterPresetName { get; set; }

        public string MaterialPresetName { get; set; }
    }
}
