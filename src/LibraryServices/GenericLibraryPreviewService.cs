/*
 * Loads one library entry of type T into a preview tooth, limited to the type's preview tooth part
 * type when one is defined, and reports success or the caught exception as an OpResult.
 */
using System;
using DentalConfig;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices;

public class GenericLibraryPreviewService<T> : SingleLibraryPreviewServiceBase<T> where T : LibraryDataForDentalScene<T>
{
    protected override ToothPartType? PreviewToothPartType => LibraryDataForDentalScene<T>.PreviewToothPartType;

    public GenericLibraryPreviewService(T libraryEntry) : base(libraryEntry) { }

    protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
    {
        try
        {
            // A null entry loads nothing, yet still reports success.
            if (PreviewToothPartType is { } previewToothPartType)
                _libraryEntry?.LoadToTooth(tooth, new ToothPartTypeCollection { previewToothPartType }, scene);
            else
                _libraryEntry?.LoadToTooth(tooth, null, scene);
        }
        catch (Exception e)
        {
            return OpResult.FromError(e);
        }
        return OpResult.FromSuccess();
    }
}
