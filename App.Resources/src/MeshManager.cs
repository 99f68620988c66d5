using BrivaNix;

namespace App.Resources
{
    /// <summary>
    /// The page's side of the current project: its creation on the web UI, and the project's
    /// contents, saved through ProjectManager.
    /// </summary>
    public sealed class MeshManager
    {
        public Creation Creation { get; } = new Creation();

        public BrivaNixErrorCode ExportProjectContents()
        {
            return ProjectManager.Instance.SaveProject();
        }
    }
}
