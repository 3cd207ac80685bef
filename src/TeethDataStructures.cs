/*
 * Defines shared tooth data types: serializable surgical guide design settings, an exception whose
 * message names the tooth, and change event arguments that merge an added or removed flag into the
 * change reasons.
 */
using System;
using System.Collections.Generic;

namespace EvreNor {

   [Serializable]
   public class SurgicalGuideDesignInformation {
      public ToothPart PartUsedForGuideDesign = null;
      public string ChecksumAtFirstSelectionAsBaseMesh = string.Empty;
      public bool DefineGingivaContactSurface = false;
      public bool SaveModifiedSurgicalGuideBaseMeshDuringOutputGeneration = false;
   }

   public class ToothException:Exception {
      public ToothException(Tooth t):this(t,"Unknown"){}
      /// <summary>
      /// The message starts with "Error in ToothNo. ", the tooth's display number and " : "; t must
      /// not be null, because it is read while the message is built.
      /// </summary>
      public ToothException(Tooth t,string msg) : base("Error in ToothNo. " + t.ToothNumberForDisplay + " : " + msg) {
      }
      public ToothException(Tooth t,string msg,Exception exc) : base("Error in ToothNo. " + t.ToothNumberForDisplay + " : " + msg,exc) {
      }
   }
   [Serializable]
   public class ChangedEventArgs : EventArgs {
      public bool? WasAdded;
      public ToothPart Part;
      public ToothChangedReason Reasons;
      public List<Tooth> EventRaisedForTheseTeeth;

      public ChangedEventArgs(bool? IsAdded, ToothPart part,ToothChangedReason reasons,List<Tooth> eventRaisedForTheseTeeth){
         WasAdded = IsAdded;
         Part = part;
         // A null IsAdded leaves the reasons unchanged, true ORs in PartAdded, and false ORs in
         // PartRemoved.
         if (!WasAdded.HasValue) { } else if (WasAdded.Value) {
            reasons |= ToothChangedReason.PartAdded;
         } else {
            reasons |= ToothChangedReason.PartRemoved;
         }
         Reasons = reasons;
         EventRaisedForTheseTeeth = eventRaisedForTheseTeeth;
         // A null teeth list falls back to the part's own teeth; if both are null, the list stays
         // null.
         if (part != null && eventRaisedForTheseTeeth == null) { 
            EventRaisedForTheseTeeth = part.Teeth; 
         }
      }
   } 
}
