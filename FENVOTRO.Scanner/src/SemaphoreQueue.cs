/*
 * Wraps a SemaphoreSlim so callers block in Wait until a slot is free and give it back with
 * Release. Each waiter also queues a TaskCompletionSource. A waiter that gets through completes
 * the oldest queued entry, not necessarily its own. Clear cancels every queued entry and releases
 * one slot.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using FENVOTRO.Util;

namespace FENVOTRO.Scanner
{
	/// <summary>
	/// Limits a particular portion of code to a specific number of concurrent threads.
	/// </summary>
	public class SemaphoreQueue
	{
		private SemaphoreSlim _Sema;
		private readonly ConcurrentQueue<TaskCompletionSource<bool>> _WaitingTasks = new ConcurrentQueue<TaskCompletionSource<bool>>();

		public SemaphoreQueue(int initialCount)
		{
			_Sema = new SemaphoreSlim(initialCount);
		}

		public SemaphoreQueue(int initialCount, int maxCount)
		{
			_Sema = new SemaphoreSlim(initialCount, maxCount);
		}

		public int CurrentCount
		{
			get
			{
				return _Sema.CurrentCount;
			}
		}

		public void Wait()
		{
			var completion = new TaskCompletionSource<bool>();
			_WaitingTasks.Enqueue(completion);
			_Sema.Wait();
			if (_WaitingTasks.TryDequeue(out TaskCompletionSource<bool> waitingTask))
			{
				waitingTask.SetResult(true);
			}
		}

		public void Release()
		{
			try
			{
				_Sema.Release();
			}
			catch (SemaphoreFullException ex)
			{
				// Releasing beyond maxCount is logged instead of thrown, so surplus calls, such as
				// those from Clear, return normally.
				Logger.LogAndReport(ex, LogLevel.Error);
			}
		}

		public void Clear()
		{
			while (_WaitingTasks.Count > 0)
			{
				if (_WaitingTasks.TryDequeue(out TaskCompletionSource<bool> waitingTask))
				{
					waitingTask.SetCanceled();
				}
			}
			Release();
		}
	}
}
