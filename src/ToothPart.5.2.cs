/*
 * Builds dental parts as viewer objects from a file, a mesh reference, a texture, a raw mesh
 * pointer or an object pointer. The file, mesh-reference and texture constructors run
 * ProcessLoadedToothpart, which rejects restricted library meshes, parses plugin metadata, applies
 * the configured input offset and may switch off vertex coloring for textured parts.
 * SetColorAndOpacityByType then resolves a color definition and render materials from ColorParams
 * and ApplicationSettings, and sets lighting overrides, opacity and flat shading by part type.
 * Other members find the owning teeth, jaw and scene, send mesh-change events to a dispatcher with
 * repeated calls merged, and look up an occlusal axis that can fall back to stored mesh data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using DentalBase;
using DentalBaseDotNet;
using DentalConfig;
using static EvreNor.Config;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Chains to the explicit-format overload with auto-detection by file extension, so this
        /// path also runs ProcessLoadedToothpart.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, string fileName) : this(type, scene, fileName, MeshFileFormat.Auto_Detect_By_Extension) { }

        /// <summary>
        /// PartType is assigned before ProcessLoadedToothpart because that method's library,
        /// license and confidentiality checks all branch on PartType.
        /// </summary>
        public ToothPart(ToothPartType type, IScene scene, IMeshReferenceDotNet meshFileData)
            : base(scene.Viewer, meshFileData, true, false)
        {
            PartType = type;

            ProcessLoadedToothpart();
        }
        
        /// <summary>
        /// Loads from a file in the given format; the type is set first so the load checks below
        /// test the requested type.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, string fileName, MeshFileFormat fmt) : base(scene, fileName, true, false, fmt)
        {
            PartType = type;
            ProcessLoadedToothpart();
        }

        /// <summary>
        /// Wraps an existing texture; the same post-load processing runs as for file loads,
        /// including the vertex-coloring check on texture 0.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene, ITexture texture, string filename = "texture") : base(scene, texture, filename, true)
        {
            PartType = type;
            ProcessLoadedToothpart();
        }

        /// <summary>
        /// PartType is not assigned here, so ProcessLoadedToothpart tests whatever PartType holds
        /// at this point.
        /// </summary>
        protected ToothPart(Scene scene, string fileName, MeshFileFormat fmt)
            : base(scene, fileName, false, false, fmt)
        {
            ProcessLoadedToothpart();
        }

        /// <summary>
        /// Creates a part without loaded data, so none of the load-time checks or offsets in
        /// ProcessLoadedToothpart are applied.
        /// </summary>
        public ToothPart(ToothPartType type, Scene scene) : base(scene)
        {
            PartType = type;
        }

        /// <summary>
        /// Defaults addToViewer to true; like the other pointer constructors it skips
        /// ProcessLoadedToothpart.
        /// </summary>
        public unsafe ToothPart(ToothPartType type, Scene scene, IMesh* mesh) : this(type, scene, mesh, true) { }

        public unsafe ToothPart(ToothPartType type, Scene scene, IMesh* mesh, bool addToViewer) : base(scene, mesh, addToViewer)
        {
            PartType = type;
        }

        /// <summary>
        /// Same as the mesh-pointer overload, but wraps an Object3D pointer and adds it to the
        /// viewer by default.
        /// </summary>
        public unsafe ToothPart(ToothPartType type, Scene scene, Object3D* obj) : this(type, scene, obj, true) { }

        public unsafe ToothPart(ToothPartType type, Scene scene, Object3D* obj, bool addToViewer) : base(scene, obj, addToViewer)
        {
            PartType = type;
        }
        
        /// <summary>
        /// Validation runs first and throws InvalidDataException, so a rejected mesh never gets the
        /// input offset or the vertex-coloring change. Only implant library parts, bar-attached
        /// parts, attachments and surgical-guide library parts are checked.
        /// </summary>
        protected void ProcessLoadedToothpart()
        {
            if (ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains(PartType) || ToothPartTypeCollection.BarAttachedParts.Contains(PartType) || PartType == ToothPartType.Attachment || ToothPartTypeCollection.SurgicalGuideRelatedLibraryParts.Contains(PartType))
            {
                // The exception message is a fixed key and not display text; callers that catch it
                // can tell the license case apart from the confidentiality case.
                if (IsMeshForbiddenToBeUsedForLibraryPurposesBecauseOfLicenseIssues)
                {
                    throw new InvalidDataException("MeshLicenseIssues");
                }

                // Prosthetic teeth and their library models may carry the confidential flags;
                // every other checked type is refused when either flag is set.
                if (PartType != ToothPartType.ProstheticTooth && PartType != ToothPartType.ProstheticToothLibraryModel)
                {
                    // A missing mesh-data entry counts as 0, so only an explicit positive flag
                    // triggers the rejection.
                    if (GetMeshData_Int("IsConfidentialProstheticToothOnly").GetValueOrDefault(0) > 0 ||
                        GetMeshData_Int("IsConfidentialFullDentureOnly").GetValueOrDefault(0) > 0)
                    {
                        // The mesh and its metadata are cleared before throwing, so the rejected
                        // geometry and data do not stay in this object.
                        ClearMesh();
                        ClearMeshData();
                        throw new InvalidDataException("IsConfidentialProstheticToothOnly");
                    }
                }
            }
            ScanPluginsParseFromMetaData(false);

            // The offset is built from three settings; if any component is NaN or infinite, the
            // whole offset is skipped. For example, (0, 0, 5) appends a 5-unit Z translation to
            // MatrixToWorld, and ApplyTransformationToMesh is then called with that matrix.
            Vec3 inputDataOffsetVec = new Vec3(ApplicationSettings.InputDataOffsetX, ApplicationSettings.InputDataOffsetY, ApplicationSettings.InputDataOffsetZ);

            if (!inputDataOffsetVec.isNaN_Or_Infinity)
            {
                MatrixToWorld *= Matrix4.Translation(inputDataOffsetVec);
                ApplyTransformationToMesh();
            }

            // Vertex coloring is turned off only when it is on, texture 0 exists and is
            // two-dimensional, and either the global textured-part setting or the scan-only
            // setting (for ScanDataAll types) asks for it.
            if (UseVertexColoring)
            {
                if (GetTexture(0) != null)
                {
                    if (GetTexture(0).Dimension == 2)
                    {
                        if (ApplicationSettings.TexturedToothPartsAlwaysDisableVertexColoringOnLoad ||
                            (ApplicationSettings.TexturedScansAlwaysDisableVertexColoringOnLoad &&
                             ToothPartTypeCollection.ScanDataAll.Contains(PartType)))
                        {
                            UseVertexColoring = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ProcessLoadedToothpart runs before FinishToothPartConstructor, so its type checks see
        /// the PartType held before this call, not the type passed in.
        /// </summary>
        public void DoLoadFromFileManuallyCalledFinishProcessLoadedToothPart(ToothPartType type, bool addToViewer)
        {
            ProcessLoadedToothpart();
            FinishToothPartConstructor(type, addToViewer);
        }

        /// <summary>
        /// The backing field holds the requested type while IsAddedToViewer is set. It is then
        /// reset to Undefined just before the PartType property is assigned, so that assignment
        /// starts from a stored value of Undefined.
        /// </summary>
        protected void FinishToothPartConstructor(ToothPartType type, bool addToViewer = false)
        {
            m_PartType = type;
            IsAddedToViewer = addToViewer;
            m_PartType = ToothPartType.Undefined;
            PartType = type;
        }

        /// <summary>
        /// Uses the part's current PartType; the overload below may substitute a related type
        /// before it looks up materials.
        /// </summary>
        public void SetColorAndOpacityByType()
        {
            SetColorAndOpacityByType(PartType);
        }
        
        /// <summary>
        /// An explicit override wins. Otherwise the user may change texture light influence only
        /// when the type's color definition asks for a lighting override (Always, or VertexColor
        /// with a 2D texture or 2D-like vertex coloring) and ToothPartColorAllowLightSettings
        /// allows it. With no definition, the result is false.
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
                // Unlike GetColorDefinitionByType, this check does not ask IsTextureEnabled; any
                // 2D texture in slot 0 counts.
                bool isTwoDimensionalTextured = false;
                ITexture tex = GetTexture(0);
                if (tex != null && tex.Dimension == 2)
                {
                    isTwoDimensionalTextured = true;
                }
                if (cd != null)
                {
                    if (cd.LigthingOverrideMode == LigthingOverrideModes.Always ||
                        ((isTwoDimensionalTextured || this.HasVertexColoringLike2DTexture) && cd.LigthingOverrideMode == LigthingOverrideModes.VertexColor))
                    {
                        return ApplicationSettings.ToothPartColorAllowLightSettings;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Looks the color up by the enum name of PartType, so the ColorParams key must match that
        /// name exactly.
        /// </summary>
        public virtual bool TryGetColor(ref Color c)
        {
            return ColorParams.TryGetColor(PartType.ToString(), ref c);
        }

        /// <summary>
        /// Resolves the definition in steps, where each later step replaces the earlier result only
        /// if its lookup is not null: type name, full-denture type string, the texture base type
        /// (2D texture only), then the textured digital-impression or stone-scan entry. The
        /// parameter hides the PartType property, but Jaw and PartTypeStringOnFullDenture still
        /// come from this instance.
        /// </summary>
        private ColorDefinition GetColorDefinitionByType(ToothPartType PartType)
        {
            bool IsTwoDimensionalTextured = false;
            if (IsTextureEnabled(0))
            {
                ITexture tex = GetTexture(0);
                if (tex != null && tex.Dimension == 2)
                {
                    IsTwoDimensionalTextured = true;
                }
            }
            ColorDefinition cd = ColorParams.GetColorDefinition(PartType.ToString());
            if (PartTypeStringOnFullDenture != null)
            {
                ColorDefinition cd2 = ColorParams.GetColorDefinition(PartTypeStringOnFullDenture);
                if (cd2 != null)
                {
                    cd = cd2;
                }
            }
            // The texture base type is looked up only when texture 0 is enabled and 2D, and only
            // if the current definition names one.
            if (IsTwoDimensionalTextured && cd != null && !String.IsNullOrEmpty(cd.TextureLightingOverrideSettingsBaseType))
            {
                var cd2 = ColorParams.GetColorDefinition(cd.TextureLightingOverrideSettingsBaseType);
                if (cd2 != null)
                {
                    cd = cd2;
                }
            }
            // For scan types with togglable textures, the jaw's digital-impression flag or either
            // forcing setting selects "TexturedDigitalImpression"; otherwise "TexturedStoneScan"
            // is used.
            if (ApplicationSettings.TexturedScanDataUseSpecialRenderMaterial &&
                ToothPartTypeCollection.PartsPossiblyWithTogglableScanTextures.Contains(PartType))
            {
                if (((Jaw != null) && Jaw.DigitalImpressionScan) ||
                    ApplicationSettings.TexturedScanDataUseSpecialRenderMaterialAlwaysDigitalImpression ||
                    ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
                {
                    var cd2 = ColorParams.GetColorDefinition("TexturedDigitalImpression");
                    if (cd2 != null)
                    {
                        cd = cd2;
                    }
                }
                else
                {
                    var cd2 = ColorParams.GetColorDefinition("TexturedStoneScan");
                    if (cd2 != null)
                    {
                        cd = cd2;
                    }
                }
            }
            return cd;
        }

        /// <summary>
        /// The parameter hides the PartType property, so every type test below uses the argument,
        /// while Teeth, Jaw, IsSplitBridge and mesh data still belong to this instance. Image2D,
        /// GenericVisualization with a custom color, and imported margins take separate paths
        /// before the general material setup.
        /// </summary>
        public virtual void SetColorAndOpacityByType(ToothPartType PartType)
        {
            // A mesh before repair is styled exactly like an unsegmented tooth.
            if (PartType == ToothPartType.UnsegmentedToothBeforeRepairMesh)
            {
                PartType = ToothPartType.UnsegmentedTooth;
            }

            // Runs before the texture-dimension checks further down, which read texture 0.
            TextureLoadPendingTextureFileNameNow();
            SetRenderOffsetByType();//done before render settings because we don't want to be overwritten by the color config params
            // m and mSel start as the type's normal and selected materials; the branches below may
            // replace or edit them before they are assigned.
            RenderMaterial m = ColorParams.GetRenderMaterial(PartType);
            RenderMaterial mSel = ColorParams.GetSelectedRenderMaterial(PartType);

            if (ToothPartTypeCollection.PartsThatAreUsedForColorSelectionTool.Contains(PartType))
            {
                // Only parts used by the color selection tool get the anatomic ambient-occlusion
                // factor.
                this.AmbientOcclusionIntensity = ApplicationSettings.ambientOcclusionFactorForAnatomicToothParts;
            }

            // The previous diffuse color is kept so OnColorChanged is raised only when this call
            // actually changes it.
            var lastColor = ColorDiffuse;

            // The Image2D branch returns without the lighting-override, opacity and flat-shading
            // logic of the general branch and never raises the color-changed event.
            if (PartType == ToothPartType.Image2D)
            {
                FlatShadingOnly = true;
                FlatShadingOnlyParameter = 0;
                m.ColorDiffuse = Color.White;
                m.ColorAmbient = Color.White;
                m.ColorSpecular = Color.Black;
                m.BackSideColorScaling = 1;
                RenderMaterial = m;
                // The freeforming material is the same white material with only the diffuse color
                // changed to light yellow.
                m.ColorDiffuse = Color.LightYellow;
                RenderMaterial_FreeformingAllowed = m;
                Opacity = 0.99;
                RenderMaterial_IsSelected = null;
            }
            else
            {
                // Set when the display-name path below has already assigned opacity, so the
                // generic per-type opacity later does not overwrite it.
                bool alreadyProcessed = false;
                if (PartType == ToothPartType.GenericVisualization)
                {
                    // The user color is stored in mesh data as an HTML color string such as
                    // "#FF0000" and is parsed with ColorTranslator.FromHtml.
                    string ColorStr = GetMeshData_String("CustomUserSelectedRenderColor");
                    if (!String.IsNullOrEmpty(ColorStr))
                    {
                        try
                        {
                            // A string that cannot be parsed is swallowed by the empty catch, and
                            // m keeps the type's default material.
                            Color c = ColorTranslator.FromHtml(ColorStr);
                            RenderMaterial c_m = ColorParams.GetRenderMaterialForColor(c);
                            m.ColorDiffuse = c_m.ColorDiffuse;
                            m.ColorSpecular = c_m.ColorSpecular;
                            m.ColorAmbient = c_m.ColorAmbient;
                            // Raised here as soon as the diffuse color differs from the previous
                            // one; m itself is applied later in the general branch.
                            if (lastColor != m.ColorDiffuse)
                            {
                                InvokeOnColorChangedEvent();
                            }
                        }
                        catch (Exception)
                        { }
                    }
                    else if (!String.IsNullOrEmpty(NameOverrideForDisplay))
                    {
                        RenderMaterial newMat = new RenderMaterial();
                        // The material key uses the lowercased display name, but the
                        // selected-color, color and opacity keys use it as written. For example,
                        // the name "Guide" looks up "GenericVisualization.guide" for the material
                        // and "GenericVisualization.Guide" for the others.
                        if (ColorParams.TryGetRenderMaterial(PartType.ToString() + "." + NameOverrideForDisplay.ToLowerInvariant(), ref newMat))
                        {
                            m = newMat;
                            Color? newSelectedRenderColor = ColorParams.GetSelectedRenderColor(PartType.ToString() + "." + NameOverrideForDisplay);
                            if (newSelectedRenderColor != null)
                            {
                                mSel = newMat;
                                mSel.ColorDiffuse = newSelectedRenderColor.Value;
                            }
                        }
                        // The color and opacity lookups fall back to the plain type entries when
                        // no name-specific entry exists.
                        Color c1 = ColorParams.GetColor(PartType.ToString() + "." + NameOverrideForDisplay, ColorParams.GetColor(PartType.ToString()));
                        VisibilityGroupColor = c1;
                        Opacity = (double)ColorParams.GetOpacity(PartType.ToString() + "." + NameOverrideForDisplay, ColorParams.GetOpacity(PartType));
                        alreadyProcessed = true;
                    }
                }
                // Imported margins are drawn as unlit wireframe lines. This branch does not assign
                // RenderMaterial, opacity or flat shading and does not raise the color-changed
                // event.
                if (ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(PartType))
                {
                    DrawStyle3D = DrawStyle3D.SolidWireframe;
                    // The AI-specific thickness is used only when it is configured above 0;
                    // otherwise the general margin thickness applies.
                    if (PartType == ToothPartType.ImportedMarginFromAI && ApplicationSettings.ImportedMarginFromAILineThickness > 0)
                    {
                        this.LineThickness = ApplicationSettings.ImportedMarginFromAILineThickness;
                    }
                    else
                    {
                        this.LineThickness = ApplicationSettings.ImportedMarginLineThickness;
                    }
                    // Light green is used only when ColorParams has no render material for this
                    // margin type.
                    Color tmpCol = Color.LightGreen;
                    RenderMaterial rm = new RenderMaterial();
                    if (ColorParams.TryGetRenderMaterial(PartType.ToString(), ref rm))
                    {
                        SetColorDiffuseAndSpecular(rm.ColorDiffuse);
                    }
                    else
                    {
                        SetColorDiffuseAndSpecular(tmpCol);
                    }
                    Lighting = false;
                }
                else
                {
                    bool isTwoDimensionalTextured = false;
                    // Vertex colors shown like a 2D texture count as textured in the white-mode
                    // and lighting-override tests below.
                    bool isShowingVertexColorTexture = HasVertexColoringLike2DTexture && Show2DTexturing == true;
                    if (IsTextureEnabled(0))
                    {
                        ITexture tex = GetTexture(0);
                        if (tex != null && tex.Dimension == 2)
                        {
                            isTwoDimensionalTextured = true;
                            // Linear filtering is applied to the texture itself, so it affects
                            // every user of that texture object.
                            if (ApplicationSettings.TexturedScanDataUseLinearFiltering)
                            {
                                tex.SetFilterMode(TextureFilterMode.Linear, TextureFilterMode.Linear);
                            }
                        }
                    }
                    // Repeats the lookup in GetColorDefinitionByType, but here a full-denture
                    // match also replaces the normal and selected materials. The texture-base and
                    // textured-scan steps change only the color definition.
                    ColorDefinition cd = ColorParams.GetColorDefinition(PartType.ToString());
                    if (PartTypeStringOnFullDenture != null)
                    {
                        ColorDefinition cd2 = ColorParams.GetColorDefinition(PartTypeStringOnFullDenture);
                        if (cd2 != null)
                        {
                            m = ColorParams.GetRenderMaterial(PartTypeStringOnFullDenture);
                            mSel = ColorParams.GetSelectedRenderMaterial(PartTypeStringOnFullDenture);
                            cd = cd2;
                        }
                    }
                    if (isTwoDimensionalTextured && cd != null && !String.IsNullOrEmpty(cd.TextureLightingOverrideSettingsBaseType))
                    {
                        var cd2 = ColorParams.GetColorDefinition(cd.TextureLightingOverrideSettingsBaseType);
                        if (cd2 != null)
                        {
                            cd = cd2;
                        }
                    }
                    if (ApplicationSettings.TexturedScanDataUseSpecialRenderMaterial &&
                        ToothPartTypeCollection.PartsPossiblyWithTogglableScanTextures.Contains(PartType))
                    {
                        if (((Jaw != null) && Jaw.DigitalImpressionScan) ||
                            ApplicationSettings.TexturedScanDataUseSpecialRenderMaterialAlwaysDigitalImpression ||
                            ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
                        {
                            var cd2 = ColorParams.GetColorDefinition("TexturedDigitalImpression");
                            if (cd2 != null)
                            {
                                cd = cd2;
                            }
                        }
                        else
                        {
                            var cd2 = ColorParams.GetColorDefinition("TexturedStoneScan");
                            if (cd2 != null)
                            {
                                cd = cd2;
                            }
                        }
                    }
                    // White mode applies to textured or vertex-colored display unless the
                    // definition sets it to false. It whitens diffuse, ambient and specular and
                    // blacks out scene ambient.
                    if ((isTwoDimensionalTextured || isShowingVertexColorTexture) && cd != null && cd.TextureWhiteMode != false)
                    {
                        m.ColorDiffuse = Color.White;
                        m.ColorAmbient = Color.White;
                        m.ColorSpecular = Color.White;
                        m.ColorSceneAmbient = Color.Black;
                    }
                    if (cd != null)
                    {
                        // A lighting override material is built only for mode Always, or mode
                        // VertexColor with a texture showing, and only if settings allow light
                        // settings; every other case disables it.
                        if (cd.LigthingOverrideMode == LigthingOverrideModes.Always ||
                            ((isTwoDimensionalTextured || isShowingVertexColorTexture) && 
                             cd.LigthingOverrideMode == LigthingOverrideModes.VertexColor))
                        {
                            if (ApplicationSettings.ToothPartColorAllowLightSettings)
                            {
                                RenderMaterial rmT = RenderMaterial.Default;
                                // Each channel prefers an explicit HTML color. Otherwise a scalar
                                // in [0, 1] becomes a gray with equal alpha: 0.5 gives (int)127.5
                                // = 127, so ARGB(127,127,127,127). Values outside that range give
                                // 255, opaque white.
                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorDiffuse))
                                {
                                    rmT.ColorDiffuse = ColorTranslator.FromHtml(cd.LightingOverrideColorDiffuse);
                                }
                                else
                                {
                                    int ColorComponent = 255;
                                    if (cd.LightingOverrideDiffuse >= 0 && cd.LightingOverrideDiffuse <= 1)
                                    {
                                        ColorComponent = (int)(cd.LightingOverrideDiffuse * 255);
                                    }
                                    rmT.ColorDiffuse = Color.FromArgb(ColorComponent, ColorComponent, ColorComponent, ColorComponent);
                                }
                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorSpecular))
                                {
                                    rmT.ColorSpecular = ColorTranslator.FromHtml(cd.LightingOverrideColorSpecular);
                                }
                                else
                                {
                                    int ColorComponent = 255;
                                    if (cd.LightingOverrideSpecular >= 0 && cd.LightingOverrideSpecular <= 1)
                                    {
                                        ColorComponent = (int)(cd.LightingOverrideSpecular * 255);
                                    }
                                    rmT.ColorSpecular = Color.FromArgb(ColorComponent, ColorComponent, ColorComponent, ColorComponent);
                                }
                                if (!String.IsNullOrEmpty(cd.LightingOverrideColorAmbient))
                                {
                                    rmT.ColorAmbient = ColorTranslator.FromHtml(cd.LightingOverrideColorAmbient);
                                }
                                else
                                {
                                    int ColorComponent = 255;
                                    if (cd.LightingOverrideAmbient >= 0 && cd.LightingOverrideAmbient <= 1)
                                    {
                                        ColorComponent = (int)(cd.LightingOverrideAmbient * 255);
                                    }
                                    rmT.ColorAmbient = Color.FromArgb(ColorComponent, ColorComponent, ColorComponent, ColorComponent);
                                }
                                // Shininess outside [0, 1] falls back to 1.
                                if (cd.LightingOverrideShine >= 0 && cd.LightingOverrideShine <= 1)
                                {
                                    rmT.ColorShininess = cd.LightingOverrideShine;
                                }
                                else
                                {
                                    rmT.ColorShininess = 1;
                                }
                                // A second material with black diffuse and specular and white
                                // ambient is blended with the override material, weighted by the
                                // texture light influence.
                                RenderMaterial rm_tmp = rmT;
                                rm_tmp.ColorDiffuse = Color.Black;
                                rm_tmp.ColorSpecular = Color.Black;
                                rm_tmp.ColorAmbient = Color.White;
                                // The influence is read from mesh data. On first use it is seeded
                                // from the face-scan or general scan setting and written back, so
                                // later calls and stored data reuse that value.
                                double? textureLightInfluence = GetMeshData_Double("TextureLightInfluence");
                                if (textureLightInfluence == null)
                                {
                                    if (PartType == ToothPartType.FaceScan)
                                    {
                                        textureLightInfluence = ApplicationSettings.TextureFaceScanLightInfluence;
                                    }
                                    else
                                    {
                                        textureLightInfluence = ApplicationSettings.TextureScanLightInfluence;
                                    }
                                    SetMeshData_Double("TextureLightInfluence", textureLightInfluence.Value);
                                }
                                rmT = RenderMaterial.interpolate(rmT, rm_tmp, textureLightInfluence.Value);
                                LightingOverrideLightColorSettingsMaterial = rmT;
                                LightingOverrideLightColorSettingsMaterialEnabled = true;
                            }
                            else
                            {
                                LightingOverrideLightColorSettingsMaterialEnabled = false;
                            }
                        }
                        else
                        {
                            LightingOverrideLightColorSettingsMaterialEnabled = false;
                        }
                        // Scene ambient from the definition is applied to m after white mode, so
                        // it wins over the black set there.
                        if (!String.IsNullOrEmpty(cd.ColorSceneAmbient))
                        {
                            m.ColorSceneAmbient = ColorTranslator.FromHtml(cd.ColorSceneAmbient);
                        }
                    }
                    else
                    {
                        LightingOverrideLightColorSettingsMaterialEnabled = false;
                    }

                    // For scan data and face scans, the selected material's ambient copies its
                    // diffuse, and its white-with-vertex-coloring mode is turned off.
                    if (ToothPartTypeCollection.ScanData.Contains(PartType) || PartType == ToothPartType.FaceScan)
                    {
                        mSel.ColorAmbient = mSel.ColorDiffuse;
                        mSel.WhiteWithVertexColoring = false;
                    }
                    RenderMaterial = m;
                    RenderMaterial_IsSelected = mSel;
                    // The freeforming material is derived from the final m, so it must be computed
                    // after all edits to m above.
                    RenderMaterial m_tmp2 = ColorParams.GetFreeformRenderMaterial(PartType, m);
                    RenderMaterial_FreeformingAllowed = m_tmp2;

                    // Mouse-over illumination falls back to ARGB(30,30,30,30) when no color is
                    // configured; the busy highlight is fixed.
                    IlluminationColorMouseOverAdd = ColorParams.GetColor("IlluminationColorMouseOverAdd", Color.FromArgb(30, 30, 30, 30));
                    IlluminationColorBusyAdd = Color.FromArgb(0, 50, 0, 0);

                    // Opacity was already set on the GenericVisualization display-name path.
                    if (!alreadyProcessed)
                    {
                        Opacity = (double)ColorParams.GetOpacity(PartType);
                    }

                    // The default parameter is set first and then the first matching case below
                    // may change it. If no case sets FlatShadingOnly, it keeps its previous value.
                    FlatShadingOnlyParameter = ApplicationSettings.FlatShadingOnlyParameterDefault;
                    // This case is chosen whenever the setting exists. A negative value changes
                    // nothing, and since the chain is already taken no later case is tried.
                    if (PartType == ToothPartType.ScrewChannelMinThicknessMarker && ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker != null)
                    {
                        if (ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker.Value >= 0)
                        {
                            FlatShadingOnly = true;
                            FlatShadingOnlyParameter = ApplicationSettings.FlatShadingOnlyParameterForScrewChannelMinThicknessMarker.Value;
                        }
                    }
                    else if (ToothPartTypeCollection.ProductionBlankRelatedTypes.Contains(PartType) && !ToothPartTypeCollection.ProductionBlankSupportTypes.Contains(PartType))
                    {
                        FlatShadingOnly = true;
                        FlatShadingOnlyParameter = 1;
                    }
                    else if (PartType == ToothPartType.ModelStudyBase)
                    {
                        FlatShadingOnly = true;
                        FlatShadingOnlyParameter = 1;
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
                        FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions ?? FlatShadingOnlyParameter);
                    }
                    else if (ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts != null &&
                        (ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts.Value > 0) &&
                        (ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) ||
                         ToothPartTypeCollection.ModelBuilderHelperParts.Contains(PartType)))
                    {
                        FlatShadingOnlyParameter = ApplicationSettings.FlatShadingOnlyParameterForModelBuilderParts ?? FlatShadingOnlyParameter;
                        FlatShadingOnly = true;
                    }
                    else if (PartType == ToothPartType.Abutment)
                    {
                        FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions ?? FlatShadingOnlyParameter);
                        FlatShadingOnly = true;
                    }
                    else if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType) || (PartType == ToothPartType.MergedTooth))
                    {
                        bool foundAttachment = false;
                        foreach (Tooth tooth in Teeth)
                        {
                            foreach (ToothPart p in tooth.Parts)
                            {
                                if (ToothPartTypeCollection.BarAttachedParts.Contains(p.PartType) || (ToothPartType.PrimaryTelescope == p.PartType) || (ToothPartType.Attachment == p.PartType))
                                {
                                    foundAttachment = true;
                                    break;
                                }
                            }
                        }
                        if (!foundAttachment)
                        {
                            // A null mesh-data value compares as false with > 0, so a missing
                            // count does not mark an attachment.
                            if (this.GetMeshData_Int("MergedAttachment_Count") > 0)
                            {
                                foundAttachment = true;
                            }
                        }
                        // Without the CAD setting, even an attachment-bearing bridge falls through
                        // to the abutment test below.
                        if (foundAttachment && (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null))
                        {
                            FlatShadingOnly = true;
                            FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions ?? FlatShadingOnlyParameter);
                        }
                        else
                        {
                            bool foundAbutment = false;
                            foreach (Tooth tooth in Teeth)
                            {
                                // A tooth counts as an implant case when it has an abutment
                                // support but no abutment part, and its implant type has no
                                // abutment.
                                if (tooth[ToothPartType.AbutmentSupport] != null && tooth[ToothPartType.Abutment] == null)
                                {
                                    if (!tooth.ImplantTypeHasAbutment)
                                    {
                                        foundAbutment = true;
                                        break;
                                    }
                                }
                            }
                            if (GetMeshData_Int("HasScrewChannelForPartAboveAbutment").GetValueOrDefault(0) > 0)
                            {
                                foundAbutment = true;
                            }
                            // FlatShadingOnly is true only when the matching implant or
                            // non-implant setting exists; otherwise the default parameter is kept
                            // and flat shading is turned off.
                            if (foundAbutment)
                            {
                                FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithImplants ?? FlatShadingOnlyParameter);
                                if (ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithImplants != null)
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
                                FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithoutImplants ?? FlatShadingOnlyParameter);
                                if (ApplicationSettings.FlatShadingOnlyParameterForMergedBridgesWithoutImplants != null)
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
                    else if (ToothPartTypeCollection.ConstructedParts.Contains(PartType))
                    {
                        FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterConstructions ?? FlatShadingOnlyParameter);
                        if (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null)
                        {
                            if (FlatShadingOnlyParameter == 0 || ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions.Value == FlatShadingOnlyParameter)
                                if (GetMeshData_Int("MergedAttachment_Count") > 0)
                                {
                                    FlatShadingOnlyParameter = (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions ?? FlatShadingOnlyParameter);
                                    if (ApplicationSettings.FlatShadingOnlyParameterForCADLikeConstructions != null)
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
                    // Applied after the per-type choice, so it adds non-smooth flat shading on top
                    // of whatever was chosen.
                    if (ApplicationSettings.AlwaysFlatShading)
                    {
                        FlatShadingOnlyAndNonSmooth = true;
                    }
                    // The effect parameters are set only when the default render effect was
                    // applied successfully.
                    if (ApplicationSettings.RE_Default != null)
                    {
                        if (SetRenderEffect(ApplicationSettings.RE_Default) == RetVal.OK)
                        {
                            SetRenderEffectParameter("test", 1);
                            SetRenderEffectParameter("ToothPartType", PartType.ToString());
                        }
                    }
                    if (IsSplitBridge && ApplicationSettings.BridgeSplitVisualizeAsMetalWithoutTruSmile)
                    {
                        SetRenderEffect(RenderMode.Metal.ToString());
                    }
                    // A mesh with vertices but no triangles is treated as a point cloud, unless it
                    // is drawn as wireframe or in parent color.
                    if (TriangleCount == 0 && VertexCount > 0 && DrawStyle3D != DrawStyle3D.SolidWireframe && DrawStyle3D != DrawStyle3D.ParentColor)
                    {
                        LineThickness = -ApplicationSettings.PointCloudRendererRadius; // give it the size to point size
                    }

                    // Compares with the color captured at the start, so the event fires once for a
                    // net change made in the general branch.
                    if (lastColor != ColorDiffuse)
                    {
                        InvokeOnColorChangedEvent();
                    }
                }
            }
        }


        /// <summary>
        /// Viewer is cast directly, so this throws InvalidCastException when the part belongs to a
        /// viewer that is not a Scene.
        /// </summary>
        public Scene Scene
        {
            get
            {
                return (Scene)Viewer;
            }
        }

        /// <summary>
        /// The first owning tooth, or null when the part belongs to none.
        /// </summary>
        public Tooth Tooth => Teeth.Count == 0 ? null : Teeth[0];

        /// <summary>
        /// Reads the m_Teeth field into a local, so the null check and the count use the same list
        /// reference without going through the Teeth property.
        /// </summary>
        public bool TeethExistUnsynchronizedCheck
        {
            get
            {
                var tmp = this.m_Teeth;
                if (tmp != null && tmp.Count > 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the jaw of the first owning tooth that has one, or null.
        /// </summary>
        public Jaw Jaw
        {
            get
            {
                foreach (Tooth tooth in Teeth)
                {
                    if (tooth.Jaw != null)
                    {
                        return tooth.Jaw;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Removes the dataObject from the Tooth it is used in!
        /// </summary>
        public void RemovePart()
        {
            // With no owning teeth, the part is only marked as not added to the viewer.
            if (Teeth == null || Teeth.Count == 0) { IsAddedToViewer = false; return; }
            foreach (Tooth tooth in Teeth)
            {
                tooth.RemovePart(this);
            }
        }

        /// <summary>
        /// The attribute applies to the event's backing field, so subscribers are not serialized
        /// along with the part.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<OnToothPartChangedEventArgs> OnToothPartMeshModified;

        /// <summary>
        /// Nothing happens without subscribers or after a hard shutdown has begun. On the scene's
        /// thread the event runs at once. From another thread, it is posted to a dispatcher at
        /// Loaded priority.
        /// </summary>
        public void RaiseOnToothPartMeshModified(OnToothPartChangedEventArgs args)
        {
            if (OnToothPartMeshModified != null)
            {
                if (ConfigBase.HasHardShutdownStarted)
                {
                    return;
                }
                if (Scene.InvokeRequired)
                {//InvokeRequired = We are in a different thread
                    Dispatcher dis;
                    // Without an owning tooth the application's dispatcher is used, else that of
                    // the current worker thread; Dispatcher.FromThread returns null when that
                    // thread has no dispatcher, in which case the event is raised directly on the
                    // current thread.
                    if (Tooth == null)
                    {
                        dis = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                    }
                    else
                    {
                        dis = this.Tooth.Dispatcher;
                    }
                    if (dis == null)
                    {
                        OnToothPartMeshModified?.Invoke(this, args);
                        return;
                    }
                    // The counter merges bursts. The first call queues one callback, and later
                    // calls are dropped until that callback resets the counter. For example, three
                    // calls from a worker before the dispatcher runs give one event carrying the
                    // first call's args.
                    if (m_OnToothPartMeshModifiedInvokedCounter == 0)
                    {
                        m_OnToothPartMeshModifiedInvokedCounter++;
                        dis.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.SendOrPostCallback
                        (delegate (object a)
                        {
                            // Checked again when the callback runs, because shutdown may begin
                            // after the callback was queued.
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
                        }), null
                        );
                    }
                }
                else
                {
                    OnToothPartMeshModified(this, args);
                }
            }
        }

        /// <summary>
        /// A shared part delegates to its reference object. Otherwise an unset axis (NaN, infinite
        /// or zero) on a segmented, ortho-segmented or ortho-planned tooth falls back to mesh data
        /// in this order: ortho axis (ortho types only), segmentation axis, then OcclusalDirection.
        /// </summary>
        public Vec3 AxisOcclusal
        {
            get
            {
                if (this.SharedPropertyReferenceObject != null)
                {
                    ToothPart shared = (ToothPart)this.SharedPropertyReferenceObject;
                    if (shared != null)
                        return shared.AxisOcclusal;
                }
                if (m_AxisOcclusal.isNaN_Or_Infinity || m_AxisOcclusal.isZeroVector)
                {
                    if (m_PartType == ToothPartType.OrthoSegmentedTooth || m_PartType == ToothPartType.SegmentedTooth || ToothPartType.OrthoPlannedTooth==m_PartType)
                    {
                        Vec3 axisOcclusal = Vec3.Zero;
                        if (m_PartType == ToothPartType.OrthoSegmentedTooth || ToothPartType.OrthoPlannedTooth==m_PartType)
                        {
                            axisOcclusal = this.GetMeshData_Direction("OrthoSegmentedToothOcclusalAxis", true).GetValueOrDefault(Vec3.Zero);
                            if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
                            {
                                return axisOcclusal;
                            }
                        }
                        axisOcclusal = this.GetMeshData_Direction("ToothSegmentationAxisOcclusal", true).GetValueOrDefault(Vec3.Zero);
                        if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
                        {
                            return axisOcclusal;
                        }
                        axisOcclusal = GetMeshData_Direction("OcclusalDirection", true).GetValueOrDefault(Vec3.Zero);
                        if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
                        {
                            return axisOcclusal;
                        }
                    }
                }
                // Returned when no fallback applies, so callers can still receive a zero or NaN
                // axis.
                return m_AxisOcclusal;
            }
            // Setting the axis is refused on shared parts with an exception. After storing the
            // value, the owning tooth, if any, is told its axes changed.
            set
            {
                m_AxisOcclusal.Equal_Or_Both_NaN_Or_Infinity(value);
                if (this.SharedPropertyReferenceObject != null)
                {
                    throw new Exception(ViewerObject.SharedObjectSetsPropertyOfReferenceObjectError);
                }
                m_AxisOcclusal = value;
                if (this.Tooth != null)
                {
                    this.Tooth.RaiseOnToothAxesChanged();
                }
            }
        }

        /// <summary>
        /// Stored in mesh data as 1 or 0; a missing entry reads as false.
        /// </summary>
        public bool AxisMesialIsEstimateFromScandata
        {
            get
            {
                return GetMeshData_Int("AxisMesialIsEstimateFromScandata").GetValueOrDefault(0) > 0;
            }
            set
            {
                SetMeshData_Int("AxisMesialIsEstimateFromScandata", value == true ? 1 : 0);
            }
        }

    }
}
