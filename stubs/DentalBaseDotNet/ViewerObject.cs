// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObject: a scene object holding a triangle mesh in local coordinates
// (vertices, triangles, normals, per-vertex labels/colours/surface types), its transformation, metadata, parent/child links and render state. Nothing is drawn.
using System.ComponentModel;
using System.Drawing;
using DentalConfig;

namespace DentalBaseDotNet;

[Serializable]
public partial class ViewerObject : IDisposable, INotifyPropertyChanged
{
    public enum IlluminationAcquirationType { Default, TransparantChrominance, TransparantChrominanceLabelBased }

    // ---- mesh (local coordinates) ----
    private readonly List<Vec3> _vertices = new();
    private readonly List<int> _triangles = new();
    private readonly List<FeatureLabel> _vertexLabels = new();
    private readonly List<SurfaceType> _vertexSurfaceTypes = new();
    private readonly List<int> _triangleFeatures = new();
    private List<Color> _vertexColors;
    private Vec3[] _normalsCache;

    private Matrix4 _matrixToWorld = Matrix4.Identity;
    private readonly Dictionary<string, object> _meshData = new();
    private readonly Dictionary<int, ITexture> _textures = new();
    private readonly HashSet<int> _texturesEnabled = new();
    private readonly Dictionary<string, object> _renderEffectParameters = new();
    private readonly List<ViewerObject> _childObjects = new();
    private bool _isAddedToViewer, _visible = true, _disposed, _disposing;
    private double _opacity = 1;
    private int _meshChangeId;
    private static int s_nextLocalId;

    public ViewerObject(Viewer viewer) { Viewer = viewer; ViewerObjectID = Interlocked.Increment(ref s_nextLocalId); }
    public ViewerObject(Viewer viewer, string fileName) : this(viewer, fileName, false, false, MeshFileFormat.Auto_Detect_By_Extension) { }
    public ViewerObject(Viewer viewer, string fileName, bool addToViewer, bool centralize) : this(viewer, fileName, addToViewer, centralize, MeshFileFormat.Auto_Detect_By_Extension) { }
    public ViewerObject(Viewer viewer, string fileName, bool addToViewer, bool centralize, MeshFileFormat fmt) : this(viewer)
    {
        var rv = LoadMeshFromFile(fileName, fmt == MeshFileFormat.Default || fmt == MeshFileFormat.Undefined ? MeshFileFormat.Auto_Detect_By_Extension : fmt);
        if (rv != RetVal.OK) throw new IOException("Could not load mesh file '" + fileName + "' (" + rv + ")");
        if (centralize) Centralize();
        IsAddedToViewer = addToViewer;
    }
    public ViewerObject(Viewer viewer, ITexture texture, string fileName, bool addToViewer = true) : this(viewer)
    {
        LoadFromTexture(texture, fileName, false);
        IsAddedToViewer = addToViewer;
    }
    // Native kernel objects cannot be read here: an empty object stands in for them.
    public unsafe ViewerObject(Viewer viewer, DentalBase.Object3D* pObject, bool addToViewer = true) : this(viewer) { IsAddedToViewer = addToViewer; }
    public unsafe ViewerObject(Viewer viewer, DentalBase.IMesh* pMesh, bool addToViewer = true) : this(viewer) { IsAddedToViewer = addToViewer; }
    public unsafe ViewerObject(Viewer viewer, DentalBase.MeshCurve* pMeshCurve, bool addToViewer = true) : this(viewer) { IsAddedToViewer = addToViewer; }
    public ViewerObject(Viewer viewer, DentalBase.IMeshReferenceDotNet meshRef, bool addToViewer = true, bool centralize = false) : this(viewer) { IsAddedToViewer = addToViewer; }

    // ---- identity / naming ----
    public Viewer Viewer { get; protected set; }
    public int ViewerObjectID { get; protected set; }
    public ViewerObjectType Type { get; set; } = ViewerObjectType.Mesh;
    private string _name, _nameShort;
    public string Name { get => _name ?? _nameShort ?? FileName ?? GetType().Name; set { _name = value; OnPropertyChanged(nameof(Name)); } }
    public string NameShort { get => _nameShort ?? (FileName != null ? Path.GetFileNameWithoutExtension(FileName) : _name); set { _nameShort = value; OnPropertyChanged(nameof(NameShort)); } }
    public string FileName { get; set; }
    private string HashFromFileOnLoad { get; set; }
    public virtual bool SerializationDisabled { get; set; }
    public bool DontCreateContextMenuEntry { get; set; }
    public string VisibilityGroupName { get; set; }
    public Color VisibilityGroupColor { get; set; }

    [field: NonSerialized] public virtual event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // ---- events ----
    [field: NonSerialized] public event OnMouseDownObjectEvent OnMouseDownObject;
    [field: NonSerialized] public event OnMouseUpObjectEvent OnMouseUpObject;
    [field: NonSerialized] public event OnMouseEnterObjectEvent OnMouseEnterObject;
    [field: NonSerialized] public event OnMouseLeaveObjectEvent OnMouseLeaveObject;
    [field: NonSerialized] public event OnMouseMoveOverObjectEvent OnMouseMoveOverObject;
    [field: NonSerialized] public event OnVisibilityChangedEvent OnVisibilityChanged;
    [field: NonSerialized] public event OnVisibilityChangedEvent OnOpacityChanged;
    [field: NonSerialized] public event OnVisibilityChangedEvent OnColorChanged;
    [field: NonSerialized] public event OnMeshChangedEvent OnMeshChanged;

    // Raised by the viewer for the object under the mouse.
    internal void InvokeOnMouseDownObject(ViewerMouseEventArgs args) => OnMouseDownObject?.Invoke(args);
    internal void InvokeOnMouseUpObject(ViewerMouseEventArgs args) => OnMouseUpObject?.Invoke(args);
    internal void InvokeOnMouseMoveOverObject(ViewerMouseEventArgs args) => OnMouseMoveOverObject?.Invoke(args);
    internal void InvokeOnMouseEnterObject(ViewerMouseEventArgs args) { MouseIsOnObject = true; OnMouseEnterObject?.Invoke(args); }
    internal void InvokeOnMouseLeaveObject(ViewerMouseEventArgs args) { MouseIsOnObject = false; OnMouseLeaveObject?.Invoke(args); }
    [field: NonSerialized] public event Viewer.OnViewerObjectLocationChangedEvent OnViewerObjectLocationChanged;

    public void InvokeOnVisibilityChangedEvent() { OnVisibilityChanged?.Invoke(this); OnPropertyChanged(nameof(Visible)); }
    public void InvokeOnColorChangedEvent() { OnColorChanged?.Invoke(this); OnPropertyChanged(nameof(ColorDiffuse)); }
    public virtual void InvokeOnRestartAfterDeserialization() { }
    public virtual void InvokeOnUseVertexColoringChanged() => OnPropertyChanged(nameof(UseVertexColoring));
    public virtual void InvokeOnTextureChannelConfigurationChanged(int textureChannelId, int textureDimensionIfKnown, bool validTextureAvailable, bool onOff) { }
    // Tells the object and its listeners that its mesh was replaced or edited from outside.
    public void MeshWasUpdated() => InvokeOnMeshChanged(false, true, true);
    private void InvokeOnMeshChanged(bool transformationChanged, bool positionsChanged, bool indicesChanged)
    {
        if (positionsChanged || indicesChanged) _normalsCache = null;
        int id = Interlocked.Increment(ref _meshChangeId);
        bool later = false;
        OnMeshChanged?.Invoke(this, transformationChanged, positionsChanged, indicesChanged, id, ref later);
    }

    // ---- viewer membership, visibility ----
    public bool IsAddedToViewer
    {
        get => _isAddedToViewer;
        set
        {
            if (_isAddedToViewer == value) return;
            _isAddedToViewer = value;
            if (Viewer != null) { if (value) ViewerAdd(); else ViewerRemove(); }
            OnIsAddedToViewerChanged(value);
        }
    }
    protected virtual void OnIsAddedToViewerChanged(bool added) { }
    public bool Visible
    {
        get => _visible;
        set { if (_visible == value) return; _visible = value; InvokeOnVisibilityChangedEvent(); }
    }
    public double Opacity
    {
        get => _opacity;
        set { value = Math.Max(0, Math.Min(1, value)); if (_opacity == value) return; _opacity = value; OnOpacityChanged?.Invoke(this); OnPropertyChanged(nameof(Opacity)); }
    }
    // Opacity (0..1), negative while hidden.
    public double OpacitySignedWithVisibility
    {
        get => Visible ? Opacity : -Opacity;
        set { Visible = value > 0; Opacity = Math.Abs(value); }
    }
    public bool OpacityIsFixedForUsers { get; set; }
    public virtual bool? InvisibleAutoHideObstructionStatus { get; set; }
    public bool IsSelected { get; set; }
    public bool MouseIsOnObject { get; set; }
    public MouseColliderState IsMouseCollider { get; set; } = MouseColliderState.EntireObject;
    public MouseColliderVisibilityHotkeyBehavior IsMouseColliderVisibilityHotkeyBehavior { get; set; }
    public virtual double MouseColliderDepthOffset { get; set; }
    public virtual bool FreeformingAllowed { get; set; }
    public bool IsDisposedViewerObject => _disposed;
    public bool IsDisposedViewerObjectIgnoreingViewerReference => _disposed;
    public bool IsDisposedViewerObjectOrIsDisposalInProgress => _disposed || _disposing;

