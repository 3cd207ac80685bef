/*
 * Keeps a per-user favourites object of an XML-serializable type in sync with a file in the user
 * settings directory. Loading reads the file when no object is held yet, or when the file's
 * last-write time differs from the one recorded at the last load or save. Saving serializes the
 * object and records the new write time. A failed or empty load falls back to the previously held
 * object, or to a fresh instance. Subclasses supply the file name and may supply an XML root name.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DentalConfig;

namespace EvreNor
{

    public abstract class LibraryFavorites<TLibraryFavourites> where TLibraryFavourites: ProjectFileXML.LibraryFavourites, new()
    {
        string _userSettingStorageDir;

        public string UserSettingStorageDir
        {
            // Falls back to the application's configured user settings directory the first time it
            // is read without an explicit value.
            get { return _userSettingStorageDir ?? (_userSettingStorageDir = DentalConfig.Config.ApplicationSettings.UserSettingsStorageDir); }
            set { _userSettingStorageDir = value; }
        }

        TLibraryFavourites _XMLFavorites;

        public TLibraryFavourites XMLFavorites
        {
            get { return _XMLFavorites; }
            set { _XMLFavorites = value; }
        }

        protected abstract string FileName { get; }

        protected virtual string XMLRoot { get { return null; } }

        /// <summary>
        /// Write time of the file as of the last load or save; MinValue means none yet, so any
        /// existing file counts as changed.
        /// </summary>
        DateTime _lastWriteTimeUTC = DateTime.MinValue;

        public DateTime LastWriteTimeUTC
        {
            get { return _lastWriteTimeUTC; }
            set { _lastWriteTimeUTC = value; }
        }

        private string GetFullFilename()
        {
            return System.IO.Path.Combine(UserSettingStorageDir, FileName);
        }

        public void LoadLibraryFavorites()
        {
            // Kept so a failed reload can restore the previous object instead of losing it.
            var oldFavorites_ = XMLFavorites;

            if(XMLFavorites!=null)
            {
                try
                {
                    if (File.Exists(GetFullFilename())
                        && File.GetLastWriteTimeUtc(GetFullFilename()) != LastWriteTimeUTC)
                    {
                        // Clearing the object forces the reload below; any error while checking
                        // leaves the cached object in place.
                        XMLFavorites = default(TLibraryFavourites);
                    }
                }
                catch { }
            }


            if (XMLFavorites == null)
            {

                try
                {
                    if (File.Exists(this.GetFullFilename()))
                    {
                        var mySerializer = ConfigBase.GetXmlSerializer(typeof(TLibraryFavourites), null, XMLRoot);

                        using (FileStream myFileStream = new FileStream(
                                            GetFullFilename(),
                                                    FileMode.Open
                                                    , FileAccess.Read
                                                    , FileShare.Read))
                        {
                            LastWriteTimeUTC = File.GetLastWriteTimeUtc(GetFullFilename());

                            XMLFavorites = (TLibraryFavourites)mySerializer.Deserialize(myFileStream);
                        }
                    }

                }
                catch (Exception ex)
                {
                    DentalConfig.ErrorReporting.HandleException(new Exception("Error loading LibraryFavouriteFilename", ex), true);
                }


                if (XMLFavorites == null)
                {
                    if (oldFavorites_ != null)
                    {
                        XMLFavorites = oldFavorites_;
                    }
                    else
                    {
                        XMLFavorites = new TLibraryFavourites();
                    }
                }
            }
        }

        public void SaveLibraryFavorites()
        {
            // Nothing has been loaded or set, so there is nothing to write.
            if (XMLFavorites == null)
                return;

            try
            {

                var mySerializer = ConfigBase.GetXmlSerializer(typeof(TLibraryFavourites) ,  null, XMLRoot);

                // FileMode.Create overwrites any existing file.
                using (FileStream myFileStream = new FileStream(
                GetFullFilename(), FileMode.Create))
                {
                    mySerializer.Serialize(myFileStream, XMLFavorites);
                }


                // Recording the write time after saving stops the next load from treating this
                // save as an outside change and rereading it.
                LastWriteTimeUTC = File.GetLastWriteTimeUtc(GetFullFilename());

            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex, true);
            }

        }

    }
}
