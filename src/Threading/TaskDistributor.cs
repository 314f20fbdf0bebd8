/*
 * Starts a fixed set of background worker threads when constructed, at least two by default, all
 * waiting on one shared queue. AddTask appends a task under the queue lock and wakes one waiting
 * worker. Each worker removes the task with the smallest priority number and runs it outside the
 * lock. Being background threads, the workers do not keep the process alive.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ColossalFramework.Threading
{
	/// <summary>
	/// Runs tasks on background worker threads, the lowest priority number first.
	/// </summary>
	public class TaskDistributor : DispatcherBase
	{
		private readonly List<Task> m_Queue = new List<Task>();
		private readonly Thread[] m_Workers;

		public TaskDistributor() : this(System.Math.Max(2, Environment.ProcessorCount))
		{
		}

		public TaskDistributor(int workerCount)
		{
			m_Workers = new Thread[workerCount];
			for (int i = 0; i < workerCount; i++)
			{
				m_Workers[i] = new Thread(WorkerLoop);
				m_Workers[i].IsBackground = true;
				m_Workers[i].Name = "TaskDistributor worker " + i;
				m_Workers[i].Start();
			}
		}

		protected override void CheckAccessLimitation()
		{
		}

		internal override void AddTask(Task task)
		{
			lock (m_Queue)
			{
				m_Queue.Add(task);
				Monitor.Pulse(m_Queue);
			}
		}

		private void WorkerLoop()
		{
			while (true)
			{
				Task next;
				lock (m_Queue)
				{
					while (m_Queue.Count == 0)
						Monitor.Wait(m_Queue);
					// A linear scan in which only a strictly smaller number replaces best, so
					// among equal priorities the earliest queued task wins: priorities 3, 1, 1
					// pick the second task.
					int best = 0;
					for (int i = 1; i < m_Queue.Count; i++)
					{
						if (m_Queue[i].priority < m_Queue[best].priority)
							best = i;
					}
					next = m_Queue[best];
					m_Queue.RemoveAt(best);
				}
				next.InternalExecute();
			}
		}
	}
}
