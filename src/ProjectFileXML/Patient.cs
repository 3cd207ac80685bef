using System;

namespace ProjectFileXML
{
    /// <summary>
    /// Patient data stored in a case file.
    /// </summary>
    [Serializable]
    public class Patient
    {
        /// <summary>
        /// Defaults to 0 when the element is missing.
        /// </summary>
        public int PatientId { get; set; } = 0;

        /// <summary>
        /// Patient name in order of importance, i.e. family name first then these field flows:
        /// <list type="bullet">
        /// <item>first name</item>
        /// <item>middle name</item>
        /// <item>suffix</item>
        /// <item>prefix</item>
        /// </list>
        /// </summary>
        /// <example>Wayne, Bruce</example>
        /// <example>Wayne, Bruce (Mr.)</example>
        /// <example>Wayne, Bruce Troy</example>
        /// <example>Wayne, Bruce Troy (Mr.)</example>
        /// <example>Wayne, Bruce Troy Jr. (Mr.)</example>
        /// <example>Wayne III, Bruce Troy Jr. (Mr.)</example>
        public string PatientName { get; set; }

        public string PatientFirstName { get; set; }
        
        /// <summary>
        /// Nullable, so an unknown date of birth stays null.
        /// </summary>
        public DateTime? PatientDateOfBirth { get; set; }
    }
}
