/*
 * Finishes a ToothPart after it has been read back. It moves the older processor map, keyed by
 * Type, into the string-keyed map and repairs the file name of some pontic parts from their
 * tooth's anatomic part. It also tidies textures, collider state, the history token, deprecated
 * mesh-data keys and render flags. The serializer's OnDeserialized callback and
 * InvokeOnRestartAfterDeserialization both run the same private migration helper, passing true and
 * false respectively. A done flag and a cached format code kept in fields stop the migration of a
 * non-empty old map from repeating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using DentalBaseDotNet;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Helper for the non-transferred instance in the AfterDeserialization-event.
        /// </summary>
        /// <param name="DeSerializing">true if an OnDeserialized is called (implicitly known that the
        /// parameter is true then)</param>
        private void _DeserializeProcessorUsedOldMappingAfterDeserialization(
            Boolean DeSerializing)
        {
            // The done flag is only checked and set when the old Type-keyed map has entries, so an
            // empty or null old map never blocks or marks the migration.
            if (m_ProcessorsUsed != null && m_ProcessorsUsed.Count > 0)
            {
                if (_DeserializationProcessorUsedOldMappingAfterDeserializationDone)
                {
                    return;
                }
                _DeserializationProcessorUsedOldMappingAfterDeserializationDone = true;
            }
            // The string-keyed map is created here so the merge loop below can always write into
            // it.
            if (m_ProcessorsUsedTypeStrings == null)
            {
                m_ProcessorsUsedTypeStrings = new Dictionary<string, int>();
            }
            // The format code is worked out only once, from the state before any merge: 1 means
            // only the old map had entries, 2 means both did, and 3 means only the new one did. If
            // neither had entries, it stays null.
            if (_DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat == null)
            {
                Boolean ok = false;
                if (m_ProcessorsUsed != null && m_ProcessorsUsed.Count > 0)
                {
                    ok = true;
                }
                Boolean okNew = false;
                if (m_ProcessorsUsedTypeStrings != null && m_ProcessorsUsedTypeStrings.Count > 0)
                {
                    okNew = true;
                }
                if (okNew || ok)
                {
                    Int32 defVar = 0;
                    if (ok)
                    {
                        if (okNew)
                        {
                            defVar = 2;
                        }
                        else
                        {
                            defVar = 1;
                        }
                    }
                    else if (okNew)
                    {
                        defVar = 3;
                    }
                    _DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat =
                        defVar;
                }
            }

            if (m_ProcessorsUsed != null)
            {
                // During deserialization an empty old map is left in place. Called with false,
                // even an empty map is merged and then cleared.
                if (m_ProcessorsUsed.Count > 0 || DeSerializing == false)
                {
                    foreach (Type type in m_ProcessorsUsed.Keys)
                    {
                        if (type != null)
                        {
                            Int32 defVerError;
                            // Keys become Type.ToString() strings, and null Type keys are skipped.
                            String key = type.ToString();
                            if (m_ProcessorsUsedTypeStrings.TryGetValue(key, out defVerError))
                            {
                                // On a clash, the larger count wins. If the string map holds 3 for
                                // a key and the old map holds 2, the 3 is kept; if the old map
                                // holds 5, the entry becomes 5.
                                if (defVerError > m_ProcessorsUsed[type])
                                {
                                    continue;
                                }
                            }
                            m_ProcessorsUsedTypeStrings[key] = m_ProcessorsUsed[type];
                        }
                    }
                    // Clearing the old map after the merge keeps the merge from being applied
                    // again on a later call.
                    m_ProcessorsUsed = null;
                }
            }

            // Only reduced and merged pontics take part in the repair. It applies when the tooth's
            // anatomic part is confidential but this part is not.
            if (m_PartType == ToothPartType.ReducedPontic ||
                m_PartType == ToothPartType.MergedPontic)
            {
                Tooth tooth = this.Tooth;
                if (tooth != null)
                {
                    ToothPart oldPart = (ToothPart)tooth.GetPartByType(
                        ToothPartTypeCollection.AnatomicParts);
                    if (oldPart != null && oldPart.IsConfidential == true)
                    {
                        if (this.IsConfidential == false)
                        {
                            // A part already loaded from a prereduced library by the shrink
                            // processor keeps its own file, and the method ends here.
                            if (!String.IsNullOrEmpty(
                                this.GetMeshData_String("PrereducedToothLibraryLoadedByShrinkProcessor")))
                            {
                                // this does not need to be repaired!
                                return;
                            }
                            // A missing check value counts as 0. The repair runs only while it is
                            // not positive and the tooth's Shrinking parameter is below 0.5.
                            Int32 wasAlreadyChecked = this.GetMeshData_Int(
                                "ShrinkProcessorCheckedConfd") ?? 0;
                            if (wasAlreadyChecked <= 0 &&
                                tooth.GetConstructionParam(
                                    ConstructionParam.Shrinking, false) < 0.5)
                            {
                                try
                                {
                                    // The extension is lower-cased before the "sdfa" test, so
                                    // ".SDFA" matches as well.
                                    if (!string.IsNullOrWhiteSpace(oldPart.FileName) &&
                                        !string.IsNullOrWhiteSpace(
                                        Path.GetExtension(oldPart.FileName)) &&
                                        Path.GetExtension(oldPart.FileName).ToLowerInvariant().Contains(
                                        "sdfa"))
                                    {
                                        // For a Shrinking value between 0.001 and 0.5 with a
                                        // marker configured, the marker is put before the
                                        // extension. For example, dir/a.sdfa with marker "_s"
                                        // becomes dir + separator + "a_s.sdfa". Otherwise the
                                        // anatomic part's file name is copied unchanged.
                                        if (tooth.GetConstructionParam(
                                            ConstructionParam.Shrinking, false) > 0.001 &&
                                            !string.IsNullOrWhiteSpace(
                                            Config.ApplicationSettings.ShrinkProcessorFileNameMarker))
                                        {
                                            String finalFileName = Path.GetDirectoryName(oldPart.FileName) +
                                                System.IO.Path.DirectorySeparatorChar +
                                                Path.GetFileNameWithoutExtension(oldPart.FileName) +
                                                Config.ApplicationSettings.ShrinkProcessorFileNameMarker +
                                                System.IO.Path.GetExtension(oldPart.FileName);
                                            this.FileName = finalFileName;
                                        }
                                        else
                                        {
                                            this.FileName = oldPart.FileName;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any exception from the path handling or file name assignment
                                    // leads to an immediate save of the mesh instead.
                                    this.SaveMeshToFileAllowCryptoOnlyEnforceNow();
                                }

                                this.SetMeshData_Int("ShrinkProcessorCheckedConfd", 0);
                                // The repair is logged as a session event with the part's name.
                                DentalConfig.ErrorReporting.AddSessionEvent("LoadSceneFSPCCD(" +
                                    this.Name + ")");
                            }
                        }
                    }
                }
            }
        }

        public override void InvokeOnRestartAfterDeserialization()
        {
            // Passing false makes the helper merge and clear the old map even when it is empty.
            _DeserializeProcessorUsedOldMappingAfterDeserialization(false);
            base.InvokeOnRestartAfterDeserialization();
        }

        [System.Runtime.Serialization.OnDeserialized]
        protected void OnToothPartDeserialized(
            System.Runtime.Serialization.StreamingContext context)
        {
            // The migration runs here only if each dictionary is either null or reports a non-null
            // Comparer.
            Boolean doDeserializeAfterDeserialization =
                (this.m_ProcessorsUsed == null || (m_ProcessorsUsed != null &&
                    this.m_ProcessorsUsed.Comparer != null)) &&
                (this.m_ProcessorsUsedTypeStrings == null || (m_ProcessorsUsedTypeStrings != null &&
                    this.m_ProcessorsUsedTypeStrings.Comparer != null));

            // An empty tooth list replaces a null one, so later code can use m_Teeth without a
            // null check.
            if (this.m_Teeth == null)
            {
                this.m_Teeth = new List<Tooth>();
            }
            if (doDeserializeAfterDeserialization)
            {
                _DeserializeProcessorUsedOldMappingAfterDeserialization(true);
            }

            this.FreeformingAllowed = false;
            // Texture slots 0 to 2 are checked. A texture is dropped if it has a non-positive
            // size, a dimension other than 1 or 2, or is not marked for serialization.
            for (Int32 textureIndex = 0; textureIndex < 3; ++textureIndex)
            {
                DentalBaseDotNet.ITexture texture = this.GetTexture(textureIndex);
                if (texture != null)
                {
                    if (texture.Width <= 0 || texture.Height <= 0 ||
                        !((texture.Dimension == 2 || texture.Dimension == 1) && 
                        texture.SerializeTexture))
                    {
                        this.SetTexture(textureIndex, false, (ITexture)null);
                    }
                }
            }
            // Every part type except antagonists, minimum-thickness markers and the Marker group
            // is set to always collide with the mouse.
            if (this.PartType != ToothPartType.Antagonist &&
                this.PartType != ToothPartType.MinThicknessMarker &&
                ToothPartTypeCollection.Marker.Contains(this.PartType) == false)
            {
                this.IsMouseCollider = MouseColliderState.Always;
            }
            // A token without build info is replaced by a fresh one.
            if (_JawSceneHistoryToken.BuildInfo == null)
            {
                _JawSceneHistoryToken = JawSceneHistoryToken.NewToken;
            }
            if (this.GetMeshData_String("ScanPlugins") == null)
            {
                // old files: read from SubObject_ScanPlugins (deprecated)
                this.SetMeshData_String("ScanPlugins", this.GetMeshData_String(
                    "SubObject_ScanPlugins"));
            }
            if (this.GetMeshData_String("CryptoMetaDataOnLoad") == null)
            {
                // old files: read from SubObject_CryptoMetaDataOnLoad (deprecated)
                this.SetMeshData_String("CryptoMetaDataOnLoad", this.GetMeshData_String(
                    "SubObject_CryptoMetaDataOnLoad"));
            }
            // Adapted prosthetic bases always end up with SavePreSubdividedVertices set in their
            // stored vertex-data flags, and all other flags are kept.
            if (this.PartType == ToothPartType.AdaptedProstheticBase)
            {
                if ((this.Backup_AdditionalVertexDataFlagsToStore &
                    DentalBaseDotNet.AdditionalVertexDataFlags.SavePreSubdividedVertices) == 0)
                {
                    this.Backup_AdditionalVertexDataFlagsToStore =
                        this.Backup_AdditionalVertexDataFlagsToStore |
                        DentalBaseDotNet.AdditionalVertexDataFlags.SavePreSubdividedVertices;
                }
            }
            // The three abutment helper types have their render offset set again from their part
            // type.
            if (this.PartType == ToothPartType.AbutmentMinThickness || this.PartType ==
                ToothPartType.AbutmentPremillCollider || this.PartType ==
                ToothPartType.AbutmentImplantTransitionCollider)
            {
                this.SetRenderOffsetByType();
            }
            // Unsegmented jaws and teeth are always shown without backface culling.
            if (this.PartType == ToothPartType.UnsegmentedJaw ||
                this.PartType == ToothPartType.UnsegmentedTooth)
            {
                if (this.TriangleBackfaceCulling)
                {
                    this.TriangleBackfaceCulling = false;
                }
            }
        }

        /// <summary>
        /// Returns the matrix to the production coordinate system for export 
        /// and processing with downstream external software.
        /// </summary>
        public Matrix4 MatrixToProductionCoordinateSystem
        {
            get
            {
                String errorLog;
                // The matrix is recalculated on every read, and the error log from the calculation
                // is thrown away.
                return CalculateMatrixToProductionCoordinateSystem(out errorLog);
            }
        }
    }
}
