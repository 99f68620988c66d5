/*
 * Exports scene content to files. Point clouds go to PLY or XYZ through native calls whose handles
 * are wrapped as MFTask objects and returned without waiting. A single mesh is first converted
 * into an Assimp scene with one mesh, one material and one root node. AssimpContext then writes
 * that scene inside a FuncAsIMFTask, which is joined before ExportMeshThreaded returns. A texture,
 * if present, is saved as a JPEG beside the model, under the name the converter put in the
 * material.
 */
using Assimp;
using FENVOTRO.Util.Primitives;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace BrivaNix
{
    public partial class FileExporter
    {
        /// <summary>
        /// Dialog filters written as label|pattern pairs; the mesh filter lists the formats
        /// ExportMeshThreaded maps, and the point-cloud filter lists the two native exports.
        /// </summary>
        public const string FileFilterPointCloud = "PLY files (*.ply)|*.ply|XYZ files (*.xyz)|*.xyz";
        public const string FileFilterMesh = "OBJ files (*.obj)|*.obj|STL files (*.stl)|*.stl|glTF2 files (*.gltf)|*.gltf|Collada files (*.dae)|*.dae|PLY files (*.ply)|*.ply";

        /// <summary>
        /// Returns the started native task without waiting, so the caller joins or stops it. OBJ
        /// and STL throw, and any type not listed leaves the switch and reaches the final throw.
        /// </summary>
        public static MFTask ExportVisiblePointCloudsThreaded(SceneGraph sceneGraph, ExportFileType type, string filePath)
        {
            switch (type)
            {
                case ExportFileType.PLY:
                    return MFTask.Create(FileExporter_ExportVisiblePointClouds_PLY_Threaded(sceneGraph.GetHandle(), filePath));
                case ExportFileType.XYZ:
                    return MFTask.Create(FileExporter_ExportVisiblePointClouds_XYZ_Threaded(sceneGraph.GetHandle(), filePath));
                case ExportFileType.OBJ:
                case ExportFileType.STL:
                    throw new Exception("wrong file type for this operation");
            }
            throw new Exception("Never executed code path");
        }

        /// <summary>
        /// The given mesh is the one exported; an empty mesh list in SceneGraph.Instance throws
        /// before any work starts.
        /// </summary>
        public static void ExportMeshThreaded(Mesh mesh, ExportFileType type, string filePath)
        {
            if (SceneGraph.Instance.Meshes.Count == 0)
                throw new Exception("No meshes to export.");
            FuncAsIMFTask task = new FuncAsIMFTask((ct) => {
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                Scene scene = ConvertMFSceneGraphToAssimpSceneGraph(mesh, fileNameWithoutExt, out Bitmap texture); //Bevel only exports meshes of the scene graph, so the check above throws when it holds none
                // The texture and the context below are disposed however the export ends.
                using Bitmap textureImage = texture;

                // First cancellation point: after conversion and before any file is written.
                ct.ThrowIfCancellationRequested();

                // Create a new AssimpContext instance
                using AssimpContext aiContext = new AssimpContext();

                string exportFormatDesc;
                bool saveTexture = true;

                // Picks the Assimp format ID: OBJ gives "obj", GLTF2 gives "gltf2", PLY gives
                // "ply" + "a" = "plya", STL gives "stla", DAE gives "collada". The two ASCII cases
                // write no texture file.
                switch (type)
                {
                    case ExportFileType.OBJ:
                    case ExportFileType.GLTF2:
                        exportFormatDesc = type.ToString().ToLowerInvariant();
                        break;

                    case ExportFileType.PLY:
                    case ExportFileType.STL:
                        exportFormatDesc = type.ToString().ToLowerInvariant();
                        exportFormatDesc += "a"; // because it is the ascii version
                        saveTexture = false;
                        break;

                    case ExportFileType.DAE:
                        exportFormatDesc = "collada";
                        break;
                    default:
                        throw new Exception("Unsupported format.");
                }

                if (texture != null && saveTexture)
                {
                    // Uses the model's base name in the same folder, e.g. a filePath ending in
                    // part.obj gives part.jpg, which is the file name the converter wrote into the
                    // texture slot.
                    string texturePath = Path.Combine(Path.GetDirectoryName(filePath), $"{fileNameWithoutExt}.jpg");
                    texture.Save(texturePath, ImageFormat.Jpeg);
                    // Checked after the JPEG is written and before the model file is written.
                    ct.ThrowIfCancellationRequested();
                }

                bool succeeded = aiContext.ExportFile(scene, filePath, exportFormatDesc, PostProcessSteps.JoinIdenticalVertices);

                return succeeded;
            });

            // A nonzero Join result becomes an exception that carries the requested type and path
            // in Data.
            if (task.Join() != 0)
                throw new Exception("Export failed.")
                    { Data = {{ "SupportedFormats", type.ToString() }, {"FilePath", filePath }}
                };
        }

        public partial class FuncAsIMFTask : IMFTask
        {
            private Func<CancellationToken, bool> m_func;
            /// <summary>
            /// Stop cancels this source, and the private CancellationToken property hands out its
            /// token.
            /// </summary>
            private CancellationTokenSource m_cts = new CancellationTokenSource();

            /// <summary>
            /// Registers with MFTaskManager as soon as it is built, as MFTask.Create does for
            /// native tasks.
            /// </summary>
            public FuncAsIMFTask(Func<CancellationToken, bool> func)
            {
                m_func = func;
                MFTaskManager.RegisterCurrentTask(this);
            }

            private CancellationToken CancellationToken
            {
                get { return m_cts.Token; }
            }

            public void Stop()
            {
                m_cts.Cancel();
            }
        }

        /// <summary>
        /// Converts an Mesh-object to an Assimp scene. Calling this method
        /// is `uninteresting`, but it can not be converted to the Bevel lib,
        /// because the Assimp lib is not available there.
        /// </summary>
        public static Scene ConvertMFSceneGraphToAssimpSceneGraph(Mesh sgMesh, string name, out Bitmap texture)
        {
            // Copies every vertex, then every triangle as a face of three vertex indices, into one
            // Assimp mesh. texture is set to the mesh's bitmap, or to null when the mesh has none.
            Triangle[] triangles = sgMesh.Faces;
            Point3D[] vertices = sgMesh.Vertices;

            Scene scene = new Scene()
            {
                RootNode = new Node("Root")
            };

            var amesh = new Assimp.Mesh(name, PrimitiveType.Triangle);

            for (int i = 0; i < sgMesh.VerticesCount; ++i)
            {
                Point3D vert = vertices[i];
                amesh.Vertices.Add(new Vector3D(vert.x, vert.y, vert.z));
            }

            for (int i = 0; i < sgMesh.FacesCount; ++i)
            {
                Triangle tri = triangles[i];
                // Indices refer to amesh.Vertices, which the loop above filled in source order.
                var face = new Face(new int[] { tri.A.Index, tri.B.Index, tri.C.Index });
                amesh.Faces.Add(face);
            }

            // Refers to the single material added to scene.Materials below.
            amesh.MaterialIndex = 0;

            Material material = new Material
            {
                Name = $"{name}_material"
            };

            if (sgMesh.HasTexture)
            {
                sgMesh.GetTexture(out texture);

                Position2D[] uvs = sgMesh.UVs;

                var uvList = amesh.TextureCoordinateChannels[0];
                uvList.Clear();
                uvList.Capacity = uvs.Length;

                foreach (var uv in uvs)
                {
                    uvList.Add(new Vector3D(uv.X, uv.Y, 0));
                }

                // UVs are stored as (u, v, 0); this declares two components per UV, so only u and
                // v count.
                amesh.UVComponentCount[0] = 2;

                // Diffuse texture on UV channel 0, wrapping in both directions. Its file name
                // matches the JPEG that ExportMeshThreaded saves, since that method passes the
                // output file's base name as name.
                TextureSlot slot = new TextureSlot(
                    $"{name}.jpg",
                    TextureType.Diffuse,
                    0,
                    TextureMapping.Unknown,
                    0,
                    0,
                    TextureOperation.Add,
                    TextureWrapMode.Wrap,
                    TextureWrapMode.Wrap,
                    0
                );

                material.AddMaterialTexture(ref slot);
            }
            else
            {
                // Flat colour used instead of a texture, each channel scaled from 0–255 to 0–1,
                // e.g. 162/255 ≈ 0.635.
                material.ColorDiffuse = new Color4D((162f / 255), (180f / 255), (176f / 255));
                texture = null;
            }

            scene.Materials.Add(material);

            scene.Meshes.Add(amesh);
            // Mesh 0 is the only mesh in the scene.
            scene.RootNode.MeshIndices.Add(0);

            return scene;
        }

        #region p/invoke

        /// <summary>
        /// Each returns a native task handle for MFTask.Create, and the path is passed as UTF-16.
        /// </summary>
        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FileExporter_ExportVisiblePointClouds_XYZ_Threaded(IntPtr sceneGraph, string file);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FileExporter_ExportVisiblePointClouds_PLY_Threaded(IntPtr sceneGraph, string file);

        #endregion
    }
}
