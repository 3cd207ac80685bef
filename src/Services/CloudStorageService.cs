/*
 * Debounces cloud-storage upload requests. RequestUpload hands the files to the file collector at
 * once, stores the latest jaw under a lock and restarts the debouncer. When the delay elapses,
 * WhenElapsed takes and clears that jaw, and ExecuteRequestUpload picks a transfer service, builds
 * a request through the factory and submits it. A change of imported order id flushes the
 * debouncer before the new jaw replaces the pending one. Success logs statistics and shows a
 * notification only when the order differs from the last notified one; failures and exceptions go
 * to OnError, which logs and warns.
 */
using DentalConfig;
using DentalConfig.CloudStorage;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.Services;

public class CloudStorageService : ICloudStorageService
{
    private readonly IUIMessagingService _ui;
    private readonly ICloudStorageManager _cloudStorageManager;
    private readonly ICloudStorageUploadRequestFactory _uploadRequestFactory;
    private readonly ICloudStorageUploadRequestFileCollector _cloudStorageFileCollector;
    /// <summary>
    /// Built in the constructor with the configured delay and WhenElapsed as its callback.
    /// </summary>
    private readonly Debouncer _debouncer;

    /// <summary>
    /// Guards _pendingJaw, which RequestUpload writes and WhenElapsed reads and clears.
    /// </summary>
    private readonly object _requestUploadLock = new();
    /// <summary>
    /// Most recent jaw waiting for the debounce to elapse; null when nothing is pending.
    /// </summary>
    private Jaw? _pendingJaw;
    /// <summary>
    /// Keeps the upload notification from repeating while successive requests are for the same
    /// order.
    /// </summary>
    private string? _lastUploadNotificationOrderId;

    public CloudStorageService(IUIMessagingService ui, ICloudStorageManager cloudStorageManager, 
        ICloudStorageUploadRequestFactory uploadRequestFactory, 
        ICloudStorageUploadRequestFileCollector cloudStorageFileCollector)
    {
        _ui = ui;
        _cloudStorageManager = cloudStorageManager;
        _uploadRequestFactory = uploadRequestFactory;
        _cloudStorageFileCollector = cloudStorageFileCollector;

        _debouncer = new Debouncer(Config.ApplicationSettings.CloudStorageDelayUntilWritingUploadRequest, WhenElapsed);
    }

    /// <inheritdoc />
    public void RequestUpload(Jaw? jaw, IEnumerable<string> files)
    {
        // add files via project name regardless of debounce
        if (jaw != null)
            _cloudStorageFileCollector.AddFilesToProject(jaw.ProjectName, files);

        lock (_requestUploadLock)
        {
            // flush on order change
            if (_pendingJaw?.ImportedOrderId != null)
            {
                // Compares order ids ignoring case: a pending "A" followed by "a" doesn't flush,
                // while a pending "A" followed by a null jaw or "B" does.
                if (!_pendingJaw.ImportedOrderId!.Equals(jaw?.ImportedOrderId, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Runs before _pendingJaw is overwritten below, so the earlier order's jaw is
                    // passed to the debouncer's flush rather than lost.
                    _debouncer.Flush();
                }
            }

            // if jaw is set: fire
            // if jaw is null: then only the files will be collected (see above) and the actual upload request will be submitted when a project is opened/exported 
            if (jaw != null)
            {
                // Only the newest jaw is kept; earlier jaws for the same order within the delay
                // are replaced, not queued.
                _pendingJaw = jaw;
                _debouncer.Fire();
            }
        }
    }

    private void WhenElapsed()
    {
        Jaw? jaw;
        lock (_requestUploadLock)
        {
            // Taking and clearing the jaw under the lock means a jaw set by a concurrent
            // RequestUpload is handled by the next elapse, not dropped.
            jaw = _pendingJaw;
            _pendingJaw = null;
        }

        if (jaw != null)
        {
            ExecuteRequestUpload(jaw);
        }
    }

    private void ExecuteRequestUpload(Jaw jaw)
    {
        // Stays "Unknown" in the logs if the failure happens before a transfer service is chosen.
        string providerName = "Unknown"; 
        try
        {
            // Checked again here because the setting is read when the delay elapses, not when the
            // request came in.
            if (!Config.ApplicationSettings.CloudStorageFeatureEnabled)
                return;
            if (jaw == null)
                return;

            var transferService = _cloudStorageManager.ChooseTransferService(jaw.ImportedOrderId);
            if (transferService == null)
                return;
            // Orders with no matching service, or ones the service rejects, return silently with
            // no notification.
            if (!transferService.IsOrderEligibleForUpload(jaw.ImportedOrderId))
                return;
            
            providerName = transferService.ProviderName;

            var uploadRequest = _uploadRequestFactory.FromJaw(jaw);

            var opResult = transferService.RequestUpload(uploadRequest);
            if (opResult.Success)
            {
                ErrorReporting.AddSessionEvent($"CloudStorageUploadRequested(Provider={providerName})");

                // Case-insensitive, so "A" and "a" count as the same order and get a single
                // notification.
                if (!string.Equals(_lastUploadNotificationOrderId, jaw.ImportedOrderId, StringComparison.InvariantCultureIgnoreCase))
                {
                    _lastUploadNotificationOrderId = jaw.ImportedOrderId;

                    string displayOrderId = transferService.GetDisplayOrderId(jaw.ProjectFile, jaw.ImportedOrderId);
                    _ui.SolverenNotificationShow(
                        ConfigBase.Translation["CloudStorage.ProjectQueuedForUpload.Title"],
                        ConfigBase.Translation.StringFormat("CloudStorage.ProjectQueuedForUpload", displayOrderId),
                        PromptImage.InfoIcon);
                }
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"CloudStorageUploadRequestedForProvider.{providerName}");
            }
            else
            {
                // The first reported error may be null, for example when Errors is null or empty;
                // OnError gets null then.
                OnError(opResult.Errors?.FirstOrDefault(), jaw, providerName);
            }
        }
        catch (Exception ex)
        {
            OnError(ex, jaw, providerName);
        }
    }

    private void OnError(Exception? ex, Jaw jaw, string providerName)
    {
        // Builds one message from the exception and its inner exceptions for the session event and
        // the warning text.
        string errorMessage = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
        ErrorReporting.AddSessionEvent($"CloudStorageUploadFailed({errorMessage})");
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"CloudStorageUploadFailedForProvider.{providerName}");

        _ui.SolverenNotificationShow(
            ConfigBase.Translation["CloudStorage.RequestCloudStorageUploadFailed.Title"],
            ConfigBase.Translation.StringFormat("CloudStorage.RequestCloudStorageUploadFailed", jaw.ImportedOrderId, errorMessage),
            PromptImage.WarningIcon);
    }
}
