/*
 * Holds one display row of DICOM data: a description, the tag's value as text, an optional
 * "(gggg,eeee) " tag label and a blur flag.
 */
namespace EvreNor
{
    public class DicomInformationItem
    {
        private string tag;
        private string description;
        private string information;

        public DicomInformationItem(string description, string information)
        {
            this.Description = description;
            this.Information = information;
        }
        /// <summary>
        /// Used for full tag listings. The two-argument constructor leaves Tag null.
        /// </summary>
        public DicomInformationItem(string description, string information, string tag)
        {
            this.Description = description;
            this.Information = information;
            this.Tag = tag;
        }
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public string Information
        {
            get { return information; }
            set { information = value; }
        }
        /// <summary>
        /// No constructor sets this, so it starts as false.
        /// </summary>
        public bool IncognitoBlurActive
        {
            get; set;
        }
    }
}
