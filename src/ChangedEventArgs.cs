using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable]
    public class ChangedEventArgs : EventArgs
    {
        /// <summary>
        /// A non-null IsAdded adds PartAdded or PartRemoved to the given reasons. Null leaves them
        /// as passed.
        /// </summary>
        public ChangedEventArgs(bool? IsAdded, ToothPart part, ToothChangedReason reasons, List<Tooth> eventRaisedForTheseTeeth)
        {
            WasAdded = IsAdded;
            Part = part;
            if (WasAdded != null)
            {
                if (WasAdded.Value == true)
                {
                    reasons |= ToothChangedReason.PartAdded;
                }
                else
                {
                    reasons |= ToothChangedReason.PartRemoved;
                }
            }
            Reasons = reasons;
            EventRaisedForTheseTeeth = eventRaisedForTheseTeeth;
            // With a part but no tooth list, the event covers the teeth of that part. With
            // neither, the list stays null.
            if (part != null && eventRaisedForTheseTeeth == null)
            {
                EventRaisedForTheseTeeth = part.Teeth;
            }
        }
        //If this field is set to false, the part was removed from the part collection of the tooth
        //If this field is set to true, the part was added to the part collection of the tooth
        //If this filed is set to null, something different has happened
        public Nullable<bool> WasAdded;

        public ToothPart Part;

        public ToothChangedReason Reasons;

        public List<Tooth> EventRaisedForTheseTeeth;
    }
}
