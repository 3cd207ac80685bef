/*
 * Callback recording feedback on parts the user may have adjusted, with an extra message.
 */
using System.Collections.Generic;

namespace EvreNor
{
    public delegate void RecordUserFeedbackOfPossiblyUserAdjustedCrownAction(List<ToothPart> possiblyModifiedParts, string additionalMessage);
}
