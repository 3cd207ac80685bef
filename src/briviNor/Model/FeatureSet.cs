/*
 * Plain feature model classes with no logic: one holds a list of strings, and the other has no
 * members.
 */
using System.Collections.Generic;

namespace EvreNor.briviNor.Model {

    #region "Dentalplan Features"

    // =============================================
    //				Dentalplan Features
    // =============================================

    public class Share3DPreviewFeature
    {
        /// <summary>
        /// Has no initializer, so the list stays null until it is assigned.
        /// </summary>
        public List<string> ApplicableForDoctors { get; set; }
    }

    // =============================================

    #endregion

    #region "Dentalplan Features"

    // =============================================
    //					Invisalign Cloud Features
    // =============================================

    public class CaseFlowManagementFeature
    {

    }

    // =============================================
    #endregion
}
