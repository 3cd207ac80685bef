/*
 * Works out the data a single tooth part takes from its owning tooth and the other teeth it
 * belongs to: the transform from scan data into the scene, material codes and names, file hashes,
 * a 3D-print flag, colors and combined construction parameters. Material lookup checks groups of
 * part types in a fixed order, and the first non-blank match wins. Some prosthetic branches fall
 * through to later checks when their fields are blank, and the general tooth material is the last
 * fallback. File hashes are kept in mesh metadata under a key built from PartType. They are stored
 * when a file is loaded and recomputed later to see whether the file has changed. The color
 * getters look through Teeth twice: first for a color tied to this part type's keyword, then for
 * the tooth-wide color.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Returns identity when there is no Jaw, with the out flag false. With a Jaw it starts
        /// from Jaw.TiltProjectMatrix and sets the flag true. If the tooth has an unsegmented jaw,
        /// unsegmented tooth or gingiva part, that part's stored load matrix multiplied by its
        /// MatrixToWorld replaces the tilt matrix. This happens only when the product is finite,
        /// non-zero and not almost equal to the tilt matrix, and the flag then goes back to false.
        /// </summary>
        public Matrix4 CalculateMatrixFromScanDataToScene(out bool jawScanDataOrientationMatrixIsTiltProjectMatrix)
        {
            var matrixToWorld = Matrix4.Zero;
            // The start value is the zero matrix, so this check swaps it for identity before any
            // Jaw-based value is applied.
            if (matrixToWorld.isNaN_Or_Infinity || matrixToWorld.isZero)
            {
                matrixToWorld = Matrix4.Identity;
            }

            // The out parameter must be set on every path, so it starts false and becomes true
            // only once the tilt matrix is taken.
            jawScanDataOrientationMatrixIsTiltProjectMatrix = false;
            var tooth = Tooth;
            if (Jaw != null)
            {
                matrixToWorld = Jaw.TiltProjectMatrix;
                jawScanDataOrientationMatrixIsTiltProjectMatrix = true;

                if (null != tooth)
                {
                    // Only the part that GetPartByType returns for these three types is used here.
                    var anyPart = tooth.GetPartByType(new ToothPartTypeCollection(new [] { ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth, ToothPartType.Gingiva }));
                    if (anyPart != null)
                    {
                        // When the metadata entry is missing, Zero is used. Zero times any matrix
                        // stays zero, so the isZero test below rejects it and the tilt matrix is
                        // kept.
                        var anyPartMatrix = anyPart.GetMeshData_Matrix4("LoadToothPartMatrix") ?? Matrix4.Zero;
                        anyPartMatrix *= anyPart.MatrixToWorld;
                        // If the load matrix almost equals the tilt matrix, the tilt matrix stays
                        // and the flag stays true.
                        if ((false == anyPartMatrix.isNaN_Or_Infinity) && (false == anyPartMatrix.isZero) && (false == anyPartMatrix.isAlmostEqual(matrixToWorld)))
                        {
                            jawScanDataOrientationMatrixIsTiltProjectMatrix = false;
                            matrixToWorld = anyPartMatrix;
                        }
                    }
                }
            }

            return matrixToWorld;
        }

        /// <summary>
        /// With getLongNameDescription true it returns a MaterialName* (long name) field, otherwise
        /// a Material* (short code) field. Most branches use the form "!long || empty(name) ? code
        /// : name", so asking for a long name falls back to the code when the name is empty. The
        /// checks run in a fixed order and the first branch that returns decides the result.
        /// Returns null when the part has no tooth.
        /// </summary>
        private string GetMaterialOrMaterialName(bool getLongNameDescription)
        {
            var tooth = Tooth;
            if (null == tooth)
            {
                return null;
            }

            // Abutment parts return the abutment field even if it is null or blank; no fallback
            // applies.
            if (ToothPartTypeCollection.AbutmentParts.Contains(PartType))
            {
                return getLongNameDescription ? tooth.MaterialNameAbutment : tooth.MaterialAbutment;
            }

            if (ToothPartTypeCollection.OverPressed.Contains(PartType))
            {
                return getLongNameDescription ? tooth.MaterialNameOverpress : tooth.MaterialOverpress;
            }

            if (PartType == ToothPartType.PostAndCore)
            {
                // Example: the long name is requested and PostAndCoreMaterialName is "", so
                // PostAndCoreMaterial is returned instead.
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.PostAndCoreMaterialName) ? tooth.PostAndCoreMaterial : tooth.PostAndCoreMaterialName;
            }

            if (ToothPartTypeCollection.ModelBuilderAndStudyModelResults.Contains(PartType))
            {
                if (ToothPartTypeCollection.ModelBuilderGingivas.Contains(PartType))
                {
                    // The gingiva override applies only if at least one of the two gingiva fields
                    // has text. Otherwise the general model material below is used.
                    if (!(string.IsNullOrWhiteSpace(tooth.MaterialNameModelGingiva) && string.IsNullOrWhiteSpace(tooth.MaterialModelGingiva)))
                    {
                        return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameModelGingiva) ? tooth.MaterialModelGingiva : tooth.MaterialNameModelGingiva;
                    }
                }

                // Applies to every model builder or study model result that is not handled by the
                // gingiva override above.
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameModel) ? tooth.MaterialModel : tooth.MaterialNameModel;
            }

            if (PartType == ToothPartType.MergedSurgicalGuide)
            {
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameSurgicalGuide) ? tooth.MaterialSurgicalGuide : tooth.MaterialNameSurgicalGuide;
            }
            else if (PartType == ToothPartType.MergedFixationGuide)
            {
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameFixationGuide) ? tooth.MaterialFixationGuide : tooth.MaterialNameFixationGuide;
            }
            else if (ToothPartTypeCollection.SurgicalGuideMergePartsProcessorRequiredToothParts.Join(ToothPartTypeCollection.SurgicalGuideMergePartsProcessorRequiredToothPartsWhenUsingDentureWorkflow).Contains(PartType))
            {
                // Parts needed by the surgical guide merge, including the denture workflow set,
                // take the surgical guide material.
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameSurgicalGuide) ? tooth.MaterialSurgicalGuide : tooth.MaterialNameSurgicalGuide;
            }
            else if (ToothPartTypeCollection.SurgicalGuideMergeFixationGuideProcessorRequiredToothParts.Contains(PartType))
            {
                // Parts needed by the fixation guide merge take the fixation guide material.
                return !getLongNameDescription || string.IsNullOrEmpty(tooth.MaterialNameFixationGuide) ? tooth.MaterialFixationGuide : tooth.MaterialNameFixationGuide;
            }
            else if (PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
            {
                // The BaseWithTeeth material is tried for ProstheticBaseWithTeeth in every case.
                // For a monoblock it is tried only if the separate-file setting is off and the
                // tooth has no BaseWithTeeth part, or if both monoblock material fields are blank.
                // Either way it is used only when the configuration mode reports that the base
                // with teeth acts as a monoblock.
                if ((PartType != ToothPartType.ProstheticMonoblock) || (!Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth && tooth[ToothPartType.ProstheticBaseWithTeeth] == null) || (string.IsNullOrWhiteSpace(tooth.MaterialNameProstheticMonoblock) && string.IsNullOrWhiteSpace(tooth.MaterialProstheticMonoblock)))
                {
                    var prosthseticBaseWithTeethIsModeProstheticMonoblock = ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this);
                    if (prosthseticBaseWithTeethIsModeProstheticMonoblock == true)
                    {
                        var matJc = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticBaseWithTeeth) ? tooth.MaterialNameProstheticBaseWithTeeth : tooth.MaterialProstheticBaseWithTeeth;
                        if (!string.IsNullOrWhiteSpace(matJc))
                        {
                            return matJc;
                        }
                    }
                }

                // Reached when the BaseWithTeeth material did not apply or was blank. If this is
                // blank too, control falls through to the gingiva check further down.
                var mat2 = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticMonoblock) ? tooth.MaterialNameProstheticMonoblock : tooth.MaterialProstheticMonoblock;
                if (!string.IsNullOrWhiteSpace(mat2))
                {
                    return mat2;
                }
            }
            else if (PartType == ToothPartType.ProstheticBase || PartType == ToothPartType.AdaptedProstheticBase || PartType == ToothPartType.ProstheticTooth)
            {
                var prosthseticBaseWithTeethIsModeProstheticMonoblock = ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this);
                if (prosthseticBaseWithTeethIsModeProstheticMonoblock == true)
                {
                    var matJc = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticBaseWithTeeth) ? tooth.MaterialNameProstheticBaseWithTeeth : tooth.MaterialProstheticBaseWithTeeth;
                    // Rejects values made only of spaces, underscores or dashes; for example "_-"
                    // trims to an empty string and is skipped.
                    if (!string.IsNullOrWhiteSpace(matJc) && (matJc.Trim(' ', '_', '-').Length > 0))
                    {
                        return matJc;
                    }
                }
            }

            // Base and adapted base parts always reach this gingiva lookup. Monoblock and
            // BaseWithTeeth parts reach it only when both the general tooth material and name are
            // blank.
            if (PartType == ToothPartType.ProstheticBase || PartType == ToothPartType.AdaptedProstheticBase || ((PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth) && string.IsNullOrWhiteSpace(tooth.MaterialName) && string.IsNullOrWhiteSpace(tooth.Material)))
            {
                var mat2 = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticGingiva) ? tooth.MaterialNameProstheticGingiva : tooth.MaterialProstheticGingiva;

                if (Config.ApplicationSettings.TotalProsthesisCombinedMaterialNameFallback)
                {
                    // This applies to a long-name request where the gingiva name is empty but the
                    // gingiva code and the general MaterialName both have text. Depending on the
                    // split setting, it either blanks mat2 so the later checks take over, or
                    // returns the general combined name as it is.
                    if (getLongNameDescription && string.IsNullOrEmpty(tooth.MaterialNameProstheticGingiva) && !string.IsNullOrWhiteSpace(tooth.MaterialProstheticGingiva) && !string.IsNullOrWhiteSpace(tooth.MaterialName))
                    {
                        if (Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName)
                        {
                            mat2 = "";
                        }
                        else
                        {
                            return tooth.MaterialName;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(mat2))
                {
                    return mat2;
                }
            }

            // Prosthetic teeth, including library models, take the prosthetic tooth material.
            // Merged bridge, wax-up, pontic or tooth parts do too when the tooth's reconstruction
            // type is ProstheticTooth.
            if (PartType == ToothPartType.ProstheticTooth || PartType == ToothPartType.ProstheticToothLibraryModel || (tooth.ReconstructionType == ReconstructionType.ProstheticTooth && ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(PartType)))
            {
                var mat2 = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticTooth) ? tooth.MaterialNameProstheticTooth : tooth.MaterialProstheticTooth;
                if (Config.ApplicationSettings.TotalProsthesisCombinedMaterialNameFallback)
                {
                    if (getLongNameDescription && string.IsNullOrEmpty(tooth.MaterialNameProstheticTooth) && !string.IsNullOrWhiteSpace(tooth.MaterialProstheticTooth) && !string.IsNullOrWhiteSpace(tooth.MaterialName))
                    {
                        if (Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName)
                        {
                            mat2 = "";
                        }
                        else
                        {
                            return tooth.MaterialName;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(mat2))
                {
                    return mat2;
                }
                else
                {
                    // With no specific prosthetic tooth material, the general material is used
                    // and, if the settings allow, the gingiva text is cut out of it.
                    var matJc = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialName) ? tooth.MaterialName : tooth.Material;
                    if (!string.IsNullOrWhiteSpace(matJc))
                    {
                        if ((getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterialName) || (!getLongNameDescription && Config.ApplicationSettings.TotalProsthesisTrySplitCombinedMaterial))
                        {
                            var matJc2 = (getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameProstheticGingiva)) ? tooth.MaterialNameProstheticGingiva : tooth.MaterialProstheticGingiva;
                            // Example: matJc "Resin A & Gum B" and gingiva "Gum B". Replace gives
                            // "Resin A & ", Trim gives "Resin A &", and the final Trim gives
                            // "Resin A". Gingiva strings of three characters or fewer after
                            // trimming are not removed.
                            if (!string.IsNullOrWhiteSpace(matJc2) && matJc2.Trim().Length > 3 && matJc.Contains(matJc2))
                            {
                                matJc = matJc.Replace(matJc2, "").Trim().Trim(' ', '_', '&');
                            }
                        }

                        return matJc;
                    }
                }
            }

            var isThimbleSubstructurePart = false;
            // Thimble substructure parts are the merged thimble substructure, the thimble crown,
            // and a pre-reduced tooth, coping or reduced pontic whose metadata flag is above 0.
            if (PartType == ToothPartType.MergedThimbleSubstructure || PartType == ToothPartType.ThimbleCrown || ((PartType == ToothPartType.PreReducedTooth || PartType == ToothPartType.Coping || PartType == ToothPartType.ReducedPontic) && GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown") > 0))
            {
                isThimbleSubstructurePart = true;
                var matJc = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameThimbleSubstructure) ? tooth.MaterialNameThimbleSubstructure : tooth.MaterialThimbleSubstructure;
                if (!string.IsNullOrWhiteSpace(matJc))
                {
                    return matJc;
                }
            }

            // When the part is not a thimble substructure, the thimble crown material is used only
            // for crown-like part types, and only if some tooth of this part has a thimble crown
            // bottom or a thimble crown. A reduced pontic, coping or pre-reduced part whose flag
            // is above 1 also counts.
            if (!isThimbleSubstructurePart)
            {
                var matJc = getLongNameDescription && !string.IsNullOrEmpty(tooth.MaterialNameThimbleCrown) ? tooth.MaterialNameThimbleCrown : tooth.MaterialThimbleCrown;
                if (!string.IsNullOrWhiteSpace(matJc))
                {
                    if (PartType == ToothPartType.MergedTooth || ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(PartType) || PartType == ToothPartType.AnatomicCrown || PartType == ToothPartType.AnatomicPontic || PartType == ToothPartType.ReducedPontic || PartType == ToothPartType.Coping || PartType == ToothPartType.PreReducedTooth || PartType == ToothPartType.ThimbleCrownBottom)
                    {
                        if (Teeth.Any((t2) => (t2[ToothPartType.ThimbleCrownBottom] != null || t2[ToothPartType.ThimbleCrown] != null || t2.GetAllPartsByType(new ToothPartTypeCollection(new[] { ToothPartType.ReducedPontic, ToothPartType.Coping, ToothPartType.PreReducedTooth })).Any((p2) => p2.GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown") > 1))))
                        {
                            return matJc;
                        }
                    }
                }
            }

            // This is the final fallback: the tooth's general material name or code.
            return getLongNameDescription ? tooth.MaterialName : tooth.Material;
        }

        /// <summary>
        /// The key defaults to the per-part-type name. An empty fileName clears both the hash and
        /// the "_Filename" entry and returns false. Otherwise the hash, or the "ERRORHASH" marker
        /// when hashing failed, is stored next to the file name. Returns true only for a real hash.
        /// </summary>
        public bool SetMeshData_HashSHAFromFile(string fileName, string customMetaDataNameOrNullForDefault, bool sha256InsteadOfSha1)
        {
            var metaDataName = customMetaDataNameOrNullForDefault;
            if (string.IsNullOrEmpty(metaDataName))
                metaDataName = _HashSHAFromFileName_MetaDataName;

            if (string.IsNullOrEmpty(fileName))
            {
                this.SetMeshData_String(metaDataName, null);
                this.SetMeshData_String(metaDataName + "_Filename", null);
                return false;
            }

            var hash = HashFromFileOnLoad_ComputeNow(fileName, metaDataName, sha256InsteadOfSha1);

            // A marker is stored instead of null so that a failed hash is kept apart from a
            // cleared entry; the getter below turns the marker back into null.
            if (string.IsNullOrEmpty(hash))
                hash = "ERRORHASH";

            this.SetMeshData_String(metaDataName, hash);
            this.SetMeshData_String(metaDataName + "_Filename", fileName);

            // hash can no longer be empty here, so only the marker comparison decides the result.
            return !string.IsNullOrEmpty(hash) && hash != "ERRORHASH";
        }

        /// <summary>
        /// Uses SHA-256 when implant planning mode is on or the flag is set, and SHA-1 otherwise.
        /// It returns lowercase hex with the dashes removed, 64 or 40 characters. Returns null if
        /// the file does not exist or if any exception is thrown while opening or reading it.
        /// </summary>
        public static string HashFromFileOnLoad_ComputeNow(string fileName, string metaDataName, bool sha256InsteadOfSha1)
        {
            try
            {
                using (var hasher = (Config.ApplicationSettings.ImplantPlanningMode || sha256InsteadOfSha1) ? ((System.Security.Cryptography.HashAlgorithm)SHA256.Create()) : (System.Security.Cryptography.HashAlgorithm)SHA1.Create())
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        // FileShare.ReadWrite lets the file be opened even while other handles
                        // have it open for writing.
                        using (var fileStream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {
                            var hashBytes = hasher.ComputeHash(fileStream);
                            return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns false without a FileName. The path is first translated from an older scene's
        /// library folder to the current one. It returns false only when that translation fails and
        /// the original path does not exist either; otherwise the hash comparison decides.
        /// </summary>
        public bool HashFromFileOnLoad_IsStillEqualForLibraryFileName
        {
            get
            {
                var fileName = FileName;
                if (string.IsNullOrEmpty(fileName))
                    return false;

                if (false == Config.ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref fileName, this.Jaw, true) && (!System.IO.File.Exists(fileName)))
                {
                    return false;
                }

                return HashFromFileOnLoad_IsStillEqualTo(fileName);
            }
        }

        /// <summary>
        /// Returns true when both the stored hash and fileName are null, and false when no hash is
        /// stored. Otherwise the file is hashed again with SHA-256 and compared exactly, so a
        /// missing file, which hashes to null, compares unequal.
        /// </summary>
        public bool HashFromFileOnLoad_IsStillEqualTo(string fileName)
        {
            var hash = HashFromFileOnLoad;
            if (hash == null && fileName == null)
            {
                return true;
            }
            if (string.IsNullOrEmpty(hash))
            {
                return false;
            }
            var newHashSha1 = HashFromFileOnLoad_ComputeNow(fileName, _HashSHAFromFileName_MetaDataName, true);
            return string.Equals(newHashSha1, hash);
        }

        /// <summary>
        /// Writes a marker that can never equal a lowercase hex digest, so every later
        /// HashFromFileOnLoad_IsStillEqualTo call returns false until a new hash is stored.
        /// </summary>
        public void HashFromFileOnLoad_InvalidateNow(string reason)
        {
            SetMeshData_String(_HashSHAFromFileName_MetaDataName, "INVALID_HASH_BY_" + reason);
        }

        /// <summary>
        /// Implant part types have fixed keys. Every other type gets its enum name appended; for
        /// example Gingiva gives "ToothPartFileHashSHA_Gingiva".
        /// </summary>
        protected string _HashSHAFromFileName_MetaDataName
        {
            get
            {
                switch (PartType)
                {
                    case ToothPartType.Implant:
                        return "ImplantPartFileHashSHA";
                    case ToothPartType.AbutmentScrew:
                        return "ImplantAbutmentScrewFileHashSHA";
                    case ToothPartType.AbutmentSupport:
                        return "ImplantAbutmentSupportFileHashSHA";
                    case ToothPartType.ScanAbutmentGeometry:
                        return "ImplantScanAbutmentFileHashSHA";
                    case ToothPartType.AbutmentInterface:
                        return "ImplantAbutmentInterfaceFileHashSHA";
                    default:
                        return "ToothPartFileHashSHA_" + PartType.ToString();
                }
            }
        }

        /// <summary>
        /// Always returns true. Empty values and the "ERRORHASH" marker come back as null in hash,
        /// so callers test hash itself.
        /// </summary>
        public bool GetMeshData_HashSHAFromFile(string customMetaDataNameOrNullForDefault, out string hash)
        {
            var metaDataName = customMetaDataNameOrNullForDefault;
            if (string.IsNullOrEmpty(metaDataName))
                metaDataName = _HashSHAFromFileName_MetaDataName;

            hash = this.GetMeshData_String(metaDataName);

            if (string.IsNullOrEmpty(hash) || hash == "ERRORHASH")
                hash = null;

            return true;
        }

        /// <summary>
        /// Reads the per-part-type key first. If that is blank and the part is scan data, it reads
        /// the "LoadToothPartFileHash" key instead. Other part types return null.
        /// </summary>
        public string HashFromFileOnLoad
        {
            get
            {
                string val = null;
                if (!GetMeshData_HashSHAFromFile(null, out val) || string.IsNullOrWhiteSpace(val))
                {
                    if (ToothPartTypeCollection.ScanData.Contains(PartType))
                    {
                        if (!GetMeshData_HashSHAFromFile("LoadToothPartFileHash", out val))
                            return null;
                    }
                    else
                    {
                        return null;
                    }
                }
                return val;
            }
        }

        /// <summary>
        /// Falls back to the part's FileName when no name is given and always hashes with SHA-256.
        /// It returns true whenever a file name exists, even when hashing failed and the marker was
        /// stored.
        /// </summary>
        public bool HashFromFileOnLoad_StoreNow(string fileNameThatWasLoaded)
        {
            string fileName = fileNameThatWasLoaded;
            if (string.IsNullOrEmpty(fileName))
                fileName = FileName;
            if (string.IsNullOrEmpty(fileName))
                return false;

            SetMeshData_HashSHAFromFile(fileName, _HashSHAFromFileName_MetaDataName, true);
            return true;
        }

        public string Material => GetMaterialOrMaterialName(false);

        public string MaterialName => GetMaterialOrMaterialName(true);

        /// <summary>
        /// Gives null for parts that are not constructed, merged or a partial framework. A material
        /// that matches the 3D-print pattern returns true at once. Otherwise the milling machine
        /// axes parameter on the teeth decides: 0 means a 3D printer and above 0 means milling,
        /// while unset (-1) or negative values are ignored. Only printers gives true and only
        /// milling gives false. A mix, or no value at all, returns the material match result, which
        /// may be false or null.
        /// </summary>
        public bool? Is3DPrinterMaterialOrConstructionParam
        {
            get
            {
                if (ToothPartTypeCollection.ConstructedParts.Contains(PartType) || ToothPartTypeCollection.MergedParts.Contains(PartType) || ToothPartType.PartialFramework == PartType)
                {
                    var mat = Material;
                    bool? matIs3D = null;
                    if (false == string.IsNullOrWhiteSpace(mat))
                    {
                        matIs3D = Config.ApplicationSettings.IsMaterial3DPrintRegexMatch(mat);
                        if (matIs3D == true)
                            return matIs3D;
                    }

                    var anyToothFoundMaterialIs3DPrinter = false;
                    var anyToothFoundMaterialIsNot3DPrinter = false;
                    foreach (var t in Teeth)
                    {
                        var is3D = t.GetConstructionParamAsInteger(ConstructionParam.MillingMachineAxes, -1);
                        if (is3D >= 0)
                        {
                            if (is3D == 0)
                            {
                                anyToothFoundMaterialIs3DPrinter = true;
                            }
                            else if (is3D > 0)
                            {
                                anyToothFoundMaterialIsNot3DPrinter = true;
                            }
                        }
                    }

                    if (anyToothFoundMaterialIs3DPrinter || anyToothFoundMaterialIsNot3DPrinter)
                    {
                        if (anyToothFoundMaterialIsNot3DPrinter && anyToothFoundMaterialIs3DPrinter)
                            return matIs3D; // mixed dataset - result of the material only
                        else
                        {
                            return anyToothFoundMaterialIs3DPrinter;
                        }
                    }

                    return matIs3D;
                }
                return null;
            }
        }

        /// <summary>
        /// Abutment parts use the abutment render effect and other parts use the tooth-wide one;
        /// null when there is no tooth.
        /// </summary>
        public string RenderEffectMaterial
        {
            get
            {
                var tooth = Tooth;
                if (null == tooth)
                {
                    return null;
                }

                if (ToothPartTypeCollection.AbutmentParts.Contains(PartType))
                {
                    return tooth.RenderEffectMaterialNameAbutment;
                }

                return tooth.RenderEffectMaterialName;
            }
        }

        /// <summary>
        /// The first pass looks across all teeth for a color tied to this part type's keyword. Only
        /// if none is found does the second pass take the first non-blank tooth-wide color. So a
        /// keyword color on a later tooth beats a general color on the first tooth.
        /// </summary>
        public string ToothColor
        {
            get
            {
                foreach (var tooth in Teeth)
                {
                    var colorCountPairKeywordForPartType = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!string.IsNullOrWhiteSpace(colorCountPairKeywordForPartType))
                    {
                        var colorFromKeyword = tooth.GetToothColorByKeyword(colorCountPairKeywordForPartType, false);
                        if (!string.IsNullOrWhiteSpace(colorFromKeyword))
                        {
                            return colorFromKeyword;
                        }
                    }
                }

                foreach (var tooth in Teeth)
                {
                    var c = tooth.ToothColor;
                    if (!string.IsNullOrWhiteSpace(c))
                    {
                        return c;
                    }
                }

                return null;
            }
        }

        public string ToothColorRenderEffectName
        {
            get
            {
                var tooth = this.Tooth;
                if (null == tooth || (null == tooth.ToothColorRenderEffectName))
                {
                    return null;
                }

                return tooth.ToothColorRenderEffectName;
            }
            // Without an owning tooth the assignment is ignored.
            set
            {
                var tooth = this.Tooth;
                if (null == tooth)
                {
                    return;
                }

                tooth.ToothColorRenderEffectName = value;
            }
        }

        /// <summary>
        /// Follows the same two passes as ToothColor but passes true to the keyword lookup. For the
        /// excluded part types it skips the tooth-wide fallback and may return null.
        /// </summary>
        public string ToothColorSelection
        {
            get
            {
                foreach (var tooth in Teeth)
                {
                    var colorCountPairKeywordForPartType = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!string.IsNullOrWhiteSpace(colorCountPairKeywordForPartType))
                    {
                        var colorFromKeyword = tooth.GetToothColorByKeyword(colorCountPairKeywordForPartType, true);
                        if (!string.IsNullOrWhiteSpace(colorFromKeyword))
                        {
                            return colorFromKeyword;
                        }
                    }
                }

                // model builder results and prosthetic bases do not inherit - return null if not defined !
                if (!(ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) || ToothPartType.ProstheticMonoblock == PartType || ToothPartType.ProstheticBaseWithTeeth == PartType || ToothPartType.ProstheticBase == PartType))
                {
                    // always inherit
                    foreach (var tooth in Teeth)
                    {
                        var c = tooth.ToothColorSelection;
                        if (!string.IsNullOrWhiteSpace(c))
                        {
                            return c;
                        }
                    }
                }

                return null;
            }
            // Writes the value into each tooth's keyword slot for this part type. For part types
            // that inherit, it also overwrites the tooth-wide selection on every tooth, which
            // changes what other parts of those teeth inherit.
            set
            {
                foreach (var tooth in Teeth)
                {
                    var colorCountPairKeywordForPartType = tooth.ToothColorPartTypeToKeyword(this.PartType);
                    if (!string.IsNullOrWhiteSpace(colorCountPairKeywordForPartType))
                    {
                        tooth.SetToothColorByKeyword(colorCountPairKeywordForPartType, value, true);
                    }
                }

                // model builder results and prosthetic bases do not inherit
                if (!(ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) || ToothPartType.ProstheticMonoblock == PartType || ToothPartType.ProstheticBaseWithTeeth == PartType || ToothPartType.ProstheticBase == PartType))
                {
                    foreach (var tooth in Teeth)
                    {
                        tooth.ToothColorSelection = value;
                    }
                }
            }
        }

        /// <summary>
        /// Tries the selection first, then the keyword color with the false lookup flag. Only when
        /// allowed does it fall back to the first non-blank tooth-wide color.
        /// </summary>
        public string GetToothColorSelectionOrPredefinition(bool allowUseToothColorAsFallBack)
        {
            var val = ToothColorSelection;
            if (!string.IsNullOrEmpty(val))
                return val;

            foreach (var tooth in Teeth)
            {
                var colorCountPairKeywordForPartType = tooth.ToothColorPartTypeToKeyword(this.PartType);
                if (!string.IsNullOrWhiteSpace(colorCountPairKeywordForPartType))
                {
                    var colorFromKeyword = tooth.GetToothColorByKeyword(colorCountPairKeywordForPartType, false);
                    if (!string.IsNullOrWhiteSpace(colorFromKeyword))
                    {
                        return colorFromKeyword;
                    }
                }
            }
            if (false == allowUseToothColorAsFallBack)
            {
                return null;
            }
            foreach (var tooth in Teeth)
            {
                var color = tooth.ToothColor;
                if (!string.IsNullOrWhiteSpace(color))
                {
                    return color;
                }
            }

            return null;
        }

        public bool SaveToFileForProductionWasCalledAtLeastOnceInThisSession { get { return _SaveToFileForProductionWasCalledAtLeastOnceInThisSession; } }

        /// <summary>
        /// Returns defaultValue when there are no teeth, when the first value is NaN, or when any
        /// tooth differs. Example: 0.5, 0.5 gives 0.5, while 0.5, 0.6 gives defaultValue. The
        /// Select is lazy, so First and Any each read the parameters again.
        /// </summary>
        private double GetCommonParamFromTeeth(ConstructionParam parameter, double defaultValue)
        {
            if (!Teeth.Any())
            {
                return defaultValue;
            }

            var values = Teeth.Select((tooth) => tooth.GetConstructionParam(parameter, false));
            var dbl = values.First();
            if (double.IsNaN(dbl) || values.Any((p) => p != dbl))
                return defaultValue;
            return dbl;
        }

        /// <summary>
        /// Teeth with no value set are skipped, and the first tooth with a set value decides: NaN
        /// gives null, negative gives false, zero gives defaultValue and positive gives true.
        /// Example: teeth with unset, 2 and -1 give true. If no tooth has a value, defaultValue is
        /// returned.
        /// </summary>
        public bool? GetCombinedNullableParameterForAllTeeth(ConstructionParam param, bool? defaultValue)
        {
            foreach (var teeth in Teeth)
            {
                var val = teeth.GetConstructionParamIfSet(param, false);
                if (val != null)
                {
                    if (double.IsNaN(val.Value))
                        return null;
                    if (val < 0)
                        return false;
                    if (val == 0)
                        return defaultValue;
                    if (val > 0)
                        return true;
                }
            }

            return defaultValue;
        }
    }
}
