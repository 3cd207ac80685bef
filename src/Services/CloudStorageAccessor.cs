/*
 * Gates cloud-storage upload requests behind the application setting and hands them to the
 * registered ICloudStorageService, recording a session event for each outcome. When the feature is
 * off it returns and logs the disabled event only on the first such call. When no service is
 * registered it logs and returns. Otherwise it logs the call with the trimmed source, if any, and
 * forwards the jaw and files.
 */
using System.Collections.Generic;
using DentalConfig;
using DentalConfig.Ioc;

namespace EvreNor.Services;

public static class CloudStorageAccessor
{
    /// <summary>
    /// Static, so the disabled event is reported once for all callers, not once per call.
    /// </summary>
    private static bool _cloudStorageDisabledReportedOnce;

    public static void WriteCloudStorageUploadRequestIfEnabled(Jaw jaw, string? source, IEnumerable<string> files)
    {
        if (!Config.ApplicationSettings.CloudStorageFeatureEnabled)
        {
            if (!_cloudStorageDisabledReportedOnce)
            {
                ErrorReporting.AddSessionEvent("CloudStorageFeatureDisabled");
                _cloudStorageDisabledReportedOnce = true;
            }
            return;
        }

        var cloudStorageService = DependencyLocator.GetDependency<ICloudStorageService>();
        if (cloudStorageService == null)
        {
            ErrorReporting.AddSessionEvent("CloudStorageFeatureEnabledButServiceNotRegistered");
            return;
        }

        // A null, empty or whitespace source is logged as CloudStorageUpload() with no Source
        // part.
        if (string.IsNullOrWhiteSpace(source))
        {
            ErrorReporting.AddSessionEvent("CloudStorageUpload()");
        }
        else
        {
            ErrorReporting.AddSessionEvent($"CloudStorageUpload(Source={source.Trim()})");
        }

        cloudStorageService.RequestUpload(jaw, files);
    }
}
