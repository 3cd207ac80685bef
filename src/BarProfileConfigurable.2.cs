using System;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using DentalBase;

namespace EvreNor
{
    //base class which is eligible for an xml serialization, 
    //providing a single object which describes a full BarProfile 
    //containing a list of numeric parameters and an optional name 
    [Serializable]
    public abstract class BarProfileConfigurable : BarProfile
    {
        protected BarProfileConfigurable() : base() { }
        public BarProfileConfigurable(string DisplayName) : base(DisplayName) { }

        [Serializable]
        public class BarProfileParameter
        {
            public BarProfileParameter() { }
            /// <summary>
            /// The short overloads default to a range of 0..10 with 2 decimals.
            /// </summary>
            public BarProfileParameter(string Name, bool? Configurable, double value)
                : this(Name, Configurable, value, 0, 10) { }
            public BarProfileParameter(string Name, bool? Configurable, double value, double min, double max)
                : this(Name, Configurable, value, min, max, 2) { }
            public BarProfileParameter(string Name, bool? Configurable, double value, double min, double max, int Decimals)
            {
                this.Name = Name;
                // A null Configurable means the parameter is hidden and not configurable. True or
                // false makes it visible, with that configurable state.
                this.Configurable = Configurable.GetValueOrDefault(false);
                Visible = Configurable.HasValue;
                Min = min;
                Max = max;
                // Min and Max are assigned before Value so the setter clamps against the final
                // range.
                Value = value;
                this.Decimals = Decimals;
            }

            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public bool Visible { get; set; }
            [XmlAttribute]
            public bool Configurable { get; set; }
            [XmlAttribute]
            public double Min { get; set; }
            [XmlAttribute]
            public double Max { get; set; }
            [XmlAttribute]
            public int Decimals { get; set; }

            /// <summary>
            /// NaN compares false against both bounds, so an unset value passes through both the
            /// getter and the setter as NaN.
            /// </summary>
            private double _Value = double.NaN;
            [XmlAttribute]
            public double Value
            {
                // The value is clamped again on read, so a later change to Min or Max (including
                // during XML deserialization, where attribute order is not fixed) is still
                // respected.
                get
                {
                    if (_Value < Min)
                        return Min;
                    else if (_Value > Max)
                        return Max;
                    return _Value;
                }
                // Out-of-range input is stored as the nearest bound, so 12 with Max 10 becomes 10.
                set
                {
                    _Value = value;
                    if (_Value < Min)
                    {
                        _Value = Min;
                    }
                    else if (_Value > Max)
                    {
                        _Value = Max;
                    }
                }

            }
        }
        private List<BarProfileParameter> _Parameters = new List<BarProfileParameter>();
        /// <summary>
        /// all parameters defining the profile
        /// </summary>
        public List<BarProfileParameter> Parameters
        {
            get
            {
                return _Parameters;
            }
            set
            {
                _Parameters = value;
            }
        }

        /// <summary>
        /// regardless of whether its configurable this function will change the value of the requested parameter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameterValue(string name, double value)
        {
            // An unknown name is ignored.
            BarProfileParameter p = GetParameter(name);
            if (p != null)
                p.Value = value;
        }

        /// <summary>
        /// retrieve the value for a parameter if existant, or null if the parameter does not exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double? GetParameterValue(string name)
        {
            BarProfileParameter p = GetParameter(name);
            if (p == null)
                return null;
            return p.Value;
        }

        /// <summary>
        /// get the specified parameter or null if that doesnt exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BarProfileParameter GetParameter(string name)
        {
            // Lookup is a linear, case-sensitive search and returns the first match. A null list
            // or a null name gives null.
            if (_Parameters == null || name == null) return null;
            foreach (BarProfileParameter p in _Parameters)
                if (name == p.Name)
                    return p;
            return null;
        }

        /// <summary>
        /// return true/false for boolean configurable values if that value parameter already exists
        /// return null if that parameter doesnt exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool? IsParameterConfigurable(string name)
        {
            BarProfileParameter p = GetParameter(name);
            if (p == null) return null;
            return p.Configurable;
        }

        /// <summary>
        /// does this profile contain a parameter with that name?
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool HasParameter(string name)
        {
            return GetParameter(name) != null;
        }

        /// <summary>
        /// Should be reserved for calling from within the derived classes constructors and not modified afterwards
        /// Adds a new parameter to this descriptive profile file, throws an exception if a parameter with that name already exists
        /// </summary>
        protected void AddParameter(BarProfileParameter p)
        {
            // Duplicate names are rejected because lookups only ever see the first parameter with
            // a given name.
            if (GetParameter(p.Name) != null)
                throw new Exception("Duplicate BarParameterName:" + p.Name);
            _Parameters.Add(p);
        }

        /// <summary>
        /// adds a parameter with a given name, if not existant already (like AddParameter)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        protected bool AddParameterIfNotExists(BarProfileParameter p)
        {
            if (GetParameter(p.Name) != null)
                return false;
            _Parameters.Add(p);
            return true;
        }

        /// <summary>
        /// After loading, the path is rebuilt from the loaded parameter values.
        /// </summary>
        public override void LoadFinalize()
        {
            base.LoadFinalize();
            UpdatePath();
        }
        public abstract void UpdatePath();

        public override void WriteBarProfileDescriptorIntoAttachmentMeshMetaData(ToothPart tp)
        {
            base.WriteBarProfileDescriptorIntoAttachmentMeshMetaData(tp);

            // Produces "name=value;" pairs using invariant formatting, so decimals always use '.'.
            // For example "Width=2.5;Height=3;". An empty list writes an empty string.
            var sb = new StringBuilder();

            if (this.Parameters != null)
                foreach (var p in this.Parameters)
                {
                    sb.Append(p.Name);
                    sb.Append('=');
                    sb.Append(p.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    sb.Append(';');
                }

            // Unlike the base method, this line runs even when tp is null, which throws here.
            tp.SetMeshData_String("AttachmentProfileParameters", sb.ToString());
        }    
    }
}
