/*
 * Computes, stores and checks versioned signatures over selected members of an implant library
 * entry and all of its child entries. Version classes fix a version number, the slot on
 * ImplantLibraryEntry that holds their signature, and (for V2 and up) a hash, an RSA scheme and
 * key resources. The base class uses reflection to gather members marked with
 * IncludeInSignatureAttribute, walking the entry tree depth-first, and turns their values into
 * culture-invariant text that the subclasses hash, sign and verify. Static helpers sort the
 * registered versions by number and choose the version a library requires: the higher of the
 * newest version with members no older version covers and the newest version already signed.
 * Verification results are cached per version type and library in a static dictionary, and hashes
 * per instance.
 */
namespace EvreNor
{
	using System.Linq;
	using DentalConfig.GenericLibrary;
	using DentalConfig.Configuration;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Security.Cryptography;
	using System.IO;
	using DentalBaseDotNet;
	using Newtonsoft.Json;
	using System.Reflection;
	using DentalConfig;
	using DentalConfig.Utils;
	using System.Collections.Concurrent;

    /// <summary>
    /// Instances wrap one library entry, which may be null, and delegate signature storage to the
    /// subclass's Signature property. IComparable compares Version numbers, which is how the static
    /// version lists are sorted.
    /// </summary>
    public abstract class InfoSignatureBase : IComparable, IInfoSignature
    {
        public abstract string CreateSignature();
        public abstract byte[] CreateHash();
        public abstract bool VerifySignature();

        /// <summary>
        /// Filled on the first CreateHashCached call and never cleared here, so the cached hash
        /// does not follow later changes to the library's member values.
        /// </summary>
        [NonSerialized]
        protected byte[] _hashCache = null;
        public abstract uint Version { get; }

        public abstract string Signature { get; set; }

        public ImplantLibraryEntry Library { get; private set; }

        /// <summary>
        /// Returns the next lower version by taking the entry after this type in the descending
        /// list. With V1 to V6 registered the list is V6,V5,…,V1: for V3 the index is 3+1=4, which
        /// gives V2; for V1 the index is 6, past the last index of 5, so the result is null. A type
        /// missing from the list gets IndexOf -1 and therefore index 0.
        /// </summary>
        public Type PreviousSignatureVersion
        {
            get
            {
                var index = AllSignatureVersionsOrderedDescending.IndexOf(GetType()) + 1;

                if (index > AllSignatureVersionsOrderedDescending.Count - 1)
                {
                    return null;
                }

                return AllSignatureVersionsOrderedDescending[index];
            }
        }

        /// <summary>
        /// Registry of version classes. A new version must be added here to take part in sorting,
        /// GetSignatureByVersion and required-version detection.
        /// </summary>
        private static readonly List<Type> _allSignatureVersions = new List<Type>()
        {
            typeof(InfoSignatureV1),
            typeof(InfoSignatureV2),
            typeof(InfoSignatureV3),
            typeof(InfoSignatureV4),
            typeof(InfoSignatureV5),
            typeof(InfoSignatureV6),
        };

        /// <summary>
        /// Builds one throwaway instance of each concrete registered type with a null library,
        /// sorts them newest first through CompareTo, and keeps only their types. Every version
        /// constructor must therefore accept a null library. Static field initializers run in
        /// textual order, so this field has to stay below _allSignatureVersions, or it would read a
        /// null list.
        /// </summary>
        private static List<Type> _allSignatureVersionsOrderedDescending = _allSignatureVersions
            .Where(t => t.IsSubclassOf(typeof(InfoSignatureBase)) && !t.IsAbstract)
            .Select(o => (InfoSignatureBase)Activator.CreateInstance(o, new object[] { (ImplantLibraryEntry)null }))
            .Select(s => s)
            .OrderByDescending(s => s)
            .Select(s => s.GetType())
            .ToList();
        public static List<Type> AllSignatureVersionsOrderedDescending
        {
            get { return _allSignatureVersionsOrderedDescending; }
        }

        /// <summary>
        /// Same pipeline as the type list, but it keeps the Version numbers, so both lists line up
        /// index for index.
        /// </summary>
        private static List<uint> _allSignatureVersionNumbersOrderedDescending = _allSignatureVersions
            .Where(t => t.IsSubclassOf(typeof(InfoSignatureBase)) && !t.IsAbstract)
            .Select(o => (InfoSignatureBase)Activator.CreateInstance(o, new object[] { (ImplantLibraryEntry)null }))
            .Select(s => s)
            .OrderByDescending(s => s)
            .Select(s => s.Version)
            .ToList();
        public static List<uint> AllSignatureVersionNumbersOrderedDescending
        {
            get { return _allSignatureVersionNumbersOrderedDescending; }
        }

