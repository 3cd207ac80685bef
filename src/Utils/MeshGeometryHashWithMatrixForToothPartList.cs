/*
 * Builds an ordered list pairing each tooth part with its geometry hash and transform, and
 * compares two such lists entry by entry. The comparison only holds when both lists were sorted
 * the same way, as GetSortedMeshGeometryHashWithMatrixListForToothPartList does, since entries are
 * matched by index rather than by key.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.Utils
{
    public class MeshGeometryHashWithMatrixForToothPartList
    {
        /// <summary>
        /// Parts without a tooth are dropped; a null or empty input gives an empty list.
        /// </summary>
        public static List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> GetSortedMeshGeometryHashWithMatrixListForToothPartList(List<ToothPart> toothParts)
        {
            var sortedToothParts = GetSortedToothPartList(toothParts);

            var meshGeometryHashWithMatrixList = new List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>>();
            // Only an empty list reaches this, since the sort never returns null.
            if (sortedToothParts == null || !sortedToothParts.Any())
                return meshGeometryHashWithMatrixList;

            foreach (var toothPart in sortedToothParts)
            {
                meshGeometryHashWithMatrixList.Add(new KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>(toothPart, toothPart.GetMeshGeometryHashWithMatrix()));
            }

            return meshGeometryHashWithMatrixList;
        }

        private static List<ToothPart> GetSortedToothPartList(List<ToothPart> toothParts)
        {
            // Orders by part type first and tooth number second, so all parts of one type stay
            // together.
            return toothParts?.Where(part => part.Tooth != null)
                                    .OrderBy(part => part.PartType)
                                    .ThenBy(part => part.Tooth.ToothNumber)
                                    .ToList() ?? new List<ToothPart>();
        }


        /// <summary>
        /// Always returns both keys. A missing list, or lists of different length, adds one
        /// translated message to MismatchedParts and stops without comparing entries.
        /// </summary>
        public static Dictionary<string, List<string>> CompareSortedMeshGeometryHashWithMatrixLists(
                List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> hashListOnScene,
                List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> calculatedHashList)
        {
            var results = new Dictionary<string, List<string>>
                {
                    { "MismatchedParts", new List<string>() },
                    { "ChangedParts", new List<string>() }
                };

            // Check if hashListOnScene is null or empty
            if (hashListOnScene == null || !hashListOnScene.Any())
            {
                results["MismatchedParts"].Add(ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.HashListOnSceneMissing"]);
                return results;
            }

            // Check if calculatedHashList is null or empty
            if (calculatedHashList == null || calculatedHashList.Count == 0)
            {
                results["MismatchedParts"].Add(ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.CalculatedHashListMissing"]);
                return results;
            }

            if (hashListOnScene.Count != calculatedHashList.Count)
            {
                results["MismatchedParts"].Add(ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.SizeDifferent"]);
                return results;
            }

            // Compare items at each index
            for (int i = 0; i < hashListOnScene.Count; i++)
            {
                // A different part at the same index is reported as a mismatch and its hashes are
                // not compared.
                if (hashListOnScene[i].Key != calculatedHashList[i].Key)
                {
                    var text = ConfigBase.Translation["MeshGeometryHashWithMatrixForToothPartList.MissmatchKey"];
                    results["MismatchedParts"].Add(ConfigBase.Translation.StringFormat(text, hashListOnScene[i].Key));
                }
                else if (hashListOnScene[i].Value != calculatedHashList[i].Value)
                {
                    // Keyed by the tooth's string form, so two changed parts on one tooth add a
                    // single entry.
                    if(!results["ChangedParts"].Contains(hashListOnScene[i].Key.Tooth.ToString()))
                        results["ChangedParts"].Add(hashListOnScene[i].Key.Tooth.ToString());
                }
            }

            return results;
        }
    }
}
