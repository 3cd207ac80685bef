/*
 * Resolves library items by identifier for a fixed set of library part types, returning results
 * and errors as OpResult values and turning failures into validation issues. Each supported type
 * maps to one IdentifierCache, built on first request and kept in a static dictionary shared by
 * every service instance. Each cache remembers lookups, misses included, against the library
 * object it captured when it was built. The typed and untyped find methods check the identifier
 * and the type together before using the cache. The CanBeFound and LookFor methods go through the
 * untyped path, so they only report whether an item exists.
 */
using DentalBaseDotNet;
using DentalConfig;
using static DentalConfig.Utils.FileUtils;
using EnumerableExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using EvreNor.SurgicalGuide;
using GenericLibrary = DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices;

/// <inheritdoc />
/// <remarks>
/// The idea behind this class is that one library can handle multiple library types.
/// This means that a very large amount of library parts e.g. all drills will be available in the KitLibrary.
/// It also caches the result of the find operation to avoid subsequent searches.
/// !!! It is assuemd that the formatIndependentIdentiier is UNIQUE in each library !!!
/// </remarks>
public class LibraryIdentifierService : ILibraryIdentifierService
{
    /// <summary>
    /// A cache from a identifier to an object, used internally to reduce find time.
    /// </summary>
    private class IdentifierCache
    {
        /// <summary>
        /// Maps identifiers to items found in _library; a null value records an identifier that was
        /// looked up and not found, so the library is not searched for it again.
        /// </summary>
        private readonly Dictionary<string, object> _cache;
        private readonly GenericLibrary.IGenericLibraryBase _library;

        private IdentifierCache(GenericLibrary.IGenericLibraryBase library)
        {
            _cache = new Dictionary<string, object>();
            _library = library;
        }

		/// <summary>
		/// One cache per library type, created lazily by CreateOrGet and never removed, so every
		/// lookup for a type keeps using the same library object.
		/// </summary>
		private static readonly Dictionary<Type, IdentifierCache> _alreadyCreatedCaches = new();

		/// <summary>
		/// Returns the stored cache or builds one; unsupported types yield null and are not stored,
		/// so they are checked again on each call.
		/// </summary>
		public static IdentifierCache CreateOrGet(Type libraryType)
        {
	        if (_alreadyCreatedCaches.ContainsKey(libraryType))
	        {
		        return _alreadyCreatedCaches[libraryType];
	        }

			IdentifierCache createdCache = Create(libraryType);
			if (createdCache == null)
			{
				return null;
			}

			_alreadyCreatedCaches.Add(libraryType, createdCache);
			return createdCache;
        }

        /// <summary>
        /// Implant configs use a wrapper; sleeves, kits and protocols use the configured libraries
        /// directly; tissue punches, drills, implant drivers and drill handles use dedicated
        /// libraries built over the kit library; any other type gives null.
        /// </summary>
        private static IdentifierCache Create(Type type)
        {
            if (type == typeof(ImplantConfig))
            {
                return new IdentifierCache(new ImplantLibraryGenericWrapper(true));
            }

            if (type == typeof(Sleeve))
            {
                return new IdentifierCache(Config.SleeveLibrary);
            }

            if (type == typeof(Kit))
            {
                return new IdentifierCache(Config.KitLibrary);
            }

            if (type == typeof(TissuePunch))
            {
                return new IdentifierCache(new TissuePunchLibrary(Config.KitLibrary));
            }

            if (type == typeof(Drill))
            {
                return new IdentifierCache(new DrillLibrary(Config.KitLibrary));
            }

            if (type == typeof(ImplantDriver))
            {
                return new IdentifierCache(new ImplantDriverLibrary(Config.KitLibrary));
            }
            
            if (type == typeof(DrillHandle))
            {
                return new IdentifierCache(new DrillHandleLibrary(Config.KitLibrary));
            }
            
            if (type == typeof(DrillProtocol))
            {
                return new IdentifierCache(Config.ProtocolLibrary);
            }

            return null;
        }

        /// <summary>
        /// The library is queried only on the first request for an identifier; after a miss, null
        /// is returned from the cache on every later call.
        /// </summary>
        public object FindInLibraryFolder(string identifier)
        {
	        if (!_cache.ContainsKey(identifier))
	        {
		        if (_library.GetLibraryItemFromIdentifier(identifier) is not object libraryItem)
		        {
			        _cache.Add(identifier, null);
		        }
		        else
		        {
			        _cache.Add(identifier, libraryItem);
			        return libraryItem;
		        }
	        }

	        return _cache[identifier];
		}
    }

    internal ITranslationProvider TranslationProvider { get; }

    public LibraryIdentifierService(ITranslationProvider translationProvider)
    {
        TranslationProvider = translationProvider;
    }

