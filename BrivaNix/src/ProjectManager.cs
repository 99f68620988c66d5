/*
 * Wraps a native project manager so the editor can create, load, save and unload project files,
 * and keeps the managed SceneGraph singleton pointed at whichever native scene graph the current
 * project owns. Each operation calls an exported native function. Each load or create receives a
 * fresh scene graph handle through a pointer and, on success, replaces SceneGraph.Instance with a
 * wrapper around it. Unloading clears that singleton. The remaining members query path, dirty and
 * archive state, or read a thumbnail and name out of a project file without loading it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrivaNix
{
    // Wrapper for Dll function related to Project file loading/saving
    public class ProjectManager : SharedObject
    {
        // ---------------------------
        // SingleTon
        // ---------------------------

        private ProjectManager()
        {
            // The native singleton must exist before its scene graph can be requested on the next
            // line, so these two steps stay in this order.
            _object = ProjectManager_Instance();

            SceneGraph.SetInstance(new SceneGraph(ProjectManager_GetSceneGraph()));
        }

        /// <summary>
        /// Built during type initialisation, so the first touch of ProjectManager creates the
        /// native manager and installs the initial SceneGraph.
        /// </summary>
        public static readonly ProjectManager Instance = new ProjectManager();

        public void Release()
        {
            // Frees the native manager, but _object and SceneGraph.Instance still hold their
            // handles afterwards, so no other member should be used once this has run.
            ProjectManager_DeleteInstance();
        }

        private Bitmap GetBitmap()
        {
            Bitmap img = null;
            // The name must match the embedded resource's manifest name exactly. If it does not,
            // the stream is null and the Bitmap constructor throws.
            string resourceName = "BrivaNixEditor.Assets.Icons.Logo_high_res_bevel_text_grey.png";

            using (var ms = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // GDI+ keeps reading from a stream-backed Bitmap, so the image is copied before the
                // stream is disposed on leaving the using block.
                using (Bitmap tmp = new Bitmap(ms))
                    img = new Bitmap(tmp);
            }
            return img;
        }

        // ---------------------------
        // Project loading saving
        // ---------------------------

        public unsafe BrivaNixErrorCode CreateProject(string filePath, string projectName)
        {
            var scenegraphHandle = System.IntPtr.Zero;
            // The native side writes the new scene graph's handle through this pointer. It stays
            // Zero unless creation succeeds.
            var errorCode = ProjectManager_CreateProject(filePath, projectName, &scenegraphHandle);

            if (errorCode == BrivaNixErrorCode.No_Error)
            {
                SceneGraph.SetInstance(new SceneGraph(scenegraphHandle));

                // A new project gets the embedded logo as its thumbnail before the first save, so
                // the saved file has one.
                SceneGraph.Instance.UpdateThumbnail(GetBitmap());

                // The create result is replaced by the save result, so a caller sees a failure
                // here even though the project and SceneGraph.Instance were already set up.
                errorCode = SaveProject();
            }

            return errorCode;
        }

        public unsafe BrivaNixErrorCode LoadProject(string filePath)
        {
            var scenegraphHandle = System.IntPtr.Zero;
            var errorCode = ProjectManager_LoadProject(filePath, &scenegraphHandle);

            // On failure SceneGraph.Instance is left untouched, so the previously loaded project's
            // graph stays current.
            if (errorCode == BrivaNixErrorCode.No_Error)
            {
                SceneGraph.SetInstance(new SceneGraph(scenegraphHandle));
            }

            return errorCode;
        }

        public unsafe BrivaNixErrorCode LoadProjectFromTempFolder(string folderPath)
        {
            var scenegraphHandle = System.IntPtr.Zero;
            var errorCode = ProjectManager_LoadProjectFromTempFolder(folderPath, &scenegraphHandle);

            if (errorCode == BrivaNixErrorCode.No_Error)
            {
                SceneGraph.SetInstance(new SceneGraph(scenegraphHandle));
            }

            return errorCode;
        }


        public BrivaNixErrorCode UnloadProject()
        {
            var errorCode = ProjectManager_UnloadProject();

            // Cleared whatever the native call returned, so after any unload attempt no managed
            // code sees the old graph.
            SceneGraph.SetInstance(null);

            return errorCode;
        }

        public BrivaNixErrorCode SaveProject(string filePath = null)
        {
            // Only null selects an in-place save. Any other value, including an empty string, goes
            // to the save-to-new-folder call.
            if (filePath == null)
            {
                return ProjectManager_SaveProject();
            }
            else
            {
                return ProjectManager_SaveProjectToNewFolder(filePath);
            }
        }

        public bool ProjectNeedSaving
        {
            get
            {
                return ProjectManager_ProjectNeedSaving();
            }
        }

        public bool HasArchivePath
        {
            get
            {
                return ProjectManager_HasArchivePath();
            }
        }

        public string CurrentFilePath
        {
            get
            {
                string path;
                ProjectManager_GetCurrentFilePath(out path);
                return path;
            }
        }

        public string TempFolderPath
        {
            get
            {
                string path;
                ProjectManager_GetTempFolderPath(out path);
                return path;
            }
        }


        public BrivaNixErrorCode GetThumbnailOnlyFromProjectFile(string filePath, out Bitmap thumbnail)
        {
            // The native side decides the thumbnail size. The bitmap is allocated to match, so the
            // native writer and this buffer agree on dimensions.
            Rectangle rect = new Rectangle(0, 0, ProjectManager_Thumbnail_Width(), ProjectManager_Thumbnail_Height());
            thumbnail = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            // 32bpp ARGB rows carry no padding, so the locked buffer is width*4 bytes per row. For
            // example, a 256x256 thumbnail is 262,144 bytes that the native call fills through
            // Scan0.
            BitmapData bitmapData = thumbnail.LockBits(rect, ImageLockMode.WriteOnly, thumbnail.PixelFormat);
            BrivaNixErrorCode errorCode = ProjectManager_ExtractThumbnailFromProjectFile(filePath, bitmapData.Scan0);
            // Unlocking commits the written pixels. The bitmap is handed back even when errorCode
            // reports a failure, so callers should check the code before using the image.
            thumbnail.UnlockBits(bitmapData);
            return errorCode;
        }

        public BrivaNixErrorCode GetProjectNameFromProjectPath(string path, ref string name)
        {
            // The incoming value of name is discarded, because it is passed on as an out parameter
            // and overwritten by the native result.
            return ProjectManager_ExtractProjectNameFromProjectFile(path, out name);
        }

        public List<string> GetTemporarySavedProjectsList()
        {
            string[] list;
            // Asks for at most 40 entries, returned as a SafeArray of BSTRs that the marshaler
            // converts to a string array. The error code is not inspected.
            ProjectManager_GetTemporarySavedProjectsList(out list, 40);

            var result = new List<string>();

            // A null array becomes an empty list, so callers always receive a non-null List.
            if (list != null)
            {
                result.AddRange(list);
            }

            return result;
        }

        #region
        [DllImport("BevelComponents.dll", EntryPoint = "ProjectManager_Instance")]
        static extern System.IntPtr ProjectManager_Instance();

        [DllImport("BevelComponents.dll", EntryPoint = "ProjectManager_DeleteInstance")]
        static extern System.IntPtr ProjectManager_DeleteInstance();

        /// <summary>
        /// CharSet.Unicode makes strings marshal as UTF-16, and the pointer parameter is why these
        /// imports are marked unsafe.
        /// </summary>
        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_CreateProject(string filePath, string projectName, System.IntPtr* handle);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_LoadProject(string filePath, System.IntPtr* handle);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_LoadProjectFromTempFolder(string filePath, System.IntPtr* handle);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_UnloadProject();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_SaveProject();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern BrivaNixErrorCode ProjectManager_SaveProjectToNewFolder(string filePath);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern bool ProjectManager_ProjectNeedSaving();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern bool ProjectManager_HasArchivePath();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        unsafe static private extern System.IntPtr ProjectManager_GetSceneGraph();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static internal extern int ProjectManager_Thumbnail_Width();

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static internal extern int ProjectManager_Thumbnail_Height();

        /// <summary>
        /// The path comes back as a BSTR, which the marshaler turns into a managed string.
        /// </summary>
        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static internal extern void ProjectManager_GetCurrentFilePath([MarshalAs(UnmanagedType.BStr)] out string path);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static private extern void ProjectManager_GetTempFolderPath([MarshalAs(UnmanagedType.BStr)] out string path);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static private extern BrivaNixErrorCode ProjectManager_ExtractThumbnailFromProjectFile(string filePath, System.IntPtr outputThumbnail);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static private extern BrivaNixErrorCode ProjectManager_GetTemporarySavedProjectsList([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] list, int maxSize);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        static private extern BrivaNixErrorCode ProjectManager_ExtractProjectNameFromProjectFile(string filePath, [MarshalAs(UnmanagedType.BStr)] out string outputName);

        #endregion
    }
}
