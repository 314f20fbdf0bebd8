using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace ColossalFramework.Threading
{
	/// <summary>
	/// Wraps a delegate with a typed result. Every constructor reduces its input to one
	/// Func&lt;Task, T&gt;.
	/// </summary>
	public class Task<T> : Task
	{
		/// <summary>
		/// The function
		/// </summary>
		private Func<Task, T> m_Function;

		/// <summary>
		/// The result
		/// </summary>
		private T m_Result;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="function">The function.</param>
		public Task(Func<Task, T> function)
		{
			this.m_Function = function;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="function">Function.</param>
		public Task(Func<T> function) : this((Task t) => function())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="action">The action.</param>
		public Task(Action<Task> action) : this(delegate(Task t)
		{
			// Action forms give default(T) as their result.
			action(t);
			return default(T);
		})
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="action">Action.</param>
		public Task(Action action) : this(delegate(Task t)
		{
			action();
			return default(T);
		})
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="enumerator">The enumerator.</param>
		public Task(IEnumerator enumerator) : this((Task t) => (T)enumerator)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="type">Type of the class containing the function.</param>
		/// <param name="methodName">Method name</param>
		/// <param name="args">Arguments.</param>
		public Task(Type type, string methodName, params object[] args)
		{
			// Only static methods are searched, and overloads are not told apart by args; a
			// missing method throws here, not when run.
			MethodInfo method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			if (method == null)
			{
				throw new ArgumentException("No method match.", "methodName");
			}
			this.m_Function = ((Task t) => (T)method.Invoke(null, args));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ColossalFramework.Threading.Task`1" /> class.
		/// </summary>
		/// <param name="obj">Object on which method will be called.</param>
		/// <param name="methodName">Method name.</param>
		/// <param name="args">Arguments.</param>
		public Task(object obj, string methodName, params object[] args)
		{
			// The method is looked up on the runtime type of obj, so overrides in derived types
			// are found.
			MethodInfo method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			if (method == null)
			{
				throw new ArgumentException("No method match.", "methodName");
			}
			this.m_Function = ((Task t) => (T)method.Invoke(obj, args));
		}

		protected override IEnumerator Execute()
		{
			this.m_Result = this.m_Function(this);
			// An IEnumerator result is handed back to the dispatcher as a coroutine to run; any
			// other result ends execution here.
			if (this.m_Result is IEnumerator)
			{
				return (IEnumerator)this.m_Result;
			}
			return null;
		}

		/// <summary>
		/// Wait tells the main thread to wait for the completion of this task and returns its result. This can be called from the main thread only.
		/// Note that calling 'Wait' will increase the priority of the task id it was not being processed in its own task thread.
		/// </summary>
		/// <returns>
		/// The result of the task. If the task has not stared yet, it will be started just for this purpose.
		/// </returns>
		public override TResult Wait<TResult>()
		{
			// Lowering the number raises priority, and each call lowers it again.
			this.priority--;
			return (TResult)((object)this.result);
		}

		/// <summary>
		/// Waits for the task up to a specified number of seconds.
		/// Calling this guarantees that even no task thread picked up the task on time, it will get processed from main thread within a slightest period of time if there are other tasks to process.
		/// </summary>
		/// <param name="seconds">
		/// The time to wait in seconds.
		/// </param>
		/// <returns>
		/// The result of the task if it finished in the given period of time, null otherwise.
		/// </returns>
		public override TResult WaitForSeconds<TResult>(float seconds)
		{
			this.priority--;
			return this.WaitForSeconds<TResult>(seconds, default(TResult));
		}

		/// <summary>
		/// Waits for the task up to a specified number of seconds.
		/// Calling this guarantees that even no task thread picked up the task on time, it will get processed from main thread within a slightest period of time if there are other tasks to process.
		/// </summary>
		/// <param name="seconds">
		/// The time to wait in seconds.
		/// </param>
		/// <returns>
		/// The result of the task if it finished in the given period of time, null otherwise.
		/// </returns>
		public override TResult WaitForSeconds<TResult>(float seconds, TResult defaultReturnValue)
		{
			// Waiting is skipped for a task that has ended. A failed or unfinished task gives
			// defaultReturnValue, not an exception.
			if (!this.hasEnded)
			{
				this.WaitForSeconds(seconds);
			}
			if (this.hasSucceeded)
			{
				return (TResult)((object)this.m_Result);
			}
			return defaultReturnValue;
		}

		/// <summary>
		/// Gets the raw result (boxed) of 'Execute' method after the execution has finished. 
		/// </summary>
		public override object rawResult
		{
			get
			{
				// Reading the result before the task ends blocks in Wait.
				if (!this.isEnding)
				{
					this.Wait();
				}
				return this.result;
			}
		}

		public T result
		{
			get
			{
				if (!this.isEnding)
				{
					this.Wait();
				}
				return this.m_Result;
			}
		}

		/// <summary>
		/// Allows for nested tasks inside 'Execute' method. Call this instead of 'Spawn'.
		/// </summary>
		/// <param name="target">Dispatcher to which the task should be passed on.</param>
		public new Task<T> Run(DispatcherBase target)
		{
			base.Run(target);
			return this;
		}

		/// <summary>
		/// Allows for nested tasks inside 'Execute' method. Call this instead of 'Spawn'.
		/// </summary>
		public new Task<T> Run()
		{
			base.Run();
			return this;
		}
	}
}
