using System;
using System.Collections;
using System.Threading;

namespace ColossalFramework.Threading
{
	/// <summary>
	/// A unit of work that a dispatcher runs once. Execute may hand back an enumerator, which is then run to
	/// its end before the task counts as ended.
	/// </summary>
	public abstract class Task
	{
		private readonly ManualResetEvent m_EndedEvent = new ManualResetEvent(false);
		private readonly object m_Lock = new object();
		private bool m_HasStarted;
		private volatile bool m_IsEnding;
		private volatile bool m_HasEnded;
		private volatile bool m_HasSucceeded;

		/// <summary>
		/// Lower numbers run first.
		/// </summary>
		public int priority;

		public bool isEnding
		{
			get { return m_IsEnding; }
		}

		public bool hasEnded
		{
			get { return m_HasEnded; }
		}

		public bool hasSucceeded
		{
			get { return m_HasSucceeded; }
		}

		protected abstract IEnumerator Execute();

		public abstract TResult Wait<TResult>();

		public abstract TResult WaitForSeconds<TResult>(float seconds);

		public abstract TResult WaitForSeconds<TResult>(float seconds, TResult defaultReturnValue);

		public abstract object rawResult { get; }

		/// <summary>
		/// Runs the task on the calling thread unless it has started already.
		/// </summary>
		internal void InternalExecute()
		{
			lock (m_Lock)
			{
				if (m_HasStarted)
					return;
				m_HasStarted = true;
			}
			try
			{
				IEnumerator enumerator = Execute();
				m_IsEnding = true;
				while (enumerator != null && enumerator.MoveNext())
				{
				}
				m_HasSucceeded = true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Task failed: " + e);
			}
			finally
			{
				m_IsEnding = true;
				m_HasEnded = true;
				m_EndedEvent.Set();
			}
		}

		/// <summary>
		/// Blocks until the task has ended; a task that no thread has picked up yet runs here.
		/// </summary>
		public void Wait()
		{
			InternalExecute();
			m_EndedEvent.WaitOne();
		}

		/// <summary>
		/// Blocks until the task has ended or the time is up; true when it has ended.
		/// </summary>
		public bool WaitForSeconds(float seconds)
		{
			return m_EndedEvent.WaitOne(TimeSpan.FromSeconds(seconds));
		}

		public Task Run(DispatcherBase target)
		{
			target.AddTask(this);
			return this;
		}

		/// <summary>
		/// Runs the task on the task distributor's worker threads.
		/// </summary>
		public Task Run()
		{
			return Run(ThreadHelper.taskDistributor);
		}
	}
}
