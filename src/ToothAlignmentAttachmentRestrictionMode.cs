/*
 * Attachment restriction setting: restricted (-1), default (0), unrestricted (1).
 */
namespace EvreNor
{
    public enum ToothAlignmentAttachmentRestrictionMode
    {
        Restriction = -1,
        Default = 0,
        NoRestriction = 1,
    }
}
