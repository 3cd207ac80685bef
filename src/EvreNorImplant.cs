/*
 * Computes fingerprints of implant library entries and of files. CreateFrom walks an entry, its
 * type configs and their subtype configs in a fixed order. Each value goes through AddObject,
 * which appends it as ASCII text to one memory stream. That stream is then hashed with SHA-512 and
 * returned either as the raw 64 bytes or passed through an AES-ECB encryptor and Base64-encoded.
 * GetResultFromFile applies the encrypted form to a file's bytes, with an optional static cache
 * keyed on path and timestamps. All AddObject calls must come before the single GetResult or
 * ReUseConfiguation call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.CodeDom;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Config;

namespace EvreNor
{
    /// <summary>
    /// Middle level of the library tree: it holds subtype configs, and the fingerprint of an entry
    /// includes them in list order.
    /// </summary>
    [Serializable]
    public class ImplantTypeConfig : IImplantLibraryEntry
    {
        /// <summary>
        /// Read-only view of the same list; the XmlIgnore keeps the serializer from writing the
        /// subtypes a second time.
        /// </summary>
        [XmlIgnore]
        public List<ImplantSubtypeConfig> SubtypeEntries
        {
            get
            {
                return SubtypeConfig;
            }
        }

        /// <summary>
        /// Public field, so XmlSerializer reads and writes the subtypes under this name.
        /// </summary>
        public List<ImplantSubtypeConfig> SubtypeConfig = new List<ImplantSubtypeConfig>();
        /// <summary>
        /// Returns the first subtype whose Keyword equals the argument by case-sensitive ordinal
        /// comparison, or null when none matches.
        /// </summary>
        public ImplantSubtypeConfig GetByKeyword(string keyword)
        {
            foreach (ImplantSubtypeConfig tc in SubtypeConfig)
            {
                if (tc.Keyword == keyword)
                {
                    return tc;
                }
            }
            return null;
        }

        [XmlIgnore]
        public override bool HasChilds
        {
            get { return SubtypeConfig != null && SubtypeConfig.Any(); }
        }

        [XmlIgnore]
        public override List<IImplantLibraryEntry> Childs
        {
            // Builds a new list on each call, so adding to the returned list does not change
            // SubtypeConfig.
            get { return SubtypeConfig.Select(tc => tc as IImplantLibraryEntry).ToList(); }
        }

        public override void Add(IImplantLibraryEntry e)
        {
            // A null argument also fails this test and gets the ArgumentException.
            if (!(e is ImplantSubtypeConfig))
            {
                throw new ArgumentException("can only add ImplantSubtypeConfigs to ImplantTypeConfig");
            }
            // The parent link is set before the subtype is stored, so every subtype in the list
            // points back to this config.
            e.Parent = this;// add to parent ass well
            SubtypeConfig.Add(e as ImplantSubtypeConfig);
        }
    }

    /// <summary>
    /// Leaf of the tree: it reports no children and ignores Add.
    /// </summary>
    [Serializable]
    public class ImplantSubtypeConfig : IImplantLibraryEntry
    {

        [XmlIgnore]
        public override bool HasChilds
        {
            get { return false; }
        }

        [XmlIgnore]
        public override List<IImplantLibraryEntry> Childs
        {
            get { return new List<IImplantLibraryEntry>(); }
        }

        public override void Add(IImplantLibraryEntry e) { }
    }

    public class ImplantHelper
    {
        /// <summary>
        /// ASCII encoding turns each non-ASCII character into '?', so strings that differ only in
        /// such characters give the same bytes.
        /// </summary>
        private ASCIIEncoding _enc = new ASCIIEncoding();
        /// <summary>
        /// Accumulates the text of every added value; set to null once a result is taken.
        /// </summary>
        private MemoryStream _ms = new MemoryStream();
        /// <summary>
        /// Shared by all threads and guarded by locking the dictionary itself.
        /// </summary>
        public static Dictionary<string, string> _FileHashCache = new Dictionary<string, string>();

        /// <summary>
        /// Returns the Base64 string form; UseScrambledConfiguration below returns the raw SHA-512
        /// bytes of the same data.
        /// </summary>
        public static string UseConfiguration(ImplantLibraryEntry entry)
        {
            return ImplantHelper.CreateFrom(entry).GetResult();
        }

        internal static byte[] UseScrambledConfiguration(ImplantLibraryEntry entry)
        {
            return ImplantHelper.CreateFrom(entry).ReUseConfiguation();
        }

        static private ImplantHelper CreateFrom(ImplantLibraryEntry entry)
        {
            ImplantHelper hc = new ImplantHelper();

            // A missing flag counts as true, so the keyword read from the XML file is used unless
            // the flag is explicitly false.
            bool b = entry.RootKeywordHasBeenReplaced == null ? true : (bool)entry.RootKeywordHasBeenReplaced;

            hc.AddObject(b ? entry.RootKeywordFromXMLFilePublic : entry.Keyword);
            hc.AddObject(entry.DisplayInformation);
            hc.AddObject(entry.Supplier);
            hc.AddObject(entry.SupplierLink);
            hc.AddObject(entry.LegalInformation);
            hc.AddObject(entry.WarrantyInformation);
            hc.AddObject(entry.Compatibility);
            hc.AddObject(entry.IsWithInterface);
            hc.AddObject(entry.IsWithRotationLock);
            hc.AddObject(entry.AxisAsymmetric);
            hc.AddObject(entry.AxisOcclusal);
            // Unlike other fields, a null screw-channel axis adds nothing rather than the text
            // "null".
            if (entry.AxisScrewChannel != null)
            {
                hc.AddObject(entry.AxisScrewChannel);
            }
            if (entry.AxisScrewChannelMaxUserAngle != null)
            {
                hc.AddObject(entry.AxisScrewChannelMaxUserAngle.Value);
            }
            hc.AddObject(entry.RegistrationClickCenter);
            hc.AddObject(entry.MinHeight);

            hc.AddObject(entry.MarkerFilename);
            hc.AddObject(entry.SupportFilename);
            hc.AddObject(entry.ImplantFilename);
            hc.AddObject(entry.InterfaceFilename);
            hc.AddObject(entry.ScrewFilename);

            // Values are appended with no separators, so the result depends on the exact order and
            // number of these calls.
            foreach (FileSignature fs in entry.FileSignatures)
            {
                hc.AddObject(fs.Filename);
                hc.AddObject(fs.Signature);
            }

            foreach (ImplantTypeConfig tc in entry.TypeConfig)
            {
                hc.AddObject(tc.Keyword);
                hc.AddObject(tc.DisplayInformation);
                hc.AddObject(tc.IsWithInterface);
                hc.AddObject(tc.IsWithRotationLock);
                hc.AddObject(entry.AxisAsymmetric);
                hc.AddObject(tc.MinHeight);
                hc.AddObject(tc.RegistrationClickCenter);

                hc.AddObject(tc.MarkerFilename);
                hc.AddObject(tc.SupportFilename);
                hc.AddObject(tc.ImplantFilename);
                hc.AddObject(tc.InterfaceFilename);
                hc.AddObject(tc.ScrewFilename);

                foreach (ImplantSubtypeConfig sc in tc.SubtypeConfig)
                {
                    hc.AddObject(sc.Keyword);
                    hc.AddObject(sc.DisplayInformation);
                    hc.AddObject(sc.IsWithInterface);
                    hc.AddObject(sc.IsWithRotationLock);
                    hc.AddObject(entry.AxisAsymmetric);
                    hc.AddObject(sc.MinHeight);
                    hc.AddObject(sc.RegistrationClickCenter);

                    hc.AddObject(sc.MarkerFilename);
                    hc.AddObject(sc.SupportFilename);
                    hc.AddObject(sc.ImplantFilename);
                    hc.AddObject(sc.InterfaceFilename);
                    hc.AddObject(sc.ScrewFilename);

                }
            }

            return hc;
        }

        public void AddObject(object o)
        {
            // Guards against adding data to a helper whose stream was released by GetResult or
            // ReUseConfiguation.
            if (_ms == null) throw new Exception("Can't add objects to hasher once the hash has already been retrieved");

            string s;

            if (o == null)
            {
                s = "null";
            }
            else
            {
                // Default text, replaced below for numbers and booleans so the output does not
                // depend on the current culture. For example, 1.5f becomes "1.5" even in a culture
                // that would write "1,5", and true becomes "True".
                s = o.ToString();

                if (o is float)
                {
                    s = ((float)o).ToString(NumberFormatInfo.InvariantInfo);
                }

                if (o is double)
                {
                    s = ((double)o).ToString(NumberFormatInfo.InvariantInfo);
                }

                if (o is bool)
                {
                    s = ((bool)o).ToString(NumberFormatInfo.InvariantInfo);
                }
            }

            var bytes = _enc.GetBytes(s);
            _ms.Write(bytes, 0, bytes.Length);
        }

        public string GetResult()
        {
            bool verbose = ApplicationSettings.ImplantLibraryConsoleWrite;
            // Rewinds the stream so the hash covers everything written; at the end position
            // nothing would be read.
            _ms.Position = 0;
            var result = ImplantHelper.GetResultFromStream(_ms);
            _ms = null; // null this so noone can call AddObject();
            return result;
        }

        byte[] ReUseConfiguation()
        {
            // Same rewind as in GetResult, for the raw-hash path.
            _ms.Position = 0;
            var result = ImplantHelper.ReUseConfiguration(_ms);
            _ms = null; // null this so noone can call AddObject();
            return result;
        }
        static byte[] ReUseConfiguration(System.IO.Stream stream)
        {
            // Reads the stream from its current position to the end and returns the 64-byte
            // SHA-512 digest.
            using (SHA512 sha512 = SHA512.Create())
            {
                var hash = sha512.ComputeHash(stream);
                return hash;
            }
        }

        static string GetResultFromStream(System.IO.Stream stream)
        {
            var hash = ImplantHelper.ReUseConfiguration(stream);
            byte[] mykey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            var aes = Aes.Create();
            // ECB uses no IV and encrypts each 16-byte block on its own, so the 64-byte hash is
            // handled as four blocks.
            aes.Mode = CipherMode.ECB;
            aes.Key = mykey;

            var transform = aes.CreateEncryptor();

            var ms = new MemoryStream();
            var crypto = new CryptoStream(ms, transform, CryptoStreamMode.Write);

            crypto.Write(hash, 0, hash.Length);

            // GetBuffer can return a backing array larger than the data, so only ms.Length bytes
            // are encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0,
                                          (int)ms.Length);
        }

        public static string GetResultFromFile(string filename)
        {

            string hash = null;

            if (ApplicationSettings.ImplantLibraryUseCacheForFastCheck)
            {
                // The lookup key is the path followed by the last-write and creation ticks. For
                // example, "a.xml" with ticks 100 and 200 gives "a.xml100200", so any change to
                // either timestamp misses the cache.
                lock (ImplantHelper._FileHashCache)
                {
                    var fi = new FileInfo(filename);
                    if (fi.Exists)
                    {
                        string cachehash;
                        if (_FileHashCache.TryGetValue(filename + fi.LastWriteTime.Ticks.ToString() + fi.CreationTime.Ticks.ToString(), out cachehash))
                        {
                            return cachehash;
                        }
                    }
                }
            }

            // FileShare.ReadWrite lets the file be read while other handles have it open for
            // writing.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            hash = ImplantHelper.GetResultFromStream(fs);

            fs.Close();

            if (ApplicationSettings.ImplantLibraryUseCacheForFastCheck)
            {
                lock (ImplantHelper._FileHashCache)
                {
                    // Timestamps are read again after hashing, so the stored key reflects the file
                    // as it is at storing time.
                    var fi = new FileInfo(filename);
                    _FileHashCache[filename + fi.LastWriteTime.Ticks.ToString() + fi.CreationTime.Ticks.ToString()] = hash;
                }
            }
            return hash;
        }
    }
}