        /// <summary>
        /// Turns a version number into an index and assumes the list holds versions Count down to 1
        /// with no gaps. With six versions, version 6 gives index 0 (V6) and version 1 gives index
        /// 5 (V1). Version 0 gives 6 and version 7 gives -1, and both return null.
        /// </summary>
        public static InfoSignatureBase GetSignatureByVersion(uint version, ImplantLibraryEntry library)
        {
            var index = AllSignatureVersionsOrderedDescending.Count - (int)version;

            if (index < 0 || index > AllSignatureVersionsOrderedDescending.Count - 1)
            {
                return null;
            }

            return (InfoSignatureBase)Activator.CreateInstance(AllSignatureVersionsOrderedDescending[index], new object[] { library });
        }

        public InfoSignatureBase(ImplantLibraryEntry library)
        {
            Library = library;
        }

        /// <summary>
        /// The first call computes the hash and stores it. Later calls on the same instance return
        /// that same array, even if the library has changed since.
        /// </summary>
        public byte[] CreateHashCached()
        {
            if (_hashCache == null)
            {
                _hashCache = CreateHash();
            }
            return _hashCache;
        }

        /// <summary>
        /// A null library skips the cache. Otherwise the key is the concrete version type plus the
        /// library object, so the first result for a pair is reused by every later call from any
        /// instance. Edits to the library or to its stored signature after that first call are not
        /// re-verified by this method; call VerifySignature directly to recheck.
        /// </summary>
        public virtual bool VerifySignatureAllowCacheResult()
        {
            if (Library == null)
            {
                return VerifySignature();
            }

            var key = new Tuple<Type, ImplantLibraryEntry>(GetType(), Library);
            return _VerifySignatureAllowCacheResults.GetOrAdd(key, y => VerifySignature());
        }
        /// <summary>
        /// Static and shared by all instances and threads. GetOrAdd may run VerifySignature more
        /// than once for the same key under contention, but only one result is stored.
        /// </summary>
        private static ConcurrentDictionary<Tuple<Type, ImplantLibraryEntry>, bool> _VerifySignatureAllowCacheResults = new ConcurrentDictionary<Tuple<Type, ImplantLibraryEntry>, bool>();

        /// <summary>
        /// CreateSignature in V2 and V4 catches every exception and returns null, for example when
        /// no private key could be loaded, so Sign then leaves Signature unchanged.
        /// </summary>
        public void Sign()
        {
            // Stores the result only when signing succeeds, so an existing signature is kept
            // when signing fails.
            var signature = CreateSignature();
            if (signature != null)
            {
                Signature = signature;
            }
        }

        /// <summary>
        /// Decides whether one member, under one of its attributes, counts for this version. Worked
        /// case: V3 checking an attribute tagged for V2 with includeMembersOfOlderSignatures true
        /// gets Includes(V2) → 3&gt;=2, so it goes on to the flag checks; an attribute tagged for
        /// V4 gives 3&gt;=4 → excluded. For the lowest version PreviousSignatureVersion is null, so
        /// only attributes tagged with its own type pass.
        /// </summary>
        protected bool EvaluateMemberInclusion(MemberInfo member, IncludeInSignatureAttribute attribute, IImplantLibraryEntry entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            // The runtime type of the entry, not the member's declaring type, is used to look up
            // the companion "Specified" property.
            var instanceType = entry.GetType();
            if (attribute.SignatureVersion != GetType())
            {
                if (PreviousSignatureVersion == null)
                {
                    return false;
                }
                else if (!includeMembersOfOlderSignatures || !Includes(attribute.SignatureVersion))
                {
                    return false;
                }
            }

            // For a member named Thickness this looks for a public property ThicknessSpecified. If
            // there is none, memberSpecifiedValue stays null and the flag below has no effect.
            // Only an explicit false excludes the member.
            var memberSpecified = instanceType.GetProperty(member.Name + "Specified");
            bool? memberSpecifiedValue = memberSpecified == null ? (bool?)null : (bool?)memberSpecified.GetValue(entry, null);
            if (attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse))
            {
                if (memberSpecifiedValue.HasValue && memberSpecifiedValue.Value == false)
                {
                    return false;
                }
            }

            // memberType comes from the field or property type. The string and Nullable checks
            // below depend on it.
            Type memberType = null;
            if (member is FieldInfo)
            {
                memberType = (member as FieldInfo).FieldType;
            }
            else if (member is PropertyInfo)
            {
                memberType = (member as PropertyInfo).PropertyType;
            }


