using System;
using System.Linq;
using DentalConfig;
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
    /// <summary>
    ///     Manages persistence of installed and used library statistics for a specific library type.
    /// </summary>
    class ImplantLibraryStatisticsService : IImplantLibraryStatisticsService
    {
        #region Constructors



        /// <param name="LibraryStatisticsService">Service that persists and restores library statistics.</param>
        public ImplantLibraryStatisticsService(ILibraryStatisticsService LibraryStatisticsService)
        {
            // Not null-checked; a null service fails only at the first Register or Persist call.
            libraryStatisticsService = LibraryStatisticsService;
        }



        #endregion

        #region Methods



        /// <inheritdoc />
        public void RegisterInstalledLibrary(ImplantLibraryEntry entry)
        {
            // The static type of the argument selects the CreateFrom overload. That overload
            // decides whether the entry is filed under "implant" or under its own lower-cased type
            // string.
            RegisterInstalledLibrary(entry, CreateFrom);
        }



        /// <inheritdoc />
        public void RegisterInstalledLibrary(ILibraryEntryWithSignature entry)
        {
            RegisterInstalledLibrary(entry, CreateFrom);
        }



        /// <inheritdoc />
        public void RegisterUsedLibrary(ImplantLibraryEntry entry, ToothPart toothPart)
        {
            RegisterUsedLibrary(entry, toothPart, CreateFrom);
        }



        /// <inheritdoc />
        public void RegisterUsedLibrary(ILibraryEntryWithSignature entry, ToothPart toothPart)
        {
            RegisterUsedLibrary(entry, toothPart, CreateFrom);
        }



        /// <inheritdoc />
        public void Persist()
        {
            // Writes only the "implant" statistics. Entries registered through the
            // ILibraryEntryWithSignature overloads need Persist<TLibrary>.
            libraryStatisticsService.Persist(ImplantLibraryType);
        }



        /// <inheritdoc />
        public void Persist<TLibrary>() where TLibrary : ILibraryEntryWithSignature, new()
        {
            // The fresh instance is used only to read ImplantLibraryTypeString. That value must
            // match the key CreateFrom used at registration, or a different set of statistics is
            // persisted.
            libraryStatisticsService.Persist(GetLibraryTypeFor(new TLibrary()));
        }



        /// <summary>
        ///     Registers a library entry as installed.
        /// </summary>
        /// <typeparam name="TLibrary">The library entry type being registered.</typeparam>
        /// <param name="entry">The library entry being registered.</param>
        /// <param name="createStatisticsEntryFrom">The factory used to create the statistics entry.</param>
        private void RegisterInstalledLibrary<TLibrary>(TLibrary entry, Func<TLibrary, LibraryStatisticsEntry> createStatisticsEntryFrom)
        {
            var libraryStatisticsEntry = createStatisticsEntryFrom(entry);
            libraryStatisticsService.RegisterInstalledLibrary(libraryStatisticsEntry);
        }



        /// <summary>
        ///     Registers a library entry as used.
        /// </summary>
        /// <typeparam name="TLibrary">The library entry type being registered.</typeparam>
        /// <param name="entry">The library entry being registered.</param>
        /// <param name="toothPart">The tooth part associated with the registration.</param>
        /// <param name="createStatisticsEntryFrom">The factory used to create the statistics entry.</param>
        private void RegisterUsedLibrary<TLibrary>(TLibrary entry, ToothPart toothPart, Func<TLibrary, LibraryStatisticsEntry> createStatisticsEntryFrom)
        {
            var libraryStatisticsEntry = createStatisticsEntryFrom(entry);
            // Without a tooth part, usage is recorded with a null part entry instead of being
            // skipped.
            LibraryPartStatisticsEntry libraryPartStatisticsEntry =
                toothPart != null ? new LibraryPartStatisticsEntry(toothPart.PartType.ToString(), toothPart.HashFromFileOnLoad) : null;
            libraryStatisticsService.RegisterUsedLibrary(libraryStatisticsEntry, libraryPartStatisticsEntry);
        }



        /// <summary>
        ///     Gets the lower-case library type name used for statistics persistence.
        /// </summary>
        /// <typeparam name="TLibrary">The library entry type being inspected.</typeparam>
        /// <param name="entry">The library entry being inspected.</param>
        /// <returns>The persistence library type name.</returns>
        private static string GetLibraryTypeFor<TLibrary>(TLibrary entry) where TLibrary : ILibraryEntryWithSignature
        {
            // The invariant culture makes the persistence key independent of the user's locale.
            return entry.ImplantLibraryTypeString.ToLowerInvariant();
        }



        /// <summary>
        ///     Creates a statistics entry for an implant library entry.
        /// </summary>
        /// <param name="entry">The implant library entry to convert.</param>
        /// <returns>The statistics entry representing the supplied library.</returns>
        private static LibraryStatisticsEntry CreateFrom(ImplantLibraryEntry entry)
        {
            #region Input Validation

            ArgumentNullException.ThrowIfNull(entry);

            #endregion

            // Null when no signature version is specified; the entry is still registered.
            var signature = entry.HighestSpecifiedInfoSignatureVersion()?.Signature;

            // The type key is always "implant"; the entry's own library type goes in the second
            // field.
            return new LibraryStatisticsEntry(ImplantLibraryType, entry.LibraryType.ToString(), entry.Keyword, signature);
        }



        /// <summary>
        ///     Creates a statistics entry for a library entry with a file signature.
        /// </summary>
        /// <param name="entry">The library entry to convert.</param>
        /// <returns>The statistics entry representing the supplied library.</returns>
        private static LibraryStatisticsEntry CreateFrom(ILibraryEntryWithSignature entry)
        {
            #region Input Validation

            ArgumentNullException.ThrowIfNull(entry);

            #endregion

            string internalLibraryType;
            // Only LoadableLibraryWithID supplies a subfolder name; every other entry type records
            // null.
            if (entry is LoadableLibraryWithID loadableLibraryWithID)
            {
                internalLibraryType = loadableLibraryWithID.LoadedFromFileInfo?.LibrarySubFolderName;
            }
            else // If IUploadableLibrary 
            {
                internalLibraryType = null;
            }

            // The newest version that has a non-empty signature wins. A newer unsigned version
            // therefore does not hide an older signed one. The result is null when there is no
            // source or no signed version.
            var signature = entry.GenericLibraryEntrySource?.InfoSignatures
                .OrderByDescending(infoSignature => infoSignature.Version)
                .FirstOrDefault(infoSignature => !string.IsNullOrEmpty(infoSignature.Signature))
                ?.Signature;

            // The runtime class name is recorded, not the declared type of the argument.
            return new LibraryStatisticsEntry(GetLibraryTypeFor(entry), entry.GetType().Name, internalLibraryType, signature);
        }



        #endregion

        #region Fields



        /// <summary>
        ///     The library type name used for statistics persistence of implant library entries.
        /// </summary>
        internal const string ImplantLibraryType = "implant";



        private ILibraryStatisticsService libraryStatisticsService;



        #endregion
    }
}
