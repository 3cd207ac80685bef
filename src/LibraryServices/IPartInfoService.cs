using System.Collections.Generic;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.LibraryServices;

public interface IPartInfoService
{
    // Key of the preview part number cache: "IPartInfoService.PreviewPartNumberCache". Readers and writers
    // must use this exact key, so renaming it splits the cache. (Not a constant here: on net48 an interface cannot hold one.)

    IReadOnlyDictionary<ToothPartType, PartInfo> GetPartInfos(ImplantConfig config);
    IEnumerable<string> GetAllCachedPartNumbersFor(ImplantConfig config, IReadOnlyCollection<ToothPartType> toothPartTypes);
    void RefreshCache(IEnumerable<ImplantConfig> configs, IReadOnlyCollection<ToothPartType> partTypes);
}
