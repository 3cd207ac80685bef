/*
 * Keeps a process-wide library of abutment designs, stored as XML files with the .abutmentDesign
 * extension in a main library directory and in a custom-design directory, plus one built-in legacy
 * entry that has no file. InitializeOnce builds the single instance from application settings, and
 * the constructor fills the name list by scanning both directories. LoadDesign, StoreDesign and
 * DeleteDesign resolve a bare name to a file by trying the library directory before the custom
 * one. The storing and deleting paths rescan the directories so that DesignNames stays in step
 * with disk. Designs can also be round-tripped through a MemoryStream with the same XML
 * serializer.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Serialization;
using DentalConfig;
using welnodor;
using DentalConfig.Utils;
using QRCoder;


namespace EvreNor
{
    public class AbutmentDesignLibrary
    {
        //=================Singleton===========
        private static AbutmentDesignLibrary _instance = null;
        private static object _staticLockObject = new object();
        public static AbutmentDesignLibrary Instance { get { return _instance; } }

        /// <summary>
        /// Returns the number of design names once the library exists, or null when construction
        /// threw. After a failure _instance stays null, so a later call tries again with the
        /// settings current at that time.
        /// </summary>
        public static int? InitializeOnce()
        {
            if (_instance == null)
            {

                lock (_staticLockObject)
                {
                    // The null check is repeated inside the lock so that two threads which both
                    // pass the outer check still construct only one library.
                    if (_instance == null)
                    {
                        try
                        {
                            // The constructor throws when the library directory setting is blank,
                            // and that exception lands in the catch below.
                            _instance = new AbutmentDesignLibrary(Config.ApplicationSettings.AbutmentDesignLibraryDir, Config.ApplicationSettings.AbutmentV2CustomDesignDirectory);
                        }
                        catch (Exception ex)
                        {
                            ErrorReporting.HandleException(new Exception("AbutmentDesignLibraryInitCrash", ex));
                            return null;
                        }
                    }
                }
            }
            return Instance?.m_DesignNames?.Count;
        }

        /// <summary>
        /// Behaves exactly like LoadDesign, including its null results for empty, missing,
        /// unreadable or unavailable designs.
        /// </summary>
        public AbutmentDesign GetDefaultEntryByName(string name)
        {
            AbutmentDesign bp = LoadDesign(name);
            return bp;
        }

        /// <summary>
        /// Reserved name of the legacy entry. LoadDesign answers it with a design built in memory
        /// instead of reading a file, and UpdateDesignNames adds it to the list when legacy designs
        /// are shown.
        /// </summary>
        public static readonly string AbutmentDesignVersion1LibraryEntry = "AbutmentDesignVersion1LibraryEntry";

        /// <summary>
        /// Returns null for an empty name, a missing file or a FileNotFoundException. Other load
        /// errors are reported, and the bitmap built up to that point is returned.
        /// </summary>
        private static ImageSource GetImageFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return null; }

            System.Windows.Media.Imaging.BitmapImage bi = null;
            try
            {
                if (!File.Exists(fileName)) { return null; }


                bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(fileName, UriKind.RelativeOrAbsolute);
                bi.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                // OnLoad reads the whole image during EndInit, so the file is not kept open
                // afterwards. Freezing lets the image be used from threads other than the one that
                // created it.
                bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bi.EndInit();
                if (bi.CanFreeze) { bi.Freeze(); }

            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AttachmentImageFile loading existing file failed:" + fileName, ex), true);
            }
            return bi;
        }






        /// <summary>
        /// Holds bare design names (file names without extension) and possibly the legacy entry. A
        /// name present in both directories appears twice. DesignNames exposes this same list, not
        /// a copy.
        /// </summary>
        private List<string> m_DesignNames = new List<string>();

        public List<string> DesignNames { get{ return m_DesignNames; } }

        /// <summary>
        /// Matches case-insensitively and ignores surrounding whitespace on both sides, so " Molar
        /// " matches a stored "molar". Null or empty input never matches.
        /// </summary>
        public bool DesignExists(string name)
        {
            if (name == null || name == "") { return false; }
            name = name.Trim();
            foreach (string s in DesignNames)
            {
                if (s.ToLowerInvariant().Trim() == name.ToLowerInvariant())
                {
                    return true;
                }
            }
            return false;
        }




        public string LibDir { get; private set; }
        public string CustomDesignDir { get; private set; }


        /// <summary>
        /// Rebuilds the list from scratch, and directories are scanned only when
        /// AbutmentDesignLibraryLoadLibraryDirectory is set. With
        /// AbutmentDesignLibraryShowLegacyAsFirstOrLast unset, the legacy entry is added before
        /// sorting and lands in alphabetical order. A value of true appends it after the sort
        /// (last), and false inserts it at index 0 (first).
        /// </summary>
        public void UpdateDesignNames()
        {

            m_DesignNames.Clear();
            try
            {
                if (Config.ApplicationSettings.AbutmentDesignLibraryLoadLibraryDirectory)
                {
                    UpdateDesignNames(LibDir);
                    UpdateDesignNames(CustomDesignDir);
                }
                if (Config.ApplicationSettings.AbutmentDesignLibraryShowLegacy && !Config.ApplicationSettings.AbutmentDesignLibraryShowLegacyAsFirstOrLast.HasValue) 
                {
                    m_DesignNames.Add(AbutmentDesignVersion1LibraryEntry);
                }
                m_DesignNames.Sort();
                if (Config.ApplicationSettings.AbutmentDesignLibraryShowLegacy && Config.ApplicationSettings.AbutmentDesignLibraryShowLegacyAsFirstOrLast.HasValue)
                {
                    if (Config.ApplicationSettings.AbutmentDesignLibraryShowLegacyAsFirstOrLast.Value)
                    {
                        m_DesignNames.Add(AbutmentDesignVersion1LibraryEntry);
                    }
                    else
                    {
                        m_DesignNames.Insert(0, AbutmentDesignVersion1LibraryEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                // The list was cleared first, so a failure leaves it holding only the names
                // collected before the error.
                ErrorReporting.HandleException(ex);
            }
        }


        /// <summary>
        /// Adds the extension-less name of each .abutmentDesign file found directly in the
        /// directory; subfolders are not searched. A missing or null directory adds nothing.
        /// </summary>
        private void UpdateDesignNames(string directory)
        {
            if (Directory.Exists(directory))
            {
                string[] files = Directory.GetFiles(directory, "*.abutmentDesign", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    string dn = Path.GetFileNameWithoutExtension(file);
                    m_DesignNames.Add(dn);
                }

            }
        }

        /// <summary>
        /// UpdateDesignNames reads LibDir and CustomDesignDir, so both are assigned before the
        /// scan, and a blank library directory throws. The custom directory may be blank or
        /// missing, because the scan skips directories that don't exist.
        /// </summary>
        public AbutmentDesignLibrary(string LibDir, string customDesignDir)
        {
            this.LibDir = LibDir;
            CustomDesignDir = customDesignDir;
            if (string.IsNullOrWhiteSpace(LibDir)) { throw new ArgumentException("LibDir not set"); }
            UpdateDesignNames();
        }


        public string ImportDesignFromFileDialog()
        {
            System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog();
            d.CheckFileExists = true;
            System.Windows.Forms.IWin32Window owner = Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;

            // Cancelling the dialog gives null.
            if (System.Windows.Forms.DialogResult.OK != d.ShowDialog(owner))
            {
                return null;
            }
            return "";
        }
        /// <summary>
        /// Loads every requested design, skipping names that load as null and reporting those that
        /// throw, then sorts the results with AbutmentDesign.CompareAbutmentDesignsForDisplay. Each
        /// TextBlock shows the display name and carries the design's Name in Tag, so a selected
        /// element can be mapped back to its design.
        /// </summary>
        public List<FrameworkElement> GetDesignPreviews(IEnumerable<string> names)
        {
            List<FrameworkElement> l = new List<FrameworkElement>();
            if (names == null) { return l; }
            List<AbutmentDesign> al = new List<AbutmentDesign>();
            foreach (string n in names)
            {
                try
                {
                    AbutmentDesign a = LoadDesign(n);
                    if (a != null)
                    {
                        al.Add(a);
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("ErrorLoadingAbutmentDesignLoad:" + n, ex));
                }

            }
            al.Sort(AbutmentDesign.CompareAbutmentDesignsForDisplay);
            foreach (AbutmentDesign a in al)
            {
                l.Add(new TextBlock { Text = a.DisplayName, ToolTip = a.DisplayName, Tag = a.Name });
            }

            return l;
        }

        /// <summary>
        /// Builds the legacy entry in memory. Its name and _AbutmentDesignOnLoad are both the
        /// reserved entry name, and its display text comes from the translation table under that
        /// same key.
        /// </summary>
        public static AbutmentDesign CreateAbutmentDesignV1Instance()
        {
            return new AbutmentDesign(AbutmentDesignVersion1LibraryEntry)
            {
                _AbutmentDesignOnLoad = AbutmentDesignVersion1LibraryEntry,
                DisplayName = DentalConfig.ConfigBase.Translation[AbutmentDesignVersion1LibraryEntry],
                VersionNumber = 1
            };
        }


        /// <summary>
        /// A rooted name is first tried as the path itself. A bare name is looked up as
        /// LibDir/name.abutmentDesign, and only if that file is missing as
        /// CustomDesignDir/name.abutmentDesign, which also marks the design as custom. Returns null
        /// for empty names, for files found in neither place, when the design refuses to
        /// initialize, and after reporting any read or deserialize error.
        /// </summary>
        public AbutmentDesign LoadDesign(string name)
        {
            if (name == null || name == "") { return null; }
            if (name == AbutmentDesignVersion1LibraryEntry)
            {
                return CreateAbutmentDesignV1Instance();
            }

            string filename = Path.IsPathRooted(name) ? name : Path.Combine(LibDir, name + ".abutmentDesign");
            bool iscustomDesign = false;
            try
            {
                if (!File.Exists(filename)) { filename = Path.Combine(CustomDesignDir, name + ".abutmentDesign"); iscustomDesign = true;  }
                if (File.Exists(filename))
                {
                    string extension = Path.GetExtension(filename)?.ToLowerInvariant();
                    XmlSerializer s = DentalConfig.ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        AbutmentDesignSerializationStringHolder a = (AbutmentDesignSerializationStringHolder)s.Deserialize(sr);
                        if (a.Design == null)
                        {
                            throw new Exception("Abutment design missing");
                        }
                        // Initialize returning false means the design can't be used in the current
                        // configuration. The user is told, and null is returned instead of the
                        // design.
                        if (!a.Design.Initialize())
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["AbutmentDesignNotAvailableInThisConfiguration"] + " : " + name);
                            return null;
                        }


                        // The load key kept on the design is the full file path for rooted names
                        // and the bare name otherwise, so the key can be passed back to
                        // LoadDesign.
                        if (Path.IsPathRooted(name))
                        {
                            a.Design._AbutmentDesignOnLoad = filename;
                        }
                        else
                        {
                            a.Design._AbutmentDesignOnLoad = name;
                        }
                        a.Design.IsCustomDesign = iscustomDesign;
                        return a.Design;
                    }
                }
            }

            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AbutmentDesignLibraryEntryNotLoadable", ex), false, "FileName:" + filename);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup as LoadDesign: a rooted name is checked as given, and a bare name
        /// is checked in the library directory, then in the custom directory.
        /// </summary>
        public bool DoesDesignFileExist(string nameToStore)
        {
            if (nameToStore == null || nameToStore == "") { return false; }
            if (Path.IsPathRooted(nameToStore))
            {
                return File.Exists(nameToStore);
            }
            return File.Exists(Path.Combine(LibDir, nameToStore + ".abutmentDesign")) || File.Exists(Path.Combine(CustomDesignDir, nameToStore + ".abutmentDesign"));
        }


        public bool StoreDesign(string nameToStore, AbutmentDesign bp, string newDisplayName)
        {
            return StoreDesign(nameToStore, bp, newDisplayName, LibDir);
        }
        /// <summary>
        /// Writes bp as XML to directory/name.abutmentDesign, or to the rooted path as given, and
        /// creates the directory if needed. Returns false for a null, empty or whitespace name, a
        /// null design, a directory that can't be created, or a write error, which is shown to the
        /// user. On success the name list is rebuilt.
        /// </summary>
        public bool StoreDesign(string nameToStore, AbutmentDesign bp, string newDisplayName, string directory)
        {
            if (nameToStore == null || nameToStore == "" || bp == null) { return false; }
            nameToStore = nameToStore.Trim();
            if (nameToStore == "") { return false; }

            string filename = nameToStore;

            if (!Path.IsPathRooted(nameToStore))
            {
                try
                {
                    if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex);
                    return false;
                }
                filename = Path.Combine(directory, nameToStore + ".abutmentDesign");
            }
            try
            {
                // Any existing file is deleted first. A failed delete is ignored, and StreamWriter
                // then overwrites the file.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception)
            {
            }

            AbutmentDesignSerializationStringHolder s = new AbutmentDesignSerializationStringHolder();
            s.Design = bp;

            string oldDisplayName = bp.DisplayName;
            XmlSerializer xmls = ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
            try
            {
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    try
                    {
                        // newDisplayName applies only to the written copy. The finally below puts
                        // the caller's display name back, even when serialization throws.
                        if (newDisplayName != null)
                        {
                            bp.DisplayName = newDisplayName;
                        }
                        xmls.Serialize(sw, s);
                    }
                    finally
                    {
                        bp.DisplayName = oldDisplayName;
                    }
                }
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat(ConfigBase.Translation["AbutmentDesign.StoreDesign.SaveError.Text"], DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), ConfigBase.Translation["AbutmentDesign.StoreDesign.SaveError.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            UpdateDesignNames();
            return true;
        }
        /// <summary>
        /// Serializes bp into a new stream and leaves the stream positioned after the written data.
        /// Serialization errors are caught here, so the stream may be empty or partial. The name
        /// list is rebuilt afterwards, as in StoreDesign.
        /// </summary>
        public MemoryStream StoreDesignToMemory(AbutmentDesign bp)
        {
            if (bp == null) { return null; }

            AbutmentDesignSerializationStringHolder s = new AbutmentDesignSerializationStringHolder();
            s.Design = bp;
            string oldDisplayName = bp.DisplayName;
            XmlSerializer xmls = ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
            MemoryStream ms = new MemoryStream();
            try
            {
                xmls.Serialize(ms, s);
            }
            catch (Exception)
            {
            }
            finally
            {
                bp.DisplayName = oldDisplayName;
            }
            UpdateDesignNames();
            return ms;
        }
        /// <summary>
        /// Rewinds first, because a stream from StoreDesignToMemory is positioned after its data.
        /// Returns null when the data holds no design, when Initialize rejects it, or after
        /// reporting a read error.
        /// </summary>
        public AbutmentDesign RestoreDesignFromMemory(MemoryStream s)
        {
            try
            {
                XmlSerializer xmls = ConfigBase.GetXmlSerializer(typeof(AbutmentDesignSerializationStringHolder));
                s.Seek(0, SeekOrigin.Begin);
                AbutmentDesignSerializationStringHolder a = (AbutmentDesignSerializationStringHolder)xmls.Deserialize(s);
                if (a.Design == null)
                {
                    throw new Exception("Design missing");
                }
                if (!a.Design.Initialize()) return null;
                return a.Design;
            }
            catch (Exception)
            {
                ErrorReporting.HandleException(new Exception("Error restore DesignFrom memory"));
            }
            return null;
        }

        /// <summary>
        /// Removes the file from both directories where present, so a name stored in each
        /// disappears entirely. The list is rebuilt only if a file was actually deleted.
        /// </summary>
        public void DeleteDesign(string name)
        {
            string filename = Path.Combine(LibDir, name + ".abutmentDesign");
            string customFilename = Path.Combine(CustomDesignDir, name + ".abutmentDesign");
            try
            {
                bool deleted = false;
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    deleted = true;
                }
                if (File.Exists(customFilename))
                {
                    File.Delete(customFilename);
                    deleted = true;
                }
                if (deleted)
                {
                    UpdateDesignNames();
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
            }
        }

        /// <summary>
        /// Hashes, with SHA-1, the Base64-decoded info text written as characters, followed by the
        /// file's bytes. The lowercase hex digest is then compared with hash. The comparison is
        /// ordinal, so hash must be given in lowercase to match.
        /// </summary>
        private static bool ValidateFile(string filename, string hash, string info)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                StreamWriter sw = new StreamWriter(ms);
                sw.Write(System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(info)));
                sw.Flush();
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] buffer = new byte[16 * 1024 * 1024];
                    int read;
                    while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    ms.Seek(0, SeekOrigin.Begin);
#pragma warning disable CA5350 // Do Not Use Weak Cryptographic Algorithms
                    var hashstr3 = System.Security.Cryptography.SHA1.Create();
#pragma warning restore CA5350 // Do Not Use Weak Cryptographic Algorithms
                    // BitConverter yields dash-separated uppercase pairs such as "0A-1B"; removing
                    // the dashes and lowering the case gives "0a1b".
                    string hashstr = BitConverter.ToString(hashstr3.ComputeHash(ms)).Replace("-", "").ToLowerInvariant();
                    return hash == hashstr;
                }
            }
        }
    }
}
