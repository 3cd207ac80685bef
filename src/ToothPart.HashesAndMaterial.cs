/*
 * Works out which material, material name and tooth colour a tooth part reports, builds the matrix
 * that places scan data in the scene, and stores and checks file hashes kept in the part's mesh
 * metadata. Material and MaterialName both go through GetMaterialOrMaterialName, which tries the
 * owning tooth's per-part-type settings in a fixed order and ends with the tooth's general
 * material. Storing a hash writes a hash key, a matching key ending in "_Filename" and, in some
 * cases, a companion SHA256 key whose name comes from
 * _HashSHAFromFileName_MetaDataName_ForSHA256Case. Reading goes through
 * GetMeshData_HashSHAFromFile, and HashFromFileOnLoad_IsStillEqualTo hashes the file on disk again
 * to compare it. The global ImplantPlanningMode setting switches both computing and comparing to
 * SHA256.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using DentalBaseDotNet;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using DentalConfig.Data;
using DentalConfig;
using System.Windows.Interop;
using DentalBaseDotNet.ThreeD;
using DentalBaseDotNet.Viewer3D;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Returns the jaw's TiltProjectMatrix unless the tooth has an unsegmented jaw, unsegmented
        /// tooth or gingiva part that gives a usable scan-to-world matrix different from it. The
        /// out flag tells the caller which of the two it got. Without a jaw the result is the
        /// identity matrix and the flag is false.
        /// </summary>
        public Matrix4 CalculateMatrixFromScanDataToScene(out bool jawScanDataOrientationMatrixIsTiltProjectMatrix)
        {
            // Zero is swapped for identity here, so a part without a jaw returns identity and not
            // a zero matrix.
            Matrix4 result = Matrix4.Zero;
            if (result.isNaN_Or_Infinity || result.isZero)
                result = Matrix4.Identity;

            // Starts false so that every path not reaching the jaw branch reports that no tilt
            // matrix was used.
            jawScanDataOrientationMatrixIsTiltProjectMatrix = false;
            Tooth tooth = this.Tooth;
            var jaw = this.Jaw;
            if (jaw != null)
            {
                // The tilt matrix is the default once a jaw exists; the unsegmented part below may
                // replace it.
                result = jaw.TiltProjectMatrix;
                jawScanDataOrientationMatrixIsTiltProjectMatrix = true;
                if (tooth != null)
                {
                    var unsegmentedJaw = tooth.GetPartByType(new ToothPartTypeCollection(ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth, ToothPartType.Gingiva));
                    if (unsegmentedJaw != null)
                    {
                        // The stored LoadToothPartMatrix maps raw scan coordinates into the part's
                        // coordinate system. A missing entry becomes Zero, which makes the product
                        // below zero, so the check at the next step rejects it and the tilt matrix
                        // stays.
                        var matrixScanToCS = unsegmentedJaw.GetMeshData_Matrix4("LoadToothPartMatrix") ?? Matrix4.Zero;
                        // Scan-to-part followed by part-to-world gives scan-to-world for the
                        // unsegmented geometry.
                        var unseg = matrixScanToCS * unsegmentedJaw.MatrixToWorld;
                        // Only a finite, non-zero matrix that differs from the tilt matrix
                        // replaces it. An almost-equal one leaves the flag true, because both
                        // place the scan the same way.
                        if (!unseg.isNaN_Or_Infinity && !unseg.isZero && !unseg.isAlmostEqual(result))
                        {
                            jawScanDataOrientationMatrixIsTiltProjectMatrix = false;
                            result = unseg;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the short material code (false) or the long display name (true) for this part,
        /// taken from the owning tooth and chosen by part-type group. Most long-name lookups fall
        /// back to the short code when the long name is empty. The first branch that returns ends
        /// the search. Returns null when the part has no tooth.
        /// </summary>
        private string GetMaterialOrMaterialName(bool getLongNameDescription)
        {
            Tooth materialTooth = this.Tooth;
            if (materialTooth == null)
                return null;

            // Abutment parts return the abutment value directly, even when it is blank; they never
            // reach the general fallback at the end.
            if (ToothPartTypeCollection.AbutmentParts.Contains(this.PartType))
            {
                return getLongNameDescription ? materialTooth.MaterialNameAbutment : materialTooth.MaterialAbutment;
            }
            else if (ToothPartTypeCollection.OverPressed.Contains(this.PartType))
            {
                return getLongNameDescription ? materialTooth.MaterialNameOverpress : materialTooth.MaterialOverpress;
            }
            else if (this.PartType == ToothPartType.PostAndCore)
            {
                // Unlike the abutment and overpress branches, the long name falls back to the
                // short code when it is empty.
                if (getLongNameDescription && !String.IsNullOrEmpty(materialTooth.PostAndCoreMaterialName))
                    return materialTooth.PostAndCoreMaterialName;
                else
                    return materialTooth.PostAndCoreMaterial;
            }
            else if (ToothPartTypeCollection.ModelBuilderAndStudyModelResults.Contains(this.PartType))
            {
                // Gingiva results belong to the model group too, so they are checked first for a
                // material of their own.
                if (ToothPartTypeCollection.ModelBuilderGingivas.Contains(this.PartType))
                {
                    if (!String.IsNullOrWhiteSpace(materialTooth.MaterialNameModelGingiva) || !String.IsNullOrWhiteSpace(materialTooth.MaterialModelGingiva))
                    {
                        // wenn es einen Gingiva teil gibt, dann das zum Tooth-Gingiva-Teil gehörige Material zurückgeben, sonst im folgenden fallback das generelle Model Material nutzen
                        return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameModelGingiva) ? materialTooth.MaterialNameModelGingiva : materialTooth.MaterialModelGingiva;
                    }
                }

                // Returns the model material even when it is blank; model parts never reach the
                // general fallback.
                return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameModel) ? materialTooth.MaterialNameModel : materialTooth.MaterialModel;
            }
            else if (this.PartType == ToothPartType.MergedSurgicalGuide)
            {
                return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameSurgicalGuide) ? materialTooth.MaterialNameSurgicalGuide : materialTooth.MaterialSurgicalGuide;

            }
            else if (this.PartType == ToothPartType.MergedFixationGuide)
            {
                return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameFixationGuide) ? materialTooth.MaterialNameFixationGuide : materialTooth.MaterialFixationGuide;
            }
            else if (ToothPartTypeCollection.SurgicalGuideMergePartsProcessorRequiredToothParts.Join(ToothPartTypeCollection.SurgicalGuideMergePartsProcessorRequiredToothPartsWhenUsingDentureWorkflow).Contains(this.PartType))
            {
                return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameSurgicalGuide) ? materialTooth.MaterialNameSurgicalGuide : materialTooth.MaterialSurgicalGuide;
            }
            else if (ToothPartTypeCollection.RequiredToothPartsForFixationGuideDesign.Contains(this.PartType))
            {
                return getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameFixationGuide) ? materialTooth.MaterialNameFixationGuide : materialTooth.MaterialFixationGuide;
            }
            else if (this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
            {
                // A ProstheticBaseWithTeeth part always passes this test. A ProstheticMonoblock
                // passes only if two things hold: the separate-file setting is off and the tooth
                // has no base-with-teeth part, or the monoblock material is blank in both forms.
                // Only then can the base-with-teeth material be used.
                if (this.PartType != ToothPartType.ProstheticMonoblock
                    || (!Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth && materialTooth[ToothPartType.ProstheticBaseWithTeeth] == null)
                    || (String.IsNullOrWhiteSpace(materialTooth.MaterialNameProstheticMonoblock) && String.IsNullOrWhiteSpace(materialTooth.MaterialProstheticMonoblock)))
                {
                    // The "== true" turns a null answer from the configuration-mode check into
                    // false.
                    bool uetjDispositionBilligFids = ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true;
                    if (uetjDispositionBilligFids)
                    {
                        string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticBaseWithTeeth) ? materialTooth.MaterialNameProstheticBaseWithTeeth : materialTooth.MaterialProstheticBaseWithTeeth;
                        if (!String.IsNullOrWhiteSpace(result))
                            return result;
                    }
                }
                // When no base-with-teeth value was returned, a non-blank monoblock material wins.
                // Otherwise the search goes on below, where both part types match the prosthetic
                // gingiva branch.
                string monoblock = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticMonoblock) ? materialTooth.MaterialNameProstheticMonoblock : materialTooth.MaterialProstheticMonoblock;
                if (!String.IsNullOrWhiteSpace(monoblock))
                    return monoblock;
            }


            // This is a separate if, not part of the chain above, so it also runs for types that
            // fell through from it. In configuration mode, base and tooth parts prefer the
            // base-with-teeth material.
            if (this.PartType == ToothPartType.ProstheticBase || this.PartType == ToothPartType.AdaptedProstheticBase || this.PartType == ToothPartType.ProstheticTooth)
            {
                bool uetjDispositionBilligFids = ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true;
                if (uetjDispositionBilligFids)
                {
                    string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticBaseWithTeeth) ? materialTooth.MaterialNameProstheticBaseWithTeeth : materialTooth.MaterialProstheticBaseWithTeeth;

                    // The Trim test rejects placeholder values made only of spaces, underscores or
                    // dashes. For example, "_-_" trims to an empty string and is skipped.
                    if (!String.IsNullOrWhiteSpace(result) && result.Trim(' ', '_', '-').Length > 0)
                        return result;

                }
            }


            // && binds tighter than ||, so the partial-framework test applies only to the two
            // virtual gingiva base types. The four prosthetic base types enter this branch without
            // that condition.
            if (this.PartType == ToothPartType.ProstheticBase || this.PartType == ToothPartType.AdaptedProstheticBase || this.PartType == ToothPartType.ProstheticMonoblock
                || this.PartType == ToothPartType.ProstheticBaseWithTeeth || (this.PartType == ToothPartType.VirtualGingivaDesignBase || this.PartType == ToothPartType.VirtualGingivaDesignBaseReduced) &&
                 this.Teeth.Any(t2 => t2.ReconstructionType == ReconstructionType.PartialFramework))
            {
                string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticGingiva) ? materialTooth.MaterialNameProstheticGingiva : materialTooth.MaterialProstheticGingiva;
                // This case is: long name requested, gingiva long name empty, gingiva code set and
                // the tooth's combined MaterialName set. With the combined fallback on, the
                // combined name is returned directly. When splitting is enabled instead, the
                // result is blanked so the gingiva code is not used as a long name.
                if (Config.ApplicationSettings.TotalProsthesisCombinedMaterialNameFallback && getLongNameDescription && String.IsNullOrEmpty(materialTooth.MaterialNameProstheticGingiva) && !String.IsNullOrWhiteSpace(materialTooth.MaterialProstheticGingiva) && !String.IsNullOrWhiteSpace(materialTooth.MaterialName))
                {
                    if (Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName)
                    {
                        result = "";
                    }
                    else
                        return materialTooth.MaterialName;
                }
                // If this returns nothing, the part goes on to the prosthetic tooth and thimble
                // checks and finally to the general material.
                if (!String.IsNullOrWhiteSpace(result))
                    return result;

                if (getLongNameDescription)
                {
                    if (!String.IsNullOrWhiteSpace(materialTooth.MaterialProstheticGingiva) && (getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName || !getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterial))
                    {
                        string materialProstheticGingivaChomped = materialTooth.MaterialProstheticGingiva;
                        string removeForChomping = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticGingiva) ? materialTooth.MaterialNameProstheticGingiva : materialTooth.MaterialProstheticGingiva;
                        if (!String.IsNullOrWhiteSpace(removeForChomping) && removeForChomping.Trim().Length > 3 && materialProstheticGingivaChomped.Contains(removeForChomping))
                        {
                            materialProstheticGingivaChomped = materialProstheticGingivaChomped.Replace(removeForChomping, "").Trim().Trim('&', '_', ' ');
                        }
                    }
                }
            }
            // Prosthetic tooth material applies to prosthetic tooth parts and library models. It
            // also applies to merged bridge, waxup, pontic or tooth parts when the tooth is a
            // prosthetic tooth or any tooth of the part is a partial framework.
            if (this.PartType == ToothPartType.ProstheticTooth || this.PartType == ToothPartType.ProstheticToothLibraryModel ||
                ((materialTooth.ReconstructionType == ReconstructionType.ProstheticTooth || this.Teeth.Any(t2 => t2.ReconstructionType == ReconstructionType.PartialFramework)) && ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(this.PartType)))
            {
                string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticTooth) ? materialTooth.MaterialNameProstheticTooth : materialTooth.MaterialProstheticTooth;
                // Same combined-name rule as in the gingiva branch, this time for the prosthetic
                // tooth material.
                if (Config.ApplicationSettings.TotalProsthesisCombinedMaterialNameFallback && getLongNameDescription && String.IsNullOrEmpty(materialTooth.MaterialNameProstheticTooth) && !String.IsNullOrWhiteSpace(materialTooth.MaterialProstheticTooth) && !String.IsNullOrWhiteSpace(materialTooth.MaterialName))
                {
                    if (Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName)
                    {
                        result = "";
                    }
                    else
                        return materialTooth.MaterialName;
                }
                if (!String.IsNullOrWhiteSpace(result))
                    return result;

                // With no prosthetic tooth material, the tooth's general material is used. When
                // splitting is enabled, the gingiva material text is cut out of it, so the tooth
                // part does not report the gingiva share of a combined entry.
                result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialName) ? materialTooth.MaterialName : materialTooth.Material;
                if (!String.IsNullOrWhiteSpace(result))
                {
                    if (getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName || !getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterial)
                    {
                        string removeForChomping = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameProstheticGingiva) ? materialTooth.MaterialNameProstheticGingiva : materialTooth.MaterialProstheticGingiva;
                        // Example: general name "Resin A & Gingiva B" and gingiva name "Gingiva
                        // B". Replace gives "Resin A & ", Trim gives "Resin A &", and trimming
                        // '&', '_' and ' ' gives "Resin A". The length guard (more than 3
                        // characters) stops very short fragments from being cut out wherever they
                        // occur.
                        if (!String.IsNullOrWhiteSpace(removeForChomping) && removeForChomping.Trim().Length > 3 && result.Contains(removeForChomping))
                        {
                            result = result.Replace(removeForChomping, "").Trim().Trim('&', '_', ' ');
                        }
                    }
                    return result;
                }
            }



            // Records that the thimble substructure branch was entered, so the thimble crown
            // branch is skipped even when the substructure material is blank.
            bool wasMergedThimbleSubstructureOrPrereducedDTwithDifferentMaterials = false;
            // Pre-reduced teeth, copings and reduced pontics count as thimble substructure only
            // when their mesh data marks them as a prereduced thimble crown (a value above zero).
            if (this.PartType == ToothPartType.MergedThimbleSubstructure || this.PartType == ToothPartType.ThimbleCrown ||
                ((this.PartType == ToothPartType.PreReducedTooth || this.PartType == ToothPartType.Coping || this.PartType == ToothPartType.ReducedPontic) && this.GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown") > 0))
            {
                wasMergedThimbleSubstructureOrPrereducedDTwithDifferentMaterials = true;
                string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameThimbleSubstructure) ? materialTooth.MaterialNameThimbleSubstructure : materialTooth.MaterialThimbleSubstructure;
                if (!String.IsNullOrWhiteSpace(result))
                    return result;
            }
            if (!wasMergedThimbleSubstructureOrPrereducedDTwithDifferentMaterials)
            {
                // The thimble crown material applies to crown-like parts only when some tooth of
                // the part has thimble crown geometry or a marked prereduced part. Otherwise it
                // falls through to the general material.
                string result = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameThimbleCrown) ? materialTooth.MaterialNameThimbleCrown : materialTooth.MaterialThimbleCrown;
                if (!String.IsNullOrWhiteSpace(result))
                {
                    if (this.PartType == ToothPartType.MergedTooth || ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(this.PartType)
                        || this.PartType == ToothPartType.AnatomicCrown
                        || this.PartType == ToothPartType.AnatomicPontic
                        || this.PartType == ToothPartType.ReducedPontic
                        || this.PartType == ToothPartType.Coping
                        || this.PartType == ToothPartType.PreReducedTooth
                        || this.PartType == ToothPartType.ThimbleCrownBottom
                        )
                    {
                        if (this.Teeth.Any(t2 => t2[ToothPartType.ThimbleCrownBottom] != null || t2[ToothPartType.ThimbleCrown] != null || t2.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.ReducedPontic, ToothPartType.Coping, ToothPartType.PreReducedTooth)).Any(p2 => p2.GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown") > 1)))
                        {
                            return result;
                        }
                    }
                }
            }

            // Last fallback. Unlike the branches above, a blank long name here does not fall back
            // to the short code. Bar parts use the bar material instead when it is set.
            string material = getLongNameDescription ? materialTooth.MaterialName : materialTooth.Material;
            if (ToothPartTypeCollection.BarPartsWithMerged.Contains(this.PartType))
            {
                string barMaterial = getLongNameDescription && !String.IsNullOrEmpty(materialTooth.MaterialNameBar) ? materialTooth.MaterialNameBar : materialTooth.MaterialBar;
                if (!String.IsNullOrWhiteSpace(barMaterial))
                    material = barMaterial;
            }
            return material;
        }


        /// <summary>
        /// Stores the hash of a loaded file under LoadToothPartFileHash. Null arguments take the
        /// application settings. The first optional argument controls the extra SHA256 companion
        /// entry; the second chooses SHA256 over SHA1 for the main entry.
        /// </summary>
        public bool SetMeshData_HashSHAFromFile_LoadToothPartFileHash(string fileName, bool? forceLoadToothPartSaveHashFormatSHA256AlwaysAsAdditionalMetaData = null, bool? useSHA256EvenForTheOldLoadToothPartFileHash = null)
        {
            return SetMeshData_HashSHAFromFile(
                  fileName,
                  "LoadToothPartFileHash",
                  useSHA256EvenForTheOldLoadToothPartFileHash ?? Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256,
                  forceLoadToothPartSaveHashFormatSHA256AlwaysAsAdditionalMetaData ?? Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256AlwaysAsAdditionalMetaData);
        }

        /// <summary>
        /// sets the metadata hash with the value SHA1 or SHA256 of the given file
        /// returns true, when a hash algorithm is supported by this plattform, otherwise it returns false
        /// </summary>
        public bool SetMeshData_HashSHAFromFile(string fileName, string customMetaDataNameOrNullForDefault, bool sha256InsteadOfSha1, bool? storeAdditionalMetaDataWithSHA256Postfix = false)
        {
            // An empty name selects the part-type default from _HashSHAFromFileName_MetaDataName.
            if (String.IsNullOrEmpty(customMetaDataNameOrNullForDefault))
                customMetaDataNameOrNullForDefault = this._HashSHAFromFileName_MetaDataName;
            // Companion key name. For example, "LoadToothPartFileHash" ends in "Hash" and becomes
            // "LoadToothPartFileHashSHA256". A name that cannot be mapped comes back unchanged,
            // which turns off the companion writes below.
            string s256Name = _HashSHAFromFileName_MetaDataName_ForSHA256Case(customMetaDataNameOrNullForDefault);
            // Without a file name, the hash, file-name and companion entries are all cleared and
            // the call reports failure.
            if (String.IsNullOrEmpty(fileName))
            {
                SetMeshData_String(customMetaDataNameOrNullForDefault, null);
                SetMeshData_String(customMetaDataNameOrNullForDefault + "_Filename", null);
                if (s256Name != customMetaDataNameOrNullForDefault)
                    SetMeshData_String(s256Name, null);
                return false;
            }
            // Implant planning always stores SHA256 in the main entry.
            if (Config.ApplicationSettings.ImplantPlanningMode)
            {
                sha256InsteadOfSha1 = true;
            }
            // The companion is written only when its key differs from the main key and either the
            // caller asks for it or it already holds a value, so an existing companion entry stays
            // in step with the file.
            bool addHashSHA256AsAdditionalMetaData = s256Name != customMetaDataNameOrNullForDefault && ((storeAdditionalMetaDataWithSHA256Postfix ?? false) || !String.IsNullOrWhiteSpace(GetMeshData_String(s256Name)));
            if (sha256InsteadOfSha1)
            {
                // On this path the main and companion entries receive the same SHA256 hex. A
                // failed hash is stored as "ERRORHASH", and readers treat that as no hash.
                string hash = ToothPart.HashFromFileOnLoad_ComputeNow(fileName, sha256InsteadOfSha1);
                if (String.IsNullOrEmpty(hash))
                    hash = "ERRORHASH";
                SetMeshData_String(customMetaDataNameOrNullForDefault, hash);
                SetMeshData_String(customMetaDataNameOrNullForDefault + "_Filename", fileName);
                if (addHashSHA256AsAdditionalMetaData)
                    SetMeshData_String(s256Name, hash);
                return !String.IsNullOrEmpty(hash) && hash != "ERRORHASH";
            }

            // SHA1 path: the main key receives the SHA1 hex. When a companion is wanted, the file
            // is read once for both digests.
            string hashSHA1 = null, hashSHA256 = null;
            if (addHashSHA256AsAdditionalMetaData)
            {
                // Either failure puts "ERRORHASH" in both entries, and the method then returns
                // false.
                if (!ToothPart.HashFromFileOnLoad_ComputeNowSHA1AndSHA256(fileName, out hashSHA256, out hashSHA1) || String.IsNullOrWhiteSpace(hashSHA256))
                {
                    hashSHA256 = "ERRORHASH";
                    hashSHA1 = hashSHA256;
                }
            }
            else
            {
                // ImplantPlanningMode is off here (it would have forced the SHA256 path), so this
                // computes SHA1 only.
                hashSHA256 = ToothPart.HashFromFileOnLoad_ComputeNow(fileName, false);
                if (String.IsNullOrEmpty(hashSHA256))
                {
                    hashSHA256 = "ERRORHASH";
                    hashSHA1 = hashSHA256;
                }
                else
                    hashSHA1 = null;
            }
            // The main key receives the SHA1 digest and the companion key the SHA256 digest taken
            // from the same read. The file name is stored next to them.
            SetMeshData_String(customMetaDataNameOrNullForDefault, hashSHA256);
            if (addHashSHA256AsAdditionalMetaData)
                SetMeshData_String(s256Name, hashSHA1);
            SetMeshData_String(customMetaDataNameOrNullForDefault + "_Filename", fileName);
            return !String.IsNullOrEmpty(hashSHA256) && hashSHA256 != "ERRORHASH";
        }



        /// <summary>
        /// Returns the lowercase hex digest of the file, 40 characters for SHA1 and 64 for SHA256,
        /// or null when the file is missing or any exception occurs. ImplantPlanningMode forces
        /// SHA256 whatever the argument says.
        /// </summary>
        public static string HashFromFileOnLoad_ComputeNow(string fileName, bool sha256InsteadOfSha1)
        {
            try
            {
                using (HashAlgorithm hashAlgorithm = !(Config.ApplicationSettings.ImplantPlanningMode | sha256InsteadOfSha1) ? (HashAlgorithm)SHA1.Create() : (HashAlgorithm)SHA256.Create())
                {
                    if (File.Exists(fileName))
                    {
                        // FileShare.ReadWrite lets the file be hashed while another handle has it
                        // open for writing. BitConverter gives "AB-CD-..." text, so the dashes are
                        // removed and the result is lowercased.
                        using (var fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            return BitConverter.ToString(hashAlgorithm.ComputeHash(fileStream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception) { }

            return null;
        }


        /// <summary>
        /// Reads the file once and feeds each chunk to both algorithms, so a large file is not read
        /// twice. Returns false when the file is missing or an exception occurs; the outs then stay
        /// null.
        /// </summary>
        public static bool HashFromFileOnLoad_ComputeNowSHA1AndSHA256(string fileName, out string hashSHA1, out string hashSHA256)
        {
            hashSHA1 = null;
            hashSHA256 = null;

            if (!File.Exists(fileName))
                return false;

            try
            {
                using (var sha256 = SHA256.Create())
                using (var sha1 = SHA1.Create())
                using (var fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // 80 KB read buffer. A short final read passes only bytesRead bytes, so stale
                    // buffer contents never enter the hash.
                    byte[] buffer = new byte[81920];
                    int bytesRead;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
                        sha1.TransformBlock(buffer, 0, bytesRead, null, 0);
                    }

                    // Finalize both hash computations
                    sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                    // TransformFinalBlock must be called before Hash can be read; an empty final
                    // block adds no data.
                    sha1.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                    hashSHA256 = BitConverter.ToString(sha256.Hash).Replace("-", "").ToLowerInvariant();
                    hashSHA1 = BitConverter.ToString(sha1.Hash).Replace("-", "").ToLowerInvariant();
                    return true;
                }
            }
            catch (Exception) { return false; }
        }


        /// <summary>
        /// True when the file this part was loaded from still has the stored hash. The path is
        /// first translated from an older scene's library folder to the current installation. If
        /// translation fails, the original path is used when that file exists; otherwise the result
        /// is false.
        /// </summary>
        public bool HashFromFileOnLoad_IsStillEqualForLibraryFileName
        {
            get
            {
                string fileName = FileName;
                if (String.IsNullOrEmpty(fileName))
                    return false;
                if (!Config.ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref fileName, this.Jaw, true))
                    if (!File.Exists(fileName))
                        return false;
                return HashFromFileOnLoad_IsStillEqualTo(fileName);
            }
        }


        /// <summary>
        /// Compares the stored hash with a freshly computed one. Two nulls count as equal, and an
        /// empty stored hash never matches.
        /// </summary>
        public bool HashFromFileOnLoad_IsStillEqualTo(string fileName)
        {
            string hash = HashFromFileOnLoad;
            if (hash == null && fileName == null)
                return true;
            if (String.IsNullOrEmpty(hash))
                return false;
            // In implant planning only SHA256 is compared, so a stored SHA1 value will not match.
            if (Config.ApplicationSettings.ImplantPlanningMode)
            {
                string hashrecomputeSHA256 = HashFromFileOnLoad_ComputeNow(fileName, true);
                return String.Equals(hashrecomputeSHA256, hash);
            }
            string hashRecomputeSHA256 = null;
            string hashRecomputeSHA1;
            // The stored hash matches if it equals either digest, so entries written in SHA1 or
            // SHA256 form both compare correctly.
            if (!HashFromFileOnLoad_ComputeNowSHA1AndSHA256(fileName, out hashRecomputeSHA256, out hashRecomputeSHA1))
                return false;
            return hash == hashRecomputeSHA1 || hash == hashRecomputeSHA256;
        }

        /// <summary>
        /// Writes "INVALID_HASH_BY_" plus the reason into the default key; this text equals no hex
        /// digest, so later equality checks return false. The SHA256 companion is cleared so it
        /// cannot be used as a backup value.
        /// </summary>
        public void HashFromFileOnLoad_InvalidateNow(string reason)
        {
            string simpleMetaDataName = _HashSHAFromFileName_MetaDataName;
            SetMeshData_String(_HashSHAFromFileName_MetaDataName, "INVALID_HASH_BY_" + reason);
            string s256Name = _HashSHAFromFileName_MetaDataName_ForSHA256Case(simpleMetaDataName);
            if (s256Name != simpleMetaDataName)
                SetMeshData_String(s256Name, null);
        }
        /// <summary>
        /// transforms the name in the given dictionary MetaData string into the corresponding MetaData name for the corresponding SHA256 format.
        /// </summary>
        public static string _HashSHAFromFileName_MetaDataName_ForSHA256Case(string originalMetaDataName)
        {
            if (String.IsNullOrWhiteSpace(originalMetaDataName))
                return originalMetaDataName;
            if (originalMetaDataName.Contains("SHA256"))
                return originalMetaDataName;
            if (originalMetaDataName.EndsWith("Hash"))
                return originalMetaDataName + "SHA256";
            if (originalMetaDataName.EndsWith("SHA"))
                return originalMetaDataName + "256";
            if (originalMetaDataName.EndsWith("SHA1"))
                return originalMetaDataName.Substring(0, originalMetaDataName.Length - 1) + "256";
            int sh1 = originalMetaDataName.LastIndexOf("SHA1_");
            if (sh1 >= 0)
                return originalMetaDataName.Substring(0, sh1) + "SHA256_" + originalMetaDataName.Substring(sh1 + 5);
            sh1 = originalMetaDataName.LastIndexOf("SHA_");
            if (sh1 >= 0)
                return originalMetaDataName.Substring(0, sh1) + "SHA256_" + originalMetaDataName.Substring(sh1 + 4);

            return originalMetaDataName;

        }
        /// <summary>
        /// the default metadata name used for storing the hash from file of this specvific toothpart in the meshdata collection
        /// </summary>
        public string _HashSHAFromFileName_MetaDataName
        {
            get
            {
                // Implant component types have fixed names. Every other type gets its enum name as
                // a suffix, e.g. Coping gives "ToothPartFileHashSHA_Coping".
                switch (this.PartType)
                {
                    case ToothPartType.Implant:
                        return "ImplantPartFileHashSHA";
                    case ToothPartType.AbutmentScrew:
                        return "ImplantAbutmentScrewFileHashSHA";
                    case ToothPartType.AbutmentSupport:
                        return "ImplantAbutmentSupportFileHashSHA";
                    case ToothPartType.AbutmentInterface:
                        return "ImplantAbutmentInterfaceFileHashSHA";
                    case ToothPartType.ScanAbutmentGeometry:
                        return "ImplantScanAbutmentFileHashSHA";
                    default:
                        return "ToothPartFileHashSHA_" + this.PartType.ToString();
                }
            }
        }

        /// <summary>
        /// Reads a stored hash. Empty and "ERRORHASH" both count as missing. Returns true when a
        /// hash was found, and the out parameter holds it or null.
        /// </summary>
        public bool GetMeshData_HashSHAFromFile(string customMetaDataNameOrNullForDefault, out string hash, bool forceSHA256Only = false)
        {
            string metaDataName = customMetaDataNameOrNullForDefault;
            if (String.IsNullOrEmpty(metaDataName))
                metaDataName = this._HashSHAFromFileName_MetaDataName;
            hash = this.GetMeshData_String(metaDataName);
            if (String.IsNullOrEmpty(hash) || hash == "ERRORHASH")
                hash = null;
            if (forceSHA256Only)
            {
                // A SHA256 hex string has 64 characters and SHA1 only 40, so the length shows
                // which kind the main entry holds. Otherwise the companion SHA256 entry is tried.
                if (hash != null && hash.Length == 64)
                    return true;
                // use backup value, if exists
                string s256Name = _HashSHAFromFileName_MetaDataName_ForSHA256Case(metaDataName);
                string temp = this.GetMeshData_String(s256Name);
                if (!String.IsNullOrWhiteSpace(temp) && temp != "ERRORHASH")
                {
                    hash = temp;
                    return true;
                }
            }
            // Scan-data parts with no hash under their default key fall back to
            // LoadToothPartFileHash. The name check stops the recursive call from recursing again.
            if (String.IsNullOrEmpty(hash) && String.IsNullOrWhiteSpace(customMetaDataNameOrNullForDefault) && ToothPartTypeCollection.ScanData.Contains(this.PartType) && metaDataName != "LoadToothPartFileHash")
            {
                return this.GetMeshData_HashSHAFromFile("LoadToothPartFileHash", out hash, forceSHA256Only);
            }
            return !String.IsNullOrEmpty(hash);
        }

        public string HashFromFileOnLoad
        {
            // Hash under the part's default key, in either SHA1 or SHA256 form, or null.
            get { string result; GetMeshData_HashSHAFromFile(null, out result, false); return result; }
        }
        public string HashFromFileOnLoadSHA256Only
        {
            // Like HashFromFileOnLoad, but a 64-character value or the SHA256 companion is
            // preferred.
            get { string result; GetMeshData_HashSHAFromFile(null, out result, true); return result; }
        }
        /// <summary>
        /// the main statement of this function is "ComputeNow-And-Store".
        /// </summary>
        public bool HashFromFileOnLoad_StoreNow(string fileNameThatWasLoaded)
        {
            // Falls back to the part's own FileName when no file name is passed.
            string fileName = fileNameThatWasLoaded;
            if (String.IsNullOrEmpty(fileName))
                fileName = this.FileName;
            if (String.IsNullOrEmpty(fileName))
                return false; 
            // Always stores SHA256 under the default key. Returns true whenever a file name was
            // available; a failed hash shows up as "ERRORHASH" in the stored value, not in the
            // return value.
            SetMeshData_HashSHAFromFile(fileName, _HashSHAFromFileName_MetaDataName, true);
            return true;
        }



        /// <summary>
        /// Das Material des ersten Zahns wird als Material des Teils zurückgegeben
        /// </summary>
        public string Material => GetMaterialOrMaterialName(false);

        /// <summary>
        /// Long display form of Material; see GetMaterialOrMaterialName for the lookup order.
        /// </summary>
        public string MaterialName => GetMaterialOrMaterialName(true);

        /// <summary>
        /// Null when the part has no teeth or no material in either form. False when at least one
        /// tooth has the same short and long material (a blank side on the part is ignored). True
        /// when no tooth matches.
        /// </summary>
        public bool? MaterialOfPartIsDifferentToToothMaterial
        {
            get
            {
                var teeth = this.Teeth;
                if (teeth?.Count == 0)
                    return null;

                string myMaterial = this.MaterialName;
                string myMaterialDesc = this.Material;
                if (String.IsNullOrWhiteSpace(myMaterialDesc) && String.IsNullOrWhiteSpace(myMaterial))
                    return null;

                if (!teeth.Any(t => (String.IsNullOrWhiteSpace(myMaterialDesc) || t.Material == myMaterialDesc) && (String.IsNullOrWhiteSpace(myMaterial) || t.MaterialName == myMaterial)))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Only for constructed parts, merged parts and partial frameworks; null for all others. A
        /// material matching the 3D-print pattern returns true at once. Otherwise the milling axes
        /// setting of the teeth decides.
        /// </summary>
        public bool? Is3DPrinterMaterialOrConstructionParam
        {
            get
            {
                if (ToothPartTypeCollection.ConstructedParts.Contains(this.PartType) || ToothPartTypeCollection.MergedParts.Contains(this.PartType) || this.PartType == ToothPartType.PartialFramework)
                {
                    string myMaterial = this.Material;
                    bool? m3irespresent = null;
                    if (!String.IsNullOrWhiteSpace(myMaterial))
                    {
                        m3irespresent = Config.ApplicationSettings.IsMaterial3DPrintRegexMatch(myMaterial);
                        if (m3irespresent == true)
                            return m3irespresent;
                    }

                    bool cnc5AxesFoundSomewhereUsed = false;
                    bool cnc3AxesFoundSomewhereUsed = false;
                    foreach (var tooth in this.Teeth)
                    {
                        // -1 is the default for teeth without the setting, so they count toward
                        // neither group.
                        int axisCount = tooth.GetConstructionParamAsInteger(ConstructionParam.MillingMachineAxes, -1);
                        if (axisCount >= 0)
                        {
                            if (axisCount == 0)
                                cnc5AxesFoundSomewhereUsed = true;
                            else if (axisCount > 0)
                                cnc3AxesFoundSomewhereUsed = true;
                        }
                    }
                    // Only 0 values give true and only positive values give false. A mix, or no
                    // values at all, returns the pattern result, which is null when the material
                    // is blank.
                    if (cnc5AxesFoundSomewhereUsed || cnc3AxesFoundSomewhereUsed)
                    {
                        if (cnc3AxesFoundSomewhereUsed && cnc5AxesFoundSomewhereUsed)
                            return m3irespresent;
                        return cnc5AxesFoundSomewhereUsed;
                    }
                    return m3irespresent;
                }
                else
                    return null;
            }
        }

        public string RenderEffectMaterial
        {
            get
            {
                Tooth materialTooth = this.Tooth;
                if (materialTooth == null)
                    return null;
                // Abutment parts use the abutment render effect name; all other types use the
                // tooth's general one.
                return ToothPartTypeCollection.AbutmentParts.Contains(this.PartType) ? materialTooth.RenderEffectMaterialNameAbutment : materialTooth.RenderEffectMaterialName;
            }
        }
        /// <summary>
        /// Das Farbe des ersten Zahns wird als Farbe des Teils zurückgegeben
        /// </summary>
        public string ToothColor
        {
            get
            {
                // First pass: the colour stored under this part type's keyword on any tooth, in
                // Teeth order. Second pass: the first non-blank general tooth colour.
                foreach (var tooth in Teeth)
                {
                    var sqw = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!String.IsNullOrWhiteSpace(sqw))
                    {
                        var tc = tooth.GetToothColorByKeyword(sqw);
                        if (!String.IsNullOrWhiteSpace(tc))
                            return tc;
                    }
                }
                foreach (var tooth in Teeth)
                {
                    var tc = tooth.ToothColor;
                    if (!String.IsNullOrWhiteSpace(tc))
                        return tc;
                }
                return null;
            }
        }

        public string ToothColorRenderEffectName
        {
            get
            {
                Tooth tooth = Tooth;
                // Null when the part has no tooth; the setter does nothing in that case.
                return tooth != null && tooth.ToothColorRenderEffectName != null ? tooth.ToothColorRenderEffectName : null;
            }
            set
            {
                Tooth tooth = Tooth;
                if (tooth == null)
                    return;
                tooth.ToothColorRenderEffectName = value;
            }
        }

        public string ToothColorSelection
        {
            get
            {
                // The keyword-specific selection is read with the flag true, as the setter also
                // writes it with the flag true.
                foreach (Tooth tooth in this.Teeth)
                {
                    string keyword = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!String.IsNullOrWhiteSpace(keyword))
                    {
                        string toothColorByKeyword = tooth.GetToothColorByKeyword(keyword, true);
                        if (!String.IsNullOrWhiteSpace(toothColorByKeyword))
                            return toothColorByKeyword;
                    }
                }
                // For model builder results and the prosthetic monoblock, base-with-teeth and base
                // types, only a keyword-specific selection counts, never the tooth's general
                // selection.
                if (!ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType) && this.PartType != ToothPartType.ProstheticMonoblock && this.PartType != ToothPartType.ProstheticBaseWithTeeth && this.PartType != ToothPartType.ProstheticBase)
                {
                    foreach (Tooth tooth in this.Teeth)
                    {
                        string toothColorSelection = tooth.ToothColorSelection;
                        if (!String.IsNullOrWhiteSpace(toothColorSelection))
                            return toothColorSelection;
                    }
                }
                return null;
            }
            // Writes the keyword-specific selection on every tooth, then the general selection
            // except for the types excluded in the getter, so the getter reads back what was set.
            set
            {
                foreach (Tooth tooth in this.Teeth)
                {
                    string keyword = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!String.IsNullOrWhiteSpace(keyword))
                        tooth.SetToothColorByKeyword(keyword, value, true);
                }
                if (ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType) || this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth || this.PartType == ToothPartType.ProstheticBase)
                    return;
                foreach (Tooth tooth in this.Teeth)
                    tooth.ToothColorSelection = value;
            }
        }
        /// <summary>
        /// liefert die Farbe in priorisierter Reihenfolge oder die des ersten Zahns dieses Teiles, sofern allowUseToothColorAsFallBack true ist.
        /// </summary>
        public string GetToothColorSelectionOrPredefinition(bool allowUseToothColorAsFallBack, bool ignoreMaterialColor = false)
        {
            string colourSelection = this.ToothColorSelection;
            // The selection is ignored for substructure, prosthetic base and underlying gingiva
            // types in the listed collection, and those go through the fallbacks below.
            if (String.IsNullOrEmpty(colourSelection) || ToothPartTypeCollection.MergedOrSavedPartsThatAreSubstructureOrProstheticBasesOrGingivaBelowTeethWhereTheToothColorSelectionDoesNotMatter.Contains(this.PartType))
            {
                // With ignoreMaterialColor set, only the treatment colour counts, and the per-part
                // keyword colour and general tooth colour are never used.
                if (ignoreMaterialColor)
                {
                    foreach (var tooth in Teeth)
                    {
                        var tc = tooth.GetToothColorByKeyword("ToothColorFromTreatment");
                        if (!String.IsNullOrWhiteSpace(tc))
                            return tc;

                    }
                    return null;
                }
                foreach (var tooth in Teeth)
                {
                    var sqw = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!String.IsNullOrWhiteSpace(sqw))
                    {
                        var tc = tooth.GetToothColorByKeyword(sqw);
                        if (!String.IsNullOrWhiteSpace(tc))
                            return tc;
                    }
                }
                // Without permission to fall back, the general tooth colour is never returned.
                if (!allowUseToothColorAsFallBack)
                    return null;
                foreach (var tooth in Teeth)
                {
                    var tc = tooth.ToothColor;
                    if (!String.IsNullOrWhiteSpace(tc))
                        return tc;
                }
                return null;
            }
            return colourSelection;
        }

        public bool SaveToFileForProductionWasCalledAtLeastOnceInThisSession => this._SaveToFileForProductionWasCalledAtLeastOnceInThisSession;
    }
}
