/*
 * Previews one library entry by loading it onto a tooth, restricted to the preview tooth part type
 * when the entry type defines one.
 */
using System;
using DentalConfig;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class GenericLibraryPreviewService<T> : SingleLibraryPreviewServiceBase<T>
        where T : LibraryDataForDentalScene<T>

    {
        protected override ToothPartType? PreviewToothPartType => LibraryDataForDentalScene<T>.PreviewToothPartType;

        public GenericLibraryPreviewService(T libraryEntry)
            : base(libraryEntry)
        {
        }

        /// <summary>
        /// Exceptions from loading become an error result; a null entry loads nothing yet still
        /// reports success.
        /// </summary>
        protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
        {
            try
            {
                if (PreviewToothPartType is { } type)
                {
                    _libraryEntry?.LoadToTooth(tooth, new ToothPartTypeCollection { type }, scene);
                    return OpResult.FromSuccess();
                }

                _libraryEntry?.LoadToTooth(tooth, null, scene);
            }
            catch (Exception exc)
            {
                return OpResult.FromError(exc);
            }

            return OpResult.FromSuccess();
        }
    }
}
