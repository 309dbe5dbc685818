/*
 * Wraps a parameterless action, or an action taking a state object, as a TaskBase whose RunImpl
 * invokes whichever delegate was stored.
 */
namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Task without a TResult.
    /// </summary>
    public class Task : TaskBase
    {
        private readonly object m_Operation;

        public Task(Action action)
        {
            this.m_Operation = action;
        }

        public Task(System.Action<object> action, object state)
        {
            this.m_Operation = action;
            this.State = state;
        }

        /// <summary>
        /// Action here resolves to the parameterless delegate declared in the Utility namespace,
        /// which is why the state-taking form is written out as System.Action&lt;object&gt;. When
        /// the first cast fails, State is passed to that second delegate.
        /// </summary>
        protected override void RunImpl()
        {
            Action action = this.m_Operation as Action;
            if (action != null)
            {
                action();
                return;
            }

            System.Action<object> actionWithstate =
                this.m_Operation as System.Action<object>;
            actionWithstate(this.State);
        }
    }
}