    // ---- render state (kept, not drawn) ----
    public Color ColorDiffuse { get; set; } = Color.FromArgb(255, 200, 200, 200);
    public Color ColorAmbient { get; set; } = Color.FromArgb(255, 50, 50, 50);
    public Color ColorSpecular { get; set; } = Color.FromArgb(255, 128, 128, 128);
    public Color ColorEmissive { get; set; } = Color.Black;
    public void SetColorDiffuseAndSpecular(Color color) { ColorDiffuse = color; ColorSpecular = color; InvokeOnColorChangedEvent(); }
    public void RefreshColors() => InvokeOnColorChangedEvent();
    public RenderMaterial RenderMaterial { get; set; }
    public RenderMaterial? RenderMaterial_IsSelected { get; set; }
    public RenderMaterial? RenderMaterial_FreeformingAllowed { get; set; }
    public RenderMaterial LightingOverrideLightColorSettingsMaterial { get; set; }
    public bool LightingOverrideLightColorSettingsMaterialEnabled { get; set; }
    public uint OverrideLightColorSettingsAffectedLightsBitMask { get; set; } = uint.MaxValue;
    public DrawStyle3D DrawStyle3D { get; set; }
    public bool Lighting { get; set; } = true;
    public double LineThickness { get; set; } = 1;
    public bool FlatShadingOnly { get; set; }
    public bool FlatShadingOnlyAndNonSmooth { get; set; }
    public FlatShadingParameter FlatShadingOnlyParameter { get; set; }
    public bool StippleTransparency { get; set; }
    public bool TriangleBackfaceCulling { get; set; }
    public bool UseVertexColoring { get; set; }
    public bool UseVertexAlphaForRendering { get; set; }
    public bool CastShadow { get; set; }
    public bool DrawInOverlay { get; set; }
    public double AmbientOcclusionIntensity { get; set; }
    public Color IlluminationColorMouseOverAdd { get; set; }
    public Color IlluminationColorBusyAdd { get; set; }
    public int RenderDepthOffset { get; set; }
    public virtual double RenderDepthOffsetInWorldUnits { get; set; }
    public double RenderPriority { get; set; }
    public bool Outline { get => _outline; set { if (_outline == value) return; _outline = value; OnOutlineChanged(); } }
    private bool _outline;
    protected virtual void OnOutlineChanged() { }
    public bool? Show2DTexturing { get; set; }
    public bool HasVertexColoringLike2DTexture { get; set; }
    public virtual bool TextureLightInfluenceUserChangable { get; set; }
    public bool? TextureLightInfluenceUserChangableOverwrite { get; set; }
    public string RenderEffectName { get; private set; } = "Default";
    public virtual RetVal SetRenderEffect(string name) { RenderEffectName = string.IsNullOrEmpty(name) ? "Default" : name; return RetVal.OK; }
    public void SetRenderEffectParameter(string name, object value) => _renderEffectParameters[name] = value;
    public bool GetRenderEffectParameter<T>(string name, ref T value)
    {
        if (!_renderEffectParameters.TryGetValue(name, out var o)) return false;
        try { value = (T)Convert.ChangeType(o, typeof(T)); return true; } catch (InvalidCastException) { return false; }
    }
    public void SetRenderEffectAndRenderMaterialAndAllVisualPropertiesFrom(ViewerObject src)
    {
        if (src == null) return;
        RenderEffectName = src.RenderEffectName;
        foreach (var kv in src._renderEffectParameters) _renderEffectParameters[kv.Key] = kv.Value;
        RenderMaterial = src.RenderMaterial; RenderMaterial_IsSelected = src.RenderMaterial_IsSelected; RenderMaterial_FreeformingAllowed = src.RenderMaterial_FreeformingAllowed;
        ColorDiffuse = src.ColorDiffuse; ColorAmbient = src.ColorAmbient; ColorSpecular = src.ColorSpecular; ColorEmissive = src.ColorEmissive;
        Opacity = src.Opacity; Lighting = src.Lighting; DrawStyle3D = src.DrawStyle3D; LineThickness = src.LineThickness; FlatShadingOnly = src.FlatShadingOnly;
        UseVertexColoring = src.UseVertexColoring; UseVertexAlphaForRendering = src.UseVertexAlphaForRendering; RenderDepthOffset = src.RenderDepthOffset;
        RenderPriority = src.RenderPriority; TriangleBackfaceCulling = src.TriangleBackfaceCulling; StippleTransparency = src.StippleTransparency;
        foreach (var kv in src._textures) _textures[kv.Key] = kv.Value;
        _texturesEnabled.Clear(); _texturesEnabled.UnionWith(src._texturesEnabled);
    }

    // ---- textures ----
    public void SetTexture(int channel, bool enable, ITexture texture)
    {
        if (texture == null) _textures.Remove(channel); else _textures[channel] = texture;
        if (enable && texture != null) _texturesEnabled.Add(channel); else _texturesEnabled.Remove(channel);
        InvokeOnTextureChannelConfigurationChanged(channel, 0, texture != null, enable);
    }
    public ITexture GetTexture(int channel = 0) => _textures.TryGetValue(channel, out var t) ? t : null;
    public bool IsTextureEnabled(int channel) => _texturesEnabled.Contains(channel) && _textures.ContainsKey(channel);
    // Texture image named by the loaded mesh file (PLY "comment TextureFile <name>"), loaded on demand into channel 0.
    public string TextureFileNamePending { get; set; }
    public void TextureLoadPendingTextureFileNameNow()
    {
        var file = TextureFileNamePending;
        TextureFileNamePending = null;
        if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;
        try
        {
            using var bitmap = new Bitmap(file);
            var texture = ITexture.CreateFromBitmap(Viewer, bitmap, System.Drawing.Image.IsAlphaPixelFormat(bitmap.PixelFormat));
            if (texture == null) return;
            texture.Name = Path.GetFileName(file);
            SetTexture(0, true, texture);
        }
        catch (ArgumentException) { System.Diagnostics.Trace.WriteLine("Texture file is no image: " + file); }
    }
    public void UpdateTextureRendererAssociation() { }

    // ---- transformation ----
    public Matrix4 MatrixToWorld
    {
        get => _matrixToWorld;
        set
        {
            var old = _matrixToWorld.TranslationPart;
            _matrixToWorld = value;
            InvokeOnMeshChanged(true, false, false);
            if (!old.isEqual(value.TranslationPart)) OnViewerObjectLocationChanged?.Invoke(this, old);
        }
    }
    public Matrix4 MatrixFromWorld { get => _matrixToWorld.Inverse(); set => MatrixToWorld = value.Inverse(); }
    public Vec3 Location
    {
        get => _matrixToWorld.TranslationPart;
        set { var m = _matrixToWorld; m._30 = value.x; m._31 = value.y; m._32 = value.z; MatrixToWorld = m; OnPropertyChanged(nameof(Location)); }
    }
    // Moves the object in world coordinates by m (applied after the current transformation).
    public void Transform(Matrix4 m) => MatrixToWorld = _matrixToWorld * m;
    public virtual void TransformWithDataUpdate(Matrix4 transformationMatrix) => Transform(transformationMatrix);
    public Vec3 FromLocalCoordinateSystem(Vec3 local) => _matrixToWorld.Mult(local);

    // Bakes the transformation into the vertices; the object then has the identity matrix.
    public void ApplyTransformationToMesh() => ApplyTransformationToMeshRelative(Matrix4.Identity);
    // Bakes so that the object ends with MatrixToWorld == relative and unchanged world geometry. Metadata stored in local coordinates follow the mesh.
    public void ApplyTransformationToMeshRelative(Matrix4 relative)
    {
        var bake = _matrixToWorld * relative.Inverse();
        if (!bake.isIdentity) TransformMeshLocal(bake);
        _matrixToWorld = relative;
        InvokeOnMeshChanged(true, true, false);
    }
    private void TransformMeshLocal(Matrix4 bake)
    {
        for (int i = 0; i < _vertices.Count; i++) _vertices[i] = bake.Mult(_vertices[i]);
        if (bake.Det3 < 0) FlipTriangleWinding();
        foreach (var key in _meshData.Keys.ToList())
        {
            switch (_meshData[key])
            {
                case MeshDataPoint p: _meshData[key] = new MeshDataPoint(bake.Mult(p.Value)); break;
                case MeshDataDirection d: _meshData[key] = new MeshDataDirection(bake.MultDirMatrix(d.Value)); break;
                case Matrix4 m: _meshData[key] = m * bake; break;
                case OBox3 b: _meshData[key] = b.GetTransformed(bake); break;
                case List<Vec3> a: _meshData[key] = a.Select(bake.Mult).ToList(); break;
            }
        }
        _normalsCache = null;
    }
    private void FlipTriangleWinding()
    {
        for (int t = 0; t + 2 < _triangles.Count; t += 3) (_triangles[t + 1], _triangles[t + 2]) = (_triangles[t + 2], _triangles[t + 1]);
    }
    public void InvertMeshOrientation() { FlipTriangleWinding(); InvokeOnMeshChanged(false, false, true); }
    // Moves the mesh centre to the local origin and compensates in the matrix.
    private void Centralize()
    {
        var c = LocalBox().Center;
        if (c.isNaN_Or_Infinity || c.isZeroVector) return;
        TransformMeshLocal(Matrix4.Translation(-c));
        _matrixToWorld = Matrix4.Translation(c) * _matrixToWorld;
        InvokeOnMeshChanged(true, true, false);
    }

