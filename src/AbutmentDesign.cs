/*
 * Describes an abutment design as a list of named numeric parameters, each clamped to its own
 * range, plus tooth-type entries that each carry their own parameters and initial profile points.
 * Callers look up per-tooth values by matching a ToothType parameter, read and set design
 * parameters by name, and sort designs for display by index and then name. A design is stored as
 * one line of XML wrapped in AbutmentDesignSerializationStringHolder. That line is written into a
 * tooth part's mesh metadata and read back from it. Reading runs Initialize, which may reject the
 * design.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using DentalConfig;
using DentalConfig.General;
using DentalConfig.FileSystem;
using DentalConfig.Data;
using System.Diagnostics;
using System.Windows;
using DentalConfig.Diagnostics;
using DentalBaseDotNet;
using Welnodor.ModelData;


namespace EvreNor
{
    /// <summary>
    /// Wrapper that gives the XML its root element AbutmentDesignFile. ExportToString and
    /// LoadFromExportString go only through this holder, so the string format always has the design
    /// nested under that root.
    /// </summary>
    [Serializable]
    [XmlRoot("AbutmentDesignFile")]
    public class AbutmentDesignSerializationStringHolder
    {
        public AbutmentDesignSerializationStringHolder()
        {
        }
        /// <summary>
        /// Null when the XML holds no design element; LoadFromExportString then returns null
        /// without calling Initialize.
        /// </summary>
        public AbutmentDesign Design
        {
            get;
            set;
        }
    }

    [Serializable]
    [XmlInclude(typeof(AbutmentDesign))]
    [DebuggerDisplay("{DisplayName}")]
    public class AbutmentDesign : ICloneable
    {
        /// <summary>
        /// The base implementation accepts every design. LoadFromExportString calls this after
        /// reading and discards the design with a message when an override returns false.
        /// </summary>
        public virtual bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Takes the first entry in ToothTypes whose ToothType parameter equals toothType and
        /// returns that entry's ShoulderHeightOffset as a float. Returns 0 when no entry matches,
        /// and GetParameter throws when the matching entry lacks that parameter.
        /// </summary>
        public float ShoulderHeightOffset(int toothType)
        {
            float ret = 0;
            foreach (ToothTypeEntry tte in ToothTypes)
		    {
                if (tte.FindInParameters(toothType))
                {
                    return tte.GetParameter("ShoulderHeightOffset");
                }
            }
            return ret;
        }

        /// <summary>
        /// Same lookup as ShoulderHeightOffset, reading MinHeightDelta instead; returns 0 when no
        /// entry matches.
        /// </summary>
        public float MinHeightDelta(int toothType)
        {
            float ret = 0;
            foreach (ToothTypeEntry tte in ToothTypes)
            {
                if (tte.FindInParameters(toothType))
                {
                    return tte.GetParameter("MinHeightDelta");
                }
            }
            return ret;
        }

        /// <summary>
        /// Packs the i-th initial profile point of a matching entry into a vector, with x as Angle
        /// and y as HeightOffset; without a match the result stays Vec3.Zero. The loop does not
        /// stop at a match, so when several entries match, the last one supplies the point.
        /// ElementAt throws when i lies outside that entry's list.
        /// </summary>
        public Vec3 GetInitialProfilePoint(int toothType, int i)
        {
            Vec3 ret = Vec3.Zero;
            foreach (ToothTypeEntry tte in ToothTypes)
            {
                if (tte.FindInParameters(toothType))
                {
                    ProfilePoint pp = tte.InitialProfilePoints.ElementAt(i);
                    ret.x = pp.Angle;
                    ret.y = pp.HeightOffset;
                }
            }
            return ret;
        }

        /// <summary>
        /// Count of initial profile points in the first matching entry, or 0 when none matches.
        /// With a single matching entry, valid indices for GetInitialProfilePoint run from 0 to
        /// this count minus one.
        /// </summary>
        public int GetNumberOfInitialCPs(int toothType)
        {
            int initialProfilePointCount = 0;
            foreach (ToothTypeEntry tte in ToothTypes)
            {
                if (tte.FindInParameters(toothType))
                {
                    initialProfilePointCount = tte.InitialProfilePoints.Count;
                    break;
                }
            }
            return initialProfilePointCount;
        }

        /// <summary>
        /// Values for one or more tooth types. An entry may hold several ToothType parameters, and
        /// it then matches each of their values. Its other parameters and its profile points apply
        /// to all of those tooth types.
        /// </summary>
        [Serializable]
        public class ToothTypeEntry
        {
            private List<AbutmentDesignParameter> _Parameters = new List<AbutmentDesignParameter>();
            private List<ProfilePoint> _InitialProfilePoints = new List<ProfilePoint>();

            public ToothTypeEntry()
            {
            }

            /// <summary>
            /// Returns the first parameter with exactly this name as a float. Unlike
            /// AbutmentDesign.GetParameter, a missing name throws here instead of returning null.
            /// </summary>
            public float GetParameter(string parName)
            {
                foreach (AbutmentDesignParameter adp in _Parameters)
                {
                    if (adp.Name == parName)
                    {
                        return (float)adp.Value;
                    }
                }
                throw new Exception("missing parameter: " + parName);
            }

            /// <summary>
            /// The int is widened to double and compared with the clamped Value. So a ToothType
            /// parameter set to 11 with range 0..10 reads as 10, and it matches toothType 10 rather
            /// than 11.
            /// </summary>
            public bool FindInParameters(int toothType)
            {
                foreach (AbutmentDesignParameter adp in _Parameters)
                {
                    if (adp.Name == "ToothType" && toothType == adp.Value)
                    {
                        return true;
                    }
                }
                return false;
            }

            public List<AbutmentDesignParameter> Parameters 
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
            public List<ProfilePoint> InitialProfilePoints 
            { 
                get 
                {
                    return _InitialProfilePoints;
                }
                set 
                { 
                    _InitialProfilePoints = value; 
                } 
            }
        }

        /// <summary>
        /// A named number with a range Min..Max, a display precision Decimals and
        /// Visible/Configurable flags, all written as XML attributes.
        /// </summary>
        [DebuggerDisplay("{Name}: {Value}")]
        [Serializable]
        public class AbutmentDesignParameter
        {
            /// <summary>
            /// NaN marks a value that was never set. NaN compares false against both Min and Max,
            /// so it passes the setter and the getter unclamped.
            /// </summary>
            private double _Value = double.NaN;

            /// <summary>
            /// Leaves Min and Max at 0, so a Value assigned before them is clamped to 0.
            /// </summary>
            public AbutmentDesignParameter()
            {
            }
            /// <summary>
            /// Short form with range 0..10 and 2 decimals. For example, value 12 ends up as 10, and
            /// a null Configurable leaves the parameter hidden.
            /// </summary>
            public AbutmentDesignParameter(string Name, bool? Configurable, double value)
                : this(Name, Configurable, value, 0, 10)
            {
            }
            public AbutmentDesignParameter(string Name, bool? Configurable, double value, double min, double max)
                : this(Name, Configurable, value, min, max, 2)
            {
            }
            /// <summary>
            /// A null Configurable makes the parameter hidden and not configurable; false makes it
            /// visible but fixed; true makes it visible and configurable. Min and Max are assigned
            /// before Value so that the setter clamps against this range.
            /// </summary>
            public AbutmentDesignParameter(string Name, bool? Configurable, double value, double min, double max, int Decimals)
            {
                this.Name = Name;
                this.Configurable = Configurable ?? false;
                this.Visible = Configurable.HasValue;
                this.Min = min;
                this.Max = max;
                this.Value = value;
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
            /// Clamped twice: the setter stores the value limited to the current Min..Max, and the
            /// getter limits it again to the range at read time. Example with range 2..5: setting 7
            /// stores 5; if Max then becomes 4, reading gives 4 while 5 stays stored.
            /// </summary>
            [XmlAttribute]
            public double Value
            {
                get
                {
                    if (_Value < Min)
                    {
                        return Min;
                    }
                    else 
                    {
                        if (_Value > Max)
                        {
                            return Max;
                        }
                    }

                    return _Value;
                }
                set
                {
                    _Value = value;
                    if (_Value < Min)
                    {
                        _Value = Min;
                    }
                    else
                    {
                        if (_Value > Max)
                        {
                            _Value = Max;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One initial profile point, given as an angle and a height offset; GetInitialProfilePoint
        /// copies these into x and y.
        /// </summary>
        [Serializable]
        public class ProfilePoint
        {
            public ProfilePoint()
            {
            }
            public ProfilePoint(float Angle, float HeightOffset)
            {
                this.Angle = Angle;
                this.HeightOffset = HeightOffset;
            }
            [XmlAttribute]
            public float Angle { get; set; }
            [XmlAttribute]
            public float HeightOffset { get; set; }
        }

        /// <summary>
        /// int.MaxValue means no display index. DisplayIndexSpecified is then false, and
        /// CompareAbutmentDesignsForDisplay sorts such designs after every design that has an
        /// index.
        /// </summary>
        private int _DisplayIndex = int.MaxValue;

        private int _VersionNumber = 2;

        /// <summary>
        /// Not serialized. While never set, it falls back to the runtime type name, so
        /// WriteAbutmentDesignDescriptorIntoMeshMetaData writes it only once it holds something
        /// else.
        /// </summary>
        [XmlIgnore]
        public string ExternalTypeDescriptor
        {
            get
            {
                if (this._ExternalTypeDescriptor == null)
                {
                    return this.GetType().ToString();
                }
                return this._ExternalTypeDescriptor;
            }
            set
            {
                this._ExternalTypeDescriptor = value;
            }
        }
        private string _ExternalTypeDescriptor;

        /// <summary>
        /// The Specified properties follow the XmlSerializer convention: the member of the same
        /// name is written only while its flag is true. A null DisplayName or DisplayGroupName is
        /// therefore left out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool DisplayNameSpecified
        {
            get
            {
                return DisplayName != null;
            }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }
        private string _DisplayName = null;

        [XmlIgnore]
        public bool DisplayGroupNameSpecified
        {
            get
            {
                return _DisplayGroupName != null;
            }
        }

        public string DisplayGroupName
        {
            get { return _DisplayGroupName; }
            set { _DisplayGroupName = value; }
        }
        private string _DisplayGroupName = null;

        /// <summary>
        /// With the default int.MaxValue, no DisplayIndex is written, and a design read back
        /// without one keeps that default.
        /// </summary>
        [XmlIgnore]
        public bool DisplayIndexSpecified
        {
            get
            {
                return DisplayIndex < int.MaxValue;
            }
        }

        public int DisplayIndex
        {
            get { return _DisplayIndex; }
            set { _DisplayIndex = value; }
        }

        /// <summary>
        /// Neither serialized nor copied by the copy constructor, so an exported-and-reloaded or
        /// cloned design reads false.
        /// </summary>
        [XmlIgnore]
        public bool IsCustomDesign
        {
            get;set;
        }

        /// <summary>
        /// Example: typeName X gives DisplayName X, Name AbutmentDesignType.X and
        /// ExternalTypeDescriptor AbutmentDesignType=X.
        /// </summary>
        public AbutmentDesign(string typeName)
        {
            this.DisplayName = typeName;
            this._AbutmentDesignOnLoad = "AbutmentDesignType." + typeName;
            this.ExternalTypeDescriptor = "AbutmentDesignType=" + typeName;
        }

	    /// <summary>
	    /// Only these five members are taken. Parameters and ToothTypes are copied into new lists
	    /// of new objects, so a clone does not share parameter objects with its source.
	    /// </summary>
	    public AbutmentDesign (AbutmentDesign copyFrom)
        {
		    // A null source leaves the field initializers in place: empty lists, DisplayIndex
		    // int.MaxValue and no names.
		    if (copyFrom != null) {
			    this.DisplayName = copyFrom .DisplayName;
			    this.DisplayGroupName = copyFrom .DisplayGroupName;
			    this.DisplayIndex = copyFrom .DisplayIndex;
			    this.Parameters = CopyParameters(copyFrom .Parameters);
			    // A null list or a null element stays null in the copy instead of being replaced,
			    // so the copy has the same shape as the source.
			    this.ToothTypes = copyFrom .ToothTypes == null ? null : copyFrom .ToothTypes.Select(t => t == null ? null : new ToothTypeEntry
			    {
				    Parameters = CopyParameters(t.Parameters),
				    InitialProfilePoints = t.InitialProfilePoints == null ? null : t.InitialProfilePoints.Select(pp => pp == null ? null : new ProfilePoint(pp.Angle, pp.HeightOffset)).ToList()
			    }).ToList();
            }
        }

        /// <summary>
        /// A new parameter starts with range 0..0, and the setter clamps against whatever range it
        /// has at that moment. Min and Max are therefore assigned before Value. Value is taken from
        /// the source's getter, so it is the clamped value.
        /// </summary>
        private static List<AbutmentDesignParameter> CopyParameters(List<AbutmentDesignParameter> source)
        {
            if (source == null)
            {
                return null;
            }
            return source.Select(p => p == null ? null : new AbutmentDesignParameter
            {
                Name = p.Name,
                Visible = p.Visible,
                Configurable = p.Configurable,
                Min = p.Min,
                Max = p.Max,
                Decimals = p.Decimals,
                Value = p.Value
            }).ToList();
        }

        /// <summary>
        /// Always returns a plain AbutmentDesign built by the copy constructor, even when called on
        /// a derived instance, so the derived type and its extra state are not carried over.
        /// </summary>
        public object Clone()
        {
            return new AbutmentDesign(this);
        }

        /// <summary>
        /// Stores the design on the tooth part under up to four string keys. The descriptor key is
        /// written only when ExternalTypeDescriptor differs from the runtime type name.
        /// ExportToString yields null on failure, and that null is passed on as the XML entry.
        /// </summary>
        public virtual void WriteAbutmentDesignDescriptorIntoMeshMetaData(ToothPart tp)
        {
            if (tp == null)
            {
                return;
            }
            if (this.GetType().ToString() != this.ExternalTypeDescriptor)
            {
                tp.SetMeshData_String("AbutmentDesignV2ExternalTypeDescriptor", this.ExternalTypeDescriptor);
            }
            tp.SetMeshData_String("AbutmentDesignV2ClassType", GetType().ToString());
            tp.SetMeshData_String("AbutmentDesignV2Name", Name);
            tp.SetMeshData_String("AbutmentDesignLibraryEntryXML", ExportToString());
        }

        /// <summary>
        /// Reads back only the library-entry XML key; the type and name keys are not consulted.
        /// Returns null for a null part and whenever LoadFromExportString fails.
        /// </summary>
        public static AbutmentDesign ReadAbutmentDesignDescriptorFromMeshMetaData(ToothPart tp)
        {
            if (tp == null)
            {
                return null;
            }

            return LoadFromExportString(tp.GetMeshData_String("AbutmentDesignLibraryEntryXML"));
        }

        /// <summary>
        /// The load key set by the type-name constructor takes precedence. Because that field is
        /// not serialized, a design read from XML, or built by another constructor, falls back to
        /// DisplayName.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this._AbutmentDesignOnLoad))
                {
                    return this._AbutmentDesignOnLoad;
                }
                return this.DisplayName;
            }
        }

        [XmlIgnore]
        public string _AbutmentDesignOnLoad;

        #region Static Methods

        /// <summary>
        /// Comparison in the shape List.Sort expects: by DisplayIndex ascending, then by
        /// DisplayName with null names first, then by String.Compare, which uses the current
        /// culture. Example: index 1 named B sorts before index 2 named A, and at equal index a
        /// null name comes before A. Both designs must be non-null.
        /// </summary>
        public static int CompareAbutmentDesignsForDisplay(AbutmentDesign bp1, AbutmentDesign bp2)
        {
            if (bp1.DisplayIndex < bp2.DisplayIndex)
            {
                return -1;
            }
            else
            {
                if (bp1.DisplayIndex > bp2.DisplayIndex)
                {
                    return 1;
                }
            }

            if (bp1.DisplayName == null)
            {
                if (bp2.DisplayName == null)
                {
                    return 0;
                }
                return -1;
            }
            if (bp2.DisplayName == null)
            {
                return 1;
            }

            return String.Compare(bp1.DisplayName, bp2.DisplayName);
        }

        /// <summary>
        /// Serializes this design wrapped in the holder and removes every CR and LF, so the XML
        /// fits on one line as a mesh metadata string. Failures are reported through ErrorReporting
        /// and give null.
        /// </summary>
        public virtual string ExportToString()
        {
            try
            {
                XmlSerializer xml = ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
                StringWriter sw = new StringWriter();
                AbutmentDesignSerializationStringHolder holder = new AbutmentDesignSerializationStringHolder();
                holder.Design = this;
                xml.Serialize(sw, holder);
                string result = sw.ToString().Replace("\n\r", "").Replace("\n", "").Replace("\r", "");
                sw.Dispose();
                return result;
            }
            catch (System.Exception ex)
            {
                ErrorReporting.HandleException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Any exception, including one from a null or malformed string, is swallowed and gives
        /// null. After reading, a design whose Initialize returns false is rejected with a
        /// translated message and null.
        /// </summary>
        public static AbutmentDesign LoadFromExportString(string str)
        {
            try
            {
                XmlSerializer xml = ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
                StringReader sr = new StringReader(str);
                AbutmentDesignSerializationStringHolder holder = xml.Deserialize(sr) as AbutmentDesignSerializationStringHolder;
                sr.Dispose();
                if (holder.Design != null && !holder.Design.Initialize()) {
                    SolverenMessageBox.Show(ConfigBase.Translation["AbutmentDesignNotAvailableInThisConfiguration"]);
                    return null;
                }
                return holder.Design;
            }
            catch (Exception)
            {
                // ignore
            }
            return null;
        }
	    #endregion

        /// <summary>
        /// Leaves every field at its initializer: empty lists, DisplayIndex int.MaxValue and
        /// version 2.
        /// </summary>
        protected AbutmentDesign()
        {
        }


        public List<AbutmentDesignParameter> Parameters
        {
            get
            {
                return this._Parameters;
            }
            set
            {
                this._Parameters = value;
            }
        }

        public List<ToothTypeEntry> ToothTypes
        {
            get
            {
                return this._ToothTypes;
            }
            set
            {
                this._ToothTypes = value;
            }
        }

        /// <summary>
        /// Reads 0 as 2 and stores that 2, so a design read with version 0, or set to 0, reports 2.
        /// </summary>
        public int VersionNumber
        {
            get
            {
                if (this._VersionNumber == 0)
                {
                    this._VersionNumber = 2;
                }
                return this._VersionNumber;
            }
            set
            {
                this._VersionNumber = value;
            }
        }

        /// <summary>
        /// An unknown name is ignored; the new value is clamped to the parameter's range.
        /// </summary>
        public void SetParameterValue(string name, double value)
        {
            AbutmentDesignParameter par = this.GetParameter(name);
            if (par != null)
            {
                par.Value = value;
            }
        }

        /// <summary>
        /// Returns null for an unknown name; otherwise returns the parameter's clamped value.
        /// </summary>
        public double? GetParameterValue(string name)
        {
            AbutmentDesignParameter par = this.GetParameter(name);
            if (par == null)
            {
                return null;
            }
            return par.Value;
        }

        /// <summary>
        /// Returns the first parameter whose name matches exactly, case-sensitive. Returns null
        /// when the list or the name is null, so the name-based helpers below treat an unknown name
        /// as absent instead of failing.
        /// </summary>
        public AbutmentDesignParameter GetParameter(string name)
        {
            if (this._Parameters == null || name == null)
            {
                return null;
            }

            foreach (AbutmentDesignParameter par in this._Parameters)
            {
                if (name == par.Name)
                {
                    return par;
                }
            }
            return null;
        }

        /// <summary>
        /// Null separates an unknown name from a known parameter that is not configurable, which
        /// gives false.
        /// </summary>
        public virtual bool? IsParameterConfigurable(string name)
        {
            AbutmentDesignParameter par = this.GetParameter(name);
            if (par == null)
            {
                return null;
            }
            return par.Configurable;
        }

        public virtual bool HasParameter(string name)
        {
            return this.GetParameter(name) != null;
        }

        /// <summary>
        /// Names must be unique within Parameters. A second parameter with the same name throws and
        /// leaves the list unchanged.
        /// </summary>
        public void AddParameter(AbutmentDesignParameter p)
        {
            if (this.GetParameter(p.Name) != null )
            {
                throw new Exception("Duplicate AbutmentParameterName:" + p.Name);
            }

            this._Parameters.Add(p);
        }

        /// <summary>
        /// Variant for derived classes that does not throw: it keeps any existing parameter with
        /// that name and reports whether p was added.
        /// </summary>
        protected bool AddParameterIfNotExists( AbutmentDesignParameter p)
        {
            if (this.GetParameter(p.Name) != null)
            {
                return false;
            }

            this._Parameters.Add(p);
            return true;
        }


        /// <summary>
        /// Both lists start empty, so AddParameter works on a new design right away. The Parameters
        /// and ToothTypes setters may replace them, null included.
        /// </summary>
        private List<ToothTypeEntry> _ToothTypes = new List<ToothTypeEntry>();

        private List<AbutmentDesignParameter> _Parameters = new List<AbutmentDesignParameter>();
    }
}
