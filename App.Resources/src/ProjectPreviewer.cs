using BrivaNix;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace App.Resources
{
    /// <summary>
    /// The page's upload state, its buttons and progress bar, and the mesh's OBJ export for the web UI.
    /// </summary>
    public sealed partial class ProjectPreviewer
    {
        private CancellationTokenSource _uploadCancellationTokenSource;
        private readonly MeshManager _meshManager = new MeshManager();

        public ProjectPreviewer()
        {
            InitializeComponent();
        }

        private bool IsUploading
        {
            get { return !WebUIButton.IsEnabled; }
            set { WebUIButton.IsEnabled = !value; }
        }

        private async void WebUIButton_Click(object sender, RoutedEventArgs e)
        {
            await ExportAndOpenWebUIAsync();
        }

        private void CancelUploadButton_Click(object sender, RoutedEventArgs e)
        {
            _uploadCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// 0 to 1 sets the bar; -1 makes it indeterminate.
        /// </summary>
        private void UploadProgressHandler(double progress)
        {
            UploadProgressBar.IsIndeterminate = progress == -1;
            if (progress >= 0)
                UploadProgressBar.Value = progress;
        }

        /// <summary>
        /// Exports the scene's mesh as OBJ, with its texture beside it, into a new temporary folder.
        /// </summary>
        private (string ObjPath, string TexturePath) GenerateObjForWebUIExport()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string objPath = Path.Combine(folder, "model.obj");
            FileExporter.ExportMeshThreaded(SceneGraph.Instance.Meshes.FirstOrDefault(), ExportFileType.OBJ, objPath);
            return (objPath, Path.ChangeExtension(objPath, ".jpg"));
        }
    }
}
