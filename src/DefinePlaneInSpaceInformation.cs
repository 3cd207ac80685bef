using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    /// <summary>
    /// Information about how to define a 3D plane in space above a specific tooth
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class DefinePlaneInSpaceInformation
    {
        private List<Vec3> _Points;
        private List<double> _PointOffsets;

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; it leaves both lists null.
        /// </summary>
        public DefinePlaneInSpaceInformation()
        {
        }

        /// <summary>
        /// Every point starts as Vec3.NaN, meaning not yet defined, with a zero offset; for
        /// example, nPoints 3 gives three NaN points and offsets 0, 0, 0.
        /// </summary>
        public DefinePlaneInSpaceInformation(int nPoints)
        {
            _Points = new List<Vec3>(nPoints);
            _PointOffsets = new List<double>(nPoints);
            for (int i = 0; i < nPoints; i++)
            {
                _Points.Add(Vec3.NaN);
                _PointOffsets.Add(0);
            }
        }

        /// <summary>
        /// Deserialize string created by ToNativeString()
        /// </summary>
        public static DefinePlaneInSpaceInformation FromNativeString(string str)
        {
            // Both null and empty input give null, the same result as a string that fails to
            // deserialize.
            if (str == null || str == "")
                return null;
            try
            {
                XmlSerializer ser = ConfigBase.GetXmlSerializer(typeof(DefinePlaneInSpaceInformation));
                StringReader sr = new StringReader(str);
                DefinePlaneInSpaceInformation ret = ser.Deserialize(sr) as DefinePlaneInSpaceInformation;
                sr.Dispose();
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Serialize data to native string
        /// </summary>
        public string ToNativeString()
        {
            // Without points there is nothing to store, and null is returned to match what
            // FromNativeString gives for empty input.
            if (Points == null || Points.Count == 0)
                return null;
            try
            {
                XmlSerializer ser = ConfigBase.GetXmlSerializer(typeof(DefinePlaneInSpaceInformation));
                StringWriter sw = new StringWriter();
                ser.Serialize(sw, this);
                // Line breaks are stripped so the XML fits on one line; "\n\r" is removed first,
                // then any remaining single "\n" or "\r".
                string ret = sw.ToString()
                    .Replace("\n\r", "")
                    .Replace("\n", "")
                    .Replace("\r", "");
                sw.Dispose();
                return ret;
            }
            catch (Exception e)
            {
                // Unlike deserialization, a serialization failure is reported before null is
                // returned.
                ErrorReporting.HandleException(e);
                return null;
            }
        }

        /// <summary>
        /// List of points used to define the plane
        /// </summary>
        public List<Vec3> Points
        {
            get { return _Points; }
            set { _Points = value; }
        }

        /// <summary>
        /// List of optional additional point offsets used to define the plane.
        /// The offsets are given in Z direction only (typically upwards), and can optionally be specified for each point. Use 0 for no offset.
        /// If set to null or if there are less offsets specified than points, missing points are replaced with 0.
        /// If there are more offsets than points, the remaining offsets are ignored.
        /// </summary>
        public List<double> PointOffsets
        {
            get { return _PointOffsets; }
            set { _PointOffsets = value; }
        }
    }
}
