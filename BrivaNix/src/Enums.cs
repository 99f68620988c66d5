/*
 * Declares shared types for the BrivaNix namespace: export format and kind selectors, the IMFTask
 * contract for a cancellable task that Join runs to an error code, command and error result codes,
 * observable-property tags, per-point statuses, brush modes, a cylinder-bounds struct and a
 * float-callback delegate.
 */
namespace BrivaNix
{
    public struct CylindricalBounds
    {
        public float top, bottom, radius;
    }

    public enum ExportFileType : uint
    {
        OBJ = 0,
        PLY = 1,
        XYZ = 2,
        STL = 3,
        GLTF2 = 4,
        DAE = 5
    }

    public enum ExportType
    {
        None,
        PointCloud,
        Mesh,
    }

    public interface IMFTask 
    {
        /// <summary>
        /// TexturingTask runs its whole job inside this call and reports the outcome as an error
        /// code rather than throwing.
        /// </summary>
        BrivaNixErrorCode Join();
        void Stop();
    }

    // Return codes for the commands
    public enum BrivaNixCommandReturnCode
    {
        // undo redo heavy
        CommandEmptyCommand = 0,
        /// <summary>
        /// The members after CommandEmptyCommand count up from 1, so CommandChangeGraphicDelete is
        /// 6; the failure codes are explicit negatives and cannot collide with them.
        /// </summary>
        CommandChangeGraphicName,
        CommandChangeGraphicTransform,
        CommandChangeGraphicVisibility,
        CommandChangePointStatus,
        CommandChangePointStatusWithUI,

        CommandChangeGraphicDelete,

        NoUndoPossible = -1,
        NoRedoPossible = -2,
        Exception = -3,
    }

    /// <summary>
    /// Values are implicit: File_Read_Error is 1 and each later member adds one, up to
    /// UnspecifiedException at 16, so inserting a member renumbers all later ones.
    /// </summary>
    public enum BrivaNixErrorCode : uint
    {
        // No error
        No_Error = 0,

        // File IO error
        File_Read_Error,
        File_Write_Error,
        File_Creation_Error,

        // PointCloud Errors
        Pointcloud_Has_No_Points,
        Pointcloud_Inconsistent_Data,
        Pointcloud_Invalid_Name,

        SceneGraph_Inconsistent_Data,
        SceneGraph_ObjectWithSameNameAlreadyExist,
        SceneGraph_NoSceneGraph,

        // Task
        MFTask_NoTask,
        MFTask_AlignmentFailed,
        MFTask_MeshingFailed,
        MFTask_TexturingFailed,
        MFTask_TaskCancelled,

        // Exception
        Exception,
        UnspecifiedException
    }

    public enum ObservableProperty
    {
        // Generic
        Any,

        Visibility = 10,
        Name = 11,
        TransformMat = 12,
        Alignment = 13,
        Deletion = 14,


        PointAdded = 20,
        ImageAdded = 21,
        PointStatuses_Selection = 22,
        PointStatuses_Cleaned = 23,

        SceneGraph_PointCloudAdded = 30,
        SceneGraph_PointCloudRemoved = 31,

        SceneGraph_MeshAdded = 32,
        SceneGraph_MeshRemoved = 33
    }

    public enum PointStatus
    {
        Default,
        Selected_Brush,
        Selected_Cropped,
        Selected_Noisy,
        Cleaned
    }

    public enum BrushMode
    {
        None,
        Add,
        Substract
    }

    public delegate void UpdateCleaningSlider(float value);

}