            // Only members whose type is string are affected. Members of other types ignore this
            // flag even when it is set.
            if (attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IgnoreIfIsStringNullOrEmpty))
            {
                if (member is FieldInfo)
                {
                    if (typeof(string).IsAssignableFrom(memberType))
                    {
                        if (string.IsNullOrEmpty((member as FieldInfo).GetValue(entry) as string))
                        {
                            return false;
                        }
                    }
                }
                else if (member is PropertyInfo)
                {
                    if (typeof(string).IsAssignableFrom(memberType))
                    {
                        if (string.IsNullOrEmpty((member as PropertyInfo).GetValue(entry, null) as string))
                        {
                            return false;
                        }
                    }
                }
            }

            // A Nullable<T> without a value boxes to null, so GetValue returns null and the member
            // is dropped. A Nullable<T> that holds a value is kept.
            if (attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IgnoreIfNullableTypeIsNull))
            {
                if (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (member is FieldInfo)
                    {
                        if ((member as FieldInfo).GetValue(entry) == null)
                        {
                            return false;
                        }
                    }
                    else if (member is PropertyInfo)
                    {
                        if ((member as PropertyInfo).GetValue(entry, null) == null)
                        {
                            return false;
                        }
                    }
                }
            }

            // Applies only to versions 1 and 2. They drop the member when the entry's
            // MinimumThicknessFilename is null or empty. Versions 3 and above keep it regardless.
            if (attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IgnoreIfMinimumThicknessFilenameIsNullOrEmpty_ExceptForV3OrAbove))
            {
                if (this.Version < 3)
                {
                    if (string.IsNullOrEmpty(entry.MinimumThicknessFilename))
                    {
                        return false;
                    }
                }
            }

            if (attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IgnoreTypeAndSubtype_ExceptForV3OrAbove))
            {
                if (this.Version < 3)
                {
                    if (!(entry is ImplantLibraryEntry))
                    {
                        /*
                         * Types and SubTypes were not defined in InfoSignature for version 1+2. 
                         * Types and SubTypes should not have been included in InfoSignatures for version 3 and above. 
                         * For back compatibility reasons, we ignore members of these specified types when the version number is below 3.
                         */
                        return false;
                    }
                }
            }

            // True only when the caller asks for it. MinimumRequiredInfoSignatureVersion does so,
            // so flagged members still feed the hash but do not raise the required version.
            bool conditionalIgnoreIncludeDebugBecauseItIsIgnoredByRequiredSignatureCheck = ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature && attribute.Flags.HasFlag(IncludeInSignatureAttribute.ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck);
            if (conditionalIgnoreIncludeDebugBecauseItIsIgnoredByRequiredSignatureCheck)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the raw value of a field or property on the given entry. Any other member kind
        /// yields null, which ObjectToString later renders as "null".
        /// </summary>
        protected object EvaluateMemberValue(MemberInfo member, IImplantLibraryEntry entry)
        {
            if (member is FieldInfo)
            {
                return (member as FieldInfo).GetValue(entry);
            }
            else if (member is PropertyInfo)
            {
                return (member as PropertyInfo).GetValue(entry, null);
            }
            return null;
        }

        /// <summary>
        /// Picks the object to read from according to the attribute's evaluation mode. The
        /// MemberInfo found on the child's type is applied unchanged to the parent object, so the
        /// redirect works only where the parent is an instance of that member's declaring type.
        /// </summary>
        protected object EvaluateMemberValue(MemberInfo member, IncludeInSignatureAttribute attribute, IImplantLibraryEntry entry)
        {
            switch (attribute.Mode)
            {
                case IncludeInSignatureAttribute.EvaluationMode.AlwaysUseRootValue_ExceptForV3OrAbove:
                    {
                        // Versions 1 and 2 read type and subtype values from the root entry: the
                        // parent for an ImplantTypeConfig and the grandparent for an
                        // ImplantSubtypeConfig. Version 3 and above read the entry's own value.
                        if (Version < 3)
                        {
                            if (entry is ImplantTypeConfig)
                            {
                                return EvaluateMemberValue(member, entry.Parent);
                            }
                            else if (entry is ImplantSubtypeConfig)
                            {
                                return EvaluateMemberValue(member, entry.Parent.Parent);
                            }
                            else
                            {
                                return EvaluateMemberValue(member, entry);
                            }
                        }
                        else
                        {
                            goto case IncludeInSignatureAttribute.EvaluationMode.NormalValue;
                        }
                    }
                case IncludeInSignatureAttribute.EvaluationMode.NormalValue:
                    return EvaluateMemberValue(member, entry);
                // RootKeywordHasBeenReplaced is a nullable bool, and null counts as true here. So
                // the keyword taken from the XML file is hashed unless the entry explicitly
                // reports false, in which case the member's own value is used.
                case IncludeInSignatureAttribute.EvaluationMode.UseRootKeywordFromXMLFile:
                    {
                        if (entry is ImplantLibraryEntry)
                        {
                            var keyword = (entry as ImplantLibraryEntry).RootKeywordFromXMLFilePublic;

                            if ((entry as ImplantLibraryEntry).RootKeywordHasBeenReplaced ?? true)
                            {
                                return keyword;
                            }
                            else
                            {
                                return EvaluateMemberValue(member, entry);
                            }
                        }
                        else
                        {
                            return EvaluateMemberValue(member, entry);
                        }
                    }
                default:
                    return EvaluateMemberValue(member, entry);
            }

        }

        /// <summary>
        /// Attributes come from a cached reflection helper, with inherited attributes included. A
        /// member carrying several attributes, such as one per version, needs only one of them to
        /// pass. The first passing attribute is returned, and its Mode then controls how the value
        /// is read.
        /// </summary>
        protected IncludeInSignatureAttribute IsMemberIncludedInSignature(MemberInfo memberInfo, IImplantLibraryEntry entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            var inclusionAttributes = ReflectionHelper
                .GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(memberInfo, typeof(IncludeInSignatureAttribute), true)
               .Where(o => EvaluateMemberInclusion(memberInfo, o as IncludeInSignatureAttribute, entry, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature))
               .ToList();

            if (inclusionAttributes.Any())
            {
                return (inclusionAttributes.First() as IncludeInSignatureAttribute);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Collects members depth-first in pre-order: first the entry's own members, in the
        /// helper's name order, then each child's members in Childs order. This order sets the byte
        /// order of the hash, so any change to sorting or to child order changes every signature. A
        /// null entry gives an empty list.
        /// </summary>
        public List<Tuple<MemberInfo, IncludeInSignatureAttribute, IImplantLibraryEntry>> GetMembersToIncludeInSignatureRecursive(IImplantLibraryEntry entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            var members = new List<Tuple<MemberInfo, IncludeInSignatureAttribute, IImplantLibraryEntry>>();

            if (entry == null)
            {
                return members;
            }

            // A using statement with a null resource is allowed. A timing token is created only
            // for entries that have children, which limits benchmark output to inner nodes of the
            // tree.
            using (entry.HasChilds ? new Benchmarks.BenchmarkToken(GetType()?.ToString() + ".GetMembersToIncludeInSignatureRecursive(Entry=\"" + (entry?.ToString()) + "\", Type=" + entry.GetType()?.ToString() + ", nChilds=" + entry.Childs.Count.ToString() + ")") : null)
            {
                foreach (var member in ReflectionHelper.GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(entry.GetType()))
                {
                    var inclusionAttribute = IsMemberIncludedInSignature(member, entry, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature);
                    if (inclusionAttribute != null)
                    {
                        members.Add(new Tuple<MemberInfo, IncludeInSignatureAttribute, IImplantLibraryEntry>(member, inclusionAttribute, entry));
                    }

                }

                if (entry.HasChilds)
                {
                    foreach (var child in entry.Childs)
                    {
                        members.AddRange(GetMembersToIncludeInSignatureRecursive(child, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                    }
                }

                return members;
            }
        }

        /// <summary>
        /// Keeps the member order from the recursive walk and stores one value per member. Null
        /// values stay in the list so they still add "null" to the hashed text.
        /// </summary>
        protected List<object> GetMemberValuesToIncludeInSignature(ImplantLibraryEntry entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            using (new Benchmarks.BenchmarkToken(GetType()?.ToString() + ".GetMemberValuesToIncludeInSignature(Entry=\"" + (entry?.ToString()) + "\")"))
            {
                var members = new List<object>();
                if (entry == null)
                {
                    return members;
                }

                foreach (var tuple in GetMembersToIncludeInSignatureRecursive(entry, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature))
                {
                    var member = tuple.Item1;
                    var inclusionAttribute = tuple.Item2;
                    var memberEntry = tuple.Item3;

                    var memberValue = EvaluateMemberValue(member, inclusionAttribute, memberEntry);
                    members.Add(memberValue);
                }
                return members;
            }
        }

        /// <summary>
        /// Reads from this instance's own Library, which must be set for signing and hashing.
        /// </summary>
        protected List<object> GetMemberValuesToIncludeInSignature()
        {
            return GetMemberValuesToIncludeInSignature(Library);
        }

        /// <summary>
        /// Produces the canonical text that gets hashed, so any change here changes every existing
        /// signature. Values are joined with no separator between them.
        /// </summary>
        protected string ObjectToString(object obj)
        {
            if (obj == null)
            {
                return "null";
            }

            // Float uses G7 with invariant formatting, so 0.1f becomes "0.1" on every culture.
            // When negative zero formats as "-0", it is mapped to "0" so both zeros hash alike.
            if (obj is float)
            {
                float f = (float)obj;

                var retrun = f.ToString("G7", System.Globalization.NumberFormatInfo.InvariantInfo);
                if (retrun == "-0")
                {
                    retrun = "0";
                }

                return retrun;

            }
            else if (obj is double)
            {
                double d = (double)obj;

                var retrun = d.ToString("G15", System.Globalization.NumberFormatInfo.InvariantInfo);
                if (retrun == "-0")
                {
                    retrun = "0";
                }

                return retrun;

            }
            else if (obj is bool)
            {
                bool b = (bool)obj;

                // bool formats as "True" or "False" regardless of the provider.
                return b.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else if (obj is IList)
            {
                var list = obj as IList;
                var signature = "";

                foreach (var subobj in list)
                {
                    signature += ObjectToString(subobj);
                }

                return signature;
            }
            else if (obj is FileSignature)
            {
                return (obj as FileSignature).Filename + (obj as FileSignature).Signature;
            }
            else if (obj is Matrix4)
            {
                return ((Matrix4)obj).ToString(16, true);
            }
            else
            {
                return obj.ToString();
            }

        }

        /// <summary>
        /// With includeMembersOfOlderSignatures false, only attributes tagged with exactly this
        /// version type count. The result is true if any such member has a non-null value, so an
        /// empty string still counts unless a flag excludes it.
        /// </summary>
        private bool LibraryHasMemberWhichAffactsThisSignatureVersionButNoOlder(bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature)
        {
            return GetMemberValuesToIncludeInSignature(Library, includeMembersOfOlderSignatures: false, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature: ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature)
                .Any(o => o != null);
        }

        /// <summary>
        /// Worked cases: if the minimum is V3 and the library holds a V4 signature, the result is
        /// V4. If the library holds only a V2 signature, or no signature at all, the result is V3.
        /// </summary>
        public static InfoSignatureBase RequiredInfoSignatureVersion(ImplantLibraryEntry library)
        {
            var minimum = MinimumRequiredInfoSignatureVersion(library);
            var specified = HighestSpecifiedInfoSignatureVersion(library);

            if (specified == null || minimum.Version > specified.Version)
            {
                return minimum;
            }
            return specified;
        }

        /// <summary>
        /// Tries versions from newest to oldest, creating one instance per version until one has a
        /// non-null member of its own. The first such version is returned, with V1 as the fallback
        /// when none qualifies.
        /// </summary>
        public static InfoSignatureBase MinimumRequiredInfoSignatureVersion(ImplantLibraryEntry library)
        {
            foreach (var s in AllSignatureVersionsOrderedDescending.Select(o => (InfoSignatureBase)Activator.CreateInstance(o, new object[] { library })))
            {
                if (s.LibraryHasMemberWhichAffactsThisSignatureVersionButNoOlder(ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature: true))
                {
                    return s;
                }
            }
            return new InfoSignatureV1(library);
        }

        /// <summary>
        /// Returns the newest version whose storage slot on the library holds a non-empty string.
        /// It does not check that the signature verifies.
        /// </summary>
        public static InfoSignatureBase HighestSpecifiedInfoSignatureVersion(ImplantLibraryEntry library)
        {
            foreach (var s in AllSignatureVersionsOrderedDescending.Select(o => (InfoSignatureBase)Activator.CreateInstance(o, new object[] { library })))
            {
                if (!string.IsNullOrEmpty(s.Signature))
                {
                    return s;
                }
            }
            return null;
        }

        public static bool RequiredInfoSignatureVersion_IgnoreAnySignatureAboveV2
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Creates an instance of the given type with this Library only to read its Version. For
        /// example, V4.Includes(typeof(InfoSignatureV2)) is true,
        /// V2.Includes(typeof(InfoSignatureV4)) is false, and null is false.
        /// </summary>
        public bool Includes(Type infoSignature)
        {
            if (infoSignature == null)
            {
                return false;
            }
            var other = (InfoSignatureBase)Activator.CreateInstance(infoSignature, new object[] { Library });
            return Version >= other.Version;
        }

        /// <summary>
        /// Compares Version numbers, so OrderByDescending places the highest version first. A null
        /// argument returns 1, so a null sorts below every instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || (InfoSignatureBase)obj == null)
            {
                return 1;
            }

            return this.Version.CompareTo((obj as InfoSignatureBase).Version);
        }
    }

    /// <summary>
    /// Adds key loading for the key-based versions. Key material is read from embedded assembly
    /// resources and cached in static dictionaries per concrete type, so each type searches at most
    /// once per process. Resource names come from the runtime type name, so V3, although it
    /// inherits V2, looks up "InfoSignatureV3Public.xml".
    /// </summary>
    public abstract class InfoSignatureWithPublicPrivateKey : InfoSignatureBase
    {
        public InfoSignatureWithPublicPrivateKey(ImplantLibraryEntry library)
            : base(library)
        {
        }

        /// <summary>
        /// Stored values may be null when a resource was not found and no exception was thrown.
        /// That null is cached too, so the search is not repeated.
        /// </summary>
        protected static ConcurrentDictionary<Type, object> _publickeystore = new ConcurrentDictionary<Type, object>();
        protected static ConcurrentDictionary<Type, object> _privatekeystore = new ConcurrentDictionary<Type, object>();

        protected virtual string PublicResourceName
        {
            get { return GetType().Name + "Public.xml"; }
        }

        protected virtual string PrivateResourceName
        {
            get { return GetType().Name + "PublicPrivate.xml"; }
        }

        /// <summary>
        /// Loads the key only when Viewer.CustomerID is 0. Otherwise it returns null, which makes
        /// V2 and V4 signing throw inside their try blocks and return null.
        /// </summary>
        protected object PrivateKey
        {
            get
            {
                // Only for cloud service that should never happen
                if (Viewer.CustomerID == 0)
                {
                    var type = GetType();
                    object key = null;
                    if (!_privatekeystore.TryGetValue(type, out key))
                    {
                        key = FindResourceInAnyAppDomainAssemblyManifestByName(PrivateResourceName);
                        _privatekeystore.TryAdd(type, key);
                    }
                    return key;
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike PrivateKey, this loads for every CustomerID, so verification can work where
        /// signing cannot. If two threads race, both may search, and the first TryAdd wins.
        /// </summary>
        protected object PublicKey
        {
            get
            {
                var type = GetType();
                object key = null;
                if (!_publickeystore.TryGetValue(type, out key))
                {
                    key = FindResourceInAnyAppDomainAssemblyManifestByName(PublicResourceName);
                    _publickeystore.TryAdd(type, key);
                }
                return key;
            }
        }


        /// <summary>
        /// The default conversion returns the whole resource as a string, which is the XML key text
        /// that V2 and V3 pass to FromXmlString.
        /// </summary>
        protected virtual object ConvertFromManifestResourceStream(Stream stream)
        {
            return new StreamReader(stream).ReadToEnd();
        }

        private object FindResourceInAnyAppDomainAssemblyManifestByName(string resourceFileName)
        {
            var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in allAssemblies)
            {
                try
                {
                    var atts = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                    if (atts.Length > 0 && (atts[0] as AssemblyCompanyAttribute).Company.ToLowerInvariant().Contains("welnodor"))
                    {
                        var matchComments = assembly.GetManifestResourceNames()
                            .Where(o => o == string.Format("{0}.{1}", assembly.GetName().Name, resourceFileName))
                            .ToList();
                        if (matchComments.Any())
                        {
                            // Only for cloud service that should never happen
                            if (Viewer.CustomerID == 0)
                            {
                                if (matchComments.Count > 1)
                                {
                                    throw new Exception("Name for key not unique for " + GetType().Name);
                                }
                            }
                            var stream = assembly.GetManifestResourceStream(matchComments.First());
                            return ConvertFromManifestResourceStream(stream);
                        }

                    }

                }
                catch (Exception)
                {
                    // Any exception for one assembly, including the uniqueness exception thrown
                    // above, is caught here and the next assembly is searched.
                    continue;
                }
            }

            // Only for cloud service that should never happen
            if (Viewer.CustomerID == 0)
            {
                throw new Exception("Could not find key for " + GetType().Name + ". Make sure it is correctly embedded.");
            }
            return null;
        }
    }

    /// <summary>
    /// Version 1 keeps its signature in Library.InfoSignature. MinimumRequiredInfoSignatureVersion
    /// falls back to it when no newer version has members of its own.
    /// </summary>
    public class InfoSignatureV1 : InfoSignatureBase
    {
        public InfoSignatureV1(ImplantLibraryEntry library)
            : base(library)
        {
        }

        public override uint Version
        {
            get { return 1U; }
        }

        public override byte[] CreateHash()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string CreateSignature()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool VerifySignature()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Every Signature accessor dereferences Library, so the null-library instances built for
        /// sorting may only be asked for Version.
        /// </summary>
        public override string Signature
        {
            get
            {
                return Library.InfoSignature;
            }

            set
            {
                Library.InfoSignature = value;
            }
        }
    }

    /// <summary>
    /// Uses RSA with PKCS#1 v1.5 padding over a SHA-256 hash, with XML key strings, and stores the
    /// Base64 signature in Library.InfoSignatureV2.
    /// </summary>
    public class InfoSignatureV2 : InfoSignatureWithPublicPrivateKey
    {
        public InfoSignatureV2(ImplantLibraryEntry library)
            : base(library)
        {
        }

        public override uint Version
        {
            get { return 2U; }
        }

        public override string CreateSignature()
        {
            try
            {
                // These CSP flags select the machine key store and suppress any prompt. The key
                // actually used is the one imported from XML right after.
                CspParameters cspParams = new CspParameters
                {
                    Flags =
                        CspProviderFlags.UseMachineKeyStore
                        | CspProviderFlags.UseExistingKey
                        | CspProviderFlags.NoPrompt,
                };

                using (var RSACryptoServiceProvider = new RSACryptoServiceProvider(2048, cspParams))
                {
                    // A null PrivateKey makes FromXmlString throw. The outer catch then turns that
                    // into a null result.
                    RSACryptoServiceProvider.FromXmlString(PrivateKey as string);

                    var rsaFormatter = new RSAPKCS1SignatureFormatter(RSACryptoServiceProvider);
                    rsaFormatter.SetHashAlgorithm("SHA256");
                    // Uses CreateHash rather than the cached hash, so the signature always
                    // reflects the current member values.
                    var signatureBytes = rsaFormatter.CreateSignature(CreateHash());
                    return Convert.ToBase64String(signatureBytes, 0, signatureBytes.Length);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Writes the ASCII bytes of each value's canonical text, in collection order, into one
        /// stream and hashes it. ASCIIEncoding replaces characters outside ASCII with '?', so
        /// strings that differ only in such characters hash the same.
        /// </summary>
        public override byte[] CreateHash()
        {
            byte[] retval = null;
            using (new Benchmarks.BenchmarkToken(GetType()?.ToString() + ".CreateHash(" + (Library?.ToString()) + ")"))
            {
                using (var memStream = new MemoryStream())
                using (SHA256 sha256 = SHA256.Create())
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();

                    foreach (var memberValue in GetMemberValuesToIncludeInSignature())
                    {
                        var signatureMemberBytes = encoding.GetBytes(ObjectToString(memberValue));
                        memStream.Write(signatureMemberBytes, 0, signatureMemberBytes.Length);
                    }

                    // Writing left the position at the end of the stream, and ComputeHash reads
                    // from the current position. Without this rewind, the hash would cover zero
                    // bytes.
                    memStream.Seek(0, SeekOrigin.Begin);
                    retval = sha256.ComputeHash(memStream);
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns false for a missing signature, an invalid Base64 string, a missing or malformed
        /// public key, or any other exception. It never throws.
        /// </summary>
        public override bool VerifySignature()
        {
            try
            {
                var signature = Signature;
                if (signature == null)
                {
                    return false;
                }

                CspParameters cspParams = new CspParameters
                {
                    Flags =
                        CspProviderFlags.UseMachineKeyStore
                        | CspProviderFlags.UseExistingKey
                        | CspProviderFlags.NoPrompt,
                };

                using (var RSACryptoServiceProvider = new RSACryptoServiceProvider(2048, cspParams))
                {
                    RSACryptoServiceProvider.FromXmlString(PublicKey as string);

                    var rsaDeformatter = new RSAPKCS1SignatureDeformatter(RSACryptoServiceProvider);
                    rsaDeformatter.SetHashAlgorithm("SHA256");
                    try
                    {
                        byte[] rgbSignature = Convert.FromBase64String(signature);
                        // The hash is recomputed from the library's current values. Changing any
                        // included member after signing therefore makes verification fail.
                        return (rsaDeformatter.VerifySignature(CreateHash(), rgbSignature));
                    }
                    catch (FormatException)
                    {
                        return false; // Invalid Base64 signature
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override string Signature
        {
            get
            {
                return Library.InfoSignatureV2;
            }

            set
            {
                Library.InfoSignatureV2 = value;
            }
        }
    }

    /// <summary>
    /// Reuses V2's algorithm and key format unchanged. It differs in Version, which turns off the
    /// below-3 inclusion and root-value rules, in its storage slot, and in its key resource names,
    /// which come from the type name.
    /// </summary>
    public class InfoSignatureV3 : InfoSignatureV2
    {
        public InfoSignatureV3(ImplantLibraryEntry library)
            : base(library)
        {
        }

        public override uint Version
        {
            get { return 3U; }
        }

        public override string Signature
        {
            get
            {
                return Library.InfoSignatureV3;
            }

            set
            {
                Library.InfoSignatureV3 = value;
            }
        }
    }

    /// <summary>
    /// Uses RSA through CNG with PSS padding over a SHA-512 hash. Keys are binary blobs in .bin
    /// resources, and the Base64 signature is stored in Library.InfoSignatureV4.
    /// </summary>
    public class InfoSignatureV4 : InfoSignatureWithPublicPrivateKey
    {
        public override string Signature
        {
            get
            {
                return Library.InfoSignatureV4;
            }

            set
            {
                Library.InfoSignatureV4 = value;
            }
        }

        public InfoSignatureV4(ImplantLibraryEntry library)
            : base(library)
        {
        }

        public override uint Version
        {
            get { return 4U; }
        }

        protected override string PublicResourceName
        {
            get { return GetType().Name + "Public.bin"; }
        }

        protected override string PrivateResourceName
        {
            get { return GetType().Name + "PublicPrivate.bin"; }
        }

        /// <summary>
        /// Returns the raw resource bytes, because CngKey.Import takes a byte array rather than
        /// text.
        /// </summary>
        protected override object ConvertFromManifestResourceStream(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }


        /// <summary>
        /// The private key must be a generic private blob. A null or bad key throws and yields
        /// null. PSS signing is randomized, so signing the same hash twice gives different strings,
        /// and both verify.
        /// </summary>
        public override string CreateSignature()
        {
            try
            {
                using (var cngKey = System.Security.Cryptography.CngKey.Import(PrivateKey as byte[], CngKeyBlobFormat.GenericPrivateBlob))
                using (var RSACryptoServiceProvider = new RSACng(cngKey))
                {
                    var signatureBytes = RSACryptoServiceProvider.SignHash(CreateHash(), HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
                    return Convert.ToBase64String(signatureBytes, 0, signatureBytes.Length);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same canonical text and ordering as V2, but SHA-512 gives a 64-byte hash, which is the
        /// length SignHash and VerifyHash expect for HashAlgorithmName.SHA512.
        /// </summary>
        public override byte[] CreateHash()
        {
            byte[] retval = null;
            using (new Benchmarks.BenchmarkToken(GetType()?.ToString() + ".CreateHash(" + (Library?.ToString()) + ")"))
            {
                using (var memStream = new MemoryStream())
                using (SHA512 sha512 = SHA512.Create())
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();

                    foreach (var memberValue in GetMemberValuesToIncludeInSignature())
                    {
                        var signatureMemberBytes = encoding.GetBytes(ObjectToString(memberValue));
                        memStream.Write(signatureMemberBytes, 0, signatureMemberBytes.Length);
                    }

                    memStream.Seek(0, SeekOrigin.Begin);
                    retval = sha512.ComputeHash(memStream);
                }
            }
            return retval;


        }

        /// <summary>
        /// Imports the public key as a generic public blob. As in V2, every failure, including
        /// invalid Base64, returns false instead of throwing.
        /// </summary>
        public override bool VerifySignature()
        {
            try
            {
                var signature = Signature;
                if (signature == null)
                {
                    return false;
                }

                using (var cngKey = System.Security.Cryptography.CngKey.Import(PublicKey as byte[], CngKeyBlobFormat.GenericPublicBlob))
                using (var RSACryptoServiceProvider = new RSACng(cngKey))
                {
                    try
                    {
                        byte[] rgbSignature = Convert.FromBase64String(signature);
                        return (RSACryptoServiceProvider.VerifyHash(CreateHash(), rgbSignature, HashAlgorithmName.SHA512, RSASignaturePadding.Pss));
                    }
                    catch (FormatException)
                    {
                        return false; // Invalid Base64 signature
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
