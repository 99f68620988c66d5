// Stand-in for AssimpNet's AssimpContext (not served on NuGet): writes the scene that FileExporter
// builds, its first mesh with that mesh's material, as OBJ (with its .mtl), ASCII PLY, ASCII STL,
// glTF 2 (JSON with the buffer inline in base64) or Collada.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace Assimp
{
    public class AssimpContext : IDisposable
    {
        /// <summary>
        /// The stand-in holds no native resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns false for an unknown format or a file that can't be written.
        /// </summary>
        public bool ExportFile(Scene scene, string fileName, string exportFormatId, PostProcessSteps preProcessing)
        {
            // Only the first mesh and its material are written, and RootNode is never read;
            // AssimpNet's exporter writes every mesh in the scene through its node tree.
            Mesh mesh = scene.Meshes[0];
            Material material = scene.Materials[mesh.MaterialIndex];
            var vertices = mesh.Vertices;
            var uvs = mesh.UVComponentCount[0] > 0 ? mesh.TextureCoordinateChannels[0] : null;
            int[] indices = mesh.Faces.SelectMany(f => f.Indices).ToArray();
            // Of all preprocessing flags only JoinIdenticalVertices is read; Assimp runs each
            // requested post-processing step on the scene before it exports.
            if ((preProcessing & PostProcessSteps.JoinIdenticalVertices) != 0)
                JoinIdenticalVertices(ref vertices, ref uvs, indices);
            string texture = material.Textures.Where(t => t.TextureType == TextureType.Diffuse).Select(t => t.FilePath).FirstOrDefault();
            var data = new MeshData { Name = mesh.Name, Material = material, Texture = texture, Vertices = vertices, UVs = uvs, Indices = indices };
            try
            {
                // Only these five ids are known here and any other gives false; Assimp also
                // exports formats such as binary STL ("stlb"), binary PLY ("plyb") and binary glTF
                // ("glb2").
                switch (exportFormatId)
                {
                    case "obj": WriteObj(fileName, data); break;
                    case "plya": File.WriteAllText(fileName, Ply(data)); break;
                    case "stla": File.WriteAllText(fileName, Stl(data)); break;
                    // Assimp's own gltf2 exporter writes the buffer to a separate .bin file beside
                    // the .gltf, not inline as here.
                    case "gltf2": File.WriteAllText(fileName, Gltf(data)); break;
                    case "collada": File.WriteAllText(fileName, Collada(data)); break;
                    default: return false;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        private class MeshData
        {
            public string Name, Texture;
            public Material Material;
            public List<Vector3D> Vertices, UVs;
            public int[] Indices;
        }

        /// <summary>
        /// Merges vertices that have the same position and UV, and renumbers the indices.
        /// </summary>
        private static void JoinIdenticalVertices(ref List<Vector3D> vertices, ref List<Vector3D> uvs, int[] indices)
        {
            // Vertices join only on exact equality of position and first-channel UV; Assimp's step
            // also compares normals, colours and the other vertex components.
            var joined = new Dictionary<(float, float, float, float, float), int>();
            var newVertices = new List<Vector3D>();
            var newUVs = uvs == null ? null : new List<Vector3D>();
            var remap = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3D v = vertices[i], uv = uvs == null ? default : uvs[i];
                if (!joined.TryGetValue((v.X, v.Y, v.Z, uv.X, uv.Y), out int j))
                {
                    joined.Add((v.X, v.Y, v.Z, uv.X, uv.Y), j = newVertices.Count);
                    newVertices.Add(v);
                    newUVs?.Add(uv);
                }
                remap[i] = j;
            }
            for (int i = 0; i < indices.Length; i++)
                indices[i] = remap[indices[i]];
            vertices = newVertices;
            uvs = newUVs;
        }

        private static string N(float f)
        {
            return f.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Join<T>(IEnumerable<T> items, Func<T, string> format, string separator = " ")
        {
            return string.Join(separator, items.Select(format));
        }

        private static string Xyz(Vector3D v) => $"{N(v.X)} {N(v.Y)} {N(v.Z)}";

        private static string Uv(Vector3D v) => $"{N(v.X)} {N(v.Y)}";

        private static string Rgba(Color4D c, string separator = " ") => Join(new[] { c.R, c.G, c.B, c.A }, N, separator);

        private static IEnumerable<int[]> Triangles(MeshData m)
        {
            for (int i = 0; i + 2 < m.Indices.Length; i += 3)
                yield return new[] { m.Indices[i], m.Indices[i + 1], m.Indices[i + 2] };
        }

        /// <summary>
        /// The .mtl goes beside the .obj, under the same name; it names the texture file as the
        /// material gives it, or holds the diffuse colour.
        /// </summary>
        private static void WriteObj(string fileName, MeshData m)
        {
            string mtl = Path.ChangeExtension(fileName, ".mtl");
            var obj = new StringBuilder();
            obj.AppendLine($"mtllib {Path.GetFileName(mtl)}").AppendLine($"o {m.Name}");
            m.Vertices.ForEach(v => obj.AppendLine("v " + Xyz(v)));
            m.UVs?.ForEach(uv => obj.AppendLine("vt " + Uv(uv)));
            obj.AppendLine($"usemtl {m.Material.Name}");
            foreach (int[] t in Triangles(m))
                obj.AppendLine("f " + Join(t, i => m.UVs == null ? $"{i + 1}" : $"{i + 1}/{i + 1}"));
            File.WriteAllText(fileName, obj.ToString());

            string material = $"newmtl {m.Material.Name}\nKd {N(m.Material.ColorDiffuse.R)} {N(m.Material.ColorDiffuse.G)} {N(m.Material.ColorDiffuse.B)}\n";
            File.WriteAllText(mtl, m.Texture == null ? material : material + $"map_Kd {m.Texture}\n");
        }

        private static string Ply(MeshData m)
        {
            var ply = new StringBuilder();
            ply.Append($"ply\nformat ascii 1.0\nelement vertex {m.Vertices.Count}\nproperty float x\nproperty float y\nproperty float z\n");
            ply.Append($"element face {m.Indices.Length / 3}\nproperty list uchar int vertex_indices\nend_header\n");
            m.Vertices.ForEach(v => ply.Append(Xyz(v)).Append('\n'));
            foreach (int[] t in Triangles(m))
                ply.Append("3 ").Append(Join(t, i => $"{i}")).Append('\n');
            return ply.ToString();
        }

        private static string Stl(MeshData m)
        {
            var stl = new StringBuilder($"solid {m.Name}\n");
            foreach (int[] t in Triangles(m))
            {
                Vector3D a = m.Vertices[t[0]], b = m.Vertices[t[1]], c = m.Vertices[t[2]];
                float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                var n = new Vector3D(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
                float length = (float)Math.Sqrt(n.X * n.X + n.Y * n.Y + n.Z * n.Z);
                if (length > 0)
                    n = new Vector3D(n.X / length, n.Y / length, n.Z / length);
                stl.Append($"facet normal {Xyz(n)}\n outer loop\n");
                foreach (int i in t)
                    stl.Append($"  vertex {Xyz(m.Vertices[i])}\n");
                stl.Append(" endloop\nendfacet\n");
            }
            return stl.Append($"endsolid {m.Name}\n").ToString();
        }

        /// <summary>
        /// The buffer holds the positions, the indices and, if any, the UVs, with v turned over
        /// since glTF counts it from the top of the image.
        /// </summary>
        private static string Gltf(MeshData m)
        {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            m.Vertices.ForEach(v => { writer.Write(v.X); writer.Write(v.Y); writer.Write(v.Z); });
            long positionsLength = buffer.Length;
            Array.ForEach(m.Indices, i => writer.Write((uint)i));
            long indicesLength = buffer.Length - positionsLength;
            m.UVs?.ForEach(uv => { writer.Write(uv.X); writer.Write(1 - uv.Y); });
            writer.Flush();

            string min = $"{N(m.Vertices.Min(v => v.X))},{N(m.Vertices.Min(v => v.Y))},{N(m.Vertices.Min(v => v.Z))}";
            string max = $"{N(m.Vertices.Max(v => v.X))},{N(m.Vertices.Max(v => v.Y))},{N(m.Vertices.Max(v => v.Z))}";
            string texCoord = m.UVs == null ? "" : ",\"TEXCOORD_0\":2";
            string uvView = m.UVs == null ? "" : $",{{\"buffer\":0,\"byteOffset\":{positionsLength + indicesLength},\"byteLength\":{buffer.Length - positionsLength - indicesLength},\"target\":34962}}";
            string uvAccessor = m.UVs == null ? "" : $",{{\"bufferView\":2,\"componentType\":5126,\"count\":{m.Vertices.Count},\"type\":\"VEC2\"}}";
            string colour = m.Texture == null
                ? $"\"baseColorFactor\":[{Rgba(m.Material.ColorDiffuse, ",")}]"
                : "\"baseColorTexture\":{\"index\":0}";
            string texture = m.Texture == null ? "" : $",\"textures\":[{{\"source\":0}}],\"images\":[{{\"uri\":\"{m.Texture}\"}}]";

            return "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"name\":\"Root\",\"mesh\":0}]," +
                $"\"meshes\":[{{\"name\":\"{m.Name}\",\"primitives\":[{{\"attributes\":{{\"POSITION\":0{texCoord}}},\"indices\":1,\"material\":0}}]}}]," +
                $"\"materials\":[{{\"name\":\"{m.Material.Name}\",\"pbrMetallicRoughness\":{{{colour},\"metallicFactor\":0}}}}]{texture}," +
                $"\"buffers\":[{{\"byteLength\":{buffer.Length},\"uri\":\"data:application/octet-stream;base64,{Convert.ToBase64String(buffer.ToArray())}\"}}]," +
                $"\"bufferViews\":[{{\"buffer\":0,\"byteOffset\":0,\"byteLength\":{positionsLength},\"target\":34962}}," +
                $"{{\"buffer\":0,\"byteOffset\":{positionsLength},\"byteLength\":{indicesLength},\"target\":34963}}{uvView}]," +
                $"\"accessors\":[{{\"bufferView\":0,\"componentType\":5126,\"count\":{m.Vertices.Count},\"type\":\"VEC3\",\"min\":[{min}],\"max\":[{max}]}}," +
                $"{{\"bufferView\":1,\"componentType\":5125,\"count\":{m.Indices.Length},\"type\":\"SCALAR\"}}{uvAccessor}]}}\n";
        }

        private static string Collada(MeshData m)
        {
            string name = SecurityElement.Escape(m.Name), material = SecurityElement.Escape(m.Material.Name);
            bool textured = m.Texture != null;
            string uvSource = m.UVs == null ? "" :
                $"<source id=\"uv\"><float_array id=\"uv-array\" count=\"{2 * m.UVs.Count}\">{Join(m.UVs, Uv)}</float_array>" +
                $"<technique_common><accessor source=\"#uv-array\" count=\"{m.UVs.Count}\" stride=\"2\"><param name=\"S\" type=\"float\"/><param name=\"T\" type=\"float\"/></accessor></technique_common></source>\n";
            string uvInput = m.UVs == null ? "" : "<input semantic=\"TEXCOORD\" source=\"#uv\" offset=\"0\" set=\"0\"/>";
            string diffuse = textured ? "<texture texture=\"sampler\" texcoord=\"UV0\"/>" : $"<color>{Rgba(m.Material.ColorDiffuse)}</color>";

            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">\n" +
                $"<asset><created>{DateTime.UtcNow:s}</created><modified>{DateTime.UtcNow:s}</modified><up_axis>Y_UP</up_axis></asset>\n" +
                (textured ? $"<library_images><image id=\"texture\"><init_from>{SecurityElement.Escape(m.Texture)}</init_from></image></library_images>\n" : "") +
                "<library_effects><effect id=\"effect\"><profile_COMMON>" +
                (textured ? "<newparam sid=\"surface\"><surface type=\"2D\"><init_from>texture</init_from></surface></newparam>" +
                    "<newparam sid=\"sampler\"><sampler2D><source>surface</source></sampler2D></newparam>" : "") +
                $"<technique sid=\"common\"><phong><diffuse>{diffuse}</diffuse></phong></technique></profile_COMMON></effect></library_effects>\n" +
                $"<library_materials><material id=\"material\" name=\"{material}\"><instance_effect url=\"#effect\"/></material></library_materials>\n" +
                $"<library_geometries><geometry id=\"mesh\" name=\"{name}\"><mesh>\n" +
                $"<source id=\"positions\"><float_array id=\"positions-array\" count=\"{3 * m.Vertices.Count}\">{Join(m.Vertices, Xyz)}</float_array>" +
                $"<technique_common><accessor source=\"#positions-array\" count=\"{m.Vertices.Count}\" stride=\"3\"><param name=\"X\" type=\"float\"/><param name=\"Y\" type=\"float\"/><param name=\"Z\" type=\"float\"/></accessor></technique_common></source>\n" +
                uvSource +
                "<vertices id=\"vertices\"><input semantic=\"POSITION\" source=\"#positions\"/></vertices>\n" +
                $"<triangles count=\"{m.Indices.Length / 3}\" material=\"material\"><input semantic=\"VERTEX\" source=\"#vertices\" offset=\"0\"/>{uvInput}<p>{Join(m.Indices, i => $"{i}")}</p></triangles>\n" +
                "</mesh></geometry></library_geometries>\n" +
                "<library_visual_scenes><visual_scene id=\"scene\"><node id=\"Root\" name=\"Root\"><instance_geometry url=\"#mesh\"><bind_material><technique_common>" +
                "<instance_material symbol=\"material\" target=\"#material\">" +
                (textured ? "<bind_vertex_input semantic=\"UV0\" input_semantic=\"TEXCOORD\" input_set=\"0\"/>" : "") +
                "</instance_material></technique_common></bind_material></instance_geometry></node></visual_scene></library_visual_scenes>\n" +
                "<scene><instance_visual_scene url=\"#scene\"/></scene>\n</COLLADA>\n";
        }
    }
}
