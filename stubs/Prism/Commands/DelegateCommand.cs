// Stands in for Prism 7.1's Prism.Commands (DelegateCommandBase, DelegateCommand, DelegateCommand<T>).
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command whose CanExecute is asked again only when RaiseCanExecuteChanged is called.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        // The context the command was made on: a change raised on another thread is posted to it.
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A plain flag: false until something sets it.
        /// </summary>
        public bool IsActive { get; set; }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;

            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public override bool CanExecute(object parameter) => _canExecuteMethod();

        public override void Execute(object parameter) => _executeMethod();
    }

    /// <summary>
    /// The parameter is cast to T as it comes: a parameter of another type throws.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public override bool CanExecute(object parameter) => _canExecuteMethod((T)parameter);

        public override void Execute(object parameter) => _executeMethod((T)parameter);
    }
}
