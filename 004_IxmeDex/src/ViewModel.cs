using System.ComponentModel;

namespace IxmeDex
{
    /// <summary>
    /// Базовый класс моделей представления: уведомляет привязки об изменении свойств.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
