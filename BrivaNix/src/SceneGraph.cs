using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using FENVOTRO.Util.Bevel;

namespace BrivaNix
{
    // This class represents the complete scene -- it is the root node of all
    // drawable objects in the scene. It contains all the objects in the scene,
    // such as meshes and point clouds and housekeeping state
    public sealed class SceneGraph : SharedObject, IDisposable
    {
        private const string DllName = "BevelComponents.dll";

        /// <summary>
        /// Assigned only through SetInstance, which the native side calls to keep this reference
        /// matching its global scene.
        /// </summary>
        private static SceneGraph instance;
        public XYZCross XYZCross;

        // This event fires if the instance of the SceneGraph class changes
        public static event EventHandler InstanceChanged;
        
        // This event fires when the selected points of the visible point clouds are marked as cleaned
        public static event EventHandler CleanVisiblePointTriggered;

        // This event fires when an point cloud is freshly added to the scene graph
        public event EventHandler PointCloudAdded;

        public event EventHandler PointCloudRemoved;


        // This event fires when a mesh is freshly added to the scene graph
        public event EventHandler MeshAdded;

        public event EventHandler MeshRemoved;

        public static SceneGraph Instance
        {
            get { return instance; }
        }

        // Only the native wrapper can create SceneGraph instances,
        // so the constructor is internal, not public
        internal SceneGraph(IntPtr handle) { _object = handle; XYZCross = new XYZCross(); }

        // This is the API to set the current SceneGraph instance in use.
        // The native code uses this to keep the C# wrapper instance in sync
        // with the globla C++ instance
        internal static void SetInstance(SceneGraph newInstance)
        {
            // The event sender is the new instance, which may be null when the native side clears
            // it.
            instance = newInstance;
            if (InstanceChanged != null)
            {
                InstanceChanged(instance, EventArgs.Empty);
            }
        }

        // Use this method to delete the native instance
        [DllImport(DllName, EntryPoint = "SceneGraph_Delete")]
        static extern void DeleteNative(IntPtr dataHandle);
        public void Dispose()
        {
            // After disposal the handle is zero, so any later call on this wrapper passes a null
            // handle to native code.
            DeleteNative(_object);
            _object = IntPtr.Zero;
        }

        [DllImport(DllName, EntryPoint = "SceneGraph_ToConsole")]
        static extern void SceneGraph_ToConsole(IntPtr dataHandle);
        public void ToConsole() { SceneGraph_ToConsole(_object); }

