using System;
using System.Windows.Input;

namespace TrendingChart
{
    /// <summary>
    /// An ICommand that runs an Action; it can always execute.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action action;

        public ActionCommand(Action action)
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
        /// Runs the action; the parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            action();
        }
    }
}