    /// <inheritdoc/>
    public OpResult CanBeFoundInLibraryFolder<T>(string identifier) where T : class
    {
        // Goes through the untyped lookup, so only the presence of the item is checked, not
        // whether it casts to T.
        return CanBeFoundInLibraryFolder(typeof(T), identifier);
    }

    /// <inheritdoc/>
    public OpResult CanBeFoundInLibraryFolder(Type libraryType, string identifier)
    {
        var canBeFoundInLibraryFolder = FindInLibraryFolder(libraryType, identifier);
        if (!canBeFoundInLibraryFolder.Success)
        {
            return OpResult.FromError(canBeFoundInLibraryFolder.Errors);
        }

        return OpResult.FromSuccess();
    }

    /// <summary>
    /// Identifier and type problems are collected together, so a blank identifier for an
    /// unsupported type reports both errors in one result.
    /// </summary>
    public OpResult<T> FindInLibraryFolder<T>(string identifier) where T : class
    {
	    var type = typeof(T);
	    var errors = new List<Exception>();
	    if (string.IsNullOrWhiteSpace(identifier))
	    {
		    errors.Add(new ArgumentNullException(nameof(identifier)));
	    }

	    var cache = IdentifierCache.CreateOrGet(type);

	    if (cache == null)
	    {
		    errors.Add(new ArgumentException($"{type.Name} cannot be handled by {nameof(LibraryIdentifierService)}"));
	    }

	    if (errors.Any())
	    {
		    return OpResult.FromError<T>(errors);
	    }

	    // A missing item becomes a CacheInvalidException whose message is the translation of
	    // ValidateResult.<type name>.NotFound with the identifier filled in; the LookFor method
	    // classifies errors by this exception type.
	    if (cache.FindInLibraryFolder(identifier) is not object result)
	    {
		    return OpResult.FromError<T>(new CacheInvalidException(
				    TranslationProvider.StringFormat("ValidateResult." + type.Name + ".NotFound", identifier)));
	    }

	    // A found item that is not a T returns an InvalidCastException error instead of throwing.
	    if (result is not T tResult)
	    {
		    return OpResult.FromError<T>(
		        new InvalidCastException($"The object found with {identifier} could not be cast to {type.Name}"));
        }

        return OpResult.FromSuccess(tResult);
    }

    public OpResult<object> FindInLibraryFolder(Type libraryType, string identifier)
    {
        var errors = new List<Exception>();
        if (string.IsNullOrWhiteSpace(identifier))
        {
            errors.Add(new ArgumentNullException(nameof(identifier)));
        }

        var cache = IdentifierCache.CreateOrGet(libraryType);

        if (cache == null)
        {
            errors.Add(new ArgumentException($"{libraryType.Name} cannot be handled by {nameof(LibraryIdentifierService)}"));
        }

        if (errors.Any())
        {
            return OpResult.FromError<object>(errors);
        }

	    if (cache.FindInLibraryFolder(identifier) is not { } result)
	    {
		    return OpResult.FromError<object>(new CacheInvalidException(
			    TranslationProvider.StringFormat("ValidateResult." + libraryType.Name + ".NotFound", identifier)));
	    }

	    return OpResult.FromSuccess(result);
    }

    /// <summary>
    /// Adds one Warning issue per error and nothing on success; a not-found item is shown only at
    /// the user-readable verbose level, while a blank identifier or unsupported type is flagged as
    /// very important wrong data.
    /// </summary>
    public void LookForIdentifierInLibraryFolderAndUpdateValidateResult<T>(string identifier, object libraryEntry, GenericLibrary.ValidateResult validateResult) where T : class
    {
        var lookForIdentifier = CanBeFoundInLibraryFolder<T>(identifier);

        if (lookForIdentifier.Success)
        {
            return;
        }

        foreach (var error in lookForIdentifier.Errors)
        {
            var verbosityLevel = (error is CacheInvalidException)
                ? GenericLibrary.ValidateResult.VerbosityLevel.ShowOnlyAtVerboseLevelUserReadable
                : GenericLibrary.ValidateResult.VerbosityLevel.ShowAtVerboseLevelVeryImportantDataIsWrong;

            var issue = new GenericLibrary.ValidateResult.Issue(libraryEntry, error.Message,
                GenericLibrary.ValidateResult.Severity.Warning, verbosityLevel);
            validateResult.Issues.Add(issue);
        }
    }

    public void LookForIdentifiersInLibraryFolderAndUpdateValidateResult<T>(IEnumerable<string> identifiers,
        object libraryEntry, GenericLibrary.ValidateResult validateResult) where T : class
    {
        // A null or empty list adds no issues; each identifier is checked on its own, so a
        // repeated missing identifier adds repeated issues.
        if (identifiers.IsNullOrEmpty())
        {
            return;
        }

        foreach (var identifier in identifiers)
        {
            LookForIdentifierInLibraryFolderAndUpdateValidateResult<T>(identifier, libraryEntry, validateResult);
        }
    }
}
