// Stand-in for AssimpNet (namespace Assimp), which is not served on NuGet: the scene classes that
// FileExporter builds, and AssimpContext.ExportFile, which writes them (see AssimpContext.cs).
using System.Collections.Generic;

namespace Assimp
{
    public enum PrimitiveType { Point = 1, Line = 2, Triangle = 4, Polygon = 8 }
    public enum TextureType { None, Diffuse }
    public enum TextureMapping { FromUV, Unknown }
    public enum TextureOperation { Multiply, Add }
    public enum TextureWrapMode { Wrap, Clamp }
    public enum PostProcessSteps { None = 0, JoinIdenticalVertices = 2 }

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
        public string Name { get; }
        public List<int> MeshIndices { get; } = new List<int>();
        public Node(string name) { Name = name; }
    }

    public class Mesh
    {
        public string Name { get; }
        public PrimitiveType PrimitiveType { get; }
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Face> Faces { get; } = new List<Face>();
        public int MaterialIndex { get; set; }
        public List<Vector3D>[] TextureCoordinateChannels { get; } = { new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>(), new List<Vector3D>() };
        public int[] UVComponentCount { get; } = new int[4];

        public Mesh(string name, PrimitiveType primitiveType)
        {
            Name = name;
            PrimitiveType = primitiveType;
        }
    }

    public struct TextureSlot
    {
        public string FilePath;
        public TextureType TextureType;
        public int TextureIndex;
        public TextureMapping Mapping;
        public int UVIndex;
        public float BlendFactor;
        public TextureOperation Operation;
        public TextureWrapMode WrapModeU;
        public TextureWrapMode WrapModeV;
        public int Flags;

        public TextureSlot(string filePath, TextureType typeSemantic, int texIndex, TextureMapping mapping, int uvIndex,
            float blendFactor, TextureOperation texOp, TextureWrapMode wrapModeU, TextureWrapMode wrapModeV, int flags)
        {
            FilePath = filePath;
            TextureType = typeSemantic;
            TextureIndex = texIndex;
            Mapping = mapping;
            UVIndex = uvIndex;
            BlendFactor = blendFactor;
            Operation = texOp;
            WrapModeU = wrapModeU;
            WrapModeV = wrapModeV;
            Flags = flags;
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
