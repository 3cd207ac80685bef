/*
 * Holds per-machine nesting preferences the user may override, serialized to XML and raising
 * change notifications through the MVVM base class. Each nullable override is written only when it
 * has a value, through the ShouldSerialize methods that XmlSerializer looks for, so a missing
 * element means no override; display name, defaults and the associated descriptor are kept out of
 * the XML.
 */
using GalaSoft.MvvmLight;
using System;
using System.Xml.Serialization;

namespace EvreNor
{
    [Serializable]
    public class NestingMachineUserSetting : ViewModelBase
    {
        public string MachineName { get; set; }

        [XmlIgnore]
        public string MachineDisplayName { get; set; }

        /// <summary>
        /// Stored under the element name IsHidden; unlike the settings below, this auto-property
        /// raises no change notification.
        /// </summary>
        [XmlElement("IsHidden")]
        public bool? HiddenByUser { get; set; }

        public bool ShouldSerializeHiddenByUser()
        {
            return HiddenByUser.HasValue;
        }

        [XmlIgnore]
        public bool? HiddenDefaultValue { get; set; }


        private bool? _WaterCoolingEnabledByUser;
        [XmlElement("HasWaterCooling")]
        public bool? WaterCoolingEnabledByUser
        {
            get { return _WaterCoolingEnabledByUser; }
            // Set stores the value and raises PropertyChanged only when it differs.
            set { Set(ref _WaterCoolingEnabledByUser, value); }
        }

        public bool ShouldSerializeWaterCoolingEnabledByUser()
        {
            return WaterCoolingEnabledByUser.HasValue;
        }


        private bool? _UseForNestingInCAD;
        public bool? UseForNestingInCAD
        {
            get { return _UseForNestingInCAD; }
            set { Set(ref _UseForNestingInCAD, value); }
        }

        public bool ShouldSerializeUseForNestingInCAD()
        {
            return UseForNestingInCAD.HasValue;
        }

        [XmlIgnore]
        public bool? UseForNestingInCADDefaultValue { get; set; }



        private int? _ColletTypeIndex;
        public int? ColletTypeIndex
        {
            get
            {
                return _ColletTypeIndex;
            }

            set
            {
                Set(ref _ColletTypeIndex, value);
            }
        }

        public bool ShouldSerializeColletTypeIndex()
        {
            return _ColletTypeIndex.HasValue;
        }

        /// <summary>
        /// Excluded from both binary and XML serialization, so it is null after either kind of
        /// loading.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public object NestingMachineDescriptorAssociated;
    }
}
