/*
 * Gives view models change notification: SetProperty writes a new value into the caller's backing
 * field and raises PropertyChanged with the calling property's name, skipping unchanged values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lantavia.UI.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T backingField, T value, [CallerMemberName] string propertyName = "")
        {
            // Unchanged values, such as setting 5 over 5, raise no event and return false.
            if (Equals(backingField, value)) return false;

            // The field is assigned before notifying, so handlers read the new value.
            backingField = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