    // ---- mesh access ----
    public int VertexCount => _vertices.Count;
    public int TriangleCount => _triangles.Count / 3;
    public int PointCount => _vertices.Count;
    public Vec3[] GetVertexPositions() => _vertices.ToArray();
    public int[] GetTriangleIndices() => _triangles.ToArray();
    public Vec3 GetVertexPosition(int index, bool worldCoordinates = false) => worldCoordinates ? _matrixToWorld.Mult(_vertices[index]) : _vertices[index];
    public void SetVertexPosition(int index, Vec3 localPosition) { _vertices[index] = localPosition; InvokeOnMeshChanged(false, true, false); }
    public (int a, int b, int c) GetTriangleIndices(int triangle) => (_triangles[3 * triangle], _triangles[3 * triangle + 1], _triangles[3 * triangle + 2]);
    public FeatureLabel GetVertexFeatureLabel(int index) => _vertexLabels[index];
    public void SetVertexFeatureLabel(int index, FeatureLabel label) => _vertexLabels[index] = label;

    // Replaces the mesh with the given local vertices and triangle indices (3 per triangle). Optional per-vertex labels and colours.
    public void SetMesh(IList<Vec3> vertices, IList<int> triangleIndices, IList<FeatureLabel> labels = null, IList<Color> colors = null)
    {
        ClearMeshGeometry();
        AppendMesh(vertices, triangleIndices, labels, colors, null, null);
        InvokeOnMeshChanged(false, true, true);
    }
    // Adds a part to the mesh; returns the index of its first vertex.
    public int AppendMesh(IList<Vec3> vertices, IList<int> triangleIndices, IList<FeatureLabel> labels = null, IList<Color> colors = null, IList<SurfaceType> surfaceTypes = null, IList<int> triangleFeatures = null)
    {
        int offset = _vertices.Count;
        if ((triangleIndices?.Count ?? 0) % 3 != 0) throw new ArgumentException("Triangle index count must be a multiple of 3.");
        foreach (var i in triangleIndices ?? Array.Empty<int>())
            if (i < 0 || i >= vertices.Count) throw new ArgumentOutOfRangeException(nameof(triangleIndices));
        _vertices.AddRange(vertices);
        for (int i = 0; i < vertices.Count; i++)
        {
            _vertexLabels.Add(labels != null && i < labels.Count ? labels[i] : FeatureLabel.NONE);
            _vertexSurfaceTypes.Add(surfaceTypes != null && i < surfaceTypes.Count ? surfaceTypes[i] : SurfaceType.NONE);
        }
        if (colors != null || _vertexColors != null)
        {
            _vertexColors ??= Enumerable.Repeat(ColorDiffuse, offset).ToList();
            for (int i = 0; i < vertices.Count; i++) _vertexColors.Add(colors != null && i < colors.Count ? colors[i] : ColorDiffuse);
        }
        if (triangleIndices != null)
        {
            foreach (var i in triangleIndices) _triangles.Add(i + offset);
            for (int t = 0; t < triangleIndices.Count / 3; t++) _triangleFeatures.Add(triangleFeatures != null && t < triangleFeatures.Count ? triangleFeatures[t] : 0);
        }
        _normalsCache = null;
        return offset;
    }
    private void ClearMeshGeometry()
    {
        _vertices.Clear(); _triangles.Clear(); _vertexLabels.Clear(); _vertexSurfaceTypes.Clear(); _triangleFeatures.Clear();
        _vertexColors = null; _normalsCache = null;
    }
    public void ClearMesh() { ClearMeshGeometry(); InvokeOnMeshChanged(false, true, true); }

    // Area-weighted vertex normals (local).
    public Vec3 GetVertexNormal(int index) => Normals()[index];
    private Vec3 GetTriangleNormal(int t)
    {
        var (a, b, c) = GetTriangleIndices(t);
        return (_vertices[b] - _vertices[a]).Cross(_vertices[c] - _vertices[a]).GetNormalizedOrDefault(Vec3.Zero);
    }
    private Vec3[] Normals()
    {
        var cache = _normalsCache;
        if (cache != null && cache.Length == _vertices.Count) return cache;
        var n = new Vec3[_vertices.Count];
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
        {
            int a = _triangles[t], b = _triangles[t + 1], c = _triangles[t + 2];
            var fn = (_vertices[b] - _vertices[a]).Cross(_vertices[c] - _vertices[a]);
            n[a] += fn; n[b] += fn; n[c] += fn;
        }
        for (int i = 0; i < n.Length; i++) n[i] = n[i].GetNormalizedOrDefault(Vec3.Zero);
        return _normalsCache = n;
    }

    // ---- vertex colours ----
    public Color GetVertexColor(int index) => _vertexColors != null ? _vertexColors[index] : ColorDiffuse;
    public void SetVertexColor(int index, Color color, bool enableVertexColoring)
    {
        _vertexColors ??= Enumerable.Repeat(ColorDiffuse, _vertices.Count).ToList();
        _vertexColors[index] = color;
        if (enableVertexColoring && !UseVertexColoring) { UseVertexColoring = true; InvokeOnUseVertexColoringChanged(); }
    }
    public void SetVertexColors(Color color, bool enableVertexColoring)
    {
        _vertexColors = Enumerable.Repeat(color, _vertices.Count).ToList();
        if (enableVertexColoring && !UseVertexColoring) { UseVertexColoring = true; InvokeOnUseVertexColoringChanged(); }
    }

    // ---- bounding boxes ----
    private ABox3 LocalBox() => new ABox3(_vertices);
    public BoundingBox BoundingBox => _vertices.Count == 0 ? new BoundingBox() : new BoundingBox(_vertices.Select(_matrixToWorld.Mult));
    public OBox3 BoundingBoxO => _vertices.Count == 0 ? OBox3.EmptyBox : new OBox3(LocalBox()).GetTransformed(_matrixToWorld);
    public OBox3 GetBoundingBoxO_XY(Vec3 axisZ) => GetBoundingBoxO_XY(axisZ, PerpendicularTo(axisZ));
    // World box with its third axis along axisZ and its first axis along axisX made orthogonal to it.
    public OBox3 GetBoundingBoxO_XY(Vec3 axisZ, Vec3 axisX)
    {
        var z = axisZ.GetNormalized();
        var x = axisX.GetOrthogonalized(z).GetNormalizedOrDefault(PerpendicularTo(z));
        var y = z.Cross(x);
        return _vertices.Count == 0 ? OBox3.EmptyBox : new OBox3(_vertices.Select(_matrixToWorld.Mult), x, y, z);
    }
    // Same, over the vertices having none of 'mustNotHave' and (unless NONE) one of 'mustHaveAny'.
    public OBox3 GetBoundingBoxO_XY(Vec3 axisZ, Vec3 axisX, FeatureLabel mustNotHave, FeatureLabel mustHaveAny)
    {
        var z = axisZ.GetNormalized();
        var x = axisX.GetOrthogonalized(z).GetNormalizedOrDefault(PerpendicularTo(z));
        var pts = Enumerable.Range(0, _vertices.Count).Where(v => LabelFilter(v, mustHaveAny, mustNotHave)).Select(v => _matrixToWorld.Mult(_vertices[v])).ToList();
        return pts.Count == 0 ? OBox3.EmptyBox : new OBox3(pts, x, z.Cross(x), z);
    }
    private static Vec3 PerpendicularTo(Vec3 v)
    {
        var n = v.GetNormalized();
        var a = Math.Abs(n.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY;
        return a.GetOrthogonalized(n).GetNormalized();
    }
    public virtual Vec3 GetCenter() => _vertices.Count == 0 ? Location : BoundingBox.Center;
    public virtual Vec3[] GetZoomToObjectStandardDirections() => new[] { Vec3.AxisX, Vec3.AxisY, Vec3.AxisZ };
    public void ZoomToObject() => ViewerZoomTo();

    // ---- IDisposable ----
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;
        _disposing = true;
        try
        {
            if (disposing)
            {
                ChildObjectRemoveFromParent();
                foreach (var c in _childObjects.ToList()) c._parent = null;
                _childObjects.Clear();
                IsAddedToViewer = false;
            }
        }
        finally { _disposed = true; _disposing = false; }
    }
}

// ---- metadata ("mesh data"): values kept in local coordinates follow the mesh when a transformation is baked ----
public partial class ViewerObject
{
    [Serializable] private readonly record struct MeshDataPoint(Vec3 Value);
    [Serializable] private readonly record struct MeshDataDirection(Vec3 Value);

    public List<string> GetMeshDataKeys() { lock (_meshData) return _meshData.Keys.ToList(); }
    public void ClearMeshData() { lock (_meshData) _meshData.Clear(); }
    public void ClearMeshData(string key) { lock (_meshData) _meshData.Remove(key); }
    private T? GetData<T>(string key) where T : struct { lock (_meshData) return _meshData.TryGetValue(key, out var o) && o is T v ? v : null; }
    private void SetData(string key, object value) { lock (_meshData) { if (value == null) _meshData.Remove(key); else _meshData[key] = value; } }

