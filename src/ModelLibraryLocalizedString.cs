using System.Xml.Serialization;
using System;

namespace EvreNor
{
    /// <summary>
    /// A localized string to be used in the InitialTeethSelectionDialog.
    /// </summary>
    [Serializable]
    public class ModelLibraryLocalizedString
    {
        /// <summary>
        /// Creates a defined string from legacy format.
        /// </summary>
        public static ModelLibraryLocalizedString[] FromLegacy(string name)
        {
            // Wraps a plain name as one entry with no language, which GetLocalization treats as
            // matching every language.
            return new []{new ModelLibraryLocalizedString(){Name=name }};
        }

        /// <summary>
        /// Name that should be displayed to the user.
        /// </summary>
        [XmlText]
        public string Name;

        /// <summary>
        /// The language identifier (e.g. en-US, es) of the string.
        /// </summary>
        [XmlAttribute(AttributeName = "Lang")]
        [System.ComponentModel.DefaultValue(null)]
        public string Language;
    }
}
