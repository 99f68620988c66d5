using System;
using System.Threading;
using FENVOTRO.Util;

namespace BrivaNix
{
    public partial class FileExporter
    {
        public partial class FuncAsIMFTask
        {
            /// <summary>
            /// Runs the func on the caller's thread with the task's token and unregisters the task.
            /// </summary>
            public BrivaNixErrorCode Join()
            {
                BrivaNixErrorCode result;
                try
                {
                    result = m_func(CancellationToken) ? BrivaNixErrorCode.No_Error : BrivaNixErrorCode.UnspecifiedException;
                }
                catch (OperationCanceledException)
                {
                    result = BrivaNixErrorCode.MFTask_TaskCancelled;
                }
                catch (Exception e)
                {
                    Logger.Log("Task failed.", e, LogLevel.Error);
                    result = BrivaNixErrorCode.Exception;
                }

                MFTaskManager.UnregisterTask(this);
                return result;
            }
        }
    }
}
