/*
 * Wraps a ToothPartType so that lists can show a translated name. ToString returns the text stored
 * in ConfigBase.Translation under the enum value's name. The two static helpers convert between
 * plain and wrapped lists, keeping the order.
 */
using System.Collections.Generic;
using System.Windows;

namespace EvreNor {
   public class ToothPartTypeTranslated {

      public ToothPartType ToothPartType { get; set; }

      public string Translated {
         get {
            // The lookup runs on every read, so a changed translation shows up on the next access.
            return DentalConfig.ConfigBase.Translation[ToothPartType.ToString()];
         }
      }

      public ToothPartTypeTranslated(ToothPartType tpt) {
         ToothPartType=tpt;
   }

      public static List<ToothPartTypeTranslated> FromList(List<ToothPartType> lst) {
         List<ToothPartTypeTranslated> retVal = new List<ToothPartTypeTranslated>();
         foreach (var item in lst) {
            retVal.Add(new ToothPartTypeTranslated(item));
         }
         return retVal;
      }

      public static List<ToothPartType> ToList(List<ToothPartTypeTranslated> lst) {
         List<ToothPartType> retVal = new List<ToothPartType>();
         foreach (var item in lst) {
            retVal.Add(item.ToothPartType);
         }
         return retVal;
      }

      public override string ToString() {
         return Translated;
      }
    }
   }
