// Stand-in for AssimpNet (namespace Assimp), which is not served on NuGet: the scene classes that
// FileExporter builds, and AssimpContext.ExportFile, which writes them (see AssimpContext.cs).
using System.Collections.Generic;

namespace Assimp
{
    public enum PrimitiveType { Triangle = 4 }
    public enum TextureType { Diffuse = 1 }
    public enum TextureMapping { Unknown = 5 }
    public enum TextureOperation { Add = 1 }
    public enum TextureWrapMode { Wrap }
    public enum PostProcessSteps { JoinIdenticalVertices = 2 }

    public struct Vector3D
    {
        public float X, Y, Z;
        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Color4D
    {
        public float R, G, B, A;
        public Color4D(float r, float g, float b) { R = r; G = g; B = b; A = 1; }
    }

    public class Face
    {
        public List<int> Indices { get; }
        public Face(int[] indices) { Indices = new List<int>(indices); }
    }

    public class Node
    {
        public List<int> MeshIndices { get; } = new List<int>();
        /// <summary>
        /// The name is dropped here, unlike AssimpNet's Node, whose Name property keeps it.
        /// </summary>
        public Node(string name) { }
    }

    public class Mesh
    {
        public string Name { get; }
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Face> Faces { get; } = new List<Face>();
        public int MaterialIndex { get; set; }
        public List<Vector3D>[] TextureCoordinateChannels { get; } = { new List<Vector3D>() };
        public int[] UVComponentCount { get; } = new int[1];

        /// <summary>
        /// primitiveType is ignored; AssimpNet's Mesh keeps it in its PrimitiveType property.
        /// </summary>
        public Mesh(string name, PrimitiveType primitiveType)
        {
            Name = name;
        }
    }

    public struct TextureSlot
    {
        public string FilePath;
        public TextureType TextureType;

        public TextureSlot(string filePath, TextureType typeSemantic, int texIndex, TextureMapping mapping, int uvIndex,
            float blendFactor, TextureOperation texOp, TextureWrapMode wrapModeU, TextureWrapMode wrapModeV, int flags)
        {
            FilePath = filePath;
            TextureType = typeSemantic;
        }
    }

    public class Material
    {
        public string Name { get; set; }
        public Color4D ColorDiffuse { get; set; } = new Color4D(1, 1, 1);
        public List<TextureSlot> Textures { get; } = new List<TextureSlot>();

        public bool AddMaterialTexture(ref TextureSlot slot)
        {
            Textures.Add(slot);
            return true;
        }
    }

    public class Scene
    {
        public Node RootNode { get; set; }
        public List<Material> Materials { get; } = new List<Material>();
        public List<Mesh> Meshes { get; } = new List<Mesh>();
    }
}
