using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvreNor
{
    [Serializable]
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class PreformConfig
    {
        private List<PreformScale> _PreformScales = new List<PreformScale>();

        /// <summary>
        /// Each scale is written as its own repeated "Preform" element, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Preform")]
        public List<PreformScale> PreformScales
        {
            get
            {
                return _PreformScales;
            }
            set
            {
                _PreformScales = value;
            }
        }

        [XmlIgnore]
        public List<double> ScaleFactors
        {
            get
            {
                // Built fresh on every read, so editing the returned list leaves PreformScales
                // unchanged.
                List<double> lst = new List<double>();
                foreach (var p in PreformScales)
                {
                    lst.Add(p.Factor);
                }
                return lst;
            }
        }

        /* Return the index of the closest Preform Factor.
         * If no preform scales are available, returns -1.
         */
        public int FindPreformScaleIndexNearest(double scaleFactor)
        {
            // if no preform scales are available, then return col -1, indicating an error
            if (_PreformScales == null || _PreformScales.Count == 0)
            {
                // return col -1, indicating no valid scale available
                return -1;
            }

            // if scaleFactor is carbage, then return col -1, indicating an error.
            if (double.IsNaN(scaleFactor))
            {
                // return col -1, indicating an error about scale factors
                return -1;
            }

            // Strict less-than keeps the lowest index on ties. Example: factors 0.9, 1.0, 1.2 and
            // request 1.08 give distances 0.18, 0.08, 0.12, so index 1.
            int idx = 0;
            double dist = Double.MaxValue;
            for (int i = 0; i < _PreformScales.Count; i++)
            {
                double newDist = Math.Abs(_PreformScales[i].Factor - scaleFactor);
                if (newDist < dist)
                {
                    dist = newDist;
                    idx = i;
                }
            }
            return idx;
        }

        /* Return the Preform Scale closest to the specified scale factor.
        *  If there are no preform scales, then return null.
        */
        public PreformScale FindPreformScaleNearest(double scaleFactor)
        {
            // A NaN request yields -1 here and is clamped below to the first scale; only an empty
            // or null list returns null.
            int col = FindPreformScaleIndexNearest(scaleFactor);

            // if no preform scales are available, there is no valid scale to return.
            if (_PreformScales == null || _PreformScales.Count == 0)
            {
                // return null, indicating the lack of any valid scale.
                return null;
            }

            // sanity
            if (col < 0)
            {
                col = 0;
            }
            else if (col >= _PreformScales.Count)
            {
                col = _PreformScales.Count - 1;
            }
            return _PreformScales[col];
        }

        [XmlIgnore]
        public static PreformConfig Default
        {
            // Returns a new instance on every read, so callers may change it without affecting
            // others.
            get
            {
                // create default scale
                PreformConfig def = new PreformConfig() { PreformScales = { new PreformScale(1.0) } };
                return def;
            }
        }
    }
}
