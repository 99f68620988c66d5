/*
 * Wraps a native command result pointer and reads from BevelComponents.dll its return code and,
 * for the UI variant, four float slider values. Codes are checked against
 * BrivaNixCommandReturnCode before casting, both on a wrapped object and, through ReadCommandCode,
 * on a raw pointer. Dispose deletes the native result once and zeroes the pointer.
 */
using System;
using System.Runtime.InteropServices;
using FENVOTRO.Util.Primitives;
using OpenTK;

namespace BrivaNix
{
  public class CommandResult : SharedObject, IDisposable
  {
    #region C# Wrapper

    private bool _disposed;

    internal CommandResult(IntPtr result) : base(result) { }

    public BrivaNixCommandReturnCode Code
    {
      get
      {
        int code = CommandResult_GetCode(_object);

        // Codes missing from BrivaNixCommandReturnCode throw instead of being cast to an undefined
        // enum value.
        if (Enum.IsDefined(typeof(BrivaNixCommandReturnCode), code))
          return (BrivaNixCommandReturnCode)code;

        throw new Exception(string.Format("Invalid code {0} is returned from CommandResult_GetCode!", code));
      }
    }

    #endregion

    #region DLL Imports

    [DllImport("BevelComponents.dll", EntryPoint = "CommandResult_GetCode")]
    private static extern int CommandResult_GetCode(IntPtr result);

    [DllImport("BevelComponents.dll", EntryPoint = "CommandResult_Delete")]
    private static extern void CommandResult_Delete(IntPtr result);
    #endregion


    /// <summary>
    /// Static form of Code for a raw pointer, used before the pointer is wrapped so the caller can
    /// choose CommandResult or CommandResultWithUIValues.
    /// </summary>
    internal static BrivaNixCommandReturnCode ReadCommandCode(IntPtr ptr)
    {
      int code = CommandResult_GetCode(ptr);

      if (Enum.IsDefined(typeof(BrivaNixCommandReturnCode), code))
        return (BrivaNixCommandReturnCode)code;

      throw new Exception(string.Format("Invalid code {0} is returned from CommandResult_GetCode!", code));
    }

    protected virtual void Dispose(bool disposing)
    {
      // _disposed turns repeated calls into no-ops, and zeroing _object leaves no stale pointer in
      // the object after deletion.
      if (!_disposed)
      {
        if (_object != IntPtr.Zero)
        {
          CommandResult_Delete(_object);
          _object = IntPtr.Zero;
        }

        _disposed = true;
      }
    }

    public void Dispose()
    {
      // Dispose of current object.
      Dispose(true);

      // Clean up, prevent the finalizer from running.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Result for the point-status-with-UI command code. Each property reads its value from native
  /// code on every access rather than caching it.
  /// </summary>
  public class CommandResultWithUIValues : CommandResult
  {
    #region C# Wrapper

    internal CommandResultWithUIValues(IntPtr result) : base(result) { }

    public float AutoClean => CommandResultWithUIValues_AutoClean(_object);
    public float CropTop => CommandResultWithUIValues_CropTop(_object);
    public float CropBottom => CommandResultWithUIValues_CropBottom(_object);
    public float CropRadius => CommandResultWithUIValues_CropRadius(_object);

    #endregion

    #region DLL Imports
    [DllImport("BevelComponents.dll", EntryPoint = "CommandResultWithUIValues_AutoClean")]
    private static extern float CommandResultWithUIValues_AutoClean(IntPtr result);

    [DllImport("BevelComponents.dll", EntryPoint = "CommandResultWithUIValues_CropTop")]
    private static extern float CommandResultWithUIValues_CropTop(IntPtr result);

    [DllImport("BevelComponents.dll", EntryPoint = "CommandResultWithUIValues_CropBottom")]
    private static extern float CommandResultWithUIValues_CropBottom(IntPtr result);

    [DllImport("BevelComponents.dll", EntryPoint = "CommandResultWithUIValues_CropRadius")]
    private static extern float CommandResultWithUIValues_CropRadius(IntPtr result);

    #endregion
  }
}
