/*
 * Resolves part information and part numbers for an implant configuration's selected library
 * files, one tooth part type at a time. GetPartInfos builds a map from part type to translated
 * part info and drops types that have none. Part numbers go through an injected dictionary keyed
 * by the configuration's CAM descriptor. GetAllCachedPartNumbersFor returns a stored list or
 * computes and stores one, and RefreshCache clears the dictionary and refills it for a set of
 * configurations in parallel. A file path that cannot be built is reported as a session event and
 * in an error message box.
 */
using DentalConfig;
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.UI;
using DentalConfig.Utils.Benchmarks;
using EvreNor.LibraryPartInfoNS;
using EvreNor.LibraryServices;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using static DentalConfig.Utils.ExceptionHelper;

namespace EvreNor;

public class PartInfoService : IPartInfoService
{
    /// <summary>
    /// Keyed by CAMDescriptorForSelected only; the requested part types are not part of the key.
    /// </summary>
    private IDictionary<string, IReadOnlyCollection<string>> _previewPartNumberCache;
    private IErrorReportingService _errorReportingService;
    private IFileSystemService _fileSystemService;
    private IUIMessagingService _uiMessagingService;
    private ITranslationProvider _translationService;

    internal const string MeshFilePathInvalidTitleTranslationKey = "PartInfoService.MeshFilePathInvalid.Title";
    internal const string MeshFilePathInvalidDescriptionTranslationKey = "PartInfoService.MeshFilePathInvalid.Description";

    public PartInfoService(
    [FromKeyedServices("IPartInfoService.PreviewPartNumberCache")] IDictionary<string, IReadOnlyCollection<string>> PartNumberCache,
    IErrorReportingService ErrorReportingService,
    IFileSystemService FileSystemService,
    IUIMessagingService UIMessagingService,
    ITranslationProvider TranslationService)
    {
        _previewPartNumberCache = PartNumberCache;
        _errorReportingService = ErrorReportingService;
        _fileSystemService = FileSystemService;
        _uiMessagingService = UIMessagingService;
        _translationService = TranslationService;
    }

    public IReadOnlyDictionary<ToothPartType, PartInfo> GetPartInfos(ImplantConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);

        return ImplantConfig.AllImplantConfigToothPartTypes
            .Select(toothPartType => new KeyValuePair<ToothPartType, PartInfo>(toothPartType, GetPartInfo(config, toothPartType)))
            .Where(pair => pair.Value is not null)
            .ToDictionary();
    }

    public IEnumerable<string> GetAllCachedPartNumbersFor(ImplantConfig config, IReadOnlyCollection<ToothPartType> partTypes)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(partTypes);

        // On a hit the cached list is returned, whatever partTypes asks for.
        if (_previewPartNumberCache.TryGetValue(config.CAMDescriptorForSelected, out var cachedPartNumbers))
        {
            return cachedPartNumbers;
        }
        else if (config.SelectedLibraryEntry is null)
        {
            // Without a selected library nothing is computed or cached, so the next call checks
            // again.
            return Array.Empty<string>();
        }

        // Blank and null part numbers are dropped, so the list can be shorter than partTypes.
        var result = partTypes
            .Select(GetPartNumberOrNull(config))
            .Where(partNumber => !string.IsNullOrWhiteSpace(partNumber))
            .ToList();

        // Stored even when empty, so a configuration without resolvable numbers is not recomputed
        // until the cache is cleared.
        _previewPartNumberCache[config.CAMDescriptorForSelected] = result;

        return result;
    }

    private static PartInfo? GetPartInfo(LibraryPartInfo? libraryPartInfo)
    {
        if (libraryPartInfo is null)
        {
            return null;
        }

        var parts = libraryPartInfo.Parts;
        if (parts is null)
        {
            return null;
        }

        // Only the first part is used; an empty Parts collection gives null.
        var part = parts.FirstOrDefault();
        var partInfo = part?.GetTranslatedPartInfo();

        return partInfo;
    }

    private static PartInfo? GetPartInfo(ImplantConfig config, ToothPartType toothPartType)
    {
        var selectedFileName = config.SelectedFileNameForToothpartType(toothPartType);
        // A missing selected library gives null through the null-conditional call.
        return GetPartInfo(config.SelectedLibraryEntry?.GetLibraryPartInfoForFileName(selectedFileName));
    }

    private Func<ToothPartType, string?> GetPartNumberOrNull(ImplantConfig config)
    {
        return (ToothPartType toothPartType) =>
        {
            var selectedFileName = config.SelectedFileNameForToothpartType(toothPartType);
            var selectedLibrary = config.SelectedLibraryEntry;

            // selectedLibrary is non-null here, because GetAllCachedPartNumbersFor returns early
            // when it is null.
            if (string.IsNullOrWhiteSpace(selectedFileName) || string.IsNullOrWhiteSpace(selectedLibrary.FullDirectoryName))
            {
                return null;
            }

            string path;
            try
            {
                path = _fileSystemService.JoinPaths(selectedLibrary.FullDirectoryName, selectedFileName);
            }
            catch (Exception ex)
            {
                var exceptionMessage = GetExceptionMessageIncludingInnerExceptions(ex);

                // The event name is always built as PartInfoServiceRefreshCacheFailed, whichever
                // public method led here.
                _errorReportingService.AddSessionEvent($"{nameof(PartInfoService)}{nameof(RefreshCache)}Failed(Config={config.CAMDescriptorForSelected}, Filename={selectedFileName}, Exception={exceptionMessage})");
                _uiMessagingService.ShowMessageBox(
                    _translationService.StringFormat(
                        MeshFilePathInvalidDescriptionTranslationKey,
                        selectedFileName.Trim(),
                        config.CAMDescriptorForSelected,
                        exceptionMessage),
                    _translationService[MeshFilePathInvalidTitleTranslationKey],
                    promptOption: PromptOption.Ok,
                    promptImage: PromptImage.Error);
                return null;
            }

            // Looks up the library's part-info cache by the joined full path; a file that is not
            // in it gives no number.
            if (!selectedLibrary._LibraryPartInfoCache.TryGetValue(path, out LibraryPartInfo? libraryPartInfo))
            {
                return null;
            }
            var partInfo = GetPartInfo(libraryPartInfo);
            if (partInfo is null)
            {
                return null;
            }
            return partInfo.PartNumber;
        };
    }

    public void RefreshCache(IEnumerable<ImplantConfig> configs, IReadOnlyCollection<ToothPartType> partTypes)
    {
        using var _ = new BenchmarkToken($"{nameof(PartInfoService)}.{nameof(RefreshCache)}");

        // Cleared first, so descriptors of configurations no longer passed in do not survive.
        _previewPartNumberCache.Clear();
        // Each configuration fills its own descriptor key from a worker thread, so the injected
        // dictionary is written concurrently.
        Parallel.ForEach(configs, config =>
            {
                GetAllCachedPartNumbersFor(config, partTypes);
            }
        );
    }
}
