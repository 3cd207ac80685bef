/*
 * Loads per-tooth cusp thresholds for occlusion adjustment from an XML list into a dictionary
 * keyed by tooth number. For a given tooth it returns either the loaded entry or a default one. A
 * separate static helper prunes denture-scan parts from a list of parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welnodor;
using System.Xml.Serialization;
using DentalConfig;

namespace EvreNor
{
    [Serializable()]
    public class AdjustingOcclusionsParamProvider
    {
        private Dictionary<Int32, AdjustingOcclusionsParam> m_parameters = new Dictionary<Int32, AdjustingOcclusionsParam>();

        /// <summary>
        /// A file that can't be opened makes this return silently and leaves earlier parameters in
        /// place. A file that opens but doesn't deserialize throws with the file name. Entries are
        /// copied field by field and merged in, so a later entry with the same tooth number
        /// replaces an earlier one, also across repeated Load calls.
        /// </summary>
        public void Load (string xmlFile)
        {
            XmlSerializer xmls = ConfigBase.GetXmlSerializer(
                typeof(AdjustingOcclusionsParamList));
            AdjustingOcclusionsParamList list;

            System.IO.FileStream s;
            try
            {
                s = new System.IO.FileStream(xmlFile, System.IO.FileMode.Open,
                                             System.IO.FileAccess.Read,
                                             System.IO.FileShare.ReadWrite);
            }
            catch
            {
                return;
            }
            try
            {
                list = (AdjustingOcclusionsParamList)xmls.Deserialize(s);
            }
            catch
            {
                throw new Exception("Config file " + xmlFile + " has invalid format.");
            }
            finally
            {
                s.Dispose();
            }
            foreach (AdjustingOcclusionsParam param in list)
            {
                AdjustingOcclusionsParam p = new AdjustingOcclusionsParam();
                p.toothnumber = param.toothnumber;
                p.threshold_cusp1 = param.threshold_cusp1;
                p.threshold_cusp2 = param.threshold_cusp2;
                p.threshold_cusp3 = param.threshold_cusp3;
                p.threshold_cusp4 = param.threshold_cusp4;
                p.threshold_cusp5 = param.threshold_cusp5;
                p.cusp_requires_occlusion = param.cusp_requires_occlusion;
                m_parameters[p.toothnumber] = p;
            }
        }

        /// <summary>
        /// A tooth with no entry gets a new default carrying its number, zero thresholds and
        /// cusp_requires_occlusion of -1, and that default is not added to the dictionary. A loaded
        /// entry is returned as the object held in the dictionary, so changes to it are seen by
        /// later callers.
        /// </summary>
        public AdjustingOcclusionsParam getOcclusionParam(Tooth tooth)
        {
            if (m_parameters.ContainsKey(tooth.ToothNumber))
            {
                return m_parameters[tooth.ToothNumber];
            }
            return new AdjustingOcclusionsParam(tooth.ToothNumber);
        }


        /// <summary>
        /// Removes each DentureScan part that has any tooth also carrying an UnsegmentedJaw or
        /// ProstheticTooth entry, and returns how many parts were removed. A null or empty list
        /// gives 0. The loop runs over a ToList copy, so removing from parts doesn't disturb the
        /// enumeration.
        /// </summary>
        public static int RemoveAntagonistPartTypesFromListWhenTheyAreObsoleteForThisWorkflow(List<ToothPart> parts)
        {
            if (parts == null || parts.Count == 0) { return 0; }
            int count = 0;

            foreach (ToothPart part in parts.ToList())
            {
                if (part.PartType == ToothPartType.DentureScan)
                {
                    if (part.Teeth.Any(t => t[ToothPartType.UnsegmentedJaw] != null || t[ToothPartType.ProstheticTooth]!= null))
                    {
                        count++;
                        parts.Remove(part);
                    }
                }
            }
            return count;
        }
    }

    [Serializable()]
    public class AdjustingOcclusionsParam
    {
        public Int32 toothnumber;
        public Double threshold_cusp1;
        public Double threshold_cusp2;
        public Double threshold_cusp3;
        public Double threshold_cusp4;
        public Double threshold_cusp5;
        /// <summary>
        /// Both constructors set this to -1, while the thresholds start at 0.
        /// </summary>
        public Int32 cusp_requires_occlusion;

        public AdjustingOcclusionsParam()
        {
            toothnumber = 0;
            threshold_cusp1 = 0;
            threshold_cusp2 = 0;
            threshold_cusp3 = 0;
            threshold_cusp4 = 0;
            threshold_cusp5 = 0;
            cusp_requires_occlusion = -1;
        }
        public AdjustingOcclusionsParam(Int32 toothNumber)
        {
            toothnumber = toothNumber;
            threshold_cusp1 = 0;
            threshold_cusp2 = 0;
            threshold_cusp3 = 0;
            threshold_cusp4 = 0;
            threshold_cusp5 = 0;
            cusp_requires_occlusion = -1;
        }
    }

    /// <summary>
    /// Root type of the XML file read by Load.
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class AdjustingOcclusionsParamList : List<AdjustingOcclusionsParam> { }
}
