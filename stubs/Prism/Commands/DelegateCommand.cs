// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Commands.DelegateCommand / DelegateCommand<T>), written from its callers.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command that calls delegates taking the command parameter as <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The parameter type.</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        /// <summary>
        /// Makes a command that can always execute.
        /// </summary>
        /// <param name="executeMethod">Called on Execute.</param>
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        /// <summary>
        /// Makes a command.
        /// </summary>
        /// <param name="executeMethod">Called on Execute.</param>
        /// <param name="canExecuteMethod">Called on CanExecute; null means always.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Never raised: nothing asks a command to tell its users that its answer changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Tells whether the command can execute with the parameter.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns>The result of the can-execute delegate, or true when there is none.</returns>
        public bool CanExecute(object parameter)
        {
            return this.canExecuteMethod == null || this.canExecuteMethod((T)parameter);
        }

        /// <summary>
        /// Calls the execute delegate with the parameter.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            this.executeMethod((T)parameter);
        }
    }

    /// <summary>
    /// A command that calls delegates without a parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        /// <summary>
        /// Makes a command that can always execute.
        /// </summary>
        /// <param name="executeMethod">Called on Execute.</param>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null)
        {
        }

        /// <summary>
        /// Makes a command.
        /// </summary>
        /// <param name="executeMethod">Called on Execute.</param>
        /// <param name="canExecuteMethod">Called on CanExecute; null means always.</param>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(parameter => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : parameter => canExecuteMethod())
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
        }
    }
}
