/*
 * Shows the user prompts for unsigned and blacklisted libraries through the UI messaging service,
 * taking texts and icons from the translation and icon providers passed to the constructor.
 */
using System;
using System.Collections.Generic;
using DentalConfig;
using DentalConfig.Services.UI;
using System.Windows.Media;

namespace EvreNor.LibraryServices;

internal class LibraryPromptService : ILibraryPromptService
{
    private IIconProvider _iconService;
    private ITranslationProvider _translationService;
    private IUIMessagingService _UIMessagingService;
	
	public LibraryPromptService(
		IIconProvider IconService,
		ITranslationProvider TranslationService,
		IUIMessagingService UIMessagingService
	)
	{
        _iconService = IconService;
        _translationService = TranslationService;
        _UIMessagingService = UIMessagingService;
	}

    public bool AskUserIfHeWantsToUseUnsignedLibrary(string libraryDisplayInformation, bool useAnyWay)
    {
		ArgumentNullException.ThrowIfNull(libraryDisplayInformation, nameof(libraryDisplayInformation));

		var title = "UNSIGNED LIBRARY";
		var message = libraryDisplayInformation + " - UNOFFICIAL EXTENSION OF LIBRARY";

		// In notification-only mode a notification is shown and the library is accepted without
		// asking; a null flag counts as false and falls through.
		if (ImplantLibrary.OnlyShowNotificationForUnsignedLibraries == true)
		{
			var notificationId = Config.ApplicationSettings.ImplantPlanningMode ? "UnsignedLibraryWarning.ImplantPlanningMode" : "UnsignedLibraryWarning";
			_UIMessagingService.SolverenNotificationShow(title, _translationService.StringFormat(notificationId, message), PromptImage.Warning, true);
			return true;
		}

		// A caller-forced accept skips the dialog entirely.
		if (useAnyWay)
        {
            return true;
        }

        // Item order matters: index 0 is do-not-use and index 1 is use-anyway, which gets the
        // negated ImplantLibraryAllowUncertified setting as its last argument.
        var useAnyWayEnabled = Config.ApplicationSettings.ImplantLibraryAllowUncertified;
        var items = new List<MultiMessageBoxItemData>(2)
        {
            new MultiMessageBoxItemData(_translationService["UnsignedLibraryWarning.DoNotUse.Title"], _translationService["UnsignedLibraryWarning.DoNotUse.Description"], (ImageSource)_iconService["Ok.Icon"]),
            new MultiMessageBoxItemData(_translationService["UnsignedLibraryWarning.UseAnyway.Title"], _translationService["UnsignedLibraryWarning.UseAnyway.Description"],  (ImageSource)_iconService["IgnoreAndContinue.Icon"], !useAnyWayEnabled)
        };

        // Accepts only when the box returns 1, the position of the use-anyway item.
        return _UIMessagingService.MultiMessageBoxShow(PromptImage.Warning, title, _translationService.StringFormat("UnsignedLibraryWarning", message), items) == 1;
    }

    public bool InformUserBlacklistedLibraryCannotBeUsed(string libraryDisplayInformation)
	{
		ArgumentNullException.ThrowIfNull(libraryDisplayInformation, nameof(libraryDisplayInformation));

		var title = "BLACKLISTED LIBRARY";
		var message = _translationService.StringFormat("BlacklistedLibraryError", libraryDisplayInformation);

		var data = new List<MultiMessageBoxItemData>(1) { new MultiMessageBoxItemData(_translationService["BlacklistedLibraryWarning.Ok.Title"], _translationService["BlacklistedLibraryWarning.Ok.Description"], (ImageSource)_iconService["Ok.Icon"]) };
		_UIMessagingService.MultiMessageBoxShow(PromptImage.Error, title, message, data);
		// Returns true whatever the user picks, since the single item only acknowledges the error.
		return true;
	}
}
