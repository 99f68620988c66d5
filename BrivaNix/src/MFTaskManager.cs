using System.Collections.Generic;

namespace BrivaNix
{
    /// <summary>
    /// Keeps the tasks that run: each registers itself when it starts and unregisters when it ends.
    /// </summary>
    public static class MFTaskManager
    {
        private static readonly List<IMFTask> m_tasks = new List<IMFTask>();

        public static void RegisterCurrentTask(IMFTask task)
        {
            lock (m_tasks)
                m_tasks.Add(task);
        }

        public static void UnregisterTask(IMFTask task)
        {
            lock (m_tasks)
                m_tasks.Remove(task);
        }
    }
}
