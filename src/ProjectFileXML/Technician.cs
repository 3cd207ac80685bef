/*
 * Serializable technician record with an optional numeric identifier, a name and a first name.
 */
using System;

namespace ProjectFileXML
{
    [Serializable]
    public class Technician
    {
        public int? TechnicianId { get; set; }
        public string TechnicianName { get; set; }
        public string TechnicianFirstName { get; set; }
    }
}
