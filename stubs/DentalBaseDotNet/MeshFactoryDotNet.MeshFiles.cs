// Mesh file reading and writing for MeshFactoryDotNet (stand-in for the native importers/exporters):
// STL binary and ASCII, OFF (also for EOFF, with vertex colours, except for .stl names: binary STL), PLY ASCII and binary little endian, OBJ; photos as textured quads.
// The encrypted formats (PROTECTED_GEOM3, Iligquarry) are not available: reading/writing them is refused.
using System.Globalization;
using System.Text;

namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public static class MeshFiles
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static MeshFileFormat FormatFromExtension(string fileName, out bool isKnownExtension)
        {
            isKnownExtension = true;
            switch ((Path.GetExtension(fileName ?? "") ?? "").ToLowerInvariant())
            {
                case ".stl": return MeshFileFormat.Stl;
                case ".ply": return MeshFileFormat.PLY;
                case ".off": return MeshFileFormat.OFF;
                case ".eoff": return MeshFileFormat.EOFF;
                case ".obj": return MeshFileFormat.OBJ;
                default: isKnownExtension = false; return MeshFileFormat.Undefined;
            }
        }

        // Photos (.jpg, .jpeg, .png, .bmp) load as a textured quad (ViewerObject.LoadFromTexture) of the image's size in pixels.
        public static bool IsImage(string fileName) => new[] { ".jpg", ".jpeg", ".png", ".bmp" }.Contains((Path.GetExtension(fileName ?? "") ?? "").ToLowerInvariant());
        public static RetVal LoadImage(ViewerObject vo, string fileName)
        {
            try
            {
                using var bitmap = new System.Drawing.Bitmap(fileName);
                var texture = ITexture.CreateFromBitmap(vo.Viewer, bitmap, System.Drawing.Image.IsAlphaPixelFormat(bitmap.PixelFormat));
                if (texture == null) return RetVal.COULDNT_LOAD_FILE;
                texture.Name = Path.GetFileName(fileName);
                vo.LoadFromTexture(texture, fileName, false);
                return RetVal.OK;
            }
            catch (ArgumentException) { return RetVal.COULDNT_LOAD_FILE; }
        }

        public static RetVal Load(string fileName, out Mesh mesh, MeshFileFormat format = MeshFileFormat.Auto_Detect_By_Extension)
        {
            mesh = null;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return RetVal.COULDNT_LOAD_FILE;
            if (format == MeshFileFormat.Auto_Detect_By_Extension || format == MeshFileFormat.Undefined || format == MeshFileFormat.Default)
                format = FormatFromExtension(fileName, out _);
            try
            {
                var bytes = File.ReadAllBytes(fileName);
                switch (format)
                {
                    case MeshFileFormat.Stl: case MeshFileFormat.StlAscii: mesh = ReadStl(bytes); break;
                    case MeshFileFormat.PLY: case MeshFileFormat.POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII: mesh = ReadPly(bytes); break;
                    case MeshFileFormat.OFF: case MeshFileFormat.EOFF: mesh = ReadOff(Encoding.ASCII.GetString(bytes)); break;
                    case MeshFileFormat.OBJ: mesh = ReadObj(Encoding.ASCII.GetString(bytes)); break;
                    default: return RetVal.UNKNOWN_FEATURE;
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is EndOfStreamException)
            {
                mesh = null;
                return RetVal.COULDNT_LOAD_FILE;
            }
            return mesh == null ? RetVal.COULDNT_LOAD_FILE : RetVal.OK;
        }

        public static RetVal Save(Mesh mesh, string fileName, MeshFileFormat format, Matrix4? transform = null)
        {
            if (mesh == null || string.IsNullOrEmpty(fileName)) return RetVal.INVALID_PARAMS;
            if (format == MeshFileFormat.Auto_Detect_By_Extension || format == MeshFileFormat.Undefined)
                format = FormatFromExtension(fileName, out _);
            if (format == MeshFileFormat.Default) format = MeshFileFormat.Stl;
            // The production exports ask for EOFF with .stl names: those are written as binary STL.
            if (format == MeshFileFormat.EOFF && FormatFromExtension(fileName, out _) == MeshFileFormat.Stl) format = MeshFileFormat.Stl;
            var m = mesh;
            if (transform.HasValue && !transform.Value.isIdentity) { m = mesh.Clone(); m.Transform(transform.Value); }
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                switch (format)
                {
                    case MeshFileFormat.Stl: File.WriteAllBytes(fileName, WriteStlBinary(m)); break;
                    case MeshFileFormat.StlAscii: File.WriteAllText(fileName, WriteStlAscii(m, Path.GetFileNameWithoutExtension(fileName))); break;
                    case MeshFileFormat.PLY: File.WriteAllBytes(fileName, WritePly(m, binary: true)); break;
                    case MeshFileFormat.POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII: File.WriteAllBytes(fileName, WritePly(m, binary: false)); break;
                    case MeshFileFormat.OFF: case MeshFileFormat.EOFF: File.WriteAllText(fileName, WriteOff(m, withColors: format == MeshFileFormat.EOFF)); break;
                    case MeshFileFormat.OBJ: File.WriteAllText(fileName, WriteObj(m)); break;
                    default: return RetVal.UNKNOWN_FEATURE;
                }
            }
            catch (UnauthorizedAccessException) { return RetVal.PermissionDenied; }
            catch (IOException) { return RetVal.COULD_NOT_WRITE_TO_THAT_PATH; }
            return RetVal.OK;
        }

        // Like the native importers, keeps a file's header text as mesh data: an STL header (a binary file's 80 bytes up to
        // the first NUL, an ASCII file's first line) as "STLLoadedHeader"; the header comment lines of PLY ("comment",
        // "obj_info") and OBJ/OFF ("#") files as FILE_COMMENT_LINES (count) and FILE_COMMENT_LINE_0..count-1.
        public static void StoreHeaderText(ViewerObject vo, string fileName, MeshFileFormat format = MeshFileFormat.Auto_Detect_By_Extension)
        {
            if (format == MeshFileFormat.Auto_Detect_By_Extension || format == MeshFileFormat.Undefined || format == MeshFileFormat.Default)
                format = FormatFromExtension(fileName, out _);
            var data = File.ReadAllBytes(fileName);
            if (format == MeshFileFormat.Stl || format == MeshFileFormat.StlAscii)
            {
                bool binary = data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length;
                var head = binary ? Encoding.ASCII.GetString(data, 0, 80).Split('\0')[0] : Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 1024)).Split('\n')[0];
                vo.SetMeshData_String("STLLoadedHeader", head.Trim());
                return;
            }
            var comments = new List<string>();
            foreach (var raw in Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 65536)).Split('\n').Skip(format == MeshFileFormat.OBJ ? 0 : 1))
            {
                var l = raw.Trim();
                if (format == MeshFileFormat.OBJ || format == MeshFileFormat.OFF || format == MeshFileFormat.EOFF)
                {
                    if (l.Length == 0) continue;
                    if (!l.StartsWith("#")) break;
                    comments.Add(l.Substring(1).Trim());
                }
                else if (format == MeshFileFormat.PLY || format == MeshFileFormat.POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII)
                {
                    if (l == "end_header") break;
                    if (l.StartsWith("comment ") || l.StartsWith("obj_info ")) comments.Add(l.Substring(l.IndexOf(' ') + 1).Trim());
                    if (l.StartsWith("comment TextureFile ")) vo.TextureFileNamePending = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), l.Substring(20).Trim());
                }
            }
            if (comments.Count == 0) return;
            vo.SetMeshData_Int("FILE_COMMENT_LINES", comments.Count);
            for (int i = 0; i < comments.Count; i++) vo.SetMeshData_String("FILE_COMMENT_LINE_" + i, comments[i]);
        }

        // ---- STL ----
        private static Mesh ReadStl(byte[] data)
        {
            bool binary = data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length;
            if (!binary && !(data.Length >= 5 && Encoding.ASCII.GetString(data, 0, 5).Equals("solid", StringComparison.OrdinalIgnoreCase)))
                binary = data.Length >= 84;
            var mesh = new Mesh();
            if (binary)
            {
                uint n = BitConverter.ToUInt32(data, 80);
                if (84 + 50L * n > data.Length) throw new InvalidDataException("truncated binary STL");
                for (int t = 0; t < n; t++)
                {
                    int o = 84 + 50 * t + 12;
                    for (int k = 0; k < 3; k++, o += 12)
                        mesh.Vertices.Add(new Vec3(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8)));
                    mesh.AddTriangle(3 * t, 3 * t + 1, 3 * t + 2);
                }
            }
            else
            {
                var text = Encoding.ASCII.GetString(data);
                var tok = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int corner = 0;
                for (int i = 0; i < tok.Length; i++)
                {
                    if (!tok[i].Equals("vertex", StringComparison.OrdinalIgnoreCase)) continue;
                    mesh.Vertices.Add(new Vec3(double.Parse(tok[i + 1], Inv), double.Parse(tok[i + 2], Inv), double.Parse(tok[i + 3], Inv)));
                    i += 3;
                    if (++corner == 3) { int c = mesh.Vertices.Count; mesh.AddTriangle(c - 3, c - 2, c - 1); corner = 0; }
                }
            }
            mesh.MergeIdenticalVertices();
            return mesh;
        }

        private static byte[] WriteStlBinary(Mesh m)
        {
            using var ms = new MemoryStream(84 + 50 * m.TriangleCount);
            using var w = new BinaryWriter(ms);
            var header = new byte[80];
            Encoding.ASCII.GetBytes("binary STL").CopyTo(header, 0);
            w.Write(header);
            w.Write((uint)m.TriangleCount);
            for (int t = 0; t < m.TriangleCount; t++)
            {
                var n = m.TriangleNormal(t);
                if (n.isNaN_Or_Infinity) n = Vec3.Zero;
                w.Write((float)n.x); w.Write((float)n.y); w.Write((float)n.z);
                for (int k = 0; k < 3; k++) { var v = m.TriangleVertex(t, k); w.Write((float)v.x); w.Write((float)v.y); w.Write((float)v.z); }
                w.Write((ushort)(m.TriangleFlags?[t] ?? 0));
            }
            w.Flush();
            return ms.ToArray();
        }

        private static string WriteStlAscii(Mesh m, string name)
        {
            var sb = new StringBuilder();
            sb.Append("solid ").Append(name).Append('\n');
            for (int t = 0; t < m.TriangleCount; t++)
            {
                var n = m.TriangleNormal(t);
                if (n.isNaN_Or_Infinity) n = Vec3.Zero;
                sb.Append(string.Format(Inv, "  facet normal {0:E6} {1:E6} {2:E6}\n    outer loop\n", n.x, n.y, n.z));
                for (int k = 0; k < 3; k++) { var v = m.TriangleVertex(t, k); sb.Append(string.Format(Inv, "      vertex {0:E6} {1:E6} {2:E6}\n", v.x, v.y, v.z)); }
                sb.Append("    endloop\n  endfacet\n");
            }
            sb.Append("endsolid ").Append(name).Append('\n');
            return sb.ToString();
        }

        // ---- OFF ----
        private static Mesh ReadOff(string text)
        {
            var lines = text.Split('\n').Select(l => { int h = l.IndexOf('#'); return (h >= 0 ? l.Substring(0, h) : l).Trim(); }).Where(l => l.Length > 0).ToList();
            int li = 0;
            string head = lines[li];
            bool color = head.StartsWith("C", StringComparison.Ordinal) || head.StartsWith("EOFF", StringComparison.OrdinalIgnoreCase);
            var firstTokens = head.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] counts;
            if (firstTokens[0].EndsWith("OFF", StringComparison.OrdinalIgnoreCase)) { counts = firstTokens.Length > 1 ? firstTokens.Skip(1).ToArray() : lines[++li].Split((char[])null, StringSplitOptions.RemoveEmptyEntries); }
            else counts = firstTokens;
            li++;
            int nv = int.Parse(counts[0], Inv), nf = int.Parse(counts[1], Inv);
            var mesh = new Mesh();
            for (int i = 0; i < nv; i++)
            {
                var t = lines[li++].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                mesh.Vertices.Add(new Vec3(double.Parse(t[0], Inv), double.Parse(t[1], Inv), double.Parse(t[2], Inv)));
                if (color && t.Length >= 6)
                {
                    mesh.VertexColors ??= new List<System.Drawing.Color>();
                    mesh.VertexColors.Add(ParseColor(t, 3));
                }
            }
            if (mesh.VertexColors != null && mesh.VertexColors.Count != nv) mesh.VertexColors = null;
            for (int i = 0; i < nf; i++)
            {
                var t = lines[li++].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int k = int.Parse(t[0], Inv);
                for (int j = 2; j < k; j++) mesh.AddTriangle(int.Parse(t[1], Inv), int.Parse(t[j], Inv), int.Parse(t[j + 1], Inv));
            }
            return mesh;
        }
        private static System.Drawing.Color ParseColor(string[] t, int at)
        {
            double r = double.Parse(t[at], Inv), g = double.Parse(t[at + 1], Inv), b = double.Parse(t[at + 2], Inv);
            double a = t.Length > at + 3 ? double.Parse(t[at + 3], Inv) : (r <= 1 && g <= 1 && b <= 1 ? 1 : 255);
            bool unit = r <= 1 && g <= 1 && b <= 1 && a <= 1;
            int C(double v) => Math.Max(0, Math.Min(255, (int)Math.Round(unit ? v * 255 : v)));
            return System.Drawing.Color.FromArgb(C(a), C(r), C(g), C(b));
        }
        private static string WriteOff(Mesh m, bool withColors)
        {
            bool c = withColors && m.VertexColors != null;
            var sb = new StringBuilder();
            sb.Append(c ? "COFF\n" : "OFF\n").Append(m.VertexCount).Append(' ').Append(m.TriangleCount).Append(" 0\n");
            for (int i = 0; i < m.VertexCount; i++)
            {
                var v = m.Vertices[i];
                sb.Append(v.x.ToString("R", Inv)).Append(' ').Append(v.y.ToString("R", Inv)).Append(' ').Append(v.z.ToString("R", Inv));
                if (c) { var col = m.VertexColors[i]; sb.Append(' ').Append(col.R).Append(' ').Append(col.G).Append(' ').Append(col.B).Append(' ').Append(col.A); }
                sb.Append('\n');
            }
            for (int t = 0; t < m.TriangleCount; t++) sb.Append("3 ").Append(m.Triangles[t * 3]).Append(' ').Append(m.Triangles[t * 3 + 1]).Append(' ').Append(m.Triangles[t * 3 + 2]).Append('\n');
            return sb.ToString();
        }

        // ---- OBJ ----
        private static Mesh ReadObj(string text)
        {
            var mesh = new Mesh();
            foreach (var raw in text.Split('\n'))
            {
                var t = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "v" && t.Length >= 4) mesh.Vertices.Add(new Vec3(double.Parse(t[1], Inv), double.Parse(t[2], Inv), double.Parse(t[3], Inv)));
                else if (t[0] == "f" && t.Length >= 4)
                {
                    int Idx(string s) { int i = int.Parse(s.Split('/')[0], Inv); return i < 0 ? mesh.VertexCount + i : i - 1; }
                    for (int j = 2; j + 1 < t.Length; j++) mesh.AddTriangle(Idx(t[1]), Idx(t[j]), Idx(t[j + 1]));
                }
            }
            return mesh;
        }
        private static string WriteObj(Mesh m)
        {
            var sb = new StringBuilder();
            foreach (var v in m.Vertices) sb.Append("v ").Append(v.x.ToString("R", Inv)).Append(' ').Append(v.y.ToString("R", Inv)).Append(' ').Append(v.z.ToString("R", Inv)).Append('\n');
            for (int t = 0; t < m.TriangleCount; t++) sb.Append("f ").Append(m.Triangles[t * 3] + 1).Append(' ').Append(m.Triangles[t * 3 + 1] + 1).Append(' ').Append(m.Triangles[t * 3 + 2] + 1).Append('\n');
            return sb.ToString();
        }

        // ---- PLY ----
        private static Mesh ReadPly(byte[] data)
        {
            int pos = 0;
            string ReadLine() { int s = pos; while (pos < data.Length && data[pos] != '\n') pos++; var l = Encoding.ASCII.GetString(data, s, pos - s).TrimEnd('\r'); pos++; return l; }
            if (ReadLine().Trim() != "ply") throw new InvalidDataException("not a PLY file");
            string format = "ascii";
            var elements = new List<(string name, int count, List<(string type, string countType, string name)> props)>();
            while (true)
            {
                var l = ReadLine().Trim();
                if (pos >= data.Length && l != "end_header") throw new InvalidDataException("PLY header not terminated");
                var t = l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "end_header") break;
                if (t[0] == "format") format = t[1];
                else if (t[0] == "element") elements.Add((t[1], int.Parse(t[2], Inv), new List<(string, string, string)>()));
                else if (t[0] == "property" && elements.Count > 0)
                {
                    if (t[1] == "list") elements[elements.Count - 1].props.Add((t[3], t[2], t[4]));
                    else elements[elements.Count - 1].props.Add((t[1], null, t[2]));
                }
            }
            if (format != "ascii" && format != "binary_little_endian") throw new InvalidDataException("unsupported PLY format " + format);
            bool bin = format != "ascii";
            string[] tokens = null; int ti = 0;
            if (!bin) tokens = Encoding.ASCII.GetString(data, pos, data.Length - pos).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double Read(string type)
            {
                if (!bin) return double.Parse(tokens[ti++], Inv);
                double v;
                switch (type)
                {
                    case "char": case "int8": v = (sbyte)data[pos]; pos += 1; break;
                    case "uchar": case "uint8": v = data[pos]; pos += 1; break;
                    case "short": case "int16": v = BitConverter.ToInt16(data, pos); pos += 2; break;
                    case "ushort": case "uint16": v = BitConverter.ToUInt16(data, pos); pos += 2; break;
                    case "int": case "int32": v = BitConverter.ToInt32(data, pos); pos += 4; break;
                    case "uint": case "uint32": v = BitConverter.ToUInt32(data, pos); pos += 4; break;
                    case "float": case "float32": v = BitConverter.ToSingle(data, pos); pos += 4; break;
                    case "double": case "float64": v = BitConverter.ToDouble(data, pos); pos += 8; break;
                    default: throw new InvalidDataException("PLY type " + type);
                }
                return v;
            }
            var mesh = new Mesh();
            foreach (var el in elements)
            {
                for (int i = 0; i < el.count; i++)
                {
                    double x = 0, y = 0, z = 0, r = -1, g = -1, b = -1, a = 255, u = double.NaN, vv = double.NaN;
                    foreach (var p in el.props)
                    {
                        if (p.countType != null)
                        {
                            int n = (int)Read(p.countType);
                            var idx = new int[n];
                            for (int k = 0; k < n; k++) idx[k] = (int)Read(p.type);
                            if (el.name == "face" && (p.name == "vertex_indices" || p.name == "vertex_index"))
                                for (int k = 2; k < n; k++) mesh.AddTriangle(idx[0], idx[k - 1], idx[k]);
                            continue;
                        }
                        double val = Read(p.type);
                        if (el.name != "vertex") continue;
                        switch (p.name)
                        {
                            case "x": x = val; break; case "y": y = val; break; case "z": z = val; break;
                            case "red": r = val; break; case "green": g = val; break; case "blue": b = val; break; case "alpha": a = val; break;
                            case "u": case "s": case "texture_u": u = val; break;
                            case "v": case "t": case "texture_v": vv = val; break;
                        }
                    }
                    if (el.name != "vertex") continue;
                    mesh.Vertices.Add(new Vec3(x, y, z));
                    if (r >= 0) { mesh.VertexColors ??= new List<System.Drawing.Color>(); mesh.VertexColors.Add(System.Drawing.Color.FromArgb((int)a, (int)r, (int)g, (int)b)); }
                    if (!double.IsNaN(u)) { mesh.TextureCoordinates ??= new List<Vec3>(); mesh.TextureCoordinates.Add(new Vec3(u, vv, 0)); }
                }
            }
            if (mesh.VertexColors != null && mesh.VertexColors.Count != mesh.VertexCount) mesh.VertexColors = null;
            if (mesh.TextureCoordinates != null && mesh.TextureCoordinates.Count != mesh.VertexCount) mesh.TextureCoordinates = null;
            return mesh;
        }

        private static byte[] WritePly(Mesh m, bool binary)
        {
            bool c = m.VertexColors != null;
            var head = new StringBuilder();
            head.Append("ply\nformat ").Append(binary ? "binary_little_endian" : "ascii").Append(" 1.0\n");
            head.Append("element vertex ").Append(m.VertexCount).Append("\nproperty float x\nproperty float y\nproperty float z\n");
            if (c) head.Append("property uchar red\nproperty uchar green\nproperty uchar blue\nproperty uchar alpha\n");
            head.Append("element face ").Append(m.TriangleCount).Append("\nproperty list uchar int vertex_indices\nend_header\n");
            using var ms = new MemoryStream();
            var hb = Encoding.ASCII.GetBytes(head.ToString());
            ms.Write(hb, 0, hb.Length);
            if (binary)
            {
                using var w = new BinaryWriter(ms, Encoding.ASCII, leaveOpen: true);
                for (int i = 0; i < m.VertexCount; i++)
                {
                    var v = m.Vertices[i]; w.Write((float)v.x); w.Write((float)v.y); w.Write((float)v.z);
                    if (c) { var col = m.VertexColors[i]; w.Write(col.R); w.Write(col.G); w.Write(col.B); w.Write(col.A); }
                }
                for (int t = 0; t < m.TriangleCount; t++) { w.Write((byte)3); w.Write(m.Triangles[t * 3]); w.Write(m.Triangles[t * 3 + 1]); w.Write(m.Triangles[t * 3 + 2]); }
                w.Flush();
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < m.VertexCount; i++)
                {
                    var v = m.Vertices[i];
                    sb.Append(((float)v.x).ToString("R", Inv)).Append(' ').Append(((float)v.y).ToString("R", Inv)).Append(' ').Append(((float)v.z).ToString("R", Inv));
                    if (c) { var col = m.VertexColors[i]; sb.Append(' ').Append(col.R).Append(' ').Append(col.G).Append(' ').Append(col.B).Append(' ').Append(col.A); }
                    sb.Append('\n');
                }
                for (int t = 0; t < m.TriangleCount; t++) sb.Append("3 ").Append(m.Triangles[t * 3]).Append(' ').Append(m.Triangles[t * 3 + 1]).Append(' ').Append(m.Triangles[t * 3 + 2]).Append('\n');
                var b = Encoding.ASCII.GetBytes(sb.ToString());
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }
    }
}
