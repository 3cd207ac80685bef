/*
 * Flattens the tree of implant library entries into a list of leaf configurations and loads more
 * entries from config.xml files in library folders. Each loaded file is deserialized and keyed by
 * its folder name. It is then added to the shared ImplantLibrary.Entries list and expanded into
 * leaf configurations through BuildEntriesRecursive. LoadFolder and LoadFolderAsync report
 * failures through a message box and error reporting instead of throwing, and they raise
 * PropertyChanged for Entries.
 */
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EvreNor
{
    public class ImplantLibraryGenericWrapper : IGenericLibrary<ImplantConfig>
    {
        List<ImplantConfig> _Entries;
        /// <summary>
        /// Passing false leaves the list empty, which LoadFolderAsync uses so a temporary loader
        /// holds only the entries of one file.
        /// </summary>
        public ImplantLibraryGenericWrapper(bool initEntriesFromImplantLibraryNow = true)
        {
            _Entries = new List<ImplantConfig>();
            if (initEntriesFromImplantLibraryNow)
                InitEntries();
        }

        void InitEntries()
        {
            // A null shared list means nothing has been loaded yet, so the wrapper stays empty.
            if (ImplantLibrary.Entries != null)
            {
                foreach (var libEntry in ImplantLibrary.Entries)
                {
                    BuildEntriesRecursive(libEntry);
                }
            }
        }

        public IEnumerable<ImplantConfig> Entries
        {
            get
            {
                return _Entries;
            }
        }

        public KeywordAndDisplayInformation LastLoaded
        {
            get;
            private set;
        }


        /// <summary>
        /// Only leaves become configurations, each built from the leaf by SetSelectedRecursive,
        /// while an entry with children contributes only through its descendants.
        /// </summary>
        void BuildEntriesRecursive(IImplantLibraryEntry e)
        {
            if(e.HasChilds == false)
            {
                ImplantConfig c = new ImplantConfig();
                c.SetSelectedRecursive(e);
                _Entries.Add(c);
            }
            else
            {
                foreach (var child in e.Childs)
                    BuildEntriesRecursive(child);
            }
        }

        public void LoadFolder(string path)
        {
            try
            {
                string configPath = System.IO.Path.Combine(path, @"config.xml");
                // A config.xml directly in the folder marks a single library; otherwise each
                // immediate subfolder holding a config.xml is loaded as its own library, and
                // subfolders without one are skipped.
                if (System.IO.File.Exists(configPath))
                {
                    LoadFromFile(configPath);
                }
                else
                {
                    string[] foldersOfInterest = System.IO.Directory.GetDirectories(path);
                    foreach (string folder in foldersOfInterest)
                    {
                        configPath = System.IO.Path.Combine(folder, @"config.xml");
                        if (System.IO.File.Exists(configPath))
                        {
                            LoadFromFile(configPath);
                        }
                    }
                }
                RaisePropertyChanged(nameof(Entries));
            }
            catch (Exception ex)
            {
                // In unit test mode the full exception chain also goes to the trace output before
                // the message box is shown.
                if (Config.ApplicationSettings.UnitTestMode)
                {
                    System.Diagnostics.Trace.WriteLine(ex.GetExceptionMessageIncludingInnerExceptions());
                }
                //UI Show messagebox
                DentalConfig.SolverenMessageBox.Show("Error Initializing Implant Library!");
                DentalConfig.ErrorReporting.HandleException(ex, false);
            }
        }

        public async System.Threading.Tasks.Task LoadFolderAsync(string path)
        {
            try
            {
                string[] foldersOfInterest = System.IO.Directory.GetDirectories(path);
                foreach (string folder in foldersOfInterest)
                {
                    var loader = new ImplantLibraryGenericWrapper(false);
                    // Reading and deserializing run on a worker thread, and the entries are merged
                    // into this list after the await, one folder at a time, with one change
                    // notification per folder.
                    await System.Threading.Tasks.Task.Run(() => loader.LoadFromFile(System.IO.Path.Combine(folder, @"config.xml")));
                    _Entries.AddRange(loader.Entries);
                    // LastLoaded ends up describing the most recent folder that loaded.
                    if (loader.LastLoaded != null)
                        LastLoaded = loader.LastLoaded;
                    RaisePropertyChanged(nameof(Entries));
                }
            }
            catch (Exception ex)
            {
                if (Config.ApplicationSettings.UnitTestMode)
                {
                    System.Diagnostics.Trace.WriteLine(ex.GetExceptionMessageIncludingInnerExceptions());
                }
                //UI Show messagebox
                DentalConfig.SolverenMessageBox.Show("Error Initializing Sleeve Library!");
                DentalConfig.ErrorReporting.HandleException(ex, false);
            }
        }

        public bool LoadFromFile(string path)
        {
            ImplantLibraryEntry e = null;
            using (var f = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                try
                {
                    // A DirectoryNotFoundException raised inside this block becomes a false
                    // result, and other exceptions reach the caller.
                    e = (ImplantLibraryEntry)ImplantLibraryEntry.DeserializeObjectFromXml(f);
                    e.Initialize();
                    e.FullDirectoryName = System.IO.Path.GetDirectoryName(path);
                    e.RootKeywordFromXMLFilePublic = e.Keyword;
                    // The keyword from the XML is kept in RootKeywordFromXMLFilePublic and
                    // replaced by the folder name, so for lib/Foo/config.xml the keyword becomes
                    // Foo.
                    e.Keyword = new System.IO.DirectoryInfo(e.FullDirectoryName).Name;

                    BuildEntriesRecursive(e);

                    if (ImplantLibrary.Entries == null)
                        ImplantLibrary.Entries = new List<ImplantLibraryEntry>();

                    // The entry also goes into the shared ImplantLibrary.Entries, so a wrapper
                    // created later with initialization includes it.
                    ImplantLibrary.Entries.Add(e);
                    this.LastLoaded = new KeywordAndDisplayInformation(e.Keyword, e.DisplayInformation);
                }
                catch (System.IO.DirectoryNotFoundException dEx)
                {
                    System.Diagnostics.Trace.WriteLine("Error: implant directory missing. " + dEx);
                    return false;
                }
            }

            return e != null;
        }

        public void AddEntries(IEnumerable<ImplantConfig> entriesToAdd)
        {
            _Entries.AddRange(entriesToAdd);
            RaisePropertyChanged(nameof(Entries));
        }

        /// <summary>
        /// A null sequence adds nothing but still raises the change notification.
        /// </summary>
        public void AddEntries(IEnumerable<ImplantLibraryEntry> entriesToAdd)
        {
            if(entriesToAdd != null)
            {
                foreach (var entry in entriesToAdd)
                    BuildEntriesRecursive(entry);
            }
            RaisePropertyChanged(nameof(Entries));
        }

        public void ResetLibrary()
        {
            // ResetWarnings is called on every configuration, after the entries are copied with
            // ToList.
            this.Entries.ToList().ForEach(e => e.ResetWarnings());
        }

        public object GetLibraryItemFromIdentifier(string identifier)
        {
            // Returns the first configuration with the given implant ID, or null if none matches.
            return this.Entries.FirstOrDefault(e => e.SelectedImplantID == identifier);
        }

        #region INPC
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pname = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(pname));
        }
        #endregion
    }
}
