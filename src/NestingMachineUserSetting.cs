using GalaSoft.MvvmLight;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DentalConfig.Utils;
using System.Xml;

namespace EvreNor
{
    /// <summary>
    /// XML list of per-machine settings. Entries that hold no user choice are left out of the
    /// output.
    /// </summary>
    [Serializable]
    [XmlRoot("NestingMachineUserSettings")]
    [welnodor.GenerateXmlSerializerInclude]
    public class NestingMachineUserSettings : List<NestingMachineUserSetting>, IXmlConvertible
    {
        public NestingMachineUserSettings() { }
        public NestingMachineUserSettings(IEnumerable<NestingMachineUserSetting> Settings) 
        {
            AddRange(Settings);
        }

        #region IXmlConvertible implementation
        /// <summary>
        /// we can convert to xml data
        /// </summary>
        public bool IsConvertible { get { return true; } }
        /// <summary>
        /// we do xml data as string
        /// </summary>
        public XmlConvertibleWriteType WriteType { get { return XmlConvertibleWriteType.Node; } }
        /// <summary>
        /// provides the object as xml string
        /// </summary>
        /// <returns>xml string of the object</returns>
        public string GetObjectAsXML()
        {
            return XmlHelper.SerializeEnumerableToXml(this, SkipSerializeSetting);
        }

        /// <summary>
        /// True means skip. Null entries are skipped, and so are entries whose four user values are
        /// all null. Any non-null value, even false, keeps the entry.
        /// </summary>
        private bool SkipSerializeSetting(NestingMachineUserSetting setting)
        {
            if (setting != null && (setting.HiddenByUser != null || setting.WaterCoolingEnabledByUser != null || setting.UseForNestingInCAD != null || setting.ColletTypeIndex != null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// throw exception since this interface is not supporting default serialization
        /// </summary>
        /// <param name="xmlElement">not used</param>
        /// <exception cref="NotImplementedException">NotImplementedException is always thrown</exception>
        public void WriteObjectInNode(XmlElement xmlElement)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
    /// <summary>
    /// Each nullable user value uses null to mean "no user choice". XmlSerializer calls the
    /// matching ShouldSerialize method and omits the element while the value is null, so a missing
    /// element loads back as null.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class NestingMachineUserSetting : ViewModelBase
    {
        // Summary:
        //     Name of the machine
        public string MachineName { get; set; }

        // Summary:
        //     Display name of the machine
        [XmlIgnore]
        public string MachineDisplayName { get; set; }

        // Summary:
        //     Whether the machine should be hidden by default.
        [XmlElement("IsHidden")]
        public bool? HiddenByUser { get; set; }
        public bool ShouldSerializeHiddenByUser() { return HiddenByUser != null; }
        // Summary:
        //     Default value for the HiddenByUser property.
        [XmlIgnore]
        public bool? HiddenDefaultValue { get; set; }

        // Summary:
        //     Whether the machine has a added water cooling.
        private bool? _WaterCoolingEnabledByUser;
        /// <summary>
        /// Stored under a different element name. Renaming the property keeps existing files
        /// readable; changing the element name does not.
        /// </summary>
        [XmlElement("HasWaterCooling")]
        public bool? WaterCoolingEnabledByUser
        {
            get 
            { 
                return _WaterCoolingEnabledByUser; 
            }
            set 
            {
                // MVVM Light's Set raises PropertyChanged only when the value actually changes.
                Set(nameof(WaterCoolingEnabledByUser), ref _WaterCoolingEnabledByUser, value);
            }
        }
        public bool ShouldSerializeWaterCoolingEnabledByUser() { return WaterCoolingEnabledByUser != null; }

        // Summary:
        // Whether the machine was selected for nesting in the CAD.
        private bool? _UseForNestingInCAD;
        public bool? UseForNestingInCAD
        {
            get => _UseForNestingInCAD;
            set
            {
                Set(nameof(UseForNestingInCAD), ref _UseForNestingInCAD, value);
            }
        }
        public bool ShouldSerializeUseForNestingInCAD() { return UseForNestingInCAD is not null; }
        [XmlIgnore]
        public bool? UseForNestingInCADDefaultValue { get; set; }
        
        // Summary:
        //     The index of the chuck to use, where the list of chucks is offered by CAM
        private int? _ColletTypeIndex;
        public bool ShouldSerializeColletTypeIndex() { return _ColletTypeIndex != null; }
        public int? ColletTypeIndex
        {
            get
            {
                return _ColletTypeIndex;
            }
            set
            {
                Set(nameof(ColletTypeIndex), ref _ColletTypeIndex, value);
            }
        }

        /// <summary>
        /// Runtime association only; neither binary nor XML serialization persists it.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public object NestingMachineDescriptorAssociated;
    }
}
