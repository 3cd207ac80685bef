/*
 * Builds a library preview for a tooth in a scene, returning an OpResult.
 */
using DentalConfig;

namespace EvreNor.LibraryServices
{
    public interface ILibraryPreviewService
    {
        OpResult GeneratePreview(Scene scene, Tooth tooth, bool clearTooth);
    }
}
