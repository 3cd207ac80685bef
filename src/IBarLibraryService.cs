/*
 * Single-method contract that returns an attachment library entry for an attachment file name.
 */
namespace EvreNor
{
    public interface IBarLibraryService
    {
        BarProfileFileXML.AttachmentLibraryEntry GetAttachmentInfos(
            string attachmentFileName, bool displayUnsignedWarnings);
    }
}
