/*
 * Describes one language version of a library part: manufacturer, manufacturer ID, part number and
 * name, comment, URL, illustration file, availability, and a language tag read and written as the
 * xml:lang attribute. Each data property has a read-only companion with the suffix Specified that
 * reports whether it holds a value. XmlSerializer uses these companions to decide what to write,
 * and the copy, override, HasInfo and mandatory-property code finds them by reflection through
 * that naming. LanguageString and Language keep a raw tag and a CultureInfo in step, and
 * serialization callbacks restore the pair. Copying, overriding and Equals walk the public
 * properties by reflection, so a new property is picked up by them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using welnodor;

namespace EvreNor.LibraryPartInfoNS;

[Serializable]
[GenerateXmlSerializerInclude]
public class PartInfo : ICloneable, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Built once in the static constructor as a lazy LINQ query over the reflected property array,
    /// so it is filtered again on each enumeration. It holds every public instance property that
    /// has a "&lt;Name&gt;Specified" companion, except LanguageString, so that a language tag alone
    /// does not count in HasInfo.
    /// </summary>
    public static readonly IEnumerable<PropertyInfo> SpecifiedPropertiesExceptLanguageString;
    static PartInfo()
    {
        var partInfoType = typeof(PartInfo);
        var properties = partInfoType.GetProperties(BindingFlags.Public|BindingFlags.Instance);
        var languageStringPropertyName = TypeUtils.GetPropertyName(() => new PartInfo().LanguageString);
        SpecifiedPropertiesExceptLanguageString = properties.Where(prop =>
            prop.Name != languageStringPropertyName &&
            partInfoType.GetProperty(prop.Name+"Specified")!=null);
    }

    public object Clone()
    {
        return new PartInfo(this);
    }

    /// <summary>
    /// Allow-list for the assertion in Equals: reference types outside it trip the assertion
    /// because their Equals may not compare values. A new list is built on each access.
    /// </summary>
    private IEnumerable<Type> TypesThatAreOkToCompareWithEquals
    {
        get
        {
            return new List<Type> {typeof (string)};
        }
    }

    /// <summary>
    /// Allow-list for the deep-copy assertion in the copy constructor and OverrideWith; string
    /// passes because it is immutable, so sharing the reference is as good as copying it.
    /// </summary>
    private IEnumerable<Type> TypesThatAreOkToCopy
    {
        get
        {
            return new List<Type> { typeof(string)  };
        }
    }

    public PartInfo()
    {
    }

    /// <summary>
    /// A null source leaves every property at its default.
    /// </summary>
    public PartInfo(PartInfo copyFromThis)
    {
        if (copyFromThis == null)
        {
            return;
        }

        foreach (var prop in this.GetType().GetProperties())
        {
            // The Specified companions and HasInfo are read-only, so setting them would throw.
            // Language is skipped because copying LanguageString runs its setter, which builds the
            // CultureInfo again.
            if (!prop.Name.EndsWith("Specified") && prop.Name != "Language" && prop.Name != "HasInfo")
            {
                // The deep-copy assertion is checked only when Viewer.CustomerID is 0; otherwise
                // the value is copied without it.
                if (Viewer.CustomerID == 0)
                {
                    Trace.Assert(prop.PropertyType.IsPrimitive || prop.PropertyType.IsValueType || TypesThatAreOkToCopy.Contains(prop.PropertyType), prop.Name + " " + prop.PropertyType + "type may not yield a deep copy. Please make sure a deep copy is made and then add it to TypesThatAreOkToCopy");
                }
                prop.SetValue(this, prop.GetValue(copyFromThis));
            }
        }
    }
    
    /// <summary>
    /// Copies only the source properties whose Specified companion is true, so empty strings or a
    /// null availability in the source never erase values here. Properties without a companion,
    /// such as HasInfo, are skipped because GetProperty returns null.
    /// </summary>
    public void OverrideWith(PartInfo useValuesFromThisIfSpecified)
    {
        if (useValuesFromThisIfSpecified == null)
        {
            return;
        }
        var t = this.GetType();
        foreach (var prop in t.GetProperties())
        {
            if (!prop.Name.EndsWith("Specified") && prop.Name != "Language")
            {
                var specifiedProp = t.GetProperty(prop.Name + "Specified");
                if (specifiedProp != null && (bool)specifiedProp.GetValue(useValuesFromThisIfSpecified))
                {
                    if (Viewer.CustomerID == 0)
                    {
                        Trace.Assert(prop.PropertyType.IsPrimitive || prop.PropertyType.IsValueType || TypesThatAreOkToCopy.Contains(prop.PropertyType), prop.Name + " " + prop.PropertyType + "type may not yield a deep copy. Please make sure a deep copy is made and then add it to TypesThatAreOkToCopy");
                    }
                    // Example: this has PartName "Screw" and Manufacturer "M1", and the source has
                    // LanguageString "de" and PartName "Schraube"; the result is PartName
                    // "Schraube", Manufacturer "M1", LanguageString "de".
                    prop.SetValue(this, prop.GetValue(useValuesFromThisIfSpecified));
                }
            }
        }
    }

    private string _LanguageString;
    [XmlIgnore]
    public bool LanguageStringSpecified
    {
        // Reads the property rather than the field, so a tag derived from Language also counts;
        // null and empty are treated alike.
        get { return !string.IsNullOrEmpty(LanguageString); }
    }
    [XmlAttribute("xml:lang")]
    public string LanguageString 
    { 
        // Prefers the stored raw tag and falls back to the culture's name, so a value set only
        // through Language still reads back.
        get 
        {
            if (!string.IsNullOrWhiteSpace(_LanguageString))
            {
                return _LanguageString;
            }
            if (Language == null)
            {
                return null;
            }
            return Language.ToString();
        } 
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                Language = null;
                _LanguageString = null;
                return;
            }
            try
            {
                // The raw value is stored first, but the Language setter then overwrites it with
                // the culture's name, because a new CultureInfo is always a new reference; for
                // example "EN-us" ends up stored as "en-US".
                _LanguageString = value;
                Language = new CultureInfo(value);
            }
            catch (Exception e)
            {
                // The message is built while _LanguageString still holds the rejected value, so
                // the report shows it. The recursive assignment of null then takes the empty
                // branch and clears both fields.
                ErrorReporting.HandleException(new Exception($"LibraryPartInfoFixingCultureInfoToNullBecauseOfInvalidLangugeString(PartName={PartName}, {nameof(LanguageString)}={LanguageString})", e));
                LanguageString = null;
            }
        }
    }

    /// <summary>
    /// Only the tag string is persisted; the culture is rebuilt from it after loading.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    private CultureInfo _Language;
    [XmlIgnore]
    public CultureInfo Language
    {
        get
        {
            return _Language;
        }
        set
        {
            // Assigning the same instance does nothing. A new value rewrites the raw tag to the
            // culture's name, or to null, so both stay consistent, and the notification also
            // raises LanguageString.
            if (!ReferenceEquals(_Language, value))
            {
                _LanguageString = value?.ToString();
                _Language = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Runs before the fields are written and fills a missing raw tag from the culture, because
    /// only the tag is persisted.
    /// </summary>
    [OnSerializing]
    protected void OnLibraryPartInfoSerialized(StreamingContext context)
    {
        // Note:
        // This should not be necessary but sometimes the LanguageString and the Language object are out of sync
        // Here we recify it.
        if (_Language != null && string.IsNullOrWhiteSpace(_LanguageString))
        {
            _LanguageString = _Language.ToString();
        }
    }

    [OnDeserialized]
    protected void OnLibraryPartInfoDeserialized(StreamingContext context)
    {
        // After deserialization only _LanguageString holds data. Passing it through the setter
        // rebuilds Language, or clears both and reports an error if the tag is not a valid
        // culture.
        if (!string.IsNullOrWhiteSpace(_LanguageString))
        {
            LanguageString = _LanguageString;
        }
    }

    [XmlIgnore]
    public bool ManufacturerSpecified
    {
        get { return !string.IsNullOrEmpty(Manufacturer); }
    }
    private string _Manufacturer;
    public string Manufacturer
    {
        get
        {
            return _Manufacturer;
        }
        set
        {
            if (_Manufacturer != value)
            {
                _Manufacturer = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool ManufacturerIDSpecified
    {
        get { return !string.IsNullOrEmpty(ManufacturerID); }
    }
    private string _ManufacturerID;
    public string ManufacturerID
    {
        get
        {
            return _ManufacturerID;
        }
        set
        {
            if (_ManufacturerID != value)
            {
                _ManufacturerID = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool PartNumberSpecified
    {
        get { return !string.IsNullOrEmpty(PartNumber); }
    }
    private string _PartNumber;
    public string PartNumber
    {
        get
        {
            return _PartNumber;
        }
        set
        {
            if (_PartNumber != value)
            {
                _PartNumber = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool PartNameSpecified
    {
        get { return !string.IsNullOrEmpty(PartName); }
    }
    private string _PartName;
    public string PartName
    {
        get
        {
            return _PartName;
        }
        set
        {
            if (_PartName != value)
            {
                _PartName = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool PartCommentSpecified
    {
        get { return !string.IsNullOrEmpty(PartComment); }
    }
    private string _PartComment;
    public string PartComment
    {
        get
        {
            return _PartComment;
        }
        set
        {
            if (_PartComment != value)
            {
                _PartComment = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool UrlSpecified
    {
        get { return !string.IsNullOrEmpty(Url); }
    }
    private string _Url;
    public string Url
    {
        get
        {
            return _Url;
        }
        set
        {
            if (_Url != value)
            {
                _Url = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool PartIllustrationFileSpecified
    {
        get { return !string.IsNullOrEmpty(PartIllustrationFile); }
    }
    private string _PartIllustrationFile;
    public string PartIllustrationFile
    {
        get
        {
            return _PartIllustrationFile;
        }
        set
        {
            if (_PartIllustrationFile != value)
            {
                _PartIllustrationFile = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool UnavailableSpecified
    {
        // An explicit false counts as specified, so in OverrideWith a translation's false replaces
        // a default's true.
        get { return Unavailable!=null; }
    }
    private bool? _Unavailable;
    public bool? Unavailable
    {
        get
        {
            return _Unavailable;
        }
        set
        {
            if (_Unavailable != value)
            {
                _Unavailable = value;
                RaisePropertyChanged();
            }
        }
    }

    [XmlIgnore]
    public bool HasInfo
    {
        get
        {
            // True when any property other than the language tag is specified, so an entry
            // carrying only xml:lang has no information; each call reflects over the properties
            // again.
            return SpecifiedPropertiesExceptLanguageString.Any(prop =>
            {
                var specProp = this.GetType().GetProperty(prop.Name + "Specified");
                return ( specProp != null && (bool)specProp.GetValue(this));
            });
        }
    }

    [field: NonSerialized]
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
    {
        if (object.Equals(field, value)) return false;
        field = value;
        this.RaisePropertyChanged(propertyName);
        return true;
    }
    protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
    {
        this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, e);
        }
        // A Language change also announces LanguageString, which is derived from it; that second
        // event carries another name, so it does not recurse further.
        if (e.PropertyName == "Language")
        {
            RaisePropertyChanged("LanguageString");
        }
    }

    public override bool Equals(object obj)
    {
        // If parameter is null, return false.
        if (obj == null || !(obj is PartInfo))
        {
            return false;
        }

        // If parameter is same as this, return true.
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        var other = obj as PartInfo;
        // Compares every public property except the Specified companions and Language, which
        // includes LanguageString and the computed HasInfo. Two nulls are equal and one null is
        // not, so an empty string and null differ even though both are unspecified.
        foreach (var prop in this.GetType().GetProperties())
        {
            if (!prop.Name.EndsWith("Specified") && prop.Name != "Language")
            {
                if (Viewer.CustomerID == 0)
                {
                    Trace.Assert(prop.PropertyType.IsPrimitive || prop.PropertyType.IsValueType || TypesThatAreOkToCompareWithEquals.Contains(prop.PropertyType), prop.Name + " " + prop.PropertyType + "type may not implement Equals as desired.");
                }
                var thisValue = prop.GetValue(this);
                var otherValue = prop.GetValue(other);
                if (thisValue != null || otherValue != null)
                {
                    if (thisValue == null || otherValue == null)
                    {
                        return false;
                    }
                    if (!thisValue.Equals(otherValue))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public override int GetHashCode()
    {
        // Uses only Manufacturer and PartNumber, which Equals also compares, so equal entries hash
        // alike; with both null the hash stays 27.
        int hash = 27;
        if (Manufacturer != null)
        {
            hash = (13 * hash) + Manufacturer.GetHashCode();
        }
        if (PartNumber != null)
        {
            hash = (13 * hash) + PartNumber.GetHashCode();
        }            
        return hash;
    }

    public bool HasMandatoryProperty(MandatoryPartInfoPropertyAttribute prop)
    {
        var t = GetType();
        // The property is looked up by the name of the attribute's MandatoryProperty value; an
        // unknown name yields false. The Specified companion decides first, then a non-empty test
        // for strings without one, then a null test.
        PropertyInfo pi = t.GetProperty(prop.MandatoryProperty.ToString());  
        if (pi == null)
        {
            return false;
        }

        var value = pi.GetValue(this);
                    
        var specifiedProp = t.GetProperty(pi.Name + "Specified");
        bool isSpecified;
        if (specifiedProp != null)
        {
            isSpecified = (bool)specifiedProp.GetValue(this);
        }
        else if (pi.PropertyType == typeof(string))
        {
            isSpecified = !string.IsNullOrEmpty(value as string);
        }
        else
        {
            isSpecified = value != null; // Default check: property is set, has a value, that is not unspecified value
        }

        // Example: PartName "   " is non-empty and so specified, but with
        // RequireNonWhitespaceIfString set this test turns the result to false.
        if (isSpecified && pi.PropertyType == typeof(string) && prop.RequireNonWhitespaceIfString)
        {
            isSpecified = !string.IsNullOrWhiteSpace(value as string);
        }
        return isSpecified;
    }
}
