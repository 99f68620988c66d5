using FENVOTRO.Util;

namespace BrivaNix
{
  /// <summary>
  /// Dummy task is used to unblock calls to MFTaskManager::GetCurrentTask() when no MFTask is active so a
  /// BrivaNix function could throw an error. This task is not real and gets unregistered in Stop.
  /// </summary>
  public class DummyTask : IMFTask
  {
    /// <summary>
    /// Registers itself as the current task on construction. Stop must be called to unregister it.
    /// </summary>
    public DummyTask()
    {
      MFTaskManager.RegisterCurrentTask(this);
    }

    public BrivaNixErrorCode Join()
    {
      // Always reports no error, because there is no real work to wait on.
      return BrivaNixErrorCode.No_Error;
    }

    public void Stop()
    {
      MFTaskManager.UnregisterTask(this);
    }
  }

}
