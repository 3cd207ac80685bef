/*
 * Provides one shared favorites object for production blanks, built on the generic
 * library-favorites base and bound to its own XML file name.
 */
using ProjectFileXML;
using DentalConfig.CustomerUserSettings;

namespace EvreNor {
    public class ProductionBlankLibraryFavorites : LibraryFavorites<ProductionBlankLibraryFavourites> {

        private static ProductionBlankLibraryFavorites _instance;

        public static ProductionBlankLibraryFavorites Instance {
            get {
                // Created on first access, then the same object is returned on every later call.
                if (_instance == null) {
                    _instance = new ProductionBlankLibraryFavorites();
                }
                return _instance;
            }
        }

        protected override string FileName {
            get {
                return "ProductionBlankFavourites.xml";
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private ProductionBlankLibraryFavorites() {
        }

    }

}
