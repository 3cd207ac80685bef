/*
 * Callback that receives the parts that may have been changed, plus an extra message.
 */
using System.Collections.Generic;

namespace EvreNor
{
    public delegate void RecordUserFeedbackOfPossiblyUserAdjustedCrownAction(System.Collections.Generic.List<ToothPart> possiblyModifiedParts, string additionalMessage);
}
