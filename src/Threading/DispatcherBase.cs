using System;

namespace ColossalFramework.Threading
{
	/// <summary>
	/// Something that runs tasks: it checks that the caller may use it, then takes the task.
	/// </summary>
	public abstract class DispatcherBase
	{
		protected abstract void CheckAccessLimitation();

		internal abstract void AddTask(Task task);

		public Task Dispatch(Action action)
		{
			CheckAccessLimitation();
			Task<object> task = new Task<object>(action);
			AddTask(task);
			return task;
		}
	}
}
