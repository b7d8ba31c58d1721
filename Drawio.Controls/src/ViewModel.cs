/*
 * Abstract base that gives derived view models one helper for raising PropertyChanged by property
 * name.
 */
using System.ComponentModel;

namespace Drawio
{
    public abstract class ViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            // The null-conditional call skips raising when nothing has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

    }
}
