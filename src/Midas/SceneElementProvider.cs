using System.Collections.Generic;
using DentalConfig;
using System.Linq;

namespace EvreNor.Midas
{
    public class SceneElementProvider
    {
        /// <summary>
        /// Provides tooth parts in the correct order.
        /// 
        /// Later results in the set will overwrite previous ones.
        /// </summary>
        public List<ToothPart> GetPrioritizedToothParts(IJaw jaw)
        {
            // Ortho plan models are the primary restoratives; with the setting on, anchor types
            // are appended after them.
            var allRestoratives = new ToothPartTypeCollection()
            {
                ToothPartType.LibraryModelForOrthoPlan,
                ToothPartType.PonticModelForOrthoPlan,
            };
            var allAnchors = new ToothPartTypeCollection()
            {
                ToothPartType.LibraryModel,
                ToothPartType.AnatomicPontic,
            };
            var restoratives = jaw.AllPartsOfTypes(allRestoratives);

            if (Config.ApplicationSettings.SyriBexUseLibraryModelAsRestorative)
            {
                // Allow to put anchor parts on the image for workaround cases, where
                // the anatomical contour models are not available (yet).
                var additionalLibraryModels = jaw.AllPartsOfTypes(allAnchors).Where(
                    part => restoratives.All(restorative => part.Tooth.ToothNumber != restorative.Tooth.ToothNumber)
                );

                restoratives.AddRange(additionalLibraryModels);
            }

            return restoratives;
        }
    }
}
