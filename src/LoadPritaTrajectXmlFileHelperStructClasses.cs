using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// Returned by LoadPritaTrajectRelatedXmlFile method, carry informations about format features etc.
    /// </summary>
    [System.Serializable]
    public struct PritaTrajectReaderVersionDescriptor
    {
        /// <summary>
        /// Version number written into new projects; raise it when the format gains features that
        /// readers must detect.
        /// </summary>
        public static readonly int CurrentSimplePritaTrajectReaderVersion = 1;

        /// <summary>
        /// called when creating a new project
        /// </summary>
        /// <returns></returns>
        public static EvreNor.PritaTrajectReaderVersionDescriptor CreateNewDescriptorForCurrentVersion()
        {
            // A default struct has both fields null, so the result counts as an unversioned
            // project until they are set below.
            var r = new PritaTrajectReaderVersionDescriptor();


            // Only new projects get a fresh history token; loaded projects get one or null
            // depending on what their version supports.
            r._JawSceneHistoryToken = EvreNor.JawSceneHistoryToken.NewToken;

            r._SimplePritaTrajectReaderVersion = CurrentSimplePritaTrajectReaderVersion;

            return r;
        }

        /// <summary>
        /// is not serialized, is initialized after loading, if loaded project version does not support history, is set to null
        /// </summary>
        private System.Nullable<JawSceneHistoryToken> _JawSceneHistoryToken;
        public System.Nullable<JawSceneHistoryToken> JawSceneHistoryToken
        {
            get { return _JawSceneHistoryToken; }
        }

        /// <summary>
        /// is serialized - for newer versions used instead of JawSceneHistoryToken.
        /// </summary>
        private System.Nullable<int> _SimplePritaTrajectReaderVersion;
        public System.Nullable<int> SimplePritaTrajectReaderVersion
        {
            get { return _SimplePritaTrajectReaderVersion; }
        }

        public override string ToString()
        {
            string rv = "";
            if (_JawSceneHistoryToken != null)
            {
                rv += ", EngineBuild=" + _JawSceneHistoryToken.Value.EngineBuild.ToString() + ", ProductName=" + _JawSceneHistoryToken.Value.ProductName;
            }
            // A missing version prints as -1, e.g. "PritaTrajectReaderVersionDescriptor(-1)".
            return "PritaTrajectReaderVersionDescriptor(" + _SimplePritaTrajectReaderVersion.GetValueOrDefault(-1).ToString() + rv + ")";
        }
    }

    /// <summary>
    /// Answers to the saved-tooth-models question; null in a field means that question has not been
    /// answered yet, as opposed to yes or no.
    /// </summary>
    public class SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResults
    {
        public System.Nullable<bool> SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResult;
        public System.Nullable<bool> SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResult_CadAndNonCad;
        public System.Nullable<bool> SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResult_IgnoreNonCad;
        public System.Nullable<bool> SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResult_AsWaxupScan;
        public System.Nullable<bool> SavedToothModelsCADFoundDoYouWantToLoadThemQuestionResult_AsSituScan;
    }
}
