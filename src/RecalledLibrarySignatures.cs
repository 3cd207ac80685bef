/*
 * Keeps the set of recalled library signatures and answers whether a given signature is recalled
 * for this software. InitIfRequired loads, once, a list embedded in the assembly and then every
 * *.recalledLibrarySignatures file found in a fixed set of configuration directories. Both paths
 * feed AddEntries, which keeps entries whose constraint fits this build in a static dictionary
 * keyed by signature text. AddEntries also drops duplicates, refreshes traceability metadata and
 * raises RecalledLibrarySignaturesChanged. IsRecalledLibrarySignature then applies the full
 * constraint, including application modes, and the signature type. All shared state is guarded by
 * locking the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using DentalConfig;

namespace EvreNor
{
  /// <summary>
  /// One recall entry as read from XML: signature text, its type and an optional software version
  /// constraint.
  /// </summary>
  [welnodor.GenerateXmlSerializerInclude]
  public class RecalledLibrarySignature
  {
    [XmlAttribute("Type")]
    public string SignatureTypeStringXml;
    private LibrarySignatureType? _SignatureType;
    [XmlIgnore]
    public LibrarySignatureType SignatureType
    {
      // Parses the XML string lazily and caches the result. Empty or unparsable text yields
      // Unknown, and the string is read only on the first get. The setter updates both fields
      // together.
      get
      {
        if (this._SignatureType.HasValue)
          return this._SignatureType.Value;
        this._SignatureType = new LibrarySignatureType?(LibrarySignatureType.Unknown);
        if (!string.IsNullOrEmpty(this.SignatureTypeStringXml))
        {
          LibrarySignatureType result = LibrarySignatureType.Unknown;
          if (Enum.TryParse<LibrarySignatureType>(this.SignatureTypeStringXml, out result))
            this._SignatureType = new LibrarySignatureType?(result);
        }
        return this._SignatureType.Value;
      }
      set
      {
        this.SignatureTypeStringXml = value.ToString();
        this._SignatureType = new LibrarySignatureType?(value);
      }
    }

    /// <summary>
    /// Unknown on either side matches any type; for example, an entry of type Unknown matches a
    /// query for every real type.
    /// </summary>
    public bool SignatureTypeMatches(LibrarySignatureType type)
    {
      Trace.Assert(type != LibrarySignatureType.Unknown);
      return type == LibrarySignatureType.Unknown || this.SignatureType == LibrarySignatureType.Unknown || type == this.SignatureType;
    }

    [XmlAttribute]
    public string Signature;
    public EvreNorSoftwareVersionConstraint SoftwareVersionConstraint;

    /// <summary>
    /// Same signature text, compared case-sensitively, the same parsed type, and constraints that
    /// are both null or describe the same limits for this build.
    /// </summary>
    public bool IsSameRecallForThisRunningSoftware(
      RecalledLibrarySignature rl)
    {
      if (rl == null || !string.Equals(this.Signature, rl.Signature) || this.SignatureType != rl.SignatureType)
        return false;
      if (this.SoftwareVersionConstraint != null)
      {
        if (rl.SoftwareVersionConstraint == null || !this.SoftwareVersionConstraint.IsSameConstraintForThisRunningSoftware(rl.SoftwareVersionConstraint))
          return false;
      }
      else if (rl.SoftwareVersionConstraint != null)
        return false;
      return true;
    }
  }

  /// <summary>
  /// XML root of a signature file; Version and TimeStamp are only logged.
  /// </summary>
  [welnodor.GenerateXmlSerializerInclude]
  public class RecalledLibrarySignatures
  {
    public int? Version;
    public string TimeStamp;
    [XmlArray("Entries")]
    [XmlArrayItem("Entry")]
    public List<RecalledLibrarySignature> Entries = new List<RecalledLibrarySignature>();
  }

  [welnodor.GenerateXmlSerializerIgnore]
  public class RecalledLibrarySignatureManager
  {
    /// <summary>
    /// Signature text maps to every distinct entry for it. The dictionary also serves as the lock
    /// object for all manager state.
    /// </summary>
    private static Dictionary<string, List<RecalledLibrarySignature>> _SignatureDictionary = new Dictionary<string, List<RecalledLibrarySignature>>();
    /// <summary>
    /// Set after the first load attempt, even when files failed, so later calls skip loading.
    /// </summary>
    private static bool _TriedLoadingConfigFiles = false;
    public static event EventHandler RecalledLibrarySignaturesChanged;

    /// <summary>
    /// Adds entries under the lock, then does reporting and raises the event outside it.
    /// </summary>
    public static void AddEntries(List<RecalledLibrarySignature> entries)
    {
      if (entries == null || entries.Count == 0)
        return;
      List<RecalledLibrarySignature> addedEntries = new List<RecalledLibrarySignature>();
      int recalledLibrarySignatureCount;
      lock (RecalledLibrarySignatureManager._SignatureDictionary)
      {
        foreach (RecalledLibrarySignature entry in entries)
        {
          // Entries with empty signatures, or whose constraint fails for this build, are not
          // stored. Application mode checks wait until IsRecalledLibrarySignature.
          if (!string.IsNullOrEmpty(entry.Signature) && (entry.SoftwareVersionConstraint == null || entry.SoftwareVersionConstraint.IsMatchIgnoringApplicationModeAndApplicationSettings))
          {
            List<RecalledLibrarySignature> recalledLibrarySignatureList = (List<RecalledLibrarySignature>) null;
            if (!RecalledLibrarySignatureManager._SignatureDictionary.TryGetValue(entry.Signature, out recalledLibrarySignatureList))
            {
              recalledLibrarySignatureList = new List<RecalledLibrarySignature>();
              RecalledLibrarySignatureManager._SignatureDictionary[entry.Signature] = recalledLibrarySignatureList;
            }
            else if (recalledLibrarySignatureList.Any<RecalledLibrarySignature>((Func<RecalledLibrarySignature, bool>) (r => r.IsSameRecallForThisRunningSoftware(entry))))
              continue;
            recalledLibrarySignatureList.Add(entry);
            addedEntries.Add(entry);
          }
        }
        // Captured inside the lock so the logged total agrees with the additions.
        recalledLibrarySignatureCount = RecalledLibrarySignatureManager._SignatureDictionary.Count;
      }
      if (addedEntries.Count <= 0)
        return;
      // Runs only when something was actually added.
      RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSession();
      if (Config.ApplicationSettings.RecalledLibrarySignatureManagerLogOutput || Config.ApplicationSettings.RecalledLibrarySignatureManagerLogToErrorReporting)
      {
        string key = "RecalledLibrarySignatures";
        string previousLog = ErrorReporting.GetMetaData(key) ?? "";
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(previousLog);
        // Lists every entry passed in, including ones filtered out or already present, appended to
        // the earlier log text.
        foreach (RecalledLibrarySignature entry in entries)
          stringBuilder.AppendLine(entry.SignatureType.ToString() + "(" + entry.Signature + ");");
        // Line breaks become "|" so the accumulated log stays on one line.
        string log = stringBuilder.ToString().Replace(Environment.NewLine, "|");
        if (Config.ApplicationSettings.RecalledLibrarySignatureManagerLogToErrorReporting)
          ErrorReporting.AddMetaData(key, log, !Config.ApplicationSettings.RecalledLibrarySignatureManagerLogOutput);
        else if (Config.ApplicationSettings.RecalledLibrarySignatureManagerLogOutput)
          Trace.WriteLine("AddedRecalledLibrarySignatures(" + (object) addedEntries.Count + "/" + (object) recalledLibrarySignatureCount + ") : " + log);
      }
      // Copying the delegate before the null check keeps a concurrent unsubscribe from nulling it
      // between check and call. The sender is the input list.
      EventHandler signaturesChanged = RecalledLibrarySignatureManager.RecalledLibrarySignaturesChanged;
      if (signaturesChanged == null)
        return;
      signaturesChanged((object) entries, new EventArgs());
    }

    public static void AddEntries(string recalledLibrarySignaturesFileName)
    {
      // A missing or empty path is ignored silently.
      if (string.IsNullOrEmpty(recalledLibrarySignaturesFileName) || !File.Exists(recalledLibrarySignaturesFileName))
        return;
      try
      {
        Trace.WriteLine("RecalledLibrarySignatures(Loading " + recalledLibrarySignaturesFileName + ")...");
        // FileShare.ReadWrite lets the file be opened while other processes hold it open for
        // writing.
        using (Stream inputStream = File.Open(recalledLibrarySignaturesFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          RecalledLibrarySignatures recalledLibrarySignatures = ConfigBase.GetXmlSerializer(typeof (RecalledLibrarySignatures)).Deserialize(inputStream) as RecalledLibrarySignatures;
          Trace.WriteLine("RecalledLibrarySignatures(Adding " + recalledLibrarySignaturesFileName + ") Version=" + (object) recalledLibrarySignatures.Version + " Timestamp=" + recalledLibrarySignatures.TimeStamp + " Entries=" + (object) recalledLibrarySignatures.Entries.Count);
          ErrorReporting.AddSessionEvent("RecalledLibrarySignatures(Adding " + recalledLibrarySignaturesFileName + ") Version=" + (object) recalledLibrarySignatures.Version + " Timestamp=" + recalledLibrarySignatures.TimeStamp + " Entries=" + (object) recalledLibrarySignatures.Entries.Count);
          RecalledLibrarySignatureManager.AddEntries(recalledLibrarySignatures.Entries);
        }
      }
      catch (Exception ex)
      {
        // Any failure, including a root of another type that leaves the cast null, is reported
        // here and the call returns normally.
        ErrorReporting.HandleException(new Exception("Error loading RecalledLibrarySignatures file from:" + recalledLibrarySignaturesFileName, ex), false);
      }
    }

    public static bool InitializedOnce => RecalledLibrarySignatureManager._TriedLoadingConfigFiles;

    /// <summary>
    /// The type argument is only logged. The load runs once, but the session events and the
    /// empty-set traceability update run on every call.
    /// </summary>
    public static void InitIfRequired(LibrarySignatureType type)
    {
      ErrorReporting.AddSessionEvent("RecalledLibrarySignatures.InitIfRequired(Type=" + type.ToString() + ")");
      Stopwatch stopwatch = Stopwatch.StartNew();
      bool flag;
      // Loading happens entirely inside the lock, so concurrent callers wait for it. The nested
      // AddEntries calls take the same lock again, which Monitor allows on the owning thread.
      lock (RecalledLibrarySignatureManager._SignatureDictionary)
      {
        if (!RecalledLibrarySignatureManager._TriedLoadingConfigFiles)
        {
          ErrorReporting.AddSessionEvent("RecalledLibrarySignatureManager.InitIfRequiredStarted");
          Assembly executingAssembly = Assembly.GetExecutingAssembly();
          // Resource name is the assembly name plus a fixed suffix.
          string resourceName = executingAssembly.GetName().Name + ".Properties.Default.recalledLibrarySignatures";
          try
          {
            Trace.WriteLine("RecalledLibrarySignatures(static)...");
            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(resourceName))
            {
              if (manifestResourceStream == null)
                throw new Exception("Ressource not found:" + resourceName);
              RecalledLibrarySignatureManager.AddEntries((ConfigBase.GetXmlSerializer(typeof (RecalledLibrarySignatures)).Deserialize(manifestResourceStream) as RecalledLibrarySignatures).Entries);
            }
            Trace.WriteLine("RecalledLibrarySignatures(static) done");
          }
          catch (Exception ex)
          {
            ErrorReporting.HandleException(ex, false);
            // Failing to load the built-in list ends the process rather than running without it.
            Environment.Exit(-234234);
          }
          List<string> source = new List<string>()
          {
            Config.ApplicationSettings.AppDir,
            Application.StartupPath,
            Config.ApplicationSettings.ImplantLibDir,
            Config.ApplicationSettings.LibDir,
            Config.ApplicationSettings.UserSettingsDirectory,
            Config.ApplicationSettings.AuthorizationDirUserOnly,
            Config.ApplicationSettings.AuthorizationDirSharedUsers,
            Config.ApplicationSettings.SurgicalGuideLibDir
          };
          List<string> stringList = new List<string>();
          HashSet<string> stringSet = new HashSet<string>();
          foreach (string str in source)
          {
            // The HashSet drops repeated paths, comparing exact strings, so the same folder
            // written with a different case or trailing separator is scanned twice.
            if (!string.IsNullOrEmpty(str) && stringSet.Add(str))
            {
              try
              {
                if (Directory.Exists(str))
                {
                  // Only the top level of each folder is searched. Errors for one folder are
                  // swallowed so the rest are still scanned.
                  string[] files = Directory.GetFiles(str, "*.recalledLibrarySignatures", SearchOption.TopDirectoryOnly);
                  if (files != null)
                    stringList.AddRange((IEnumerable<string>) files);
                }
              }
              catch (Exception)
              {
              }
            }
          }
          // Files load in folder order, and each file's failures stay contained.
          foreach (string recalledLibrarySignaturesFileName in stringList)
          {
            try
            {
              RecalledLibrarySignatureManager.AddEntries(recalledLibrarySignaturesFileName);
            }
            catch
            {
            }
          }
          RecalledLibrarySignatureManager._TriedLoadingConfigFiles = true;
        }
        flag = RecalledLibrarySignatureManager._SignatureDictionary.Count > 0;
        ErrorReporting.AddSessionEvent("RecalledLibrarySignatureManager.InitIfRequiredFinished(Count=" + (object) RecalledLibrarySignatureManager._SignatureDictionary.Count + ")");
      }
      // With no entries, AddEntries never refreshed the traceability data, so it is done here to
      // record the empty set.
      if (!flag)
        RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSession();
      ErrorReporting.AddSessionEvent("RecalledLibrarySignatures.InitIfRequiredEnded(Type=" + type.ToString() + ", EllapsedTimeMS=" + (object) stopwatch.ElapsedMilliseconds + ")");
    }

    /// <summary>
    /// Exact-text lookup, then the first entry whose full constraint holds now, including mode
    /// flags, and whose type matches. For example, an entry limited to chairside mode counts only
    /// while ChairsideMode is on.
    /// </summary>
    public static bool IsRecalledLibrarySignature(
      string Signature,
      LibrarySignatureType type)
    {
      if (string.IsNullOrEmpty(Signature))
        return false;
      Trace.Assert(type != LibrarySignatureType.Unknown);
      lock (RecalledLibrarySignatureManager._SignatureDictionary)
      {
        List<RecalledLibrarySignature> recalledLibrarySignatureList = (List<RecalledLibrarySignature>) null;
        if (RecalledLibrarySignatureManager._SignatureDictionary.TryGetValue(Signature, out recalledLibrarySignatureList))
        {
          foreach (RecalledLibrarySignature recalledLibrarySignature in recalledLibrarySignatureList)
          {
            if ((recalledLibrarySignature.SoftwareVersionConstraint == null || recalledLibrarySignature.SoftwareVersionConstraint.IsMatch) && recalledLibrarySignature.SignatureTypeMatches(type))
              return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Publishes a fingerprint of the recall set to ErrorReporting metadata, and writes the
    /// per-type counts only when the fingerprint changes.
    /// </summary>
    public static void UpdateMinimumTraceabilityRecordsInErrorReportingAndSession()
    {
      try
      {
        ErrorReporting.AddSessionEvent("RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSessionStarted");
        string hash1 = "";
        Dictionary<LibrarySignatureType, int> dictionary = new Dictionary<LibrarySignatureType, int>();
        int recalledLibrarySignatureCount = 0;
        string key;
        string s;
        LibrarySignatureType librarySignatureType;
        lock (RecalledLibrarySignatureManager._SignatureDictionary)
        {
          // Keys are joined with "|" in the dictionary's enumeration order.
          s = string.Join<string>("|", (IEnumerable<string>) RecalledLibrarySignatureManager._SignatureDictionary.Keys);
          recalledLibrarySignatureCount = RecalledLibrarySignatureManager._SignatureDictionary.Count;
          if (s.Length > 0)
          {
            // SHA-256 of the ASCII bytes, as 64 lowercase hex characters. An empty set leaves the
            // hash as the empty string.
            using (SHA256 shA256 = SHA256.Create())
              hash1 = BitConverter.ToString(shA256.ComputeHash(Encoding.ASCII.GetBytes(s))).Replace("-", "").ToLowerInvariant();
          }
          // Every enum value starts at zero so each type gets a count entry, even when it has
          // none.
          foreach (LibrarySignatureType key1 in Enum.GetValues(typeof (LibrarySignatureType)).Cast<LibrarySignatureType>())
            dictionary[key1] = 0;
          foreach (List<RecalledLibrarySignature> recalledLibrarySignatureList in RecalledLibrarySignatureManager._SignatureDictionary.Values)
          {
            if (recalledLibrarySignatureList != null)
            {
              // Counts entries, not keys: one signature stored with two constraints adds two.
              foreach (RecalledLibrarySignature recalledLibrarySignature in recalledLibrarySignatureList)
              {
                Dictionary<LibrarySignatureType, int> dictionary2 = dictionary;
                librarySignatureType = recalledLibrarySignature.SignatureType;
                LibrarySignatureType key1 = librarySignatureType;
                int num = dictionary2[key1] + 1;
                dictionary2[key1] = num;
              }
            }
          }
        }
        key = "RecalledLibrarySignaturesHashOverAll";
        // The hash covers keys only, so another entry under an existing signature leaves it
        // unchanged and skips the count refresh. Missing metadata returns null, which never equals
        // even an empty hash, so the first call always writes.
        if (!string.Equals(ErrorReporting.GetMetaData(key), hash1))
        {
          ErrorReporting.AddSessionEvent("RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSessionEndedWithNewHash(AllHash=" + hash1 + ")");
          ErrorReporting.AddSessionEvent("RecalledLibrarySignaturesHashOverAllChanged(Hash=" + hash1 + ", Count=" + (object) recalledLibrarySignatureCount + ")");
          ErrorReporting.AddMetaData(key, hash1, false);
          ErrorReporting.AddMetaData("RecalledLibrarySignaturesCount", recalledLibrarySignatureCount.ToString(), false);
          foreach (LibrarySignatureType key2 in dictionary.Keys)
          {
            string metaDataKey = "RecalledLibrarySignaturesCountOfType_" + key2.ToString();
            string count = dictionary[key2].ToString();
            ErrorReporting.AddMetaData(metaDataKey, count, false);
          }
        }
        else
          ErrorReporting.AddSessionEvent("RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSessionEndedWithSameHash(AllHash=" + hash1 + ")");
      }
      catch (Exception ex)
      {
        // Failures here are reported but never reach the caller.
        ErrorReporting.HandleException(new Exception("RecalledLibrarySignatureManager.UpdateMinimumTraceabilityRecordsInErrorReportingAndSession crash", ex), false);
      }
    }
  }
}