    public void SetMeshData_Int(string key, int? value) => SetData(key, value);
    public int? GetMeshData_Int(string key) => GetData<int>(key);
    public void SetMeshData_Double(string key, double? value) => SetData(key, value);
    public double? GetMeshData_Double(string key) => GetData<double>(key);
    public void SetMeshData_String(string key, string value) => SetData(key, value);
    public string GetMeshData_String(string key) { lock (_meshData) return _meshData.TryGetValue(key, out var o) ? o as string : null; }
    public void SetMeshData_Matrix4(string key, Matrix4? value) => SetData(key, value);
    public Matrix4? GetMeshData_Matrix4(string key) => GetData<Matrix4>(key);
    public OBox3? GetMeshData_OBox3(string key) => GetData<OBox3>(key);
    // worldCoordinates: the value is given / wanted in world coordinates (otherwise local mesh coordinates).
    public void SetMeshData_Point(string key, Vec3? value, bool worldCoordinates = false) =>
        SetData(key, value.HasValue ? new MeshDataPoint(worldCoordinates ? MatrixFromWorld.Mult(value.Value) : value.Value) : null);
    public Vec3? GetMeshData_Point(string key, bool worldCoordinates = false)
    {
        var p = GetData<MeshDataPoint>(key);
        return p.HasValue ? (worldCoordinates ? _matrixToWorld.Mult(p.Value.Value) : p.Value.Value) : null;
    }
    public void SetMeshData_Direction(string key, Vec3? value) => SetMeshData_Direction(key, value, false, false);
    // chainMatrixCoordinateSystem: the direction is given in world coordinates and is stored through the object's matrix.
    // Every key is kept and follows the mesh when its transformation is applied, registered or not.
    public void SetMeshData_Direction(string key, Vec3? value, bool autoregister, bool chainMatrixCoordinateSystem)
    {
        if (!value.HasValue) { SetData(key, null); return; }
        var d = chainMatrixCoordinateSystem ? MatrixFromWorld.MultDirMatrix(value.Value) : value.Value;
        SetData(key, new MeshDataDirection(d.GetNormalizedOrDefault(d)));
    }
    public Vec3? GetMeshData_Direction(string key, bool worldCoordinates = false)
    {
        var d = GetData<MeshDataDirection>(key);
        return d.HasValue ? (worldCoordinates ? _matrixToWorld.MultDirMatrix(d.Value.Value) : d.Value.Value) : null;
    }
    // Point arrays are kept in local coordinates; saveToDisk marks them for the object's own file format (all keys are kept in memory either way).
    public void SetMeshData_PointArray(string key, List<Vec3> points, bool saveToDisk = true) => SetData(key, points?.ToList());
    public List<Vec3> GetMeshData_PointArray(string key, bool logError = true)
    {
        lock (_meshData)
        {
            if (_meshData.TryGetValue(key, out var o) && o is List<Vec3> l) return l.ToList();
            if (logError) System.Diagnostics.Trace.WriteLine("GetMeshData_PointArray: no data for key " + key);
            return null;
        }
    }
    public int? GetMeshData_PointArraySize(string key) { lock (_meshData) return _meshData.TryGetValue(key, out var o) && o is List<Vec3> l ? l.Count : null; }
    // Copies all metadata of another object (converted into this object's local coordinates).
    public void SetMeshData_FromMesh(ViewerObject source)
    {
        if (source == null || ReferenceEquals(source, this)) return;
        var conv = source._matrixToWorld * MatrixFromWorld;
        Dictionary<string, object> copy;
        lock (source._meshData) copy = new Dictionary<string, object>(source._meshData);
        lock (_meshData)
            foreach (var kv in copy)
                _meshData[kv.Key] = kv.Value switch
                {
                    MeshDataPoint p => new MeshDataPoint(conv.Mult(p.Value)),
                    MeshDataDirection d => new MeshDataDirection(conv.MultDirMatrix(d.Value)),
                    Matrix4 m => m * conv,
                    OBox3 b => b.GetTransformed(conv),
                    List<Vec3> a => a.Select(conv.Mult).ToList(),
                    _ => kv.Value,
                };
    }
}

// ---- parent / child links ----
public partial class ViewerObject
{
    private ViewerObject _parent;
    private readonly List<ViewerObject> _attachedObjects = new();

    public List<ViewerObject> ChildObjects => _childObjects.ToList();
    public ViewerObject ChildObjectParent => _parent != null && _parent.Viewer == Viewer ? _parent : null;
    public ViewerObject ChildObjectParentInAnyViewer => _parent;
    public List<ViewerObject> ChildObjectsRecursive
    {
        get
        {
            var res = new List<ViewerObject>();
            var stack = new Stack<ViewerObject>(_childObjects);
            while (stack.Count > 0) { var c = stack.Pop(); if (res.Contains(c)) continue; res.Add(c); foreach (var cc in c._childObjects) stack.Push(cc); }
            return res;
        }
    }
    public List<ViewerObject> ChildObjectsParentsRecursiveInAnyViewer
    {
        get { var res = new List<ViewerObject>(); for (var p = _parent; p != null && !res.Contains(p); p = p._parent) res.Add(p); return res; }
    }
    // Adds a child; keepWorldPosition re-expresses the child's matrix relative to this object so that it stays in place.
    public void ChildObjectAdd(ViewerObject child, bool keepWorldPosition)
    {
        if (child == null || ReferenceEquals(child, this) || _childObjects.Contains(child)) return;
        child.ChildObjectRemoveFromParent();
        if (keepWorldPosition) child.MatrixToWorld = child.MatrixToWorld * MatrixFromWorld;
        child._parent = this;
        _childObjects.Add(child);
        OnChildObjectAdded(child);
    }
    public void ChildObjectRemoveFromParent()
    {
        var p = _parent;
        if (p == null) return;
        p._childObjects.Remove(this);
        _parent = null;
        p.OnChildObjectRemoved(this);
    }
    public virtual void OnChildObjectAdded(ViewerObject obj) { }
    public virtual void OnChildObjectRemoved(ViewerObject obj) { }
    // Attached objects move together with this object (kept as a list; the caller moves them).
    public void AttachViewerObject(ViewerObject obj) { if (obj != null && !_attachedObjects.Contains(obj)) _attachedObjects.Add(obj); }
    public void DeattachViewerObject(ViewerObject obj) => _attachedObjects.Remove(obj);
    // Objects sharing their properties with a reference object (set by the owner).
    public ViewerObject SharedPropertyReferenceObject { get; set; }
    public static string SharedObjectSetsPropertyOfReferenceObjectError => "A shared object must not set a property of its reference object.";
}

// ---- viewer hooks, file IO ----
public partial class ViewerObject
{
    private void ViewerAdd() => Viewer.AddObject(this);
    private void ViewerRemove() => Viewer.RemoveObject(this);
    private void ViewerZoomTo() => Viewer?.ZoomToObjects(new[] { this });

    public RetVal LoadMeshFromFile(string fileName, MeshFileFormat fmt = MeshFileFormat.Auto_Detect_By_Extension)
    {
        if (string.IsNullOrEmpty(fileName)) return RetVal.INVALID_PARAMS;
        if (!File.Exists(fileName)) return RetVal.COULDNT_LOAD_FILE;
        var rv = MeshFactoryDotNet.MeshFiles.IsImage(fileName) ? MeshFactoryDotNet.MeshFiles.LoadImage(this, fileName) : MeshFactoryDotNet.LoadMeshFromFile(this, fileName, fmt);
        if (rv != RetVal.OK) return rv;
        FileName = fileName;
        using (var sha = System.Security.Cryptography.SHA256.Create())
        using (var fs = File.OpenRead(fileName))
            HashFromFileOnLoad = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
        InvokeOnMeshChanged(false, true, true);
        return RetVal.OK;
    }

    // Builds a textured rectangle (4 vertices, 2 triangles) in the XY plane: vertices top left, lower left, top right, lower right, the image's
    // x along +X, its y (downwards) along +Y, seen along +Z.
    public void LoadFromTexture(ITexture texture, string fileName, bool centralize)
    {
        double w = texture != null && texture.Width > 0 ? texture.Width : 1, h = texture != null && texture.Height > 0 ? texture.Height : 1;
        var verts = new[] { new Vec3(0, 0, 0), new Vec3(0, h, 0), new Vec3(w, 0, 0), new Vec3(w, h, 0) };
        SetMesh(verts, new[] { 0, 1, 2, 2, 1, 3 });
        MeshFactoryDotNet.SetTextureCoordinates(this, new[] { new Vec3(0, 0, 0), new Vec3(0, 1, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0) });
        if (texture != null) SetTexture(0, true, texture);
        FileName = fileName;
        SetMeshData_Matrix4("IsTextureMeshInitialMatrix", Matrix4.Identity);
        SetMeshData_Direction("IsTextureMeshViewAxisX", Vec3.AxisX);
        SetMeshData_Direction("IsTextureMeshViewAxisY", Vec3.AxisY);
        SetMeshData_Direction("IsTextureMeshViewDirection", Vec3.AxisZ);
        if (centralize) Centralize();
    }
}

// ---- queries: nearest point, ray hits, element handles ----
public partial class ViewerObject
{
    public Vertex GetVertexAt(int index) => new Vertex(this, index);
    public Triangle GetTriangleAt(int index) => new Triangle(this, index);

    private bool LabelFilter(int v, FeatureLabel mustHaveAny, FeatureLabel mustNotHave) =>
        (mustHaveAny == FeatureLabel.NONE || (_vertexLabels[v] & mustHaveAny) != 0) && (_vertexLabels[v] & mustNotHave) == 0;

