using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

namespace EvreNor
{
    /// <summary>
    /// Base class to use if a property is required with INotifyPropertyChanged
    /// </summary>
    public class NotifyProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one event per given name, in argument order; with no names or no subscribers,
        /// nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
