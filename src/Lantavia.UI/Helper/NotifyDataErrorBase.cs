/*
 * Gives view models INotifyDataErrorInfo support by keeping a list of messages per property name
 * and raising ErrorsChanged whenever a property's list changes, so bound controls refresh.
 * Subclasses call AddError and ClearErrors during validation.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lantavia.UI.ViewModels;

namespace Lantavia.UI.Helper
{
    public class NotifyDataErrorBase : ViewModelBase, INotifyDataErrorInfo
    {
        public event System.EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// A key exists only while it holds at least one message, because ClearErrors removes the
        /// whole entry; HasErrors relies on that.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new();

        public bool HasErrors => _errors.Any();

        public IEnumerable GetErrors(string? propertyName)
        {
            if (propertyName == null || !_errors.ContainsKey(propertyName))
            {
                // A null name yields an empty sequence rather than errors for the whole object.
                return Enumerable.Empty<object>();
            }

            return _errors[propertyName];
        }

        protected void AddError(string propertyName, string error)
        {
            if (!_errors.ContainsKey(propertyName))
            {
                _errors[propertyName] = new List<string>();
            }

            _errors[propertyName].Add(error);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected void ClearErrors(string propertyName)
        {
            if (_errors.ContainsKey(propertyName))
            {
                _errors.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        public void ClearAllErrors()
        {
            if (_errors.Count > 0)
            {
                // Keys are copied before clearing so listeners can still be told which properties
                // lost their errors.
                var propertyNames = _errors.Keys.ToList();
                _errors.Clear();

                foreach (var propertyName in propertyNames)
                {
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                }

            }
        }
    }
}
