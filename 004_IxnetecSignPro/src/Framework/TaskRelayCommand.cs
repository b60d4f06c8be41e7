/*
 * ICommand implementations that run an async delegate, one with a typed parameter and one without.
 * Execute awaits the delegate and uses a flag to drop calls made while a run is still pending. The
 * flag is cleared in finally, so a faulted task does not block later runs. CanExecute consults
 * only the optional predicate and never the flag, and CanExecuteChanged fires only through
 * RaiseCanExecuteChanged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixnetec.SignPro.Framework
{
	public class TaskRelayCommand<T> : ICommand
	{
		private readonly Func<T, Task> _task;

		private readonly Func<T, bool> _canExecute;

		private bool _isExecuting = false;

		public TaskRelayCommand(Func<T, Task> task) : this(task, null)
		{

		}

		public TaskRelayCommand(Func<T, Task> task, Func<T, bool> canExecute)
		{
			_task = task ?? throw new ArgumentNullException(nameof(task));
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// The parameter is cast to T, so a null parameter throws when T is a non-nullable
			// value type.
			return _canExecute == null || _canExecute((T)parameter);
		}

		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Because this is async void, an exception from the task surfaces on the caller's
		/// synchronization context after the flag is reset.
		/// </summary>
		public async void Execute(object parameter)
		{
			if (!_isExecuting)
			{
				_isExecuting = true;
				try
				{
					await _task((T)parameter);
				}
				finally
				{
					_isExecuting = false;
				}
			}
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace Ixnetec.SignPro.Framework
{
	/// <summary>
	/// ICommand over a parameterless async delegate. IsExecuting is true while a run is awaiting,
	/// and Execute ignores calls until it ends.
	/// </summary>
	public class TaskRelayCommand : ICommand
	{
		private readonly Func<Task> _task;

		private readonly Func<bool> _canExecute;

		public TaskRelayCommand(Func<Task> task) : this(task, null)
		{

		}

		public TaskRelayCommand(Func<Task> task, Func<bool> canExecute)
		{
			_task = task ?? throw new ArgumentNullException(nameof(task));
			_canExecute = canExecute;
		}

		public bool IsExecuting { get; private set; }

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}

		public event EventHandler CanExecuteChanged;

		public async void Execute(object parameter)
		{
			if (!IsExecuting)
			{
				IsExecuting = true;
				try
				{
					await _task();
				}
				finally
				{
					IsExecuting = false;
				}
			}
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
