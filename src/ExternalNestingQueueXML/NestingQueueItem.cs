namespace EvreNor.ExternalNestingQueueXML
{
    /// <summary>
    /// This class is used for the external nesting queue xml file
    /// </summary>
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class NestingQueueItem
    {
        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string Material = "";

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string MaterialName = "";

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string ProjectName = "";

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string ProjectFile;

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string PartName = "";

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public string Filename;

        /// <summary>
        /// Extern Nest To Queue procedure
        /// </summary>
        public double PartHeight;
    }
}
