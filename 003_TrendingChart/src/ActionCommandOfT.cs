using System;
using System.Windows.Input;

namespace TrendingChart
{
    /// <summary>
    /// An ICommand that runs an Action&lt;T&gt; with the command parameter; it can always execute.
    /// </summary>
    public class ActionCommand<T> : ICommand
    {
        private readonly Action<T> action;

        public ActionCommand(Action<T> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            this.action = action;
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action with the parameter cast to T (a null parameter passes default(T)).
        /// </summary>
        public void Execute(object parameter)
        {
            action(parameter == null ? default(T) : (T)parameter);
        }
    }
}