    // Nearest point of the surface (or of the points when there are no triangles) to a world location.
    // Only triangles whose vertices all pass the label filter are considered.
    public ObjectPartInfo findNearestPoint(Vec3 locationGlobal) => findNearestPoint(locationGlobal, double.MaxValue, FeatureLabel.NONE, FeatureLabel.NONE);
    public ObjectPartInfo findNearestPoint(Vec3 locationGlobal, double maxDistance) => findNearestPoint(locationGlobal, maxDistance, FeatureLabel.NONE, FeatureLabel.NONE);
    public ObjectPartInfo findNearestPoint(Vec3 locationGlobal, double maxDistance, FeatureLabel mustHaveAny, FeatureLabel mustNotHave)
    {
        if (_vertices.Count == 0 || locationGlobal.isNaN_Or_Infinity) return null;
        var toWorld = _matrixToWorld;
        var q = toWorld.Inverse().Mult(locationGlobal);
        double best = double.MaxValue; Vec3 bestP = Vec3.NaN; int bestT = -1, bestV = -1;
        if (_triangles.Count == 0)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                if (!LabelFilter(i, mustHaveAny, mustNotHave)) continue;
                double d = toWorld.Mult(_vertices[i]).distanceTo(locationGlobal);
                if (d < best) { best = d; bestP = _vertices[i]; bestV = i; }
            }
        }
        else
        {
            for (int t = 0; t + 2 < _triangles.Count; t += 3)
            {
                int a = _triangles[t], b = _triangles[t + 1], c = _triangles[t + 2];
                if (!LabelFilter(a, mustHaveAny, mustNotHave) || !LabelFilter(b, mustHaveAny, mustNotHave) || !LabelFilter(c, mustHaveAny, mustNotHave)) continue;
                var p = ClosestPointOnTriangle(q, _vertices[a], _vertices[b], _vertices[c]);
                double d = toWorld.Mult(p).distanceTo(locationGlobal);
                if (d < best)
                {
                    best = d; bestP = p; bestT = t / 3;
                    bestV = new[] { a, b, c }.OrderBy(i => _vertices[i].distanceTo(p)).First();
                }
            }
        }
        if (bestV < 0 || best > maxDistance) return null;
        var n = bestT >= 0 ? GetTriangleNormal(bestT) : Normals()[bestV];
        return new ObjectPartInfo(this, toWorld.Mult(bestP), toWorld.MultDirMatrix(n).GetNormalizedOrDefault(Vec3.Zero), bestV, bestT);
    }

    private static Vec3 ClosestPointOnTriangle(Vec3 p, Vec3 a, Vec3 b, Vec3 c)
    {
        var ab = b - a; var ac = c - a; var ap = p - a;
        double d1 = ab.Dot(ap), d2 = ac.Dot(ap);
        if (d1 <= 0 && d2 <= 0) return a;
        var bp = p - b; double d3 = ab.Dot(bp), d4 = ac.Dot(bp);
        if (d3 >= 0 && d4 <= d3) return b;
        double vc = d1 * d4 - d3 * d2;
        if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
        var cp = p - c; double d5 = ab.Dot(cp), d6 = ac.Dot(cp);
        if (d6 >= 0 && d5 <= d6) return c;
        double vb = d5 * d2 - d1 * d6;
        if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
        double va = d3 * d6 - d5 * d4;
        if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
        double den = 1.0 / (va + vb + vc);
        return a + ab * (vb * den) + ac * (vc * den);
    }

    // First hit of a world ray with the mesh (both triangle sides).
    public ObjectPartInfo findRayIntersection(Ray ray)
    {
        if (ray == null || !ray.isValid || _triangles.Count == 0) return null;
        var toWorld = _matrixToWorld;
        var local = ray.GetTransformed(toWorld.Inverse());
        double bestT = double.MaxValue; int bestTri = -1;
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
        {
            double h = local.IntersectTriangle(_vertices[_triangles[t]], _vertices[_triangles[t + 1]], _vertices[_triangles[t + 2]]);
            if (!double.IsNaN(h) && h < bestT) { bestT = h; bestTri = t / 3; }
        }
        if (bestTri < 0) return null;
        var pl = local.PointAt(bestT);
        var pw = toWorld.Mult(pl);
        var (a, b, c) = GetTriangleIndices(bestTri);
        int v = new[] { a, b, c }.OrderBy(i => _vertices[i].distanceTo(pl)).First();
        return new ObjectPartInfo(this, pw, toWorld.MultDirMatrix(GetTriangleNormal(bestTri)).GetNormalizedOrDefault(Vec3.Zero), v, bestTri, pw.distanceTo(ray.Origin));
    }
}

// ---- copying and merging meshes ----
public partial class ViewerObject
{
    private void CopyGeometryFrom(ViewerObject src, Matrix4 srcToThisLocal, bool withVertexData)
    {
        var verts = src._vertices.Select(srcToThisLocal.Mult).ToList();
        var tris = src._triangles.ToList();
        if (srcToThisLocal.Det3 < 0) for (int t = 0; t + 2 < tris.Count; t += 3) (tris[t + 1], tris[t + 2]) = (tris[t + 2], tris[t + 1]);
        AppendMesh(verts, tris, withVertexData ? src._vertexLabels : null, withVertexData && src._vertexColors != null ? src._vertexColors : null,
            withVertexData ? src._vertexSurfaceTypes : null, withVertexData ? src._triangleFeatures : null);
    }
    // Replaces this mesh by a copy of the source mesh and takes over its transformation.
    public void CopyMeshFrom(ViewerObject source)
    {
        if (source == null || ReferenceEquals(source, this)) return;
        ClearMeshGeometry();
        CopyGeometryFrom(source, Matrix4.Identity, true);
        UseVertexColoring = source.UseVertexColoring;
        var tc = MeshFactoryDotNet.GetTextureCoordinates(source);
        MeshFactoryDotNet.SetTextureCoordinates(this, tc);
        MatrixToWorld = source.MatrixToWorld;
        InvokeOnMeshChanged(true, true, true);
    }
    // Replaces this mesh by the source mesh. takeTransformation: also take the source matrix; otherwise the geometry keeps its world position under this matrix.
    public void SetMeshFrom(ViewerObject source) => SetMeshFrom(source, true, true);
    public void SetMeshFrom(ViewerObject source, bool takeTransformation, bool withVertexData)
    {
        if (source == null || ReferenceEquals(source, this)) return;
        ClearMeshGeometry();
        if (takeTransformation) { CopyGeometryFrom(source, Matrix4.Identity, withVertexData); _matrixToWorld = source._matrixToWorld; }
        else CopyGeometryFrom(source, source._matrixToWorld * MatrixFromWorld, withVertexData);
        if (withVertexData) UseVertexColoring = source.UseVertexColoring;
        InvokeOnMeshChanged(takeTransformation, true, true);
    }
    // Appends the source mesh (kept at its world position) to this mesh.
    public void CopyIntoMesh(ViewerObject source) => CopyIntoMesh(source, true);
    public void CopyIntoMesh(ViewerObject source, bool withVertexData)
    {
        if (source == null || ReferenceEquals(source, this)) return;
        CopyGeometryFrom(source, source._matrixToWorld * MatrixFromWorld, withVertexData);
        InvokeOnMeshChanged(false, true, true);
    }
    // Replaces this mesh by all given parts merged at their world positions; this object gets the identity matrix.
    public void SetMeshByMerging<T>(IEnumerable<T> parts, bool withVertexData) where T : ViewerObject
    {
        ClearMeshGeometry();
        _matrixToWorld = Matrix4.Identity;
        foreach (var p in parts ?? Enumerable.Empty<T>())
            if (p != null && !ReferenceEquals(p, this)) CopyGeometryFrom(p, p._matrixToWorld, withVertexData);
        InvokeOnMeshChanged(true, true, true);
    }
    // Takes over geometry, transformation and visual properties of another (generated) object, e.g. a box or sphere.
    public void SetObject3D(ViewerObject source)
    {
        if (source == null) return;
        CopyMeshFrom(source);
        SetRenderEffectAndRenderMaterialAndAllVisualPropertiesFrom(source);
    }
    public virtual void CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(ViewerObject source)
    {
        if (source == null || ReferenceEquals(source, this)) return;
        CopyMeshFrom(source);
        ClearMeshData();
        SetMeshData_FromMesh(source);
        SetRenderEffectAndRenderMaterialAndAllVisualPropertiesFrom(source);
        FileName = source.FileName; IsConfidentialFlag = source.IsConfidentialFlag;
    }
    public virtual ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
    {
        var clone = new ViewerObject(control?.GetViewer() ?? Viewer);
        clone.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(this);
        clone.Name = _name; clone.NameShort = _nameShort; clone.Visible = Visible;
        return clone;
    }
}

// ---- confidentiality (meshes from protected library files) ----
public partial class ViewerObject
{
    private bool IsConfidentialFlag { get; set; }
    public bool IsConfidential => IsConfidentialFlag;
    // Marks the mesh as confidential; it cannot be unmarked.
    public void IsConfidentialActivateNow() => IsConfidentialFlag = true;
    public bool IsConfidential_IgnoreForMergingDueToOpenCryptoFileFormat { get; set; }
    public virtual bool SaveMeshToFileAllowCryptoOnly { get; set; }
    public void SaveMeshToFileAllowCryptoOnlyEnforceNow() => SaveMeshToFileAllowCryptoOnly = true;
    // Licence checks cannot pass in this stand-in: a mesh carrying licence restrictions (a confidential one) is always refused.
    public bool IsMeshForbiddenToBeUsedForLibraryPurposesBecauseOfLicenseIssues => IsConfidentialFlag;
}

