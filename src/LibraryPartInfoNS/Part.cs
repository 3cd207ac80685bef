/*
 * Holds one library part as a list of PartInfo entries: an untranslated default and any
 * language-specific ones. It builds a merged, translated PartInfo on request.
 * GetTranslatedPartInfo turns a language setting key, culture name or English language name into a
 * culture name. It then picks the default entry and the matching translated entry, copies the
 * default and lays the translation's specified values over it through OverrideWith. Cloning and
 * the copy constructor clone each entry, and Equals compares the entries in order.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using DentalConfig;
using welnodor;

namespace EvreNor.LibraryPartInfoNS;
[Serializable]
[GenerateXmlSerializerInclude]
public class Part : INotifyPropertyChanged, ICloneable
{
    /// <summary>
    /// Stays null for a part built with the parameterless constructor. UsesMesh, Equals and
    /// GetHashCode check for null, but GetTranslatedPartInfo enumerates it directly and so needs it
    /// set.
    /// </summary>
    private ObservableCollection<PartInfo> _PartInfos;
    [XmlElement(ElementName = "PartInfo")]
    public ObservableCollection<PartInfo> PartInfos
    {
        get
        {
            return _PartInfos;
        }
        set
        {
            // Notification fires only when a different collection instance is assigned; adding or
            // removing entries in the collection raises nothing from Part.
            if (!ReferenceEquals(_PartInfos, value))
            {
                _PartInfos = value;
                RaisePropertyChanged();
            }
        }
    }
    /// <summary>
    /// Each access builds a new merged PartInfo, so edits to the returned object never reach
    /// PartInfos.
    /// </summary>
    public PartInfo this[string language]
    {
        get
        {
            return GetTranslatedPartInfo(language);
        }
    }

    public PartInfo GetTranslatedPartInfo()
    {
        return GetTranslatedPartInfo(Config.ApplicationSettings.LanguageId);
    }

    public PartInfo GetTranslatedPartInfo(string language)
    {
        if (!string.IsNullOrEmpty(language))
        {
            // A key from the language-setting table wins over every other reading of the input.
            if (I18nProvider.CultureNameForLanguageSetting.ContainsKey(language))
            {
                language = I18nProvider.CultureNameForLanguageSetting[language];
            }
            else
            {
                // This section exist to account for user-errors
                // it is supposed to map from a human readable languague to an English culture name
                // such that "English" is converted to "en"
                var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(cult => {
                    return cult.EnglishName.ToLowerInvariant() == language.ToLowerInvariant();
                });
                if (culture != null)
                {
                    language = culture.Name;
                }
                else
                {
                    // Searching specific cultures as well lets a regional English name such as
                    // "English (United States)" resolve to "en-US".
                    culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(cult =>
                    {
                        return cult.EnglishName.ToLowerInvariant() == language.ToLowerInvariant();
                    });
                    if (culture != null)
                    {
                        language = culture.Name;
                    }
                }
            }

            // Tag matching is exact and case-sensitive. Example: for "en" with only an entry
            // tagged "en-US", there is no exact match, but the parent of en-US is "en", so
            // language becomes "en-US" and that entry is used.
            if (!PartInfos.Any(info => info.LanguageString == language))
            {
                // Try to find matching language based on non-specified-region (en-US->en)
                var tmpFindMatchingInfo = PartInfos.FirstOrDefault(info => info.Language?.Parent!=null && info.Language.Parent.Name == language);
                if (tmpFindMatchingInfo != null)
                {
                    language = tmpFindMatchingInfo.LanguageString;
                }
            }
        }

        // Default (Mandatory in XML specification)
        var defaultInfo = PartInfos.FirstOrDefault(info => !info.LanguageStringSpecified);

        // Try to find language specific, if any
        var translatedInfo = PartInfos.FirstOrDefault(info => !ReferenceEquals(info, defaultInfo) && info.LanguageString == language);
        
        // With no default entry, the copy constructor gets null and starts from an empty PartInfo.
        // With no translated match, OverrideWith returns at once and the result is a plain copy of
        // the default.
        var outputPartInfo = new PartInfo(defaultInfo);
        // LanguageString has a Specified companion, so a matched translation also gives the result
        // its language tag.
        outputPartInfo.OverrideWith(translatedInfo);
        
        return outputPartInfo;
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Returns false and raises nothing when object.Equals reports the values equal.
        if (object.Equals(field, value)) return false;
        field = value;
        this.RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, e);
        }
    }

    public Part()
    {}
    /// <summary>
    /// Deep-copies by cloning each entry; a null list on the source leaves this copy's list null as
    /// well.
    /// </summary>
    public Part(Part copyFromThis)
    {
        if (copyFromThis.PartInfos != null)
        {
            PartInfos = new ObservableCollection<PartInfo>();
            foreach (var info in copyFromThis.PartInfos)
            {
                PartInfos.Add(info.Clone() as PartInfo);
            }
        }
    }

    public object Clone()
    {
        return new Part(this);
    }

    // True when a part info of this part names the file (name only, case-insensitive) as its part illustration.
    public bool UsesMesh(string fileName)
    {
        if (string.IsNullOrEmpty(fileName) || PartInfos == null)
            return false;
        // Directories are dropped on both sides, so a stored "meshes/Crown.STL" matches
        // "crown.stl"; null entries are skipped.
        return PartInfos.Any(info => info != null && info.PartIllustrationFileSpecified
            && string.Equals(System.IO.Path.GetFileName(info.PartIllustrationFile), System.IO.Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase));
    }

    public override bool Equals(object obj)
    {
        // If parameter is null, return false.
        if (obj == null || !(obj is Part))
        {
            return false;
        }

        // Optimization for a common success case.
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        var other = obj as Part;

        // Check properties that this class declares.
        if (PartInfos == null && other.PartInfos == null)
        {
            // Two null lists are equal; a null list never equals a non-null one, even an empty
            // one.
            return true;
        }
        else if (PartInfos != null && other.PartInfos != null)
        {
            // Entries are compared position by position, so the same entries in another order make
            // the parts unequal.
            if (PartInfos.Count != other.PartInfos.Count)
            {
                return false;
            }
            for (int i = 0; i < PartInfos.Count; i++)
            {
                if (!PartInfos[i].Equals(other.PartInfos[i]))
                {
                    return false;
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        int hash = 27;
        if (PartInfos != null && PartInfos.Count>0)
        {
            // Only the first entry and the count feed the hash, and equal parts share both because
            // Equals checks every entry in order; a null or empty list hashes to 27.
            hash = (13 * hash) + PartInfos[0].GetHashCode();
            hash = (13 * hash) + PartInfos.Count;
        }
        return hash;
    }
}
