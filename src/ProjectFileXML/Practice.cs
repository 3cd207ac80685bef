/*
 * Serializable practice record holding an identifier, a name and an email address.
 */
using System;

namespace ProjectFileXML
{
    [Serializable]
    public class Practice
    {
        public int PracticeId { get; set; }
        public string PracticeName { get; set; }
        public string PracticeEmail { get; set; }
    }
}
