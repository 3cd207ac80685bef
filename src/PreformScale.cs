/*
 * Serializable record pairing a size ID and a type ID with a scale factor, all stored as XML
 * attributes; the constructors set the factor and, optionally, the size ID.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

using DentalConfig;

namespace EvreNor
{
    /// <summary>
    /// Holds information about the Transformations of Tooth Preform Models 
    /// </summary>

    [Serializable]
    public class PreformScale
    {
        [XmlAttribute]
        public String SizeID;

        [XmlAttribute]
        public String TypeID;

        /// <summary>
        /// Starts at 1.0, which stays in place when the parameterless constructor is used or the
        /// XML omits the attribute.
        /// </summary>
        [XmlAttribute]
        public double Factor = 1.0;

        public PreformScale()
        { }

        public PreformScale(double ScaleFactor)
        {
            Factor = ScaleFactor;
        }
        public PreformScale(double ScaleFactor, String SizeID)
        {
            Factor = ScaleFactor;
            this.SizeID = SizeID;
        }

    }
}
