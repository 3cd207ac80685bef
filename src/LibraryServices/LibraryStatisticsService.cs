/*
 * Records installed and used libraries as string and integer values under per-type and per-folder
 * registry keys. Callers first register installed entries in memory with RegisterInstalledLibrary.
 * They then call Persist once per library type, which writes discovery values for the matching
 * entries and a search summary on the type key. RegisterUsedLibrary writes usage values straight
 * away. Values carry a date string and AppDirHashMD5, and signatures are stored as upper-case MD5
 * hex. All three public methods do nothing when IsEnabled is false, which is the case in unit test
 * mode.
 */
using DentalConfig;
using welnodor.Maintenance;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace EvreNor.LibraryServices;

public class LibraryStatisticsService : ILibraryStatisticsService
{
    /// <summary>
    /// Internal and mutable, so it can change after construction; every public method checks it
    /// before touching the registry.
    /// </summary>
    internal bool IsEnabled = !Config.ApplicationSettings.UnitTestMode;
    /// <summary>
    /// Written next to each date, so every value records which application directory wrote it.
    /// </summary>
    internal string AppDirHashMD5 = Config.ApplicationSettings.AppDirHashMD5;

    /// <summary>
    /// Guarded by locking the list itself. Nothing in this class removes entries, so each Persist
    /// call rewrites every entry of its type registered so far.
    /// </summary>
    private readonly List<LibraryStatisticsEntry> _registeredInstalledLibraries = new();
    /// <summary>
    /// Serializes whole Persist runs. It is separate from the list lock, so registration is not
    /// blocked while registry writes are in progress.
    /// </summary>
    private readonly object _lockPersist = new();

    /// <summary>
    /// Root under which GetRegistryKey appends the library type and an optional folder name.
    /// </summary>
    public static readonly string BaseRegistryKey = @"Software\DentalCAD\libraries";

    public void RegisterInstalledLibrary(LibraryStatisticsEntry entry)
    {
        // The null check runs before the enabled check, so a null entry throws even in unit test
        // mode.
        ArgumentNullException.ThrowIfNull(entry);
        if (!IsEnabled)
        {
            return;
        }

        lock (_registeredInstalledLibraries)
        {
            _registeredInstalledLibraries.Add(entry);
        }
    }

