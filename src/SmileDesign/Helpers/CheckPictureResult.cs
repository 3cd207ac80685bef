/*
 * Models the picture quality check result, with properties mapped to camelCase JSON names for
 * Newtonsoft.Json, and turns each issue's code into a translated message.
 */
using DentalConfig;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public class CheckPictureResultMeta
    {
        /// <summary>
        /// Wrapper holding the checker's result under qualityChecker.
        /// </summary>
        [JsonProperty("qualityChecker")]
        public CheckPictureResult QualityChecker { get; set; }
    }

    [Serializable]
    public class CheckPictureResult
    {
        [JsonProperty("qualityDetectorStatus")]
        public string QualityDetectorStatus { get; set; }

        /// <summary>
        /// Left null by Newtonsoft.Json when the qualityIssues key is absent.
        /// </summary>
        [JsonProperty("qualityIssues")]
        public List<QualityIssue> QualityIssues { get; set; }
    }

    [Serializable]
    public class QualityIssue
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("issueCode")]
        public int IssueCode { get; set; }

        /// <summary>
        /// Looks up a translation key by IssueCode. Codes 100–106 and 201–209 each have their own
        /// key; any other code, including 0 when issueCode is missing, gets the generic key. For
        /// example, 203 gives the low-mouth-area text and 107 the generic one. Description is not
        /// used here.
        /// </summary>
        public string Translate()
        {
            switch (IssueCode)
            {
                case  100: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.SomeOtherErrorWithPhoto"];
                case  101: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.FaceNotFound"];
                case  102: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.FaceIsCropped"];
                case  103: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.LipsFailedLipsContours"];
                case  104: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.NotEnoughDifferentUpperTeethVisible"];
                case  105: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.LipsFailedWidelyOpenMouth"];
                case  106: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.LipsFailedLowMouthArea"];

                case  201: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.LowResolution"];
                case  202: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.PhotoIsBlurred"];
                case  203: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.LowMouthArea"];
                case  204: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.WidelyOpenedMouth"];
                case  205: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.UpperTeethAreBarelyVisible"];
                case  206: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.TeethOverexposed"];
                case  207: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.TeethUnderexposed"];
                case  208: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.UpperTeethLessVisibleThanLower"];

                case  209: return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.CriticalNotEnoughDifferentUpperTeethVisible"];

                default:  return ConfigBase.Translation["SmileDesign.CheckPicture.Issue.SomeErrorWithPhoto"];
            }
        }
    }
}