// ---- feature labels and label based mesh edits ----
public partial class ViewerObject
{
    private bool Passes(int v, FeatureLabel mustNotHave, FeatureLabel mustHaveAny, SurfaceType surfaceMustNotBe, SurfaceType surfaceMustBe) =>
        (_vertexLabels[v] & mustNotHave) == 0 && (mustHaveAny == FeatureLabel.NONE || (_vertexLabels[v] & mustHaveAny) != 0)
        && (surfaceMustNotBe == SurfaceType.NONE || _vertexSurfaceTypes[v] != surfaceMustNotBe)
        && (surfaceMustBe == SurfaceType.NONE || _vertexSurfaceTypes[v] == surfaceMustBe);

    // Sets and clears label bits on all vertices passing the filters; returns the number of vertices changed.
    public int SetFeatureLabels(FeatureLabel set, FeatureLabel clear) => SetFeatureLabels(set, clear, FeatureLabel.NONE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.NONE);
    public int SetFeatureLabels(FeatureLabel set, FeatureLabel clear, SurfaceType surfaceMustNotBe, SurfaceType surfaceMustBe) => SetFeatureLabels(set, clear, FeatureLabel.NONE, FeatureLabel.NONE, surfaceMustNotBe, surfaceMustBe);
    public int SetFeatureLabels(FeatureLabel set, FeatureLabel clear, FeatureLabel mustNotHave, FeatureLabel mustHaveAny) => SetFeatureLabels(set, clear, mustNotHave, mustHaveAny, SurfaceType.NONE, SurfaceType.NONE);
    public int SetFeatureLabels(FeatureLabel set, FeatureLabel clear, FeatureLabel mustNotHave, FeatureLabel mustHaveAny, SurfaceType surfaceMustNotBe, SurfaceType surfaceMustBe)
    {
        int changed = 0;
        for (int v = 0; v < _vertices.Count; v++)
        {
            if (!Passes(v, mustNotHave, mustHaveAny, surfaceMustNotBe, surfaceMustBe)) continue;
            var n = (_vertexLabels[v] & ~clear) | set;
            if (n != _vertexLabels[v]) { _vertexLabels[v] = n; changed++; }
        }
        return changed;
    }
    // Vertices having any of 'from' get 'to'; returns the number changed.
    public int CopyFeatureLabels(FeatureLabel from, FeatureLabel to) => SetFeatureLabels(to, FeatureLabel.NONE, FeatureLabel.NONE, from == FeatureLabel.NONE ? ~FeatureLabel.NONE : from);

    private List<int>[] VertexNeighbours()
    {
        var nb = new List<int>[_vertices.Count];
        for (int i = 0; i < nb.Length; i++) nb[i] = new List<int>(6);
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
            for (int k = 0; k < 3; k++)
            {
                int a = _triangles[t + k], b = _triangles[t + (k + 1) % 3];
                if (!nb[a].Contains(b)) nb[a].Add(b);
                if (!nb[b].Contains(a)) nb[b].Add(a);
            }
        return nb;
    }
    // Grows 'label' ring by ring (at most 'iterations' rings) over edges not longer than maxEdgeLength, never into vertices having 'stopAt'
    // and, when 'onlyInto' is set, only into vertices having one of those labels. Returns the number of vertices newly labelled.
    public int RegionGrowingOfFeatureLabels(FeatureLabel label, int iterations, FeatureLabel stopAt, FeatureLabel onlyInto, double maxEdgeLength)
    {
        var nb = VertexNeighbours();
        var front = Enumerable.Range(0, _vertices.Count).Where(v => (_vertexLabels[v] & label) == label && label != FeatureLabel.NONE).ToList();
        int added = 0;
        for (int it = 0; it < iterations && front.Count > 0; it++)
        {
            var next = new List<int>();
            foreach (var v in front)
                foreach (var w in nb[v])
                {
                    if ((_vertexLabels[w] & label) == label || (_vertexLabels[w] & stopAt) != 0) continue;
                    if (onlyInto != FeatureLabel.NONE && (_vertexLabels[w] & onlyInto) == 0) continue;
                    if (_vertices[v].distanceTo(_vertices[w]) > maxEdgeLength) continue;
                    _vertexLabels[w] |= label; next.Add(w); added++;
                }
            front = next;
        }
        return added;
    }
    // Removes triangles with at least minVerticesWithLabel corners having 'label' (none having 'keepIfAny'; corners having 'protect' do not count).
    // removeUnusedVertices drops vertices no triangle uses any more. Returns the number of triangles removed.
    public int RemoveTriangles(FeatureLabel label, FeatureLabel keepIfAny, bool removeUnusedVertices, int minVerticesWithLabel, FeatureLabel protect)
    {
        var keep = new List<int>(); var keepFeat = new List<int>(); int removed = 0;
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
        {
            int cnt = 0; bool keepIt = false;
            for (int k = 0; k < 3; k++)
            {
                var l = _vertexLabels[_triangles[t + k]];
                if ((l & keepIfAny) != 0) keepIt = true;
                if ((l & label) != 0 && (l & protect) == 0) cnt++;
            }
            if (!keepIt && cnt >= Math.Max(1, minVerticesWithLabel)) { removed++; continue; }
            keep.Add(_triangles[t]); keep.Add(_triangles[t + 1]); keep.Add(_triangles[t + 2]); keepFeat.Add(_triangleFeatures[t / 3]);
        }
        if (removed == 0) return 0;
        _triangles.Clear(); _triangles.AddRange(keep); _triangleFeatures.Clear(); _triangleFeatures.AddRange(keepFeat);
        if (removeUnusedVertices) RemoveUnusedVertices();
        InvokeOnMeshChanged(false, true, true);
        return removed;
    }
    private void RemoveUnusedVertices()
    {
        var used = new bool[_vertices.Count];
        foreach (var i in _triangles) used[i] = true;
        var map = new int[_vertices.Count]; int n = 0;
        for (int i = 0; i < used.Length; i++)
        {
            map[i] = used[i] ? n : -1;
            if (!used[i]) continue;
            _vertices[n] = _vertices[i]; _vertexLabels[n] = _vertexLabels[i]; _vertexSurfaceTypes[n] = _vertexSurfaceTypes[i];
            if (_vertexColors != null) _vertexColors[n] = _vertexColors[i];
            n++;
        }
        int cut = _vertices.Count - n;
        _vertices.RemoveRange(n, cut); _vertexLabels.RemoveRange(n, cut); _vertexSurfaceTypes.RemoveRange(n, cut); _vertexColors?.RemoveRange(n, cut);
        for (int i = 0; i < _triangles.Count; i++) _triangles[i] = map[_triangles[i]];
        _normalsCache = null;
    }
    internal IReadOnlyList<int> TriangleFeatures => _triangleFeatures;
    // Per-triangle output flags (written to the STL attribute word): triangles with at least minA corners having labelA and at least minB corners
    // having one of labelsB (any triangle when labelsB is NONE) get (flags & ~mask) | (value & mask). Returns the number of triangles set.
    public int SetTriangleFeaturesByVertexFeatureLabels(int value, int mask, FeatureLabel labelA, int minA, FeatureLabel labelsB, int minB)
    {
        int n = 0;
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
        {
            int ca = 0, cb = 0;
            for (int k = 0; k < 3; k++) { var l = _vertexLabels[_triangles[t + k]]; if ((l & labelA) == labelA && labelA != FeatureLabel.NONE) ca++; if (labelsB == FeatureLabel.NONE || (l & labelsB) != 0) cb++; }
            if (ca < minA || cb < minB) continue;
            _triangleFeatures[t / 3] = (_triangleFeatures[t / 3] & ~mask) | (value & mask);
            n++;
        }
        return n;
    }

    // Closes open boundaries by triangle fans around a new centre vertex (none with DO_NOT_CLOSE_OPEN_HOLES). Only boundaries whose vertices all have 'boundaryMustHave' are closed
    // (all when NONE). New vertices get 'labelForFill'; 'clearOnBoundary' is cleared on the closed boundaries' vertices. Returns the number closed.
    public int CloseHoles(FeatureLabel labelForFill, FeatureLabel clearOnBoundary, DentalConfig.Utils.CloseHoleType type, FeatureLabel boundaryMustHave)
    {
        if (type == DentalConfig.Utils.CloseHoleType.DO_NOT_CLOSE_OPEN_HOLES) return 0;
        var m = MeshFactoryDotNet.GetMesh(this);
        int closed = 0;
        foreach (var loop in m.BoundaryLoops())
        {
            if (loop.Count < 3) continue;
            if (boundaryMustHave != FeatureLabel.NONE && loop.Any(v => (_vertexLabels[v] & boundaryMustHave) == 0)) continue;
            var c = loop.Aggregate(Vec3.Zero, (s, v) => s + _vertices[v]) / loop.Count;
            int ci = AppendMesh(new[] { c }, null, new[] { labelForFill }, _vertexColors != null ? new[] { _vertexColors[loop[0]] } : null);
            var tris = new List<int>();
            for (int i = 0; i < loop.Count; i++) { tris.Add(loop[(i + 1) % loop.Count]); tris.Add(loop[i]); tris.Add(ci); }
            foreach (var i in tris) _triangles.Add(i);
            for (int i = 0; i < loop.Count; i++) _triangleFeatures.Add(0);
            foreach (var v in loop) _vertexLabels[v] &= ~clearOnBoundary;
            closed++;
        }
        if (closed > 0) InvokeOnMeshChanged(false, true, true);
        return closed;
    }

