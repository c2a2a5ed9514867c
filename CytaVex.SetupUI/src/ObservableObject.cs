using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CytaVex.SetupUI
{
    /// <summary>
    /// The change notification the setup's view models raise for their bindings.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises the change; false, and no change raised, when it was already equal.</summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            Raise(propertyName);
            return true;
        }

        protected void Raise(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
