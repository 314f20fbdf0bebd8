/*
 * Runs each added task at once on the calling thread, with no access check.
 */
namespace ColossalFramework.Threading
{
    public class NullDispatcher : DispatcherBase
    {
        protected override void CheckAccessLimitation()
        {
        }

        internal override void AddTask(Task task)
        {
            task.InternalExecute();
        }

        public static NullDispatcher Null = new NullDispatcher();
    }
}
