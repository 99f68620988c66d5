using FENVOTRO.Util;
using System;
using System.Runtime.InteropServices;
using FENVOTRO.Util.Bevel;

namespace BrivaNix
{
    public class MFTask : SharedObject, IMFTask
    {
        #region members

        /// <summary>
        /// local callback
        /// </summary>
        private ProgressDelegate _progressCallback;
        /// <summary>
        /// local callback
        /// </summary>
        private VerboseProgressDelegate _verboseProgressCallback;
        bool m_disposed;

        private delegate void VerboseProgressDelegate(float value, string message);
        private delegate void ProgressDelegate(float value);

        #endregion

        #region p/invoke
        [DllImport("BevelComponents.dll")]
        private extern static void MFTask_Stop(IntPtr task);

        [DllImport("BevelComponents.dll")]
        private extern static BrivaNixErrorCode MFTask_Join(IntPtr task);

        [DllImport("BevelComponents.dll")]
        private extern static void MFTask_Delete(IntPtr mflowTask);

        [DllImport("BevelComponents.dll")]
        private extern static int MFTask_RegisterProgressCallback(IntPtr mflowTask, IntPtr callback);

        [DllImport("BevelComponents.dll")]
        private extern static int MFTask_RegisterVerboseProgressCallback(IntPtr mflowTask, IntPtr callback);
        #endregion

        /// <param name="task">native pointer to task</param>
        private MFTask(IntPtr task) : base(task)
        {
            // Both delegates are held in fields so the GC never collects a callback that native
            // code still points at.
            _progressCallback = ProgressReported;
            _verboseProgressCallback = ProgressReported;
            // Only the verbose callback is registered; the plain progress delegate is kept but
            // never handed to native code.
            MFTask_RegisterVerboseProgressCallback(_object, Marshal.GetFunctionPointerForDelegate(_verboseProgressCallback));
        }

        /// <summary>
        /// Wraps a native task pointer and registers the new object
        /// with the task manager.
        /// </summary>
        /// <param name="task">native pointer to task</param>
        /// <returns>allocated IMFTask</returns>
        internal static MFTask Create(IntPtr task)
        {
            var tsk = new MFTask(task);
            MFTaskManager.RegisterCurrentTask(tsk);
            return tsk;
        }

        /// <summary>
        /// Sets stop marker to the task
        /// </summary>
        public void Stop()
        {
            MFTask_Stop(_object);
        }

        /// <summary>
        /// Wait until the task has been finished return the result
        /// of the operation.
        /// </summary>
        /// <returns>the result of the operation</returns>
        public BrivaNixErrorCode Join()
        {
            var result = MFTask_Join(_object);

            // The task is unregistered only through Join, so a task that is stopped but never
            // joined stays with the manager.
            MFTaskManager.UnregisterTask(this);

            return result;
        }

        /// <summary>
        /// Progress report callback.
        /// </summary>
        /// <param name="value">Current progress as a fraction</param>
        public void ProgressReported(float value)
        {
            Console.WriteLine("Progress: " + 100 * value + "%");
        }

        public void ProgressReported(float value, string message)
        {
            // A value of 0.5 prints "Progress: 50%" followed by a tab and the message.
            Console.WriteLine("Progress: " + Convert.ToInt32(100*value) + "% \t" + message);
        }

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (_object != IntPtr.Zero)
                {
                    // The native task is deleted once; zeroing the pointer stops a second delete
                    // from a repeated Dispose.
                    MFTask_Delete(_object);

                    _object = IntPtr.Zero;
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
