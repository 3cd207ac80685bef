using System.Collections.Generic;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.LibraryServices;

public interface IPartInfoService
{
    /// <summary>
    /// Readers and writers of this preview part number cache must use this exact key, so renaming
    /// it splits the cache.
    /// </summary>
    public const string PreviewPartNumberCacheKey = "IPartInfoService.PreviewPartNumberCache";

    IReadOnlyDictionary<ToothPartType, PartInfo> GetPartInfos(ImplantConfig config);
    IEnumerable<string> GetAllCachedPartNumbersFor(ImplantConfig config, IReadOnlyCollection<ToothPartType> toothPartTypes);
    void RefreshCache(IEnumerable<ImplantConfig> configs, IReadOnlyCollection<ToothPartType> partTypes);
}
