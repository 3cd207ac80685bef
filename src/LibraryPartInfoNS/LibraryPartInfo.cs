using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Crypto;
using DentalConfig.GenericLibrary;
using EvreNor.ConfigWrapper;
using EvreNor.ImplantDataIO;
using welnodor;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryPartInfoNS
{
    /// <summary>
    /// A part info file describes several projects which can be exported as a scene (<see cref="Part"/> which consist of <see cref="PartInfo"/>).
    /// This scene can be opened in welnodor DentalCAD.
    /// Common use cases are the library browser and product launcher page from home site for Implant Software
    /// </summary>
    [Serializable]
    [GenerateXmlSerializerIncludeAttribute()]
    public class LibraryPartInfo : INotifyPropertyChanged, ICloneable
    {
        #region Serialized fields
        /// <summary>
        /// contains the part/scene info collections
        /// </summary>
        [XmlElement(ElementName = "Part")]
        public ObservableCollection<Part> Parts
        {
            get { return _Parts; }
            set { if (_Parts != value) { _Parts = value; RaisePropertyChanged("Parts"); } }
        }

        /// <summary>
        /// file extension for the library part info files
        /// </summary>
        [XmlIgnore]
        public static readonly string FileExtension = ".partInfo";

        /// <summary>
        /// contains a list of all allowed InfoSignatures regardless of signature size or config version. This is used to check signature validity.
        /// Can only be added by software with valid Signatures and write protection for config.IsSignedConfig = true and partInfoPublicKey.
        /// The use of config with IsSignedConfig = false is deprecated. Such files can easily be altered.
        /// </summary>
        [XmlIgnore]
        public bool AllowedInfoSignaturesSpecified => AllowedInfoSignatures != null && AllowedInfoSignatures.Any();

        /// <summary>
        /// contains a list of all allowed InfoSignatures regardless of signature size or config version. This is used to check signature validity.
        /// Can only be added by software with valid Signatures and write protection for config.IsSignedConfig = true and partInfoPublicKey.
        /// The use of config with IsSignedConfig = false is deprecated. Such files can easily be altered.
        /// </summary>
        [XmlArrayItem(ElementName = "InfoSignature")]
        public ObservableCollection<string> AllowedInfoSignatures
        {
            get { return _AllowedInfoSignatures; }
            set { if (_AllowedInfoSignatures != value) { _AllowedInfoSignatures = value; RaisePropertyChanged("AllowedInfoSignatures"); } }
        }
        #endregion
        #region Serialized fields backing
        /// <summary>
        /// serialized field backing for <see cref="Parts"/>
        /// </summary>
        private ObservableCollection<Part> _Parts;
        /// <summary>
        /// serialized field backing for <see cref="AllowedInfoSignatures"/>
        /// </summary>
        private ObservableCollection<string> _AllowedInfoSignatures;
        #endregion

        #region Non-Serialized fields
        /// <summary>
        /// is set after load by <see cref="FromXmlString(string, IConfigWithPartInfo, bool)"/>. Note that this is only true if we had a valid signature during load.
        /// This should be used to cache the signature because <see cref="LoadFromFile(string, IConfigWithPartInfo, bool, byte[])"/> will also load referenced infos.
        /// </summary>
        [XmlIgnore]
        public bool HadValidSignatureOnLoad
        {
            get { return _HadValidSignatureOnLoad; }
            private set { _HadValidSignatureOnLoad = value; RaisePropertyChanged("HadValidSignatureOnLoad"); }
        }

        /// <summary>
        /// <see cref="RecalledLibrarySignatureManager"/>
        /// </summary>
        [XmlIgnore]
        public bool HadValidSignatureOnLoadAndIsNotRecalled => HadValidSignatureOnLoad && !IsRecalled;

        /// <summary>
        /// was the Signature checked for correctness by <see cref="FromXmlString(string, IConfigWithPartInfo, bool)"/>?
        /// If it was not checked this means the config could not be loaded and was probably not found at time of loading
        /// </summary>
        [XmlIgnore]
        public bool? SignatureWasCheckedOnLoad { get; set; }

        /// <summary>
        /// <see cref="RecalledLibrarySignatureManager"/>
        /// </summary>
        [XmlIgnore]
        public bool IsRecalled
        {
            // Only objects that went through FromXmlString carry a hash, so objects built in code
            // or copied from one that was never loaded are never reported as recalled.
            get
            {
                if (string.IsNullOrEmpty(HashOnLoad))
                    return false;

                if (!RecalledLibrarySignatureManager.InitializedOnce)
                    RecalledLibrarySignatureManager.InitIfRequired(LibrarySignatureType.LibraryPartInfo);

                return RecalledLibrarySignatureManager.IsRecalledLibrarySignature(HashOnLoad, LibrarySignatureType.LibraryPartInfo);
            }
        }

        /// <summary>
        /// is set after load by <see cref="FromXmlString(string, IConfigWithPartInfo, bool)"/>
        /// </summary>
        [XmlIgnore]
        public string HashOnLoad
        {
            get { return _HashOnLoad; }
            private set { _HashOnLoad = value; RaisePropertyChanged("HashOnLoad"); }
        }
        #endregion

        #region Non-Serialized fields backing
        /// <summary>
        /// <see cref="HadValidSignatureOnLoad"/>
        /// </summary>
        private bool _HadValidSignatureOnLoad = false;
        /// <summary>
        /// <see cref="HashOnLoad"/>
        /// </summary>
        private string _HashOnLoad;
        #endregion

        #region Hashing
        /// <summary>
        /// creates the SHA256 hash for the given xml content by converting it to byte via UTF8 encoding
        /// </summary>
        /// <param name="xmlinput">xml content to be converted</param>
        /// <returns>SHA256 hash; can be null if xmlinput is null or an exception occured</returns>
        public static string GetHashFromUTF8EncodedString(string xmlinput)
        {
            if (xmlinput == null)
                return null;

            try
            {
                using (var sha256 = SHA256.Create())
                {
                    var bytes = Encoding.UTF8.GetBytes(xmlinput);
                    // hyphens are only using for better readability of the hash.
                    return BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception) { }

            // Null also results when hashing throws, so callers must treat null as "no hash"
            // rather than as a hash value.
            return null;
        }

        /// <summary>
        /// file is opened and hashed which could be slow
        /// </summary>
        /// <param name="fullFileName">filename on disk which should be opened and hashed and matched against <see cref="HashOnLoad"/></param>
        /// <returns>true if the hash for the file on disk matches <see cref="HashOnLoad"/>; false if no hash has been created for <see cref="HashOnLoad"/></returns>
        public bool HashOnLoadMatchesFileOnDisk(string fullFileName)
        {
            // Returns false, not an exception, when there is no load hash, no file name or no
            // file.
            if (string.IsNullOrEmpty(HashOnLoad) || string.IsNullOrEmpty(fullFileName) || !File.Exists(fullFileName))
                return false;

            try
            {
                // ReadAllText decodes the file and strips any byte order mark, and the text is
                // re-encoded as UTF-8 without one. The comparison is therefore over text, not raw
                // file bytes.
                return GetHashFromUTF8EncodedString(File.ReadAllText(fullFileName)) == HashOnLoad;
            }
            catch (Exception) { }

            return false;
        }
        #endregion

        #region Default DemoKeys
        /// <summary>
        /// use <see cref="ApplicationSettings.ImplantLibraryPartInfoPublicKey"/> whenever possible
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private static string _DefaultPartInfoPublicKey = null;
        /// <summary>
        /// Public key of default key pair, use this if in doubt
        /// </summary>
        public static string DefaultPartInfoPublicKey
        {
            get
            {
                if (_DefaultPartInfoPublicKey == null)
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // The resource name is the executing assembly's name followed by
                    // ".LibraryPartInfoPublic.xml". When that resource is absent the getter
                    // returns null.
                    using (var stream = assembly.GetManifestResourceStream(string.Format("{0}.{1}", assembly.GetName().Name, "LibraryPartInfoPublic.xml")))
                    {
                        if (stream != null)
                            return new StreamReader(stream).ReadToEnd();
                    }
                }

                return _DefaultPartInfoPublicKey;
            }
        }

        /// <summary>
        /// use <see cref="ApplicationSettings.ImplantLibraryPartInfoPrivateKey"/> whenever possible
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private static string _DefaultPartInfoPrivateKey = null;
        /// <summary>
        /// Private Key of default key pair (Only for welnodor usage)
        /// </summary>
        public static string DefaultPartInfoPrivateKey
        {
            get
            {
                // The private key is looked up only when Viewer.CustomerID is 0. For every other
                // value the getter returns null without searching.
                if (Viewer.CustomerID == 0)
                {
                    if (_DefaultPartInfoPrivateKey == null)
                    {
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            try
                            {
                                var companyAttributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                                // Only assemblies whose company attribute contains the expected
                                // name, in lowercase, are searched. Assemblies that throw while
                                // being inspected are skipped.
                                if (companyAttributes.Length == 0 || !((AssemblyCompanyAttribute)companyAttributes[0]).Company.ToLowerInvariant().Contains("welnodor"))
                                    continue;

                                // Matching is by substring and the first match per assembly is
                                // used. The loop does not stop, so the last matching assembly
                                // wins.
                                var matchingResources = assembly.GetManifestResourceNames().Where(o => o.Contains("LibraryPartInfoPublicPrivate.xml")).ToList();
                                if (matchingResources.Any())
                                    _DefaultPartInfoPrivateKey = new StreamReader(assembly.GetManifestResourceStream(matchingResources.First())).ReadToEnd();
                            }
                            catch (Exception) { }
                        }
                    }

                    // Throws only in the CustomerID 0 case, when no loaded assembly supplied the
                    // resource.
                    if (_DefaultPartInfoPrivateKey == null)
                        throw new Exception("Could not find key for DefaultPartInfo. Make sure it is correctly embedded.");

                    return _DefaultPartInfoPrivateKey;
                }

                return null;
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads part info from the specified file on disk
        /// <see cref="FromXmlString"/>
        /// </summary>
        /// <param name="fullFileName">a file containing a part info</param>
        /// <param name="config">the config file to verify the signatures</param>
        /// <param name="ignoreSoftwareVersionConstraint">if true, ignore software version requirement and only check public key</param>
        /// <param name="preloadedContent">content that is already in memory, null to load content from disc.</param>
        /// <returns>the loaded part info; can be null if an error occured (file not found, no permissions, etc.)</returns>
        public static LibraryPartInfo LoadFromFile(string fullFileName, IConfigWithPartInfo config, bool ignoreSoftwareVersionConstraint = false, byte[] preloadedContent = null)
        {
            string xmlinput = null;
            // When preloadedContent is given, fullFileName is not read at all. The reader detects
            // the encoding from a byte order mark and otherwise uses UTF-8.
            if (preloadedContent != null)
            {
                using (MemoryStream contentStream = new MemoryStream(preloadedContent))
                using (StreamReader reader = new StreamReader(contentStream))
                    xmlinput = reader.ReadToEnd();
            }
            else
                xmlinput = File.ReadAllText(fullFileName);
            var part = FromXmlString(xmlinput, config, ignoreSoftwareVersionConstraint);
            return part;
        }

        private static readonly object _loadFromFileLock = new object();

        // LoadFromFile for callers on several threads: one load at a time. Without a config the signature is not checked.
        public static LibraryPartInfo LoadFromFileThreadSafe(string fullFileName, IConfigWithPartInfo config = null, bool ignoreSoftwareVersionConstraint = false)
        {
            lock (_loadFromFileLock)
                return LoadFromFile(fullFileName, config, ignoreSoftwareVersionConstraint);
        }

        // The file beside a library file that holds the key for its part infos: the library file name plus ".partInfoKey"
        // (a guess after FileExtension; the tree does not name this file).
        public static string DetermineLibraryPartInfoKeyPath(string librarySourceFilename)
        {
            return string.IsNullOrEmpty(librarySourceFilename) ? null : librarySourceFilename + ".partInfoKey";
        }
        #endregion

        #region (De-)Serialization
        /// <summary>
        /// Saves the current part info to the specified file on disk.
        /// </summary>
        /// <param name="fullFileName">file path where to save part info</param>
        public void SaveToFile(string fullFileName)
        {
            File.WriteAllText(fullFileName, ToXmlString());
        }

        /// <summary>
        /// Signs the current object and stores it to the specified file on disk.
        /// </summary>
        /// <param name="fullFileName">file path where to save part info</param>
        /// <param name="signaturePrivateKey">private key used for sign (<see cref="DefaultPartInfoPrivateKey"/>)</param>
        /// <param name="config">contains information about the affected infoConfig.xml, signatures and InfoSignatures</param>
        /// <param name="testIsSignedConfig">whether to test if the given config has <see cref="IConfigWithPartInfo.IsSignedConfig"/></param>
        /// <param name="verifyAllInfoSignatures">check all InfoSignatures for validity, not only the latest one</param>
        public void SaveToFileSigned(string fullFileName, RSA signaturePrivateKey, IConfigWithPartInfo config, bool testIsSignedConfig = true, bool verifyAllInfoSignatures = false)
        {
            // The signed document is written through ConvertXmlDocumentToString. ToXmlString would
            // re-serialize the members and lose the signature element.
            File.WriteAllText(fullFileName, ConvertXmlDocumentToString(Sign(signaturePrivateKey, config, testIsSignedConfig, verifyAllInfoSignatures)));
        }

        /// <summary>
        /// converts this into xml using <see cref="XmlSerializer"/>
        /// </summary>
        /// <returns>xml string of this</returns>
        public string ToXmlString()
        {
            // UTF-8 without a byte order mark, indented. ToXml keeps this indentation as
            // whitespace nodes, so it becomes part of the signed content.
            var xmlSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false, false), Indent = true, OmitXmlDeclaration = false };

            string xmlString = null;
            using (MemoryStream memoryStriam = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memoryStriam, xmlSettings))
                {
                    PartInfoXmlSerializer.Serialize(xmlWriter, this);
                    xmlWriter.Flush();
                    // XmlWriter.Create leaves CloseOutput false, so the memory stream stays
                    // readable after the writer is disposed.
                    memoryStriam.Position = 0;
                }

                using (StreamReader streamReader = new StreamReader(memoryStriam))
                    xmlString = streamReader.ReadToEnd();
            }

            return xmlString;
        }

        /// <summary>
        /// Static cache of the XML serializer
        /// </summary>
        static Lazy<XmlSerializer> _partInfoXmlSerializer = new Lazy<XmlSerializer>(() => {
            // The choice of serializer is fixed at first use. Changing the setting afterwards has
            // no effect in this process.
            return Config.ApplicationSettings.ImplantLibraryPartInfoUseXmlSerializerDll
                 ? ConfigBase.GetXmlSerializer(typeof(LibraryPartInfo))
                 : new XmlSerializer(typeof(LibraryPartInfo), null, null, new XmlRootAttribute("LibraryPartInfo"), null);
        });

        /// <summary>
        /// Returns the cached XmlSerializer
        /// </summary>
        private static XmlSerializer PartInfoXmlSerializer => _partInfoXmlSerializer.Value;

        /// <summary>
        /// Called on launch
        /// </summary>
        public static void PrepareXMLDeserializer()
        {
            // Forces creation of the lazy serializer at launch, so the first file load does not
            // pay for serializer setup.
            var test = PartInfoXmlSerializer;
        }

        /// <summary>
        /// <inheritdoc cref="ToXmlString"/>
        /// A <see cref="XmlDocument"/> will be returned.
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXml()
        {
            // PreserveWhitespace keeps the indented layout, so the signed document still matches
            // the text that FromXmlString later verifies.
            var doc = new XmlDocument() { PreserveWhitespace = true };
            doc.LoadXml(ToXmlString());
            return doc;
        }

        /// <summary>
        /// Converts xml document into string using <see cref="XmlWriter.Create(Stream)"/>
        /// </summary>
        /// <param name="xmldoc">document to convert to string</param>
        /// <returns>document serialized in string format</returns>
        public static string ConvertXmlDocumentToString(XmlDocument xmldoc)
        {
            string xmlString = null;
            using (MemoryStream memoryStriam = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memoryStriam))
                {
                    xmldoc.Save(xmlWriter);
                    xmlWriter.Flush();
                    // The reader detects and strips the byte order mark that the default writer
                    // settings emit, so the returned string starts with the declaration.
                    memoryStriam.Position = 0;
                }

                using (StreamReader streamReader = new StreamReader(memoryStriam))
                    xmlString = streamReader.ReadToEnd();
            }

            return xmlString;
        }

        /// <summary>
        /// this generates an XmlDocument from this with <see cref="ToXml"/> and signs it with the given <paramref name="signaturePrivateKey"/>, 
        /// the <paramref name="config"/>'s public key must match the given private key <paramref name="signaturePrivateKey"/>.
        /// Afterwards the signature is added as <see cref="AllowedInfoSignatures"/>, you must save the resulting XmlDocument.
        /// </summary>
        /// <param name="signaturePrivateKey">private key used for sign (<see cref="DefaultPartInfoPrivateKey"/>)</param>
        /// <param name="config">contains information about the affected infoConfig.xml, signatures and InfoSignatures</param>      
        /// <param name="testIsSignedConfig">whether to test if the given config has <see cref="IConfigWithPartInfo.IsSignedConfig"/></param>
        /// <param name="verifyAllInfoSignatures">check all InfoSignatures for validity, not only the latest one</param>
        /// <returns>signed XmlDocument, to produce a real xml file from it afterwards you must use <see cref="ConvertXmlDocumentToString(XmlDocument)"/></returns>
        public XmlDocument Sign(RSA signaturePrivateKey, IConfigWithPartInfo config, bool testIsSignedConfig = true, bool verifyAllInfoSignatures = false)
        {
            // check requirements
            if (config == null)
                throw new ArgumentException("Invalid config.xml (must be not null)");

            var configType = config.GetType();
            // Only GenericLibraryEntry<T> configs and ImplantConfig itself are accepted.
            // Subclasses of ImplantConfig fail the exact type check.
            var signLibraryPartInfoWrapper = configType.IsGenericType && configType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>);
            var signImplantConfig = configType == typeof(ImplantConfig);
            if (!signLibraryPartInfoWrapper && !signImplantConfig)
                throw new ArgumentException($"{config} neither implements {nameof(ILibraryDataForDentalScene)} or is an {nameof(ImplantConfig)}");

            // determine whether the signature is designed to fit size of content, or to be a fixed size.
            var genericSignatureSize = 0U;
            if (signLibraryPartInfoWrapper && configType.GetGenericArguments()[0].GetCustomAttribute<IncludeInGenericSignatureAttribute>() is IncludeInGenericSignatureAttribute att)
                genericSignatureSize = att.SignatureVersion;

            if (testIsSignedConfig)
            {
                // Passes if either of the two signed flags is set.
                if (!config.IsSignedConfig && !config.IsSignedConfigWhenIgnoringSoftwareVersionConstraint)
                    throw new ArgumentException("Invalid config.xml (IsSignedConfig is false)");
            }

            // check public key values
            var partInfoPublicKeyRSA = config.SelectedPartInfoPublicKey != null ? config.SelectedPartInfoPublicKey.RSA : new PartInfoKeyValue(DefaultPartInfoPublicKey, false).RSA;
            // Compares only the public parts, as XML text. The private key must belong to the
            // config's key, or to the default key when the config selects none.
            if (signaturePrivateKey.ToXmlString(false) != partInfoPublicKeyRSA.ToXmlString(false))
                throw new ArgumentException("Public key in config does not belong to private key.");

            // check info signatures
            if (AllowedInfoSignatures == null)
                AllowedInfoSignatures = new ObservableCollection<string>();

            // Walks every known signature version, newest first, and asks the config for its
            // signature of each version.
            foreach (var infoSignature in GenericInfoSignatureBase<EvreNor.SurgicalGuide.Sleeve>.AllSignatureVersionNumbersOrderedDescending.Select(v => config.InfoSignatureByVersion(v)))
            {
                // genericSignatureSize stays 0 when no attribute was found, and then every version
                // is considered. With a SignatureVersion of 3, for example, V1 and V2 are skipped.
                if (genericSignatureSize > 0 && infoSignature.Version < genericSignatureSize)
                    continue;

                // Empty signatures and the placeholder "not yet signed" (compared
                // case-insensitively) are never added to the list.
                if (!string.IsNullOrEmpty(infoSignature.Signature) && !infoSignature.Signature.Equals("not yet signed", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (infoSignature.Version < 3 && partInfoPublicKeyRSA.ToXmlString(false) != DefaultPartInfoPublicKey)
                        throw new ArgumentException("InfoSignature < V3 and custom key not allowed. Either sign with InfoSignature >= V3 or use default key.");

                    if (verifyAllInfoSignatures)
                    {
                        // NOTE: different to library entry and other files
                        // we used a string expression for the signature verification
                        if (!(infoSignature is InfoSignatureV1 && config is ImplantConfig
                                ? ImplantHelper.UseConfiguration((config as ImplantConfig).SelectedLibraryEntry) == infoSignature.Signature
                                : infoSignature.VerifySignature()))
                            throw new ArgumentException("InfoSignature" + "V" + infoSignature.Version + " is invalid.");
                    }

                    // Existing entries are kept and no duplicates are added, so signing only ever
                    // grows the list.
                    if (!AllowedInfoSignatures.Contains(infoSignature.Signature))
                        AllowedInfoSignatures.Add(infoSignature.Signature);
                }
            }

            // sign
            var xmlDoc = ToXml();
            // no need to test if the config has IsSignedConfig == false.
            // NOTE: signing the xml of the info file instead of a hash of the current members will prevent changing of cultureinfo after signing
            XMLSignatures.SignXml(xmlDoc, signaturePrivateKey, true);

            return xmlDoc;
        }

        /// <summary>
        /// returns the public key of the <paramref name="config"/> if the config is valid and signed and its required InfoSignature is part of <see cref="AllowedInfoSignatures"/>
        /// </summary>
        /// <param name="config">the config file to verify the signatures</param>
        /// <param name="ignoreSoftwareVersionConstraint">if true, ignore software version requirement and only check public key</param>
        /// <returns>the public key to verify the signature with; null if the config cannot be used for verification</returns>
        public RSA GetVerifiedPublicKeyOrNullFromConfig(IConfigWithPartInfo config, bool ignoreSoftwareVersionConstraint)
        {
            // The config is usable if IsSignedConfig is set, or if ignoreSoftwareVersionConstraint
            // is true and IsSignedConfigWhenIgnoringSoftwareVersionConstraint is set. Any other
            // config yields null.
            if (config == null || !config.IsValid || (!config.IsSignedConfig && (!ignoreSoftwareVersionConstraint || !config.IsSignedConfigWhenIgnoringSoftwareVersionConstraint)))
                return null;

            var partInfoPublicKeyRSA = config.SelectedPartInfoPublicKey != null ? config.SelectedPartInfoPublicKey.RSA : new PartInfoKeyValue(DefaultPartInfoPublicKey, false).RSA;
            var requiredInfoSignature = config.RequiredInfoSignatureCached;
            // An InfoSignature below V3 is accepted only with the default public key. The keys are
            // compared as the XML text of their public parameters.
            if (requiredInfoSignature.Version < 3 && partInfoPublicKeyRSA.ToXmlString(false) != DefaultPartInfoPublicKey)
                return null;

            // The file must list the config's required InfoSignature. A null or empty list always
            // gives null.
            if (!AllowedInfoSignaturesSpecified || !AllowedInfoSignatures.Contains(requiredInfoSignature.Signature))
                return null;

            return partInfoPublicKeyRSA;
        }
        #endregion

        #region Deserialization
        /// <static>
        /// Deserializes xml data into this. 
        /// sets <see cref="HashOnLoad"/> and
        /// sets <see cref="HadValidSignatureOnLoad"/> (this is only true with latest <see cref="DefaultPartInfoPrivateKey"/>)
        /// use directly after loading
        /// </static>
        /// <param name="xmlinput">xml string which can be deserialized with this class's members</param>
        /// <param name="config">the config file to verify the signatures</param>
        /// <param name="ignoreSoftwareVersionConstraint">if true, ignore software version requirement and only check public key</param>
        /// <returns>deserialized instance of this with signatures checked</returns>
        public static LibraryPartInfo FromXmlString(string xmlinput, IConfigWithPartInfo config, bool ignoreSoftwareVersionConstraint)
        {
            using (var reader = new StringReader(xmlinput))
            {
                var restored = (LibraryPartInfo)PartInfoXmlSerializer.Deserialize(reader);
                // The hash is taken from the text exactly as read, before any re-serialization.
                // Reformatting the file, even whitespace alone, gives a different hash, so recall
                // lookups and HashOnLoadMatchesFileOnDisk no longer match.
                restored.HashOnLoad = GetHashFromUTF8EncodedString(xmlinput);

                // if no config is specified, the InfoSignature cannot be checked
                if (config != null)
                {
                    var keyValue = restored.GetVerifiedPublicKeyOrNullFromConfig(config, ignoreSoftwareVersionConstraint);
                    // This is set to true even when keyValue is null. So true together with
                    // HadValidSignatureOnLoad false means either the config was rejected or the
                    // signature did not verify.
                    restored.SignatureWasCheckedOnLoad = true;

                    if (keyValue != null)
                    {
                        try
                        {
                            // NOTE: signing the xml of the info file instead of a hash of the current members will prevent changing of cultureinfo after signing
                            var xml = new XmlDocument();
                            // Sign also keeps whitespace through ToXml. Without this, indentation
                            // nodes would be dropped and the digest would differ from the one that
                            // was signed.
                            xml.PreserveWhitespace = true;
                            xml.LoadXml(xmlinput);
                            // A parse or verification exception is swallowed, and
                            // HadValidSignatureOnLoad then stays false.
                            restored.HadValidSignatureOnLoad = XMLSignatures.VerifyXml(xml, keyValue, false);
                        }
                        catch (Exception) { }
                    }
                }
                else
                    restored.SignatureWasCheckedOnLoad = false;

                return restored;
            }
        }      
        #endregion

        #region Serialization event

        [OnDeserialized]
        protected void OnLibraryPartInfoDeserialized(StreamingContext context)
        {
            // Only the first Part is inspected. An event is logged when more than one of its
            // PartInfos lacks a language string.
            var legacyPartInfosFound = Parts?.FirstOrDefault()?.PartInfos?.Where(pi => !pi.LanguageStringSpecified);

            // Should always be 1, un-serialized PartInfos are bugged!
            if (legacyPartInfosFound != null && legacyPartInfosFound.Count() > 1)
                ErrorReporting.AddSessionEvent($"LibraryPartInfoWithPotentiallyBrokenCultureInfoDeserialized(PartName={legacyPartInfosFound.First().PartName}, partInfosWithUnspecifiedLanguage={legacyPartInfosFound.Count()})");
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>Occurs when a property value changes.</summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Checks if a property already matches the desired value.  Sets the property and notifies listeners only when necessary.</summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  This value is optional and can be provided automatically when invoked from compilers that support CallerMemberName.</param>
        /// <returns>True if the value was changed, false if the existing value matched the desired value.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(field, value))
                return false;

            field = value;

            this.RaisePropertyChanged(propertyName);

            return true;
        }

        /// <summary>Raises this object's PropertyChanged event.</summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This value is optional and can be provided automatically when invoked from compilers that support <see cref="T:System.Runtime.CompilerServices.CallerMemberNameAttribute"/>.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        #endregion

        #region Constructor

        public LibraryPartInfo()
        {
            // Constructor for serialization operations
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="copyFromThis"></param>
        public LibraryPartInfo(LibraryPartInfo copyFromThis)
        {
            // The load state is copied, so a clone reports the same signature and recall status as
            // its source.
            HashOnLoad = copyFromThis.HashOnLoad;
            HadValidSignatureOnLoad = copyFromThis.HadValidSignatureOnLoad;
            SignatureWasCheckedOnLoad = copyFromThis.SignatureWasCheckedOnLoad;

            if (copyFromThis.AllowedInfoSignatures != null)
            {
                // A new list is created, so later edits to the copy's signatures leave the source
                // untouched.
                AllowedInfoSignatures = new ObservableCollection<string>();
                foreach (var it in copyFromThis.AllowedInfoSignatures)
                    AllowedInfoSignatures.Add(it);
            }

            if (copyFromThis.Parts != null)
            {
                Parts = new ObservableCollection<Part>();
                foreach (var it in copyFromThis.Parts)
                    Parts.Add(it.Clone() as Part);
            }
        }

        /// <summary>
        /// Clone method
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new LibraryPartInfo(this);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is LibraryPartInfo))
                return false;

            // This is reference equality, since the type defines no == operator.
            if (this == obj)
                return true;

            var compareTo = obj as LibraryPartInfo;

            // The load state is part of equality. Identical members loaded from differently
            // formatted text compare unequal.
            if (!object.Equals(this.HashOnLoad, compareTo.HashOnLoad))
                return false;
            if (this.HadValidSignatureOnLoad != compareTo.HadValidSignatureOnLoad)
                return false;
            if (this.SignatureWasCheckedOnLoad != compareTo.SignatureWasCheckedOnLoad)
                return false;

            // A null list and a non-null list are unequal, even if the non-null one is empty.
            // Signatures compare in order.
            if (this.AllowedInfoSignatures == null != (compareTo.AllowedInfoSignatures == null))
                return false;
            if (this.AllowedInfoSignatures != null && compareTo.AllowedInfoSignatures != null)
            {
                if (this.AllowedInfoSignatures.Count != compareTo.AllowedInfoSignatures.Count)
                    return false;

                for (int index = 0; index < AllowedInfoSignatures.Count; index++)
                {
                    if (!object.Equals(this.AllowedInfoSignatures[index], compareTo.AllowedInfoSignatures[index]))
                        return false;
                }
            }

            // Both null counts as equal. Exactly one null falls through to false at the end.
            if (this.Parts == null && compareTo.Parts == null)
                return true;

            if (this.Parts != null && compareTo.Parts != null)
            {
                if (this.Parts.Count != compareTo.Parts.Count)
                    return false;

                for (int index = 0; index < Parts.Count; index++)
                {
                    if (!object.Equals(this.Parts[index], compareTo.Parts[index]))
                        return false;
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Uses only values that Equals also compares, so equal objects hash alike. With no
            // hash and no parts the result is 27.
            int hashCode = 27;

            if (HashOnLoad != null)
                hashCode = (13 * hashCode) + HashOnLoad.GetHashCode();

            if (Parts != null && Parts.Count > 0)
            {
                hashCode = (13 * hashCode) + this.Parts[0].GetHashCode();
                hashCode = (13 * hashCode) + this.Parts.Count;
            }

            return hashCode;
        }
        #endregion

    }
}