        [DllImport(DllName, EntryPoint = "SceneGraph_GetName", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string NativeGetName(IntPtr handle);
        [DllImport(DllName, EntryPoint = "SceneGraph_SetName", CharSet = CharSet.Unicode)]
        static extern void NativeSetName(IntPtr handle, string value);
        public String Name
        {
            get { return NativeGetName(_object); }
            set { NativeSetName(_object, value); }
        }

        [DllImport(DllName, EntryPoint = "SceneGraph_UpdateThumbnail")]
        static extern void SceneGraph_UpdateThumbnail(IntPtr handle, IntPtr image, int width, int height, int channelCount);
        [DllImport(DllName, EntryPoint = "SceneGraph_GetThumbnail")]
        static extern void SceneGraph_GetThumbnail(IntPtr handle, IntPtr image);
        public Bitmap GetThumbnail()
        {
            // The bitmap size comes from the project thumbnail size, and the native side writes
            // straight into the locked pixels; at 32 bits per pixel a 256 x 256 thumbnail needs
            // 262144 bytes.
            Rectangle rectangle = new Rectangle(0, 0, ProjectManager.ProjectManager_Thumbnail_Width(), ProjectManager.ProjectManager_Thumbnail_Height());
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format32bppArgb);
            BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            SceneGraph_GetThumbnail(_object, bitmapData.Scan0);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        public void UpdateThumbnail(Bitmap image)
        {
            Rectangle rectangle = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData bitmapData = image.LockBits(rectangle, ImageLockMode.ReadOnly, image.PixelFormat);
            // Only 24 bpp RGB (3 channels) and 32 bpp ARGB (4 channels) are recognised; any other
            // format is passed on as -1.
            int channelCount = -1;
            if (image.PixelFormat == PixelFormat.Format24bppRgb)
            {
                channelCount = 3;
            }
            else if (image.PixelFormat == PixelFormat.Format32bppArgb)
            {
                channelCount = 4;
            }

            // The pixel buffer stays locked for the whole native call and is unlocked only
            // afterwards; if the call throws, it is not unlocked.
            SceneGraph_UpdateThumbnail(_object, bitmapData.Scan0, image.Width, image.Height, channelCount);

            image.UnlockBits(bitmapData);
        }

        // Use this method to add a point cloud to the scene graph.
        // It returns the C# wrapper for the new object
        [DllImport(DllName, EntryPoint = "SceneGraph_CreatePointCloud", CharSet = CharSet.Unicode)]
        static extern IntPtr SceneGraph_CreatePointCloud(IntPtr dataHandle, string name);
        public PointCloud AddPointCloud(string name)
        {
            try
            {
                IntPtr cloudHandle = SceneGraph_CreatePointCloud(_object, name);

                // Fire events that signal the addition
                if (PointCloudAdded != null)
                {
                    PointCloudAdded(this, EventArgs.Empty);
                }

                // The native cloud already exists when PointCloudAdded fires, but the wrapper is
                // created only after the handlers return, so handlers must read PointClouds rather
                // than expect the new object.
                return new PointCloud(cloudHandle);
            }
            catch (SEHException ex)
            {
                // Only SEHException, raised when the native call fails, is rewrapped; a handler
                // exception from PointCloudAdded passes through unchanged.
                throw new Exception(StringResources.LookupString(972737603), ex);
            }
        }

        [DllImport(DllName, EntryPoint = "SceneGraph_CreateMesh", CharSet = CharSet.Unicode)]
        static extern IntPtr SceneGraph_CreateMesh(IntPtr dataHandle, string name);
        public Mesh AddMesh(string name)
        {
            try
            {
                IntPtr meshHandle = SceneGraph_CreateMesh(_object, name);

                // Fire events that signal the addition
                if (MeshAdded != null)
                {
                    MeshAdded(this, EventArgs.Empty);
                }
                // The native mesh already exists when MeshAdded fires, and handlers see it only
                // through Meshes, since this wrapper is made after they return.
                return new Mesh(meshHandle);
            }
            catch (SEHException ex)
            {
                // Only native SEH failures are rewrapped here; exceptions thrown by MeshAdded
                // handlers propagate as they are.
                throw new Exception(StringResources.LookupString(972738454), ex);
            }
        }

        // SharedBuffer module is used to return a list of cloud pointers. This is initialized with an array of cloud
        // pointers and passed to the SceneGraph_GetPointClouds method, which fills it.
        [DllImport(DllName, EntryPoint = "SceneGraph_GetPointClouds")]
        static extern void SceneGraph_GetPointClouds(IntPtr dataHandle, IntPtr pointCloudHandles);
        [DllImport(DllName, EntryPoint = "SceneGraph_PointCloudCount")]
        static extern int SceneGraph_PointCloudCount(IntPtr dataHandle);

        // To access a specific cloud, use the GetPointCloud method with the controlling index
        [DllImport(DllName, EntryPoint = "SceneGraph_GetPointCloud")]
        static extern IntPtr SceneGraph_GetPointCloud(IntPtr dataHandle, int cloudIndex);
        public PointCloud GetPointCloud(int cloudIndex)
        {
            return new PointCloud(SceneGraph_GetPointCloud(_object, cloudIndex));
        }

        // To remove a specific cloud, use the RemovePointCloud method with the point cloud index
        [DllImport(DllName, EntryPoint = "SceneGraph_RemovePointCloud")]
        static extern IntPtr SceneGraph_RemovePointCloud(IntPtr dataHandle, int cloudIndex);
        [DllImport(DllName, EntryPoint = "SceneGraph_RemovePointCloud")]
        static extern IntPtr SceneGraph_RemovePointCloud(IntPtr dataHandle, int cloudIndex, bool canUndo);

        public void RemovePointCloud(int cloudIndex, bool canUndo = true)
        {
            // PointCloudRemoved fires after the native removal, whether or not canUndo is set.
            SceneGraph_RemovePointCloud(_object, cloudIndex, canUndo);

            if (PointCloudRemoved != null)
            {
                PointCloudRemoved(this, EventArgs.Empty);
            }
        }

        public void RemovePointCloud(PointCloud cloud, bool canUndo = true)
        {
            // IndexOf matches by native handle through SharedObject.Equals, so a fresh wrapper
            // around the same cloud is found; a cloud not in the scene gives -1, which is ignored
            // with no event.
            var index = PointClouds.IndexOf(cloud);
            // PointClouds is rebuilt from native memory on every read, so this check queries the
            // native count a second time.
            if (index >= 0 && index < PointClouds.Count)
            {
                RemovePointCloud(index, canUndo);
            }
        }

        // SharedBuffer module is used to return a list of mesh pointers. This is initialized with an array of mesh
        // pointers and passed to the SceneGraph_GetMeshes method, which fills it.
        [DllImport(DllName, EntryPoint = "SceneGraph_GetMeshes")]
        static extern void SceneGraph_GetMeshes(IntPtr dataHandle, IntPtr meshHandles);
        [DllImport(DllName, EntryPoint = "SceneGraph_MeshCount")]
        static extern int SceneGraph_MeshCount(IntPtr dataHandle);
        
        // Getting a specific mesh
        [DllImport(DllName, EntryPoint = "SceneGraph_GetMesh")]
        static extern IntPtr SceneGraph_GetMesh(IntPtr dataHandle, int meshIndex);
        public Mesh GetMesh(int meshIndex)
        {
            return new Mesh(SceneGraph_GetMesh(_object, meshIndex));
        }

        // Removing a specific mesh
        [DllImport(DllName, EntryPoint = "SceneGraph_RemoveMesh")]
        static extern IntPtr SceneGraph_RemoveMesh(IntPtr dataHandle, int meshIndex);
        [DllImport(DllName, EntryPoint = "SceneGraph_RemoveMesh")]
        static extern IntPtr SceneGraph_RemoveMesh(IntPtr dataHandle, int meshIndex, bool canUndo);

        public void RemoveMesh(int meshIndex, bool canUndo = true)
        {
            // MeshRemoved fires after the native removal, whether or not canUndo is set.
            SceneGraph_RemoveMesh(_object, meshIndex, canUndo);
            if (MeshRemoved != null)
            {
                MeshRemoved(this, EventArgs.Empty);
            }
        }

        public void RemoveMesh(Mesh mesh, bool canUndo = true)
        {
            // Meshes is rebuilt on every read and IndexOf compares native handles, so any wrapper
            // of the same mesh matches; an unknown mesh is ignored and MeshRemoved is not raised.
            var index = Meshes.IndexOf(mesh);
            if(index >= 0 && index < Meshes.Count)
            {
                RemoveMesh(index, canUndo);
            }
        }

        // SceneGraph_ToggleAlignCloudByUID returns the native handle of the alignment task.
        [DllImport(DllName, EntryPoint = "SceneGraph_ToggleAlignCloudByUID")]
        static extern IntPtr SceneGraph_ToggleAlignCloudByUID(IntPtr dataHandle, UID uid);

        // SceneGraph_MeshVisiblePointClouds returns the native handle of the meshing task.
        [DllImport(DllName, EntryPoint = "SceneGraph_MeshVisiblePointClouds")]
        static extern IntPtr SceneGraph_MeshVisiblePointClouds(IntPtr dataHandle, int octreeDepth);

        // SceneGraph_TexturizeMesh returns the native handle of the texturizing task.
        [DllImport(DllName, EntryPoint = "SceneGraph_TexturizeMesh")]
        static extern IntPtr SceneGraph_TexturizeMesh(IntPtr dataHandle);

        [DllImport(DllName, EntryPoint = "SceneGraph_MarkNoisyPointsThreaded")]
        static extern IntPtr SceneGraph_MarkNoisyPointsThreaded(IntPtr dataHandle, float percent);

        // These methods are used to control the process of updating the status of the points within the SceneGraph.
        // PointStatusUpdateStart prepares the graph for the update process. PointStatusUpdateStop updates the point 
        // status flags and resumes the normal scene graph processing. The WithUI variants also pass the current
        // auto clean and crop settings.
        [DllImport(DllName, EntryPoint = "SceneGraph_PointStatusUpdateStart")]
        static extern void SceneGraph_PointStatusUpdateStart(IntPtr dataHandle);
        [DllImport(DllName, EntryPoint = "SceneGraph_PointStatusUpdateStartWithUI")]
        static extern void SceneGraph_PointStatusUpdateStartWithUI(IntPtr dataHandle, float autoClean, float cropTop, float cropBottom, float cropRadius);
        [DllImport(DllName, EntryPoint = "SceneGraph_PointStatusUpdateStop")]
        static extern void SceneGraph_PointStatusUpdateStop(IntPtr dataHandle);
        [DllImport(DllName, EntryPoint = "SceneGraph_PointStatusUpdateStoptWithUI")]
        static extern void SceneGraph_PointStatusUpdateStopWithUI(IntPtr dataHandle, float autoClean, float cropTop, float cropBottom, float cropRadius);
        [DllImport(DllName, EntryPoint = "SceneGraph_MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud")]
        static extern void SceneGraph_MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud(IntPtr dataHandle, float cropTopFactor, float cropBottomFactor, float cropRadiusFactor);
        [DllImport(DllName, EntryPoint = "SceneGraph_MarkSelectedPointsInVisiblePointCloudsAsCleaned")]
        static extern void SceneGraph_MarkSelectedPointsInVisiblePointCloudsAsCleaned(IntPtr dataHandle);


        #region API for ToggleAlignCloudByUID

        public MFTask ToggleAlignCloudByUID(UID uid)
        {
            return MFTask.Create(SceneGraph_ToggleAlignCloudByUID(_object, uid));
        }

        #endregion

        #region API for MeshVisiblePointClouds

        // Start the meshing process. This function returns the task that performs the
        // meshing. It requires the octree depth value.
        public MFTask MeshVisiblePointClouds(int octreeDepth)
        {
            return MFTask.Create(SceneGraph_MeshVisiblePointClouds(_object, octreeDepth));
        }

        #endregion

        #region API for TexturizeMesh

        // Start the texturizing process. This function returns the task that performs the
        // texturizing.
        public MFTask TexturizeMesh()
        {
            return MFTask.Create(SceneGraph_TexturizeMesh(_object));
        }

        #endregion


        #region API for SceneGraph Status Control

        // Count visible selected points
        public int CountVisibleSelectedPoints()
        {
            // Hidden clouds add nothing; with no visible clouds the sum is 0.
            return (from cloud in PointClouds where cloud.Visible select cloud.SelectedPointCount).Sum();
        }

        // Mark noise point in visible point clouds
        public void MarkNoisyPointsThreaded(float percent)
        {
            // Go through all the clouds regardless visibility and deselect noise points
            foreach (var cloud in PointClouds)
            {
                cloud.DeselectNoisyPoints();
            }

            SceneGraph_MarkNoisyPointsThreaded(_object, percent);
        }

        // Status update APIs. These are to start and stop the update process.
        public void PointStatusUpdateStart()
        {
            SceneGraph_PointStatusUpdateStart(_object);
        }
        
        public void PointStatusUpdateStart(float autoClean, float cropTop, float cropBottom, float cropRadius)
        {
            SceneGraph_PointStatusUpdateStartWithUI(_object, autoClean, cropTop, cropBottom, cropRadius);
        }

        public void PointStatusUpdateStop()
        {
            SceneGraph_PointStatusUpdateStop(_object);
        }

        public void PointStatusUpdateStop(float autoClean, float cropTop, float cropBottom, float cropRadius)
        {
            SceneGraph_PointStatusUpdateStopWithUI(_object, autoClean, cropTop, cropBottom, cropRadius);
        }

        public void MarkSelectedPointsInVisiblePointCloudsAsCleaned()
        {
            SceneGraph_MarkSelectedPointsInVisiblePointCloudsAsCleaned(_object);
            if (CleanVisiblePointTriggered != null)
            {
                // The sender is the static current instance, not this object, so the two differ
                // when this graph is not the one set through SetInstance.
                CleanVisiblePointTriggered(instance, EventArgs.Empty);
            }
        }

        public void MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud(float cropTopFactor, float cropBottomFactor, float cropRadiusFactor)
        {
            SceneGraph_MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud(_object, cropTopFactor, cropBottomFactor, cropRadiusFactor);
        }

        #endregion
        public List<PointCloud> PointClouds
        {
            get
            {
                // Allocate some memory to hold the list of clouds. Each one is represented by an IntPtr
                var count = SceneGraph_PointCloudCount(_object);
                SharedBufferIntPtr cloudPointers = new SharedBufferIntPtr();
                cloudPointers.Allocate(count);
                // Call the native method that populates the list of pointers
                SceneGraph_GetPointClouds(_object, cloudPointers.Handle);
                // Traverse the pointers and add a wrapper around them
                var result = new List<PointCloud>();
                unsafe
                {
                    // The buffer holds count native handles laid out as IntPtr values, one per
                    // cloud, in native index order, so list positions match the indices used by
                    // GetPointCloud and RemovePointCloud.
                    IntPtr* pointer = (IntPtr*)(cloudPointers.Handle).ToPointer();
                    for (int pc = 0; pc < count; pc++)
                    {
                        result.Add(new PointCloud(pointer[pc]));
                    }
                }

                // Release happens after every handle has been copied into a wrapper; if a wrapper
                // constructor throws, the buffer is not released.
                cloudPointers.Release();
                return result;
            }
        }

        public List<Mesh> Meshes
        {
            get
            {
                // Allocate some memory to hold the list of meshes. Each one is represented by an IntPtr
                var count = SceneGraph_MeshCount(_object);
                SharedBufferIntPtr meshPointers = new SharedBufferIntPtr();
                meshPointers.Allocate(count);
                // Call the native method that populates the list of pointers
                SceneGraph_GetMeshes(_object, meshPointers.Handle);
                // Traverse the pointers and add a wrapper around them
                var result = new List<Mesh>();
                unsafe
                {
                    // Each entry is one native mesh handle; list order follows native index order,
                    // matching GetMesh and RemoveMesh indices.
                    IntPtr* pointer = (IntPtr*)(meshPointers.Handle).ToPointer();
                    for (int mesh = 0; mesh < count; mesh++)
                    {
                        result.Add(new Mesh(pointer[mesh]));
                    }
                }

                // The handles have already been copied into wrappers, so releasing the buffer
                // leaves the returned list usable.
                meshPointers.Release();
                return result;
            }
        }
    }
}
