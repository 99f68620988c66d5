/*
 * Exposes the native command manager in BevelComponents.dll as a process-wide singleton for undo
 * and redo. Undo and Redo call into native code, read the returned result's code and raise
 * UndoExecuted or RedoExecuted with it. They then wrap the pointer in a CommandResultWithUIValues
 * for the point-status-with-UI code, or a plain CommandResult otherwise. Other classes, such as
 * BrushSelector, listen to these events to invalidate their caches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrivaNix
{
  public class CommandManager
  {
    #region C# Wrapper
    public static readonly CommandManager Instance = new CommandManager();

    public event EventHandler<UndoRedoEventArgs> UndoExecuted;
    public event EventHandler<UndoRedoEventArgs> RedoExecuted;

    /// <summary>
    /// Delegates assigned from outside; nothing in this class invokes them.
    /// </summary>
    public UpdateCleaningSlider UpdateCropRadiusSlider;
    public UpdateCleaningSlider UpdateCropTopSlider;
    public UpdateCleaningSlider UpdateCropBottomSlider;
    public UpdateCleaningSlider UpdateCropAutoCleanSlider;

    #endregion


    #region DLL Imports

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_Instance")]
    private static extern IntPtr CommandManager_Instance();

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_DeleteInstance")]
    private static extern void CommandManager_DeleteInstance();

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_Undo")]
    private static extern IntPtr CommandManager_Undo();

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_Redo")]
    private static extern IntPtr CommandManager_Redo();

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_UndoCount")]
    private static extern int CommandManager_UndoCount();

    [DllImport("BevelComponents.dll", EntryPoint = "CommandManager_RedoCount")]
    private static extern int CommandManager_RedoCount();

    #endregion

    public void Release()
    {
      CommandManager_DeleteInstance();
    }

    /// <summary>
    /// Queries the native count on every access, so the value reflects the native stacks at that
    /// moment.
    /// </summary>
    public bool CanUndo => CommandManager_UndoCount() > 0;

    public bool CanRedo => CommandManager_RedoCount() > 0;

    public CommandResult Undo()
    {
      IntPtr result = CommandManager_Undo();

      // Reading the code throws for a value outside BrivaNixCommandReturnCode, in which case no
      // event is raised and no result is returned. The event fires before the result is wrapped,
      // so handlers receive only the code.
      BrivaNixCommandReturnCode code = CommandResult.ReadCommandCode(result);
      UndoExecuted?.Invoke(this, new UndoRedoEventArgs(code));

      if (code == BrivaNixCommandReturnCode.CommandChangePointStatusWithUI)
        return new CommandResultWithUIValues(result);

      return new CommandResult(result);
    }

    public CommandResult Redo()
    {
      IntPtr result = CommandManager_Redo();

      BrivaNixCommandReturnCode code = CommandResult.ReadCommandCode(result);
      RedoExecuted?.Invoke(this, new UndoRedoEventArgs(code));

      if (code == BrivaNixCommandReturnCode.CommandChangePointStatusWithUI)
        return new CommandResultWithUIValues(result);

      return new CommandResult(result);
    }

  }
}
