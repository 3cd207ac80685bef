/*
 * Builds tooth parts from files, mesh references, textures or raw mesh and object pointers, then
 * post-processes loaded meshes and derives their look from the part type and the configuration.
 * The file, mesh-reference and texture constructors run ProcessLoadedToothpart, which rejects
 * restricted library meshes, applies the configured input offset and may switch off vertex
 * coloring on textured parts. SetColorAndOpacityByType resolves a color definition through a chain
 * of overrides, builds the normal, selected and freeform materials, then chooses flat shading and
 * render effects. Mesh-modified events raised off the UI thread are coalesced onto a dispatcher,
 * and AxisOcclusal falls back to mesh metadata for segmented teeth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBase;
using DentalBaseDotNet;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Automation;
using DentalConfig;
using System.Threading;
using System.Windows.Threading;


namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        #region Constructors

        /// <summary>
        /// Loads a file in the default mesh format by chaining to the four-argument file
        /// constructor, so the part is post-processed by ProcessLoadedToothpart like any file load.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, string fileName) : this(type, scene, fileName, MeshFileFormat.Default) { }



        /// <summary>
        /// PartType is assigned before ProcessLoadedToothpart because the license checks and the
        /// vertex-coloring rule both branch on the part type.
        /// </summary>
        public ToothPart(ToothPartType type, IScene scene, IMeshReferenceDotNet meshFileData) : base(scene.Viewer, meshFileData)
        {
            PartType = type;
            ProcessLoadedToothpart();
        }

        /// <summary>
        /// The mesh is read by the base constructor first, so ProcessLoadedToothpart already sees
        /// the mesh data it inspects.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, string fileName, MeshFileFormat fmt) : base(scene, fileName, true, false, fmt)
        {
            PartType = type;
            ProcessLoadedToothpart();
        }


        /// <summary>
        /// Builds a part around a texture; the file name is passed to the base constructor and
        /// defaults to "texture" when none is given.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, ITexture texture, string filename = "texture") : base(scene, texture, filename)
        {
            PartType = type;
            ProcessLoadedToothpart();
        }


        /// <summary>
        /// Differs from the public file constructor only in the third base argument and in not
        /// assigning PartType, so ProcessLoadedToothpart runs with the type the part currently has.
        /// DoLoadFromFileManuallyCalledFinishProcessLoadedToothPart runs that processing again once
        /// the real type is known.
        /// </summary>
        protected ToothPart(Scene scene, string fileName, MeshFileFormat fmt) : base(scene, fileName, false, false, fmt)
        {
            ProcessLoadedToothpart();
        }


        /// <summary>
        /// Creates an empty part of the given type and skips ProcessLoadedToothpart, so no license
        /// checks, offset or texture handling take place.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene) : base(scene)
        {
            PartType = type;
        }

        /// <summary>
        /// Wraps an existing mesh pointer and adds the part to the viewer by default; pointer-based
        /// parts are not passed through ProcessLoadedToothpart.
        /// </summary>
        public unsafe ToothPart(ToothPartType type, Scene scene, IMesh* mesh) : this(type, scene, mesh, true) { }

        public unsafe ToothPart(ToothPartType type, Scene scene, IMesh* mesh, bool addToViewer) : base(scene, mesh, addToViewer)
        {
            PartType = type;
        }

        /// <summary>
        /// Same as the mesh-pointer overload but wraps a whole object, again adding it to the
        /// viewer by default.
        /// </summary>
        public unsafe ToothPart(ToothPartType type, Scene scene, Object3D* obj) : this(type, scene, obj, true) { }

        public unsafe ToothPart(ToothPartType type, Scene scene, Object3D* obj, bool addToViewer) : base(scene, obj, addToViewer)
        {
            PartType = type;
        }
        #endregion



        /// <summary>
        /// Post-load step shared by the loading constructors: license and confidentiality checks
        /// first, then plugin metadata parsing, the input offset and the texture/vertex-coloring
        /// rule. A rejected mesh throws before any of the later steps run.
        /// </summary>
        protected void ProcessLoadedToothpart()
        {
            // Only library-sourced types are checked: implant parts loaded from the library,
            // bar-attached parts, attachments and surgical-guide library parts.
            if(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains(PartType) ||
                ToothPartTypeCollection.BarAttachedParts.Contains(PartType) ||
                PartType == ToothPartType.Attachment || 
                 ToothPartTypeCollection.SurgicalGuideRelatedLibraryParts.Contains(PartType)
               )
            {
                // A mesh flagged as not usable for library purposes is rejected with an
                // InvalidDataException whose message is a fixed key.
                if(IsMeshForbiddenToBeUsedForLibraryPurposesBecauseOfLicenseIssues)
                {
                    throw new InvalidDataException("MeshLicenseIssues");
                }

                // Both prosthetic-tooth types skip the two confidentiality flags below; every
                // other checked type is rejected when a flag is set.
                if (PartType != ToothPartType.ProstheticTooth && PartType != ToothPartType.ProstheticToothLibraryModel)
                {
                    // A missing entry reads as null and GetValueOrDefault turns it into 0, so only
                    // a stored value above zero triggers the rejection.
                    int? confineOnlyTooth = GetMeshData_Int("IsConfidentialProstheticToothOnly");
                    if (confineOnlyTooth.GetValueOrDefault(0) > 0)
                    {
                        // Mesh and mesh data are cleared before throwing, so the rejected geometry
                        // and its metadata do not stay on the half-built object.
                        ClearMesh();
                        ClearMeshData();
                        throw new InvalidDataException("IsConfidentialProstheticToothOnly");
                    }

                    int? confineOnlyFullDenture = GetMeshData_Int("IsConfidentialFullDentureOnly");
                    if (confineOnlyFullDenture.GetValueOrDefault(0) > 0)
                    {
                        ClearMesh();
                        ClearMeshData();
                        throw new InvalidDataException("IsConfidentialProstheticToothOnly");
                    }
                }
            }


            // Plugin metadata is parsed only after the checks pass, so a rejected mesh never
            // reaches this step.
            ScanPluginsParseFromMetaData(false);

            // The offset comes from three separate application settings; when it reports NaN or
            // infinity it is skipped entirely rather than applied partially.
            Vec3 off = new Vec3(Config.ApplicationSettings.InputDataOffsetX, Config.ApplicationSettings.InputDataOffsetY, Config.ApplicationSettings.InputDataOffsetZ);
            if (!off.isNaN_Or_Infinity)
            {
                // The translation is multiplied onto the world matrix and then baked into the
                // mesh, so the stored vertices themselves are shifted by the offset.
                MatrixToWorld *= Matrix4.Translation(off);
                base.ApplyTransformationToMesh();
            }

            // Only applies when vertex coloring is on and texture slot 0 holds a 2D texture, the
            // case where both color sources would compete.
            if (base.UseVertexColoring &&  base.GetTexture(0) != null && base.GetTexture(0).Dimension == 2)
            {
                // Either setting is enough: the first applies to every textured part, the second
                // only to types in the ScanDataAll collection.
                if(Config.ApplicationSettings.TexturedToothPartsAlwaysDisableVertexColoringOnLoad ||
                   (Config.ApplicationSettings.TexturedScansAlwaysDisableVertexColoringOnLoad && ToothPartTypeCollection.ScanDataAll.Contains(PartType)))
                {
                    base.UseVertexColoring = false;
                }
            }
        }

        /// <summary>
        /// Public entry for parts built through the protected file constructor: it reruns
        /// post-processing and then fixes the type and the viewer state.
        /// </summary>
        public void DoLoadFromFileManuallyCalledFinishProcessLoadedToothPart(ToothPartType type, bool addToViewer)
        {
            // ProcessLoadedToothpart runs again here, with whatever PartType the object currently
            // holds.
            ProcessLoadedToothpart();
            FinishToothPartConstructor(type, addToViewer);
        }
        /// <summary>
        /// Sets the viewer flag and then assigns the part type through the property rather than
        /// only through the field.
        /// </summary>
        protected void FinishToothPartConstructor(ToothPartType type, bool addToViewer = false)
        {
            m_PartType = type;
            IsAddedToViewer = addToViewer;

            // The field is reset to Undefined just before the property assignment, so the PartType
            // setter always runs starting from Undefined instead of from the value written two
            // lines earlier.
            m_PartType = ToothPartType.Undefined;
            PartType = type;
        }

        /// <summary>
        /// Applies the type-driven colors for the part's own current type.
        /// </summary>
        public void SetColorAndOpacityByType()
        {
            SetColorAndOpacityByType(PartType);
        }

        /// <summary>
        /// An explicit overwrite value wins. Otherwise the answer comes from the color definition's
        /// lighting override mode: mode 2 always, mode 1 only with a 2D texture or vertex coloring
        /// that behaves like one, and in both cases the result is the global light-settings
        /// permission. All other cases return false.
        /// </summary>
        public override bool TextureLightInfluenceUserChangable
        {
            get
            {
                if (TextureLightInfluenceUserChangableOverwrite.HasValue)
                {
                    return TextureLightInfluenceUserChangableOverwrite.Value;
                }

                ColorDefinition cd = GetColorDefinitionByType(PartType);

                // Unlike GetColorDefinitionByType, this texture test does not require texture slot
                // 0 to be enabled; a 2D texture that is merely present counts.
                bool twoDtexturePending = false;
                ITexture texture = GetTexture(0);
                if (texture != null)
                {
                    if (texture.Dimension == 2)
                    {
                        twoDtexturePending = true;
                    }
                }

                if (cd != null)
                {
                    if (cd.LigthingOverrideMode == 2 || ((twoDtexturePending == true || HasVertexColoringLike2DTexture) && cd.LigthingOverrideMode == 1))
                    {
                        return Config.ApplicationSettings.ToothPartColorAllowLightSettings;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Looks up a color keyed by the enum name of the part type; the result is the
        /// color-parameter lookup's success flag, with the color written through the ref parameter.
        /// </summary>
        public virtual bool TryGetColor(ref Color c)
        {
            return Config.ColorParams.TryGetColor(PartType.ToString(), out c);
        }

        /// <summary>
        /// Depends also on scene
        /// </summary>
        /// <param name="PartType"></param>
        /// <returns></returns>
        private ColorDefinition GetColorDefinitionByType(ToothPartType PartType)
        {
            // The 2D-texture test counts only when texture slot 0 is enabled; a loaded but
            // disabled texture does not switch to the texture lighting definition.
            bool twoDtexturePending = false;
            if (IsTextureEnabled(0))
            {

                ITexture texture = GetTexture(0);
                if (texture != null)
                {
                    if (texture.Dimension == 2)
                    {
                        twoDtexturePending = true;
                    }
                }
            }

            // Starts from the definition keyed by the enum name. Each later step replaces it only
            // when its own lookup returns non-null, so the last matching override wins.
            ColorDefinition cd = Config.ColorParams.GetColorDefinition(PartType.ToString());


            // A full-denture type string, when set, takes precedence over the plain part type.
            if (this.PartTypeStringOnFullDenture != null)
            {
                ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition(this.PartTypeStringOnFullDenture);
                if (cd_alt != null)
                {
                    cd = cd_alt;
                }
            }

            // With an active 2D texture, a definition may redirect to another definition named by
            // TextureLightingOverrideSettingsBaseType.
            if (twoDtexturePending && cd != null && !string.IsNullOrEmpty(cd.TextureLightingOverrideSettingsBaseType))
            {
                ColorDefinition cd_to = Config.ColorParams.GetColorDefinition(cd.TextureLightingOverrideSettingsBaseType);
                if (cd_to != null)
                {
                    cd = cd_to;
                }
            }

            // Textured-scan special materials override everything above for the types listed in
            // PartsPossiblyWithTogglableScanTextures. For example, with the setting on and the jaw
            // marked as a digital impression scan, the "TexturedDigitalImpression" definition is
            // used if it exists; otherwise "TexturedStoneScan" is tried.
            if (Config.ApplicationSettings.TexturedScanDataUseSpecialRenderMaterial && ToothPartTypeCollection.PartsPossiblyWithTogglableScanTextures.Contains(PartType))
            {
                // Any of three conditions selects the digital-impression definition: the jaw flag
                // or one of two application settings that force it.
                if ((Jaw != null && Jaw.DigitalImpressionScan == true) ||
                    Config.ApplicationSettings.TexturedScanDataUseSpecialRenderMaterialAlwaysDigitalImpression ||
                    Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
                {
                    ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition("TexturedDigitalImpression");
                    if (cd_alt != null)
                    {
                        cd = cd_alt;
                    }
                }
                else
                {
                    ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition("TexturedStoneScan");
                    if (cd_alt != null)
                    {
                        cd = cd_alt;
                    }
                }
            }

            return cd;
        }

        /// <summary>
        /// The parameter shadows the PartType property, so every lookup below uses the argument
        /// (after the remap below), not the object's own type.
        /// </summary>
        public virtual void SetColorAndOpacityByType(ToothPartType PartType)
        {
            // The pre-repair unsegmented tooth type is styled exactly like the plain unsegmented
            // tooth.
            if (PartType == ToothPartType.UnsegmentedToothBeforeRepairMesh)
            {
                PartType = ToothPartType.UnsegmentedTooth;
            }


            // A pending texture file is loaded first, so the 2D-texture checks further down see
            // the actual texture.
            TextureLoadPendingTextureFileNameNow();
            SetRenderOffsetByType();
            // Default and selected materials both come from the color parameters for the type; the
            // branches below adjust or replace them before they are assigned.
            RenderMaterial rm = Config.ColorParams.GetRenderMaterial(PartType);
            RenderMaterial rm_is_sel = Config.ColorParams.GetSelectedRenderMaterial(PartType);

            // Only types used by the color selection tool receive the configured ambient occlusion
            // factor; other types keep their current value.
            if(ToothPartTypeCollection.PartsThatAreUsedForColorSelectionTool.Contains(PartType))
            {
                base.AmbientOcclusionIntensity = Config.ApplicationSettings.ambientOcclusionFactorForAnatomicToothParts;
            }



            // The diffuse color is captured up front so the end of the method can raise the
            // color-changed event only when the color actually differs.
            Color clrBefore_IfUseColorFromParameterFile = ColorDiffuse;

            // Cleared only by the display-name branch, which sets its own opacity; otherwise
            // opacity is read from the color file near the end.
            bool get_from_color_file = true;
            {
                // 2D images use fixed white lighting with smooth flat shading and slight
                // transparency, a light-yellow freeform material and no selected material. They
                // return early, so no color-file opacity, shading selection or render effect is
                // applied.
                if (PartType == ToothPartType.Image2D)
                {
                    FlatShadingOnly = true;
                    FlatShadingOnlyParameter = FlatShadingParameter.Smooth;

                    rm.ColorDiffuse = Color.White;
                    rm.ColorAmbient = Color.White;
                    rm.ColorSpecular = Color.Black;
                    rm.BackSideColorScaling = 1.0;

                    RenderMaterial = rm;

                    rm.ColorDiffuse = Color.LightYellow;
                    this.RenderMaterial_FreeformingAllowed = rm;


                    Opacity = 0.99;

                    RenderMaterial_IsSelected = null;

                    return;
                }
                else if (PartType == ToothPartType.ImplantPlanningGeneralReferenceDirection ||
                    PartType == ToothPartType.ImplantPlanningGeneralReferencePlane)
                {
                    return;
                }

                // Generic visualizations can carry a user-chosen color in mesh data as an HTML
                // color string.
                if (PartType == ToothPartType.GenericVisualization)
                {
                    String key = GetMeshData_String("CustomUserSelectedRenderColor");
                    if (!String.IsNullOrEmpty(key))
                    {
                        try
                        {
                            // An unparseable string throws here and the catch below discards it,
                            // leaving the material from the color parameters unchanged.
                            Color toggled = System.Drawing.ColorTranslator.FromHtml(key);

                            RenderMaterial rm_toggled = Config.ColorParams.GetRenderMaterialForColor(toggled);

                            rm.ColorDiffuse = rm_toggled.ColorDiffuse;
                            rm.ColorSpecular = rm_toggled.ColorSpecular;
                            rm.ColorAmbient = rm_toggled.ColorAmbient;

                            // The event is raised here as soon as the custom color differs from
                            // the captured diffuse color; the check at the end of the method
                            // compares again against ColorDiffuse.
                            if(clrBefore_IfUseColorFromParameterFile != rm.ColorDiffuse)
                            {
                                InvokeOnColorChangedEvent();
                            }
                        }
                        catch(Exception )
                        {

                        }
                    }
                    else
                    {
                        {
                            // With a display-name override, keys of the form "Type.name" are
                            // tried. The render-material key lowercases the name, while the
                            // selected-color, color and opacity keys use it as given.
                            if (!String.IsNullOrEmpty(NameOverrideForDisplay))
                            {
                                RenderMaterial rm_alt = new RenderMaterial();
                                if (Config.ColorParams.TryGetRenderMaterial(PartType.ToString() + "." + NameOverrideForDisplay.ToLowerInvariant(), out rm_alt))
                                {
                                    rm = rm_alt;
                                    Color? sel_clr = Config.ColorParams.GetSelectedRenderColor(PartType.ToString() + "." + NameOverrideForDisplay);
                                    if(sel_clr != null)
                                    {
                                        rm_is_sel = rm_alt;
                                        rm_is_sel.ColorDiffuse = sel_clr.Value;
                                    }
                                }

                                // The visibility-group color falls back to the plain type color
                                // when no name-specific color exists; opacity falls back the same
                                // way to the type opacity.
                                Color colorVisGrp = Config.ColorParams.GetColor(PartType.ToString() + "." + NameOverrideForDisplay, Config.ColorParams.GetColor(PartType.ToString()));


                                VisibilityGroupColor = colorVisGrp;

                                Opacity = Config.ColorParams.GetOpacity(PartType.ToString() + "." + NameOverrideForDisplay, Config.ColorParams.GetOpacity(PartType));

                                get_from_color_file = false;
                            }
                        }
                    }
                }




                // Imported margins of every kind are drawn as interpolated wireframe lines without
                // lighting and return early. They skip the selected and freeform materials and the
                // color-file opacity, keeping their previous values.
                if (ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(PartType))
                {

                    DrawStyle3D = DrawStyle3D.WireframeColorInterpolation;

                    // The AI-imported margin uses its own thickness only when that setting is
                    // positive; zero or negative falls back to the general margin thickness.
                    if (PartType == ToothPartType.ImportedMarginFromAI && Config.ApplicationSettings.ImportedMarginFromAILineThickness > 0.0)
                    {
                        LineThickness = Config.ApplicationSettings.ImportedMarginFromAILineThickness;
                    }
                    else
                    {
                        LineThickness = Config.ApplicationSettings.ImportedMarginLineThickness;
                    }

                    Color clr_def = Color.LightGreen;


                    RenderMaterial rm_lib = new RenderMaterial();
                    // The configured material supplies only the color, applied through
                    // SetColorDiffuseAndSpecular; light green is used when the type has no
                    // material entry.
                    if (Config.ColorParams.TryGetRenderMaterial(PartType.ToString(), out rm_lib))
                    {
                        SetColorDiffuseAndSpecular(rm_lib.ColorDiffuse);
                    }
                    else
                    {
                        SetColorDiffuseAndSpecular(clr_def);
                    }

                    Lighting = false;
                    return;
                }
                else
                {
                    #region Texturing

                    // Set only for an enabled 2D texture in slot 0, matching the test in
                    // GetColorDefinitionByType.
                    bool twoDtexturePending = false;

                    if (IsTextureEnabled(0))
                    {

                        ITexture texture = GetTexture(0);
                        if (texture != null)
                        {
                            if (texture.Dimension == 2)
                            {
                                twoDtexturePending = true;

                                // Linear filtering is switched on for both filter slots when the
                                // setting asks for it; otherwise the texture keeps its current
                                // filtering.
                                if (Config.ApplicationSettings.TexturedScanDataUseLinearFiltering)
                                {
                                    texture.SetFilterMode(TextureFilterMode.Linear, TextureFilterMode.Linear);
                                }
                            }
                        }
                    }

                    // Vertex coloring that behaves like a 2D texture takes the same lighting path
                    // as a real texture, but only while 2D texturing is shown.
                    bool explicitLighting = Show2DTexturing == true && this.HasVertexColoringLike2DTexture == true;


                    // Repeats the definition chain of GetColorDefinitionByType, except that the
                    // full-denture case here also replaces the normal and selected materials along
                    // with the definition.
                    ColorDefinition cd = Config.ColorParams.GetColorDefinition(PartType.ToString());




                    if (PartTypeStringOnFullDenture != null)
                    {
                        ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition(this.PartTypeStringOnFullDenture);
                        if (cd_alt != null)
                        {
                            rm = Config.ColorParams.GetRenderMaterial(PartTypeStringOnFullDenture);
                            rm_is_sel = Config.ColorParams.GetSelectedRenderMaterial(PartTypeStringOnFullDenture);
                            cd = cd_alt;
                        }
                    }

                    if (twoDtexturePending && cd != null && !String.IsNullOrEmpty(cd.TextureLightingOverrideSettingsBaseType))
                    {
                        ColorDefinition cd_to = Config.ColorParams.GetColorDefinition(cd.TextureLightingOverrideSettingsBaseType);
                        if (cd_to != null)
                        {
                            cd = cd_to;
                        }
                    }

                    if (Config.ApplicationSettings.TexturedScanDataUseSpecialRenderMaterial && ToothPartTypeCollection.PartsPossiblyWithTogglableScanTextures.Contains(PartType))
                    {
                        if ((Jaw != null && Jaw.DigitalImpressionScan == true) ||
                            Config.ApplicationSettings.TexturedScanDataUseSpecialRenderMaterialAlwaysDigitalImpression ||
                            Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
                        {
                            ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition("TexturedDigitalImpression");
                            if (cd_alt != null)
                            {
                                cd = cd_alt;
                            }
                        }
                        else
                        {
                            ColorDefinition cd_alt = Config.ColorParams.GetColorDefinition("TexturedStoneScan");
                            if (cd_alt != null)
                            {
                                cd = cd_alt;
                            }
                        }
                    }


                    // In texture white mode the material colors are forced to white, with black
                    // scene ambient, so the texture or vertex colors reach the screen unchanged.
                    // This applies unless TextureWhiteMode is false.
                    if (twoDtexturePending || explicitLighting)
                    {
                        if (cd != null && cd.TextureWhiteMode != false)
                        {
                            rm.ColorDiffuse = Color.White;
                            rm.ColorAmbient = Color.White;
                            rm.ColorSpecular = Color.White;
                            rm.ColorSceneAmbient = Color.Black;
                        }
                    }

                    bool set_light_cached_material = false;

                    if (cd != null)
                    {
                        // Mode 2 always builds a lighting override material; mode 1 does so only
                        // for textured or texture-like parts, and both need the global
                        // light-settings permission.
                        if (cd.LigthingOverrideMode == 2 || ((twoDtexturePending == true || explicitLighting == true) && cd.LigthingOverrideMode == 1))
                        {
                            if (Config.ApplicationSettings.ToothPartColorAllowLightSettings)
                            {
                                RenderMaterial lightingTryRMat = RenderMaterial.Default;

                                // Each lighting channel is either an explicit HTML color or a gray
                                // level scaled from 0..1. For example, a diffuse of 0.5 gives
                                // (int)127.5 = 127, so all four ARGB components are 127; a value
                                // outside 0..1 keeps 255.
                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorDiffuse))
                                {
                                    lightingTryRMat.ColorDiffuse = System.Drawing.ColorTranslator.FromHtml(cd.LightingOverrideColorDiffuse);
                                }
                                else
                                {
                                    int cl = 255;
                                    if (cd.LightingOverrideDiffuse >= 0 && cd.LightingOverrideDiffuse <= 1.0)
                                    {
                                        cl = (int)(cd.LightingOverrideDiffuse * 255);
                                    }
                                    lightingTryRMat.ColorDiffuse = Color.FromArgb(cl, cl, cl, cl);
                                }

                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorSpecular))
                                {
                                    lightingTryRMat.ColorSpecular = System.Drawing.ColorTranslator.FromHtml(cd.LightingOverrideColorSpecular);
                                }
                                else
                                {
                                    int cl = 255;
                                    if (cd.LightingOverrideSpecular >= 0 && cd.LightingOverrideSpecular <= 1.0)
                                    {
                                        cl = (int)(cd.LightingOverrideSpecular * 255);
                                    }
                                    lightingTryRMat.ColorSpecular = Color.FromArgb(cl, cl, cl, cl);
                                }

                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorAmbient))
                                {
                                    lightingTryRMat.ColorAmbient = System.Drawing.ColorTranslator.FromHtml(cd.LightingOverrideColorAmbient);
                                }
                                else
                                {
                                    int cl = 255;
                                    if (cd.LightingOverrideAmbient >= 0 && cd.LightingOverrideAmbient <= 1.0)
                                    {
                                        cl = (int)(cd.LightingOverrideAmbient * 255);
                                    }
                                    lightingTryRMat.ColorAmbient = Color.FromArgb(cl, cl, cl, cl);
                                }

                                // Shininess is taken as given only inside 0..1; any other value
                                // falls back to 1.0.
                                if (cd.LightingOverrideShine >= 0 && cd.LightingOverrideShine <= 1.0)
                                {
                                    lightingTryRMat.ColorShininess = cd.LightingOverrideShine;
                                }
                                else
                                {
                                    lightingTryRMat.ColorShininess = 1.0;
                                }

                                // The blend target has black diffuse and specular and white
                                // ambient; the factor read below decides how far the material
                                // moves toward it.
                                RenderMaterial rmat_target = lightingTryRMat;

                                rmat_target.ColorDiffuse = Color.Black;
                                rmat_target.ColorSpecular = Color.Black;
                                rmat_target.ColorAmbient = Color.White;

                                // The light-influence factor is stored per mesh. When missing, the
                                // face-scan or general scan default is used and written back, so
                                // later calls read the same stored value.
                                double? tex_fac = GetMeshData_Double("TextureLightInfluence");
                                if (!tex_fac.HasValue)
                                {
                                    if (PartType == ToothPartType.FaceScan)
                                    {
                                        tex_fac = Config.ApplicationSettings.TextureFaceScanLightInfluence;
                                    }
                                    else
                                    {
                                        tex_fac = Config.ApplicationSettings.TextureScanLightInfluence;
                                    }
                                    SetMeshData_Double("TextureLightInfluence", tex_fac.Value);
                                }

                                // The blended material becomes the lighting override and is
                                // enabled; the flag records that the override was set on this
                                // pass.
                                lightingTryRMat = (RenderMaterial)RenderMaterial.interpolate(lightingTryRMat, rmat_target, tex_fac.Value);

                                LightingOverrideLightColorSettingsMaterial = lightingTryRMat;
                                LightingOverrideLightColorSettingsMaterialEnabled = true;
                                set_light_cached_material = true;
                            }
                        }
                    }


                    // When no override was built on this pass, a previously enabled override is
                    // switched off, so a part that loses its texture does not keep stale lighting.
                    if (set_light_cached_material == false)
                    {
                        LightingOverrideLightColorSettingsMaterialEnabled = false;
                    }




                    // The definition's scene ambient color, when given as an HTML string, replaces
                    // the one in the material.
                    if (cd != null && !string.IsNullOrEmpty(cd.ColorSceneAmbient))
                    {
                        rm.ColorSceneAmbient = System.Drawing.ColorTranslator.FromHtml(cd.ColorSceneAmbient);
                    }

                    #endregion


                    // For scan data and face scans, the selected material uses its diffuse color
                    // as ambient and drops white-with-vertex-coloring.
                    if (ToothPartTypeCollection.ScanData.Contains(PartType) || PartType == ToothPartType.FaceScan)
                    {
                        rm_is_sel.ColorAmbient = rm_is_sel.ColorDiffuse;
                        rm_is_sel.WhiteWithVertexColoring = false;
                    }


                    if (PartType == ToothPartType.FaceScan)
                    {
                        // Face scans either affect every light (all mask bits set) or only the
                        // lowest bit, depending on the ignore-adjust-light setting.
                        OverrideLightColorSettingsAffectedLightsBitMask = Config.ApplicationSettings.TextureFaceScanIgnoreAdjustLightSpecialSettings ? UInt32.MaxValue : 1u;
                    }

                    RenderMaterial = rm; // override color params for our default material, looks odd otherwise
                }


                // Reached by every path except the early returns above, so those types keep their
                // previous selected material.
                RenderMaterial_IsSelected = rm_is_sel;
            }


            // The freeform material is derived from the final default material and the type.
            rm = Config.ColorParams.GetFreeformRenderMaterial(PartType, rm);
            RenderMaterial_FreeformingAllowed = rm;


            IlluminationColorMouseOverAdd = Config.ColorParams.GetColor("IlluminationColorMouseOverAdd", Color.FromArgb(0x1E, 0x1E, 0x1E, 0x1E));
            IlluminationColorBusyAdd = Color.FromArgb(0, 50, 0, 0);

            // Opacity comes from the color file unless the display-name branch already set it.
            if (get_from_color_file == true)
            {
                Opacity = Config.ColorParams.GetOpacity(PartType);
            }


            // The shading parameter is reset to the configured default first; the first matching
            // case below may replace it and turn on flat shading. When no case matches,
            // FlatShadingOnly keeps its previous value.
            FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterDefault;


            // The screw-channel marker uses its own setting only when present and its integer
            // value is zero or more.
            if (PartType == ToothPartType.ScrewChannelMinThicknessMarker && Config.ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker != null)
            {
                if ((int)Config.ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker.Value >= 0)
                {
                    FlatShadingOnly = true;
                    FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker.Value;
                }
            }
            else if(ToothPartTypeCollection.ProductionBlankRelatedTypes.Contains(PartType) && !ToothPartTypeCollection.ProductionBlankSupportTypes.Contains(PartType))
            {
                FlatShadingOnly = true;
                FlatShadingOnlyParameter = FlatShadingParameter.Flat;

            }
            else if(PartType == ToothPartType.ModelStudyBase)
            {
                FlatShadingOnly = true;
                FlatShadingOnlyParameter = FlatShadingParameter.Flat;
            }
            else if (ToothPartTypeCollection.CADObjectsWithFlatShading.Contains(PartType) ||
                ToothPartTypeCollection.Bars.Contains(PartType) ||
                ToothPartTypeCollection.BarAttachedParts.Contains(PartType) ||
                PartType == ToothPartType.MergedBar ||
                PartType == ToothPartType.MergedBarSLM ||
                PartType == ToothPartType.AbutmentInterface ||
                PartType == ToothPartType.AbutmentPremillCollider ||
                PartType == ToothPartType.AbutmentImplantTransitionCollider)
            {
                FlatShadingOnly = true;
                FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.GetValueOrDefault(FlatShadingOnlyParameter);
            }
            else
            {
                // Model-builder parts are covered only when their setting is present with an
                // integer value above zero.
                if (Config.ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts != null &&
                    (int)Config.ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts.Value > 0 &&
                    (ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) || ToothPartTypeCollection.ModelBuilderHelperParts.Contains(PartType)))
                {
                    FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts.GetValueOrDefault(FlatShadingOnlyParameter);
                    FlatShadingOnly = true;
                }
                else if (PartType == ToothPartType.Abutment)
                {
                    FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.GetValueOrDefault(FlatShadingOnlyParameter);
                    FlatShadingOnly = true;
                }
                else if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType) || PartType == ToothPartType.MergedTooth)
                {
                    {

                        // A merged bridge, waxup or tooth counts as CAD-like when any tooth holds
                        // a bar-attached part, a primary telescope or an attachment. The break
                        // leaves only the inner loop; the outer loop keeps running but the flag
                        // stays true.
                        bool is_cad_like = false;

                        foreach (Tooth tooth in Teeth)
                        {
                            foreach (ToothPart tp in tooth.Parts)
                            {
                                if (ToothPartTypeCollection.BarAttachedParts.Contains(tp.PartType) ||
                                    ToothPartType.PrimaryTelescope == tp.PartType ||
                                    ToothPartType.Attachment == tp.PartType)
                                {
                                    is_cad_like = true;
                                    break;
                                }
                            }
                        }

                        if(is_cad_like == false)
                        {
                            // Merged attachments recorded in mesh data also make the part
                            // CAD-like; a missing count reads as 0.
                            if(GetMeshData_Int("MergedAttachment_Count").GetValueOrDefault(0) > 0)
                            {
                                is_cad_like = true;
                            }
                        }


                        // CAD-like shading applies only when its setting exists; otherwise the
                        // implant check below decides.
                        if (is_cad_like == true && Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null)
                        {
                            FlatShadingOnly = true;
                            FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.GetValueOrDefault(FlatShadingOnlyParameter);
                        }
                        else
                        {
                            // Implant work counts as pending when some tooth has an abutment
                            // support but no abutment and its implant type has no built-in
                            // abutment, or when the mesh records a screw channel for a part above
                            // an abutment. A missing screw-channel value compares as false.
                            bool abutments_pending = false;

                            foreach (Tooth tooth in Teeth)
                            {
                                if (tooth[ToothPartType.AbutmentSupport] != null && tooth[ToothPartType.Abutment] == null && tooth.ImplantTypeHasAbutment == false)
                                {
                                    abutments_pending = true;
                                    break;
                                }
                            }

                            if (GetMeshData_Int("HasScrewChannelForPartAboveAbutment") > 0)
                            {
                                abutments_pending = true;
                            }

                            if (abutments_pending == true)
                            {
                                // The with-implants and without-implants branches each take their
                                // own parameter and enable flat shading only when that setting
                                // exists, explicitly disabling it otherwise.
                                FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithImplants.GetValueOrDefault(FlatShadingOnlyParameter);

                                if (Config.ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithImplants != null)
                                {
                                    FlatShadingOnly = true;
                                }
                                else
                                {
                                    FlatShadingOnly = false;
                                }
                            }
                            else
                            {
                                FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithoutImplants.GetValueOrDefault(FlatShadingOnlyParameter);

                                if (Config.ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithoutImplants != null)
                                {
                                    FlatShadingOnly = true;
                                }
                                else
                                {
                                    FlatShadingOnly = false;
                                }
                            }
                        }
                    }
                }
                else if (ToothPartTypeCollection.ConstructedParts.Contains(PartType))
                {
                    FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterConstructions.GetValueOrDefault(FlatShadingOnlyParameter);

                    if (Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null)
                    {
                        if (FlatShadingOnlyParameter == FlatShadingParameter.Smooth || Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.Value == FlatShadingOnlyParameter)
                        {
                            if (GetMeshData_Int("MergedAttachment_Count").GetValueOrDefault(0) > 0)
                            {
                                FlatShadingOnlyParameter = Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.GetValueOrDefault(FlatShadingOnlyParameter);
                                if (Config.ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null)
                                {
                                    FlatShadingOnly = true;
                                }
                                else
                                {
                                    FlatShadingOnly = false;
                                }
                            }
                        }
                    }
                }
            }



            // The global always-flat setting overrides every choice above.
            if (Config.ApplicationSettings.AlwaysFlatShading)
            {
                FlatShadingOnlyAndNonSmooth = true;
            }

            // The default render effect is applied when configured, and the part type is passed to
            // it as a string parameter once the effect reports success.
            if (Config.ApplicationSettings.RE_Default != null)
            {
                RetVal retSet = SetRenderEffect(Config.ApplicationSettings.RE_Default);
                if (retSet == RetVal.OK)
                {
                    SetRenderEffectParameter("test", 1);
                    SetRenderEffectParameter("ToothPartType", this.PartType.ToString());
                }
            }

            // Split bridges can be shown with the metal effect, replacing any default effect set
            // just before.
            if (IsSplitBridge && Config.ApplicationSettings.BridgeSplitVisualizeAsMetalWithoutTruSmile)
            {
                SetRenderEffect("Metal");
            }

            // A mesh with vertices but no triangles is rendered as points: the line thickness is
            // set to the negated point-cloud radius, unless it is drawn as wireframe.
            if(TriangleCount == 0 && VertexCount > 0 && DrawStyle3D != DrawStyle3D.WireframeColorInterpolation && DrawStyle3D != DrawStyle3D.SolidWireframe)
            {
                LineThickness = -Config.ApplicationSettings.PointCloudRendererRadius;
            }

            // Compares the final diffuse color with the one captured at the start and notifies
            // listeners only on a real change.
            if(clrBefore_IfUseColorFromParameterFile != ColorDiffuse)
            {
                InvokeOnColorChangedEvent();
            }
        }

        /// <summary>
        /// The viewer is cast to Scene, so a part whose viewer is not a Scene throws
        /// InvalidCastException here.
        /// </summary>
        public Scene Scene
        {
            get
            {
                return (Scene)Viewer;
            }
        }


        /// <summary>
        /// Get the first tooth of the teeth of this part.
        /// Null if there are no teeth.
        /// </summary>
        public Tooth Tooth
        {
            get
            {
                if (Teeth.Count == 0)
                {
                    return null;
                }
                else
                {
                    return Teeth[0];
                }
            }
        }

        /// <summary>
        /// Reads the field once into a local, so the null and count checks both see the same list
        /// even if the field is replaced meanwhile.
        /// </summary>
        public bool TeethExistUnsynchronizedCheck
        {
            get
            {
                List<Tooth> teeth = m_Teeth;

                if (teeth == null || teeth.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the jaw of the first tooth that has one, scanning the teeth in order; null when
        /// no tooth has a jaw.
        /// </summary>
        public Jaw Jaw
        {
            get
            {
                foreach(Tooth t in Teeth)
                {
                    Jaw j = t.Jaw;
                    if(j != null)
                    {
                        return j;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A part without teeth is only flagged as not added to the viewer; otherwise each tooth
        /// removes the part itself.
        /// </summary>
        public void RemovePart()
        {
            if (Teeth == null || Teeth.Count == 0)
            {
                IsAddedToViewer = false;
            }
            foreach (Tooth t in Teeth)
            {
                
                t.RemovePart(this);
            }
        }

        /// <summary>
        /// The event field is excluded from serialization, so subscribers are not carried with a
        /// serialized part.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<OnToothPartChangedEventArgs> OnToothPartMeshModified;

        /// <summary>
        /// Off the UI thread, calls are coalesced: only the first call queues a dispatcher
        /// callback, and later calls are dropped until that callback runs. Subscribers then get the
        /// args of the first call only. A part without teeth posts to the application's dispatcher.
        /// On the UI thread, and where no dispatcher is found to post to, every call raises the
        /// event at once. After a hard shutdown has started, nothing is raised.
        /// </summary>
        public void RaiseOnToothPartMeshModified(OnToothPartChangedEventArgs args)
        {
            // With no subscribers nothing is queued or raised.
            if (OnToothPartMeshModified != null)
            {
                if (ConfigBase.HasHardShutdownStarted)
                {
                    return;
                }

                if (Scene.InvokeRequired)
                {
                    Dispatcher tooth_dispatcher;

                    // A part without teeth uses the application's dispatcher, or the current
                    // thread's dispatcher when there is no application.
                    if (Tooth == null)
                    {
                        tooth_dispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.FromThread(Thread.CurrentThread);
                    }
                    else
                    {
                        tooth_dispatcher = Tooth.Dispatcher;
                    }

                    // Without a dispatcher to post to, the event is raised directly.
                    if (tooth_dispatcher == null)
                    {
                        OnToothPartMeshModified(this, args);
                        return;
                    }

                    // The counter marks a pending callback. The callback resets it before raising,
                    // so calls made during or after the handler queue a new callback.
                    if (m_OnToothPartMeshModifiedInvokedCounter == 0)
                    {
                        m_OnToothPartMeshModifiedInvokedCounter += 1;
                        tooth_dispatcher.BeginInvoke(DispatcherPriority.Loaded, (SendOrPostCallback)delegate (object a)
                        {
                            if (ConfigBase.HasHardShutdownStarted)
                            {
                                return;
                            }
                            if (m_OnToothPartMeshModifiedInvokedCounter > 0)
                            {
                                m_OnToothPartMeshModifiedInvokedCounter = 0;
                                if (OnToothPartMeshModified != null)
                                {
                                    OnToothPartMeshModified(this, args);
                                }
                            }
                        }, null);
                    }
                }
                else
                {
                    OnToothPartMeshModified(this, args);
                }
            }
        }


        /// <summary>
        /// Get or set occlusal direction in the local coordinate system. (non isometric scaling not considered).
        /// </summary>
        public Vec3 AxisOcclusal
        {
            get
            {
                // A part that shares properties with a reference tooth part always reports that
                // part's axis.
                if (SharedPropertyReferenceObject != null && (SharedPropertyReferenceObject as ToothPart) != null)
                {
                    return (SharedPropertyReferenceObject as ToothPart).AxisOcclusal;
                }


                // A stored axis that is NaN, infinite or zero falls back to mesh metadata, only
                // for segmented, ortho-segmented and ortho-planned teeth. Ortho types try
                // "OrthoSegmentedToothOcclusalAxis" first, then all three try
                // "ToothSegmentationAxisOcclusal" and then "OcclusalDirection"; the first valid
                // non-zero direction wins.
                if (m_AxisOcclusal.isNaN_Or_Infinity || m_AxisOcclusal.isZeroVector)
                {
                    if (m_PartType == ToothPartType.OrthoSegmentedTooth || m_PartType == ToothPartType.SegmentedTooth || m_PartType == ToothPartType.OrthoPlannedTooth)
                    {
                        Vec3 rslt = Vec3.Zero;

                        if (m_PartType == ToothPartType.OrthoSegmentedTooth || m_PartType == ToothPartType.OrthoPlannedTooth)
                        {
                            rslt = GetMeshData_Direction("OrthoSegmentedToothOcclusalAxis", true) ?? Vec3.Zero;
                            if (!rslt.isNaN_Or_Infinity && !rslt.isZeroVector)
                            {
                                return rslt;
                            }
                        }

                        rslt = GetMeshData_Direction("ToothSegmentationAxisOcclusal", true) ?? Vec3.Zero;
                        if (!rslt.isNaN_Or_Infinity && !rslt.isZeroVector)
                        {
                            return rslt;
                        }

                        rslt = GetMeshData_Direction("OcclusalDirection", true) ?? Vec3.Zero;
                        if (!rslt.isNaN_Or_Infinity && !rslt.isZeroVector)
                        {
                            return rslt;
                        }
                    }
                }

                // When no fallback applies or none is valid, the stored value is returned, even if
                // it is zero or NaN.
                return m_AxisOcclusal;
            }
            set
            {
                m_AxisOcclusal.Equal_Or_Both_NaN_Or_Infinity(value);

                // Setting the axis on a part that shares a reference object throws, since the
                // getter would read the reference object's axis anyway.
                if (SharedPropertyReferenceObject != null)
                {
                    throw new Exception(SharedObjectSetsPropertyOfReferenceObjectError);
                }
                m_AxisOcclusal = value;

                // Only the first tooth is notified of the axis change; a part without teeth
                // notifies nobody.
                if (Tooth != null)
                {
                    Tooth.RaiseOnToothAxesChanged();
                }
            }
        }
    }


}
