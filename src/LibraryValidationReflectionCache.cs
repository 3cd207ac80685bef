/*
 * Caches reflection results per library type in static dictionaries that are shared by every
 * instance. The first is the set of public instance properties carrying RequirementsAttribute,
 * split by CheckOnlyOncePerLibrary into once-per-library and always-checked lists. The others are
 * the signature version types exposed by GenericInfoSignatureBase over the library type and the
 * SignatureVersion from IncludeInGenericSignatureAttribute, or 0 without it. Each public getter
 * first fills any missing cache entry for the type, then reads from the dictionaries. Only the
 * underlying ReflectionCache used to list properties belongs to the instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;

namespace EvreNor
{
    internal class LibraryValidationReflectionCache
    {
        private const int STARTSIZEFORTYPECACHES = 10;//about the maximum different library types you get for a patient or when scanning all libraries
        private static readonly Dictionary<Type, List<PropertyInfo>> _oncePerLibraryCheckedRequirementsCache = new Dictionary<Type, List<PropertyInfo>>(STARTSIZEFORTYPECACHES);
        private static readonly Dictionary<Type, List<PropertyInfo>> _alwaysCheckedRequirementsCache = new Dictionary<Type, List<PropertyInfo>>(STARTSIZEFORTYPECACHES);
        private static readonly Dictionary<Type, List<Type>> _genericInfoSignatureVersionsCache = new Dictionary<Type, List<Type>>(STARTSIZEFORTYPECACHES);
        private static readonly Dictionary<Type, uint> _minGenericSignatureVersionsCache = new Dictionary<Type, uint>(STARTSIZEFORTYPECACHES);
        private readonly ReflectionCache _reflectionCache;

        public LibraryValidationReflectionCache(ReflectionCache reflectionCache = null)
        {
            // Without a supplied cache a new ReflectionCache is created for this instance alone.
            _reflectionCache = reflectionCache ?? new ReflectionCache();
        }

        /// <summary>
        /// Builds only the halves that are missing for the type, so a type that is already cached
        /// in one dictionary is not appended to twice.
        /// </summary>
        private void CheckRequirementsCachesAndAddEntryIfNecessary(Type libraryType)
        {
            const BindingFlags PROPERTIES_BINDING_FLAGS = BindingFlags.Public | BindingFlags.Instance;

            bool hasRequireOnceCache = _oncePerLibraryCheckedRequirementsCache.ContainsKey(libraryType);
            bool hasRequireAlwaysCache = _alwaysCheckedRequirementsCache.ContainsKey(libraryType);
            if (hasRequireOnceCache && hasRequireAlwaysCache)
                return;

            PropertyInfo[] properties = _reflectionCache.GetProperties(libraryType, PROPERTIES_BINDING_FLAGS);
            if (!hasRequireOnceCache)
            {
                // Sized for the worst case of every property qualifying, then trimmed after the
                // scan.
                _oncePerLibraryCheckedRequirementsCache.Add(libraryType, new List<PropertyInfo>(properties.Length));
            }
            if (!hasRequireAlwaysCache)
            {
                _alwaysCheckedRequirementsCache.Add(libraryType, new List<PropertyInfo>(properties.Length));
            }

            foreach (PropertyInfo property in properties)
            {
                RequirementsAttribute attrib = property.GetCustomAttribute<RequirementsAttribute>();
                if (attrib != null)
                {
                    // Properties without RequirementsAttribute appear in neither list.
                    if (attrib.CheckOnlyOncePerLibrary && !hasRequireOnceCache)
                    {
                        _oncePerLibraryCheckedRequirementsCache[libraryType].Add(property);
                    }
                    if (!attrib.CheckOnlyOncePerLibrary && !hasRequireAlwaysCache)
                    {
                        _alwaysCheckedRequirementsCache[libraryType].Add(property);
                    }
                }
            }
            _oncePerLibraryCheckedRequirementsCache[libraryType].TrimExcess();
            _alwaysCheckedRequirementsCache[libraryType].TrimExcess();
        }

        private void CheckGenericSignatureVersionsCachesAndAddEntryIfNecessary(Type libraryType)
        {
            if (!_genericInfoSignatureVersionsCache.ContainsKey(libraryType))
            {
                // Closes the open generic signature base over the library type so its static
                // property can be read for this specific type.
                Type genericInfoSigOfLibType = typeof(GenericInfoSignatureBase<>).MakeGenericType(libraryType);
                // The placeholder type argument serves only to let nameof produce the property
                // name.
                string staticPropName = nameof(GenericInfoSignatureBase<DummyPlaceholderType>.AllSignatureVersionsOrderedDescending);
                // The static property is read with a null target. A value that is not a List<Type>
                // is cached as null.
                List<Type> allSigs = genericInfoSigOfLibType.GetProperty(staticPropName, BindingFlags.Static | BindingFlags.Public).GetValue(null) as List<Type>;
                _genericInfoSignatureVersionsCache.Add(libraryType, allSigs);
            }
            if (!_minGenericSignatureVersionsCache.ContainsKey(libraryType))
            {
                IncludeInGenericSignatureAttribute attribSigInclusion = libraryType.GetCustomAttribute<IncludeInGenericSignatureAttribute>();
                // A library type without the attribute is stored with a minimum version of 0.
                _minGenericSignatureVersionsCache.Add(libraryType, attribSigInclusion == null ? 0 : attribSigInclusion.SignatureVersion);
            }
        }

        public IEnumerable<PropertyInfo> GetReflectionCacheForOncePerLibraryCheckedRequirements(Type libraryType)
        {
            CheckRequirementsCachesAndAddEntryIfNecessary(libraryType);
            // Returns the cached list itself, so callers share one instance per type.
            return _oncePerLibraryCheckedRequirementsCache[libraryType];
        }

        public IEnumerable<PropertyInfo> GetReflectionCacheForAlwaysCheckedRequirements(Type libraryType)
        {
            CheckRequirementsCachesAndAddEntryIfNecessary(libraryType);
            return _alwaysCheckedRequirementsCache[libraryType];
        }

        public IEnumerable<Type> GetAllGenericInfoSignatureVersions(Type libraryType)
        {
            CheckGenericSignatureVersionsCachesAndAddEntryIfNecessary(libraryType);
            return _genericInfoSignatureVersionsCache[libraryType];
        }

        /// <summary>
        /// Gives, for a signature version type of the library type and a library object, that
        /// version's signature: the one of the object's library entry, or without one a signature
        /// over the object itself, so a missing signature never verifies.
        /// </summary>
        public Func<Type, ILibraryEntryWithSignature, IInfoSignature> GetMinGenericInfoSignature(Type libraryType)
        {
            CheckGenericSignatureVersionsCachesAndAddEntryIfNecessary(libraryType);
            // The fallback needs sigType to offer a public constructor taking a
            // Func<IEnumerable<object>> and the entry.
            return (sigType, entry) => entry.GenericLibraryEntrySource?.InfoSignatureByType(sigType)
                ?? (IInfoSignature)Activator.CreateInstance(sigType, (Func<IEnumerable<object>>)(() => new object[] { entry }), entry);
        }
    }
}
