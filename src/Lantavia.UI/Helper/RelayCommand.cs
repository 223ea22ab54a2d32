/*
 * Implements WPF ICommand in four forms: synchronous and asynchronous, each without a parameter
 * and with a typed parameter. Every form stores an execute delegate and an optional predicate, and
 * CanExecute is true when no predicate was given. The async forms keep an _isExecuting flag that
 * makes CanExecute false while the awaited task runs, and they raise CanExecuteChanged before and
 * after the run so bound controls disable and re-enable. Only RelayCommand<T> relies on WPF's
 * CommandManager for re-queries; the other forms raise the event themselves.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;


namespace Lantavia.UI.Helper
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;
        private ICommand cancelCommand;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            // Rejecting a null action here means Execute never has to check for one.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }
        public RelayCommand( ICommand cancelCommand)
        {
           
            this.cancelCommand = cancelCommand;
            // The wrapped command is always run with a null parameter, and because no predicate is
            // stored, CanExecute reports true whatever the wrapped command's own CanExecute says.
            _execute = () => cancelCommand?.Execute(null);
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
        public void Execute(object? parameter)
        {
            _execute();
        }
            
        public event EventHandler? CanExecuteChanged;



        // فراخوانی تغییر وضعیت CanExecute به صورت دستی
        public void RaiseCanExecuteChanged()
        {
            // Nothing raises this on its own, so callers must invoke it when the predicate's
            // inputs change or bound controls keep their old enabled state.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T>? _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// The parameter must be a T: another type throws InvalidCastException, and a null
        /// parameter throws when T is a value type.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute((T)parameter);

        public void Execute(object? parameter) => _execute((T)parameter);

        public event EventHandler? CanExecuteChanged
        {
            // Forwarding to RequerySuggested lets WPF re-query CanExecute on its own input and
            // focus changes, with no manual raise method needed.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }

    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool>? _canExecute;
        private bool _isExecuting;
        private FinancialYear currentFinancialYear;

        public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }
        public AsyncRelayCommand( FinancialYear currentFinancialYear)
        {
           
           this.currentFinancialYear = currentFinancialYear;
           _execute = () => Task.CompletedTask;
        }

        public bool CanExecute(object? parameter)
        {
            // Stays false while a run is in progress, so a second click during an awaited task is
            // ignored.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async void Execute(object? parameter)
        {
            // The check is repeated here because Execute can be called directly without a prior
            // CanExecute.
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                    // Because the method is async void, an exception from the task is not returned
                    // to the caller; it is rethrown on the captured context after the finally
                    // block has reset the flag.
                    await _execute();
                }
                finally
                {
                    _isExecuting = false;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler? CanExecuteChanged;
    }
    public class AsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Predicate<T>? _canExecute;
        private bool _isExecuting;

        public AsyncRelayCommand(Func<T, Task> execute, Predicate<T>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            // The cast rules of RelayCommand<T> apply here too, and the busy flag is checked
            // before the predicate so the predicate is not called during a run.
            return !_isExecuting && (_canExecute == null || _canExecute((T)parameter));
        }

        public async void Execute(object? parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    RaiseCanExecuteChanged();
                    await _execute((T)parameter);
                }
                finally
                {
                    _isExecuting = false;
                    RaiseCanExecuteChanged();
                }
            }
        }

        public event EventHandler? CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
