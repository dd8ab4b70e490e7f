using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using prirenix.Common.Annotations;

namespace prirenix.Common.Base
{
    /// <summary>
    /// Base class for objects that raise PropertyChanged when one of their properties changes.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns the value and raises <see cref="PropertyChanged"/>, only when the value changes.
        /// </summary>
        /// <typeparam name="T">The type of the property being changed</typeparam>
        /// <param name="field">The field to change.</param>
        /// <param name="value">The new value.</param>
        /// <param name="name">The name of the property (uses <see cref="CallerMemberNameAttribute"/>)</param>
        [NotifyPropertyChangedInvocator]
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
