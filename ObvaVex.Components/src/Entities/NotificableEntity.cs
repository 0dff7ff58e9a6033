using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvaVex.Components.Entities
{
    /// <summary>Base class of the entities that notify the changes of their properties.</summary>
    public class NotificableEntity : DisposableEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Occurs when a property value is about to change.</summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        /// <param name="propertyName">Name of the changed property.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the field to the value and notifies the change when the value is different.</summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Backing field of the property.</param>
        /// <param name="value">New value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>True if the value has changed.</returns>
        protected virtual bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
