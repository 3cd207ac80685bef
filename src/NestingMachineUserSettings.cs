/*
 * Holds a list of nesting machine user settings and turns it into XML text. GetObjectAsXML
 * serializes each entry with one XmlSerializer for the element type and concatenates the
 * fragments. It skips null entries and entries whose four nullable user fields are all unset.
 * Writing into an existing XML element is not supported.
 */
using DentalConfig.Utils;
using welnodor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// List of nesting machine user settings, tagged for XML serialization
    /// </summary>
    [Serializable]
    [XmlRoot("NestingMachineUserSettings")]
    [GenerateXmlSerializerInclude]
    public class NestingMachineUserSettings : List<NestingMachineUserSetting>, IXmlConvertible
    {
        public NestingMachineUserSettings() { }

        public NestingMachineUserSettings(IEnumerable<NestingMachineUserSetting> Settings)
        {
            AddRange(Settings);
        }

        public bool IsConvertible => true;
        public XmlConvertibleWriteType WriteType => XmlConvertibleWriteType.SaveToXML;

        public string GetObjectAsXML()
        {
            var Content = new System.Text.StringBuilder();

            // One serializer is built before the loop and reused for every entry.
            var Serializer = new System.Xml.Serialization.XmlSerializer(typeof(NestingMachineUserSetting));

            foreach (var NestingMachineUserSetting in this)
            {
                if (NestingMachineUserSetting == null)
                    continue;

                // An entry with all four fields unset produces no output. For example, a list of
                // three where only one sets HiddenByUser yields one fragment.
                if (!NestingMachineUserSetting.HiddenByUser.HasValue &&
                    !NestingMachineUserSetting.WaterCoolingEnabledByUser.HasValue &&
                    !NestingMachineUserSetting.UseForNestingInCAD.HasValue &&
                    !NestingMachineUserSetting.ColletTypeIndex.HasValue)
                    continue;

                using (var StringWriter = new System.IO.StringWriter())
                using (var xmlTextWriter = new NoBeginDocNonXsiTextWriter(StringWriter))
                {
                    Serializer.Serialize(xmlTextWriter, NestingMachineUserSetting);
                    // Fragments are appended with no enclosing root element or separator.
                    Content.Append(StringWriter.ToString());
                }
            }

            return Content.ToString();
        }

        public void WriteObjectInNode(System.Xml.XmlElement xmlElement)
        {
            throw new NotSupportedException();
        }
    }
}