    // Returns a new object (same viewer and matrix, not added) holding the part of this mesh on the side opposite to the plane normal
    // (signed distance <= offset); the plane is given in world coordinates. Cut vertices get 'labelForCut'.
    public ViewerObject CutMeshByPlane(CPlane plane, double offset, FeatureLabel labelForCut)
    {
        if (!plane.IsValid) return null;
        var result = new ViewerObject(Viewer);
        result.CopyMeshFrom(this);
        result.SetMeshData_FromMesh(this);
        var local = plane.GetTranslated(plane.Normal.GetNormalized() * offset).GetTransformed(MatrixFromWorld);
        var m = MeshFactoryDotNet.GetMesh(result);
        MeshFactoryDotNet.CutMesh(m, local, true, labelForCut);
        MeshFactoryDotNet.SetMesh(result, m);
        return result;
    }

    // Drops triangles with invalid indices or non-finite corners and vertices with non-finite positions.
    public virtual RetVal DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog(out int out_invalidVertices, out int out_invalidTriangles)
    {
        out_invalidVertices = 0; out_invalidTriangles = 0;
        if (_triangles.Count % 3 != 0 || _vertexLabels.Count != _vertices.Count) return RetVal.InvalidTrianglesAndVerticesFromMeshStructure_InputArrayInvalidLengths;
        var bad = new bool[_vertices.Count];
        for (int i = 0; i < _vertices.Count; i++) if (_vertices[i].isNaN_Or_Infinity) { bad[i] = true; out_invalidVertices++; }
        var keep = new List<int>(); var keepFeat = new List<int>();
        for (int t = 0; t + 2 < _triangles.Count; t += 3)
        {
            int a = _triangles[t], b = _triangles[t + 1], c = _triangles[t + 2];
            bool ok = a >= 0 && b >= 0 && c >= 0 && a < bad.Length && b < bad.Length && c < bad.Length && !bad[a] && !bad[b] && !bad[c] && a != b && b != c && a != c;
            if (!ok) { out_invalidTriangles++; continue; }
            keep.Add(a); keep.Add(b); keep.Add(c); keepFeat.Add(_triangleFeatures[t / 3]);
        }
        if (out_invalidTriangles == 0 && out_invalidVertices == 0) return RetVal.OK;
        _triangles.Clear(); _triangles.AddRange(keep); _triangleFeatures.Clear(); _triangleFeatures.AddRange(keepFeat);
        if (_triangles.Count > 0) RemoveUnusedVertices();
        else if (out_invalidVertices > 0) ClearMeshGeometry();
        InvokeOnMeshChanged(false, true, true);
        return RetVal.OK;
    }

    public void InitMeshAcceleratorsIfNotPerformanceCritical(bool normals, bool unused) { if (normals) Normals(); }
    public MeshGeometryHashWithMatrix GetMeshGeometryHashWithMatrix() => MeshGeometryHashWithMatrix.FromMesh(MeshFactoryDotNet.GetMesh(this), _matrixToWorld);
}

// ---- mesh reduction ----
public partial class ViewerObject
{
    // Quadric error edge collapse: collapses edges not longer than maxEdgeLength whose quadric error at the midpoint stays within tolerance
    // (distance), until at most maxTriangles remain. Vertices having 'fixedLabels' or 'fixedLabels2' stay; with 'onlyInLabels' only edges between
    // vertices having one of them collapse; keepBoundary keeps open borders. Collapses that flip a triangle or break manifoldness are skipped.
    // Returns the number of triangles removed.
    public int MeshSimplificationQuadricEdgeCollapse(double tolerance, double maxEdgeLength, int maxTriangles, bool keepBoundary,
        FeatureLabel fixedLabels, FeatureLabel onlyInLabels, FeatureLabel fixedLabels2, int maxIterations, AsyncOperationWatchDog cancelationToken = null)
    {
        int before = TriangleCount;
        if (before <= Math.Max(0, maxTriangles)) return 0;
        int nv = _vertices.Count;
        var tris = _triangles.ToArray(); var alive = Enumerable.Repeat(true, tris.Length / 3).ToArray();
        var q = new double[nv, 10];
        void AddQuadric(int v, double a, double b, double c, double d)
        {
            q[v, 0] += a * a; q[v, 1] += a * b; q[v, 2] += a * c; q[v, 3] += a * d; q[v, 4] += b * b;
            q[v, 5] += b * c; q[v, 6] += b * d; q[v, 7] += c * c; q[v, 8] += c * d; q[v, 9] += d * d;
        }
        for (int t = 0; t < alive.Length; t++)
        {
            var n = GetTriangleNormal(t); double d = -n.Dot(_vertices[tris[3 * t]]);
            for (int k = 0; k < 3; k++) AddQuadric(tris[3 * t + k], n.x, n.y, n.z, d);
        }
        double Error(int a, int b, Vec3 p)
        {
            double e = 0;
            foreach (var v in new[] { a, b })
                e += q[v, 0] * p.x * p.x + 2 * q[v, 1] * p.x * p.y + 2 * q[v, 2] * p.x * p.z + 2 * q[v, 3] * p.x + q[v, 4] * p.y * p.y
                   + 2 * q[v, 5] * p.y * p.z + 2 * q[v, 6] * p.y + q[v, 7] * p.z * p.z + 2 * q[v, 8] * p.z + q[v, 9];
            return Math.Max(0, e);
        }
        var vtris = new List<int>[nv];
        for (int i = 0; i < nv; i++) vtris[i] = new List<int>();
        for (int t = 0; t < alive.Length; t++) for (int k = 0; k < 3; k++) vtris[tris[3 * t + k]].Add(t);
        bool Fixed(int v) => (_vertexLabels[v] & (fixedLabels | fixedLabels2)) != 0 || (onlyInLabels != FeatureLabel.NONE && (_vertexLabels[v] & onlyInLabels) == 0);
        int current = before;
        double tol2 = tolerance * tolerance;
        for (int pass = 0; pass < Math.Max(1, maxIterations) && current > maxTriangles; pass++)
        {
            if (cancelationToken != null && cancelationToken.CancellationPending) break;
            var edgeCount = new Dictionary<long, int>();
            for (int t = 0; t < alive.Length; t++)
                if (alive[t]) for (int k = 0; k < 3; k++) { long key = MeshFactoryDotNet.Mesh.EdgeKey(tris[3 * t + k], tris[3 * t + (k + 1) % 3]); edgeCount[key] = edgeCount.TryGetValue(key, out var c) ? c + 1 : 1; }
            var boundaryV = new HashSet<int>();
            foreach (var kv in edgeCount) if (kv.Value == 1) { boundaryV.Add((int)(kv.Key >> 32)); boundaryV.Add((int)(kv.Key & 0xffffffff)); }
            var cands = new List<(double cost, int a, int b)>();
            foreach (var kv in edgeCount)
            {
                int a = (int)(kv.Key >> 32), b = (int)(kv.Key & 0xffffffff);
                if (kv.Value != 2 || Fixed(a) || Fixed(b)) continue;
                if (keepBoundary && (boundaryV.Contains(a) || boundaryV.Contains(b))) continue;
                if (_vertices[a].distanceTo(_vertices[b]) > maxEdgeLength) continue;
                double cost = Error(a, b, (_vertices[a] + _vertices[b]) * 0.5);
                if (cost <= tol2) cands.Add((cost, a, b));
            }
            if (cands.Count == 0) break;
            cands.Sort((x, y) => x.cost.CompareTo(y.cost));
            var touched = new HashSet<int>(); int collapsed = 0;
            foreach (var (_, a, b) in cands)
            {
                if (current <= maxTriangles) break;
                if (touched.Contains(a) || touched.Contains(b)) continue;
                var na = new HashSet<int>(vtris[a].Where(t => alive[t]).SelectMany(t => new[] { tris[3 * t], tris[3 * t + 1], tris[3 * t + 2] }));
                var nb = new HashSet<int>(vtris[b].Where(t => alive[t]).SelectMany(t => new[] { tris[3 * t], tris[3 * t + 1], tris[3 * t + 2] }));
                na.IntersectWith(nb); na.Remove(a); na.Remove(b);
                if (na.Count != 2) continue;
                var p = (_vertices[a] + _vertices[b]) * 0.5;
                bool flips = false;
                foreach (var t in vtris[a].Concat(vtris[b]).Where(t => alive[t]).Distinct())
                {
                    int i0 = tris[3 * t], i1 = tris[3 * t + 1], i2 = tris[3 * t + 2];
                    bool hasA = i0 == a || i1 == a || i2 == a, hasB = i0 == b || i1 == b || i2 == b;
                    if (hasA && hasB) continue;
                    Vec3 P(int i) => i == a || i == b ? p : _vertices[i];
                    var n0 = (_vertices[i1] - _vertices[i0]).Cross(_vertices[i2] - _vertices[i0]);
                    var n1 = (P(i1) - P(i0)).Cross(P(i2) - P(i0));
                    if (n0.Dot(n1) <= 0) { flips = true; break; }
                }
                if (flips) continue;
                _vertices[a] = p; _vertexLabels[a] |= _vertexLabels[b];
                for (int k = 0; k < 10; k++) q[a, k] += q[b, k];
                foreach (var t in vtris[b].ToList())
                {
                    if (!alive[t]) continue;
                    bool hasA = tris[3 * t] == a || tris[3 * t + 1] == a || tris[3 * t + 2] == a;
                    if (hasA) { alive[t] = false; current--; continue; }
                    for (int k = 0; k < 3; k++) if (tris[3 * t + k] == b) tris[3 * t + k] = a;
                    vtris[a].Add(t);
                }
                vtris[b].Clear();
                touched.Add(a); touched.Add(b); foreach (var v in nb) touched.Add(v);
                collapsed++;
            }
            if (collapsed == 0) break;
        }
        var keepT = new List<int>(); var keepF = new List<int>();
        for (int t = 0; t < alive.Length; t++) if (alive[t]) { keepT.Add(tris[3 * t]); keepT.Add(tris[3 * t + 1]); keepT.Add(tris[3 * t + 2]); keepF.Add(_triangleFeatures[t]); }
        _triangles.Clear(); _triangles.AddRange(keepT); _triangleFeatures.Clear(); _triangleFeatures.AddRange(keepF);
        RemoveUnusedVertices();
        InvokeOnMeshChanged(false, true, true);
        return before - TriangleCount;
    }
}