    public void Persist(string libraryType)
    {
        if (!IsEnabled)
        {
            return;
        }

        LibraryStatisticsEntry[] toPersist = null;
        // Takes a snapshot under the list lock, so the loop iterates a stable copy while other
        // threads keep registering.
        lock (_registeredInstalledLibraries)
        {
            toPersist = _registeredInstalledLibraries.ToArray();
        }

        // Uses the session start time rather than now, so every value Persist writes in one
        // session carries the same date string.
        var persistDateString = GetDateString(ErrorReporting.StartTime.ToUniversalTime());

        Monitor.Enter(_lockPersist);
        try
        {
            var typeFoundFolders = 0;
            var typeSuccessfullyPersisted = 0;
            var sw = Stopwatch.StartNew();
            Exception firstException = null;

            // Entries of other library types are skipped and not counted.
            foreach (var (LibraryType, Name, FolderName, SignatureComposed) in toPersist)
            {
                if (LibraryType != libraryType)
                {
                    continue;
                }

                typeFoundFolders++;

                // Each entry has its own try, so one failing folder key does not stop the rest; a
                // failure only leaves typeSuccessfullyPersisted lower.
                try
                {
                    var keyFolder = new RegistryEditorBase(GetRegistryKey(libraryType, FolderName));

                    // FIRST_FOUND values are written once, while they are empty; the FOUND values
                    // below are overwritten on every run.
                    if (string.IsNullOrWhiteSpace(keyFolder.GetString("FIRST_FOUND_DATEUTC")))
                    {
                        keyFolder.SetString("FIRST_FOUND_DATEUTC", persistDateString);
                        keyFolder.SetString("FIRST_FOUND_CADAPPDIRMD5", AppDirHashMD5);
                    }
                    keyFolder.SetString("FOUND_DATEUTC", persistDateString);
                    keyFolder.SetString("FOUND_CADAPPDIRMD5", AppDirHashMD5);

                    // A blank Name skips the per-name values, so FOUND_TYPE keeps whatever name
                    // was stored before.
                    if (!string.IsNullOrWhiteSpace(Name))
                    {
                        keyFolder.SetString("FOUND_TYPE", Name);
                        keyFolder.SetString($"FOUND_TYPE_{Name}_DATEUTC", persistDateString);
                        keyFolder.SetString($"FOUND_TYPE_{Name}_CADAPPDIRMD5", AppDirHashMD5);
                    }

                    var persistLibrarySignatureComposedCurrentHashMD5 = GetMD5HashForSignature(SignatureComposed);
                    var persistLibrarySignatureComposedStoredHashMD5 = keyFolder.GetString("FOUND_SIGNATUREMD5");
                    // The stored hash is replaced when none is stored, or when the current hash is
                    // non-empty and differs. A blank signature hashes to an empty string, so it
                    // never overwrites an existing stored hash.
                    if (string.IsNullOrWhiteSpace(persistLibrarySignatureComposedStoredHashMD5) || (!string.IsNullOrWhiteSpace(persistLibrarySignatureComposedCurrentHashMD5) && (persistLibrarySignatureComposedCurrentHashMD5 != persistLibrarySignatureComposedStoredHashMD5)))
                    {
                        keyFolder.SetString("FOUND_SIGNATUREMD5", persistLibrarySignatureComposedCurrentHashMD5);
                    }
                    // These per-hash values are always written; with a blank signature the names
                    // contain an empty hash, as in FOUND_SIGNATUREMD5__DATEUTC.
                    keyFolder.SetString($"FOUND_SIGNATUREMD5_{persistLibrarySignatureComposedCurrentHashMD5}_CADAPPDIRMD5", AppDirHashMD5);
                    keyFolder.SetString($"FOUND_SIGNATUREMD5_{persistLibrarySignatureComposedCurrentHashMD5}_DATEUTC", persistDateString);

                    typeSuccessfullyPersisted++;
                }
                catch (Exception ex)
                {
                    // Only the first failure in a run is reported to ErrorReporting; later
                    // failures only update firstException.
                    if (firstException == null)
                    {
                        ErrorReporting.HandleException(new Exception("PersistInstalledLibrariesException", ex), true, $"LibraryType={libraryType}, LibraryFolderName={FolderName}");
                    }
                    firstException = ex;
                }
            }

            try
            {
                // A null folder name makes GetRegistryKey return the type key itself. This summary
                // is written even when no entry matched, and then LAST_SEARCH_COUNT is 0.
                var keyType = new RegistryEditorBase(GetRegistryKey(libraryType, null));

                if (string.IsNullOrWhiteSpace(keyType.GetString("FIRST_SEARCH_DATEUTC")))
                {
                    keyType.SetString("FIRST_SEARCH_DATEUTC", persistDateString);
                    keyType.SetString("FIRST_SEARCH_CADAPPDIRMD5", AppDirHashMD5);
                }
                keyType.SetString("LAST_SEARCH_DATEUTC", persistDateString);
                keyType.SetString("LAST_SEARCH_CADAPPDIRMD5", AppDirHashMD5);
                // Counts every matching entry, including those that failed to persist.
                keyType.SetInt32("LAST_SEARCH_COUNT", typeFoundFolders);
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("PersistInstalledLibrariesException", ex), true, $"LibraryType={libraryType}");
            }

            sw.Stop();
            SolverenAppInfo.StatisticsLogUsage("RegisterInstalledLibraries");
            SolverenAppInfo.StatisticsLogUsage("RegisterInstalledLibraries_" + libraryType);
            // For example, 5 matching entries with 3 written give Installed=5 and
            // FailedToPersist=2; when all are written, the plain event is used.
            if (typeSuccessfullyPersisted < typeFoundFolders)
            {
                ErrorReporting.AddSessionEvent($"RegisterInstalledLibrariesPersistedProblems(LibraryType={libraryType}, Installed={typeFoundFolders}, FailedToPersist={typeFoundFolders - typeSuccessfullyPersisted}, Time={sw.ElapsedMilliseconds}ms)");
            }
            else
            {
                ErrorReporting.AddSessionEvent($"RegisterInstalledLibrariesPersisted(LibraryType={libraryType}, Installed={typeFoundFolders}, Time={sw.ElapsedMilliseconds}ms)");
            }
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-entry and summary blocks, such as those from usage
            // logging or session events.
            ErrorReporting.HandleException(new Exception("PersistInstalledLibrariesException", ex), true, $"LibraryType={libraryType}");
        }
        finally
        {
            // Released in finally, so a failing run never leaves later Persist calls blocked.
            Monitor.Exit(_lockPersist);
        }
    }

    public void RegisterUsedLibrary(LibraryStatisticsEntry libraryEntry, LibraryPartStatisticsEntry partEntry)
    {
        ArgumentNullException.ThrowIfNull(libraryEntry);
        if (!IsEnabled)
        {
            return;
        }

        // Unlike Persist, usage is stamped with the current UTC time.
        var nowDateString = GetDateString(DateTime.UtcNow);
        var (LibraryType, Name, FolderName, SignatureComposed) = libraryEntry;
        var libraryEntryName = Name;
        var libraryFolderName = FolderName;

        try
        {
            // The folder key is written first; if any step in this block throws, the type key
            // below is not updated.
            var keyFolder = new RegistryEditorBase(GetRegistryKey(LibraryType, libraryFolderName));

            if (string.IsNullOrWhiteSpace(keyFolder.GetString("FIRST_USE_DATEUTC")))
            {
                keyFolder.SetString("FIRST_USE_DATEUTC", nowDateString);
                keyFolder.SetString("FIRST_USE_CADAPPDIRMD5", AppDirHashMD5);
            }

            keyFolder.SetString("USE_DATEUTC", nowDateString);
            keyFolder.SetString("USE_CADAPPDIRMD5", AppDirHashMD5);
            // A missing USE_COUNT reads as 0, so the first use stores 1.
            var useCount = keyFolder.GetInt32("USE_COUNT").GetValueOrDefault(0);
            keyFolder.SetInt32("USE_COUNT", useCount + 1);

            var libraryHashMD5 = GetMD5HashForSignature(SignatureComposed);
            keyFolder.SetString("USE_SIGNATUREMD5", libraryHashMD5);
            // Keeps a separate counter for each signature hash, while USE_SIGNATUREMD5 holds the
            // hash from the latest use.
            var useCountSignature = keyFolder.GetInt32($"USE_COUNT_SIGNATUREMD5_{libraryHashMD5}").GetValueOrDefault(0);
            keyFolder.SetInt32($"USE_COUNT_SIGNATUREMD5_{libraryHashMD5}", useCountSignature + 1);

            // partEntry may be null; then no part values are written, and the last usage tag ends
            // with an empty part number.
            var partNumber = partEntry?.LibraryPartIdentifier;
            var partHash = partEntry?.LibraryPartHash;

            if (!string.IsNullOrWhiteSpace(partNumber))
            {
                keyFolder.SetString("USE_PART", partNumber);
                keyFolder.SetString($"USE_PART_{partNumber}_DATEUTC", nowDateString);
            }

            if (!string.IsNullOrWhiteSpace(partHash))
            {
                keyFolder.SetString("USE_PART_HASH", partHash);
            }

            if (!string.IsNullOrWhiteSpace(Name))
            {
                keyFolder.SetString("USE_TYPE", Name);
                keyFolder.SetString($"USE_TYPE_{Name}_DATEUTC", nowDateString);
            }

            SolverenAppInfo.StatisticsLogUsage("RegisterUsedLibrary");
            SolverenAppInfo.StatisticsLogUsage("RegisterUsedLibrary_" + libraryEntryName);
            SolverenAppInfo.StatisticsLogUsage("RegisterUsedLibrary_" + libraryEntryName + "_" + libraryFolderName);
            SolverenAppInfo.StatisticsLogUsage("RegisterUsedLibrary_" + libraryEntryName + "_" + libraryFolderName + "_" + partNumber);
            SolverenAppInfo.StatisticsLogUsage("RegisterUsedLibrary_SignatureMD5_" + libraryHashMD5);
        }
        catch
        {
            // Failures are rethrown only when BuildInfo.BuildNumberDay is 0; otherwise they are
            // swallowed and the method returns without touching the type key.
            if (BuildInfo.BuildNumberDay == 0)
            {
                throw;
            }
            return;
        }

        try
        {
            var keyType = new RegistryEditorBase(GetRegistryKey(LibraryType, null));

            if (string.IsNullOrWhiteSpace(keyType.GetString("FIRST_USE_DATEUTC")))
            {
                keyType.SetString("FIRST_USE_DATEUTC", nowDateString);
                keyType.SetString("FIRST_USE_CADAPPDIRMD5", AppDirHashMD5);
            }

            keyType.SetString("USE_DATEUTC", nowDateString);
            keyType.SetString("USE_CADAPPDIRMD5", AppDirHashMD5);

            if (!string.IsNullOrWhiteSpace(Name))
            {
                keyType.SetString("USE_TYPE", Name);
                keyType.SetString($"USE_TYPE_{Name}_DATEUTC", nowDateString);
            }
        }
        catch
        {
            // Same rethrow rule as above; the method ends either way.
            if (BuildInfo.BuildNumberDay == 0)
            {
                throw;
            }
        }
    }

    private static string GetRegistryKey(string libraryType, string libraryFolderName)
    {
        // Example: type X and folder Y give BaseRegistryKey followed by \X\Y; a null or empty
        // folder stops at the type key.
        var re = BaseRegistryKey + "\\" + libraryType;
        if (!string.IsNullOrEmpty(libraryFolderName))
        {
            re = re + "\\" + libraryFolderName;
        }
        return re;
    }

    private static string GetMD5HashForSignature(string str)
    {
        // Blank input yields an empty string rather than a hash.
        if (string.IsNullOrWhiteSpace(str))
        {
            return "";
        }

        using var md5 = MD5.Create();
        // ASCII encoding turns any non-ASCII character into '?', so signatures that differ only in
        // such characters hash the same. The result is 32 upper-case hex digits without dashes.
        return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(str))).Replace("-", "").ToUpperInvariant();
    }

    private static string GetDateString(DateTime date)
    {
        // Fixed-width, zero-padded fields in invariant culture, so these strings sort in time
        // order as plain text; values already in UTC pass through ToUniversalTime unchanged.
        return date.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
    }
}