// ---- saving ----
public partial class ViewerObject
{
    // Directory for __SaveToDebugFile dumps; null (default) disables them.
    private static string DebugFileDirectory { get; set; }

    // Writes the mesh in world coordinates.
    public RetVal SaveToFile(MeshFileFormat fmt, string fileName) => SaveToFile(fmt, fileName, Matrix4.Identity);
    // Writes the mesh in world coordinates multiplied by transformationMatrix (a matrix acting on scene coordinates). A demo build
    // (Viewer.CustomerDisableOutputWriting) writes nothing. Confidential meshes need an encrypted format, which this stand-in cannot write.
    public virtual RetVal SaveToFile(MeshFileFormat fmt, string fileName, Matrix4 transformationMatrix)
    {
        if (Viewer.CustomerDisableOutputWriting) return RetVal.CUSTOMER_DISABLES_SAVING;
        if (string.IsNullOrEmpty(fileName)) return RetVal.INVALID_PARAMS;
        if (IsConfidential || SaveMeshToFileAllowCryptoOnly) return RetVal.LicenseError;
        if (fmt == MeshFileFormat.Default || fmt == MeshFileFormat.Undefined) fmt = MeshFileFormat.Auto_Detect_By_Extension;
        return MeshFactoryDotNet.SaveMeshToFile(this, fileName, fmt, _matrixToWorld * transformationMatrix);
    }
    public virtual RetVal SaveToFileByUser(MeshFileFormat fmt, string fileName) => SaveToFile(fmt, fileName);
    public void __SaveToDebugFile(string fileName)
    {
        var dir = DebugFileDirectory;
        if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(fileName)) return;
        Directory.CreateDirectory(dir);
        MeshFactoryDotNet.SaveMeshToFile(this, Path.Combine(dir, Path.GetFileName(fileName)), MeshFileFormat.Auto_Detect_By_Extension, _matrixToWorld);
    }
}

// ---- undo backups, deformable mode, illumination tokens ----
public partial class ViewerObject
{
    [Serializable]
    private sealed class BackupEntry
    {
        public ulong Time; public Matrix4 Matrix; public Vec3[] Vertices; public int[] Triangles; public FeatureLabel[] Labels;
    }
    private readonly List<BackupEntry> _backups = new();
    private static ulong s_lastBackupTime;
    private const int MaxBackupsPerObject = 32;
    public AdditionalVertexDataFlags Backup_AdditionalVertexDataFlagsToStore { get; set; }
    private Matrix4 Backup_RelativeMatrix { get; set; } = Matrix4.Identity;

    private static ulong NextBackupTime(ulong atLeast)
    {
        lock (typeof(ViewerObject))
        {
            ulong now = (ulong)DateTime.UtcNow.Ticks;
            s_lastBackupTime = Math.Max(Math.Max(now, atLeast), s_lastBackupTime + 1);
            return s_lastBackupTime;
        }
    }
    private void StoreBackup(ulong time)
    {
        _backups.Add(new BackupEntry { Time = time, Matrix = _matrixToWorld, Vertices = _vertices.ToArray(), Triangles = _triangles.ToArray(), Labels = _vertexLabels.ToArray() });
        if (_backups.Count > MaxBackupsPerObject) _backups.RemoveAt(0);
    }
    // Stores a backup of every object with one common time value (at least the given one) and returns it.
    public static ulong Backup_StoreData_And_Synchronize(List<ViewerObject> objects, ulong forceToUseThisOrLargerTimeValue)
    {
        if (objects == null || objects.Count == 0) return 0;
        ulong time = NextBackupTime(forceToUseThisOrLargerTimeValue);
        foreach (var o in objects.Where(o => o != null && !o.IsDisposedViewerObject).Distinct()) o.StoreBackup(time);
        return time;
    }
    // Stores a new common backup only when some object changed since its last backup; returns the newest common time.
    public static ulong Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(List<ViewerObject> objects)
    {
        if (objects == null || objects.Count == 0) return 0;
        var live = objects.Where(o => o != null && !o.IsDisposedViewerObject).Distinct().ToList();
        bool required = live.Any(o => o._backups.Count == 0 || !o.SameAsBackup(o._backups[o._backups.Count - 1]))
                        || live.Select(o => o._backups.Count == 0 ? 0 : o._backups[o._backups.Count - 1].Time).Distinct().Count() > 1;
        return required ? Backup_StoreData_And_Synchronize(live, 0) : live[0]._backups[live[0]._backups.Count - 1].Time;
    }
    private bool SameAsBackup(BackupEntry b) =>
        b.Matrix.isEqual(_matrixToWorld) && b.Vertices.Length == _vertices.Count && b.Triangles.Length == _triangles.Count
        && b.Vertices.SequenceEqual(_vertices) && b.Triangles.SequenceEqual(_triangles) && b.Labels.SequenceEqual(_vertexLabels);
    // Records the matrix the backups of this object and its children are relative to.
    public void Backup_RelativeMatrixSetForThisAndItsChildObjects(Matrix4 relativeMatrix)
    {
        Backup_RelativeMatrix = relativeMatrix;
        foreach (var c in ChildObjectsRecursive) c.Backup_RelativeMatrix = relativeMatrix;
    }

    public bool DeformableModeActive { get; set; }
    public void DisableDeformableModeNow() => DeformableModeActive = false;

    private IlluminationAcquirationType? ActiveIllumination { get; set; }
    // Switches the object into a special illumination mode until the returned token is disposed.
    public IlluminationAcquiration AcquireIllumination(IlluminationAcquirationType type)
    {
        var token = new IlluminationAcquiration(this, ActiveIllumination);
        ActiveIllumination = type;
        return token;
    }
    internal void ReleaseIllumination(IlluminationAcquirationType? previous) => ActiveIllumination = previous;
}

// ---- misc ----
public partial class ViewerObject
{
    // Metadata keys of the line around a tooth (labial / lingual control points).
    public const string Alf_LineAroundToothLabial = "Alf_LineAroundToothLabial";
    public const string Alf_LineAroundToothLingual = "Alf_LineAroundToothLingual";
    // Hole closing modes as seen from derived classes (same values as DentalConfig.Utils.CloseHoleType).
    [Flags]
    public enum CloseHoleType
    {
        DO_NOT_CLOSE_OPEN_HOLES = DentalConfig.Utils.CloseHoleType.DO_NOT_CLOSE_OPEN_HOLES,
        FillAndColor_Big = DentalConfig.Utils.CloseHoleType.FillAndColor_Big,
        FillAndColor_ExtraHuge = DentalConfig.Utils.CloseHoleType.FillAndColor_ExtraHuge,
        UseAreaOfTriangleAsMinCircleArea_FixTrisItersectingWithBogdingBoxSidePlane = DentalConfig.Utils.CloseHoleType.UseAreaOfTriangleAsMinCircleArea_FixTrisItersectingWithBogdingBoxSidePlane,
        MaxHoleSize = DentalConfig.Utils.CloseHoleType.MaxHoleSize,
        ALL = DentalConfig.Utils.CloseHoleType.ALL,
    }
    public int CloseHoles(FeatureLabel labelForFill, FeatureLabel clearOnBoundary, CloseHoleType type, FeatureLabel boundaryMustHave) =>
        CloseHoles(labelForFill, clearOnBoundary, (DentalConfig.Utils.CloseHoleType)(int)type, boundaryMustHave);
    public double Transparency { get => 1 - Opacity; set => Opacity = 1 - value; }

    // Loads a DRM protected library mesh with its certificate. Certificates cannot be verified by this stand-in, so it always refuses.
    public RetVal LoadMeshFromFileWithCert(string fileName, bool addToViewerOnSuccess, bool centralize, int keyIndex, string certificate)
    {
        if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(certificate)) return RetVal.INVALID_PARAMS;
        if (!File.Exists(fileName)) return RetVal.COULDNT_LOAD_FILE;
        return RetVal.LicenseError;
    }
}
