using System;

using IxmeDex.Models;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Визуальное представление команд управления контроллером
    /// </summary>
    class DeviceControlViewModel : ViewModel, IDeviceViewModel
    {
        #region Fields

        private readonly Communicator commDev;

        private bool isVisible;

        #endregion // Fields

        #region Class Constructor

        /// <summary>
        /// Инициализация ModelView для команд управления контроллером
        /// </summary>
        /// <param name="commDev">связь с менеждером взаимодействия с контроллером</param>
        public DeviceControlViewModel(Communicator commDev)
        {
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev)); // проверка сторонних данных
        }

        #endregion // Class Constructor

        #region IDeviceViewModel

        /// <summary>
        /// Название страницы команд управления
        /// </summary>
        public String Title => Culture.Strings.ControlCommandsPageTitle;


        /// <summary>
        /// Активация представления
        /// </summary>
        public Boolean Visible
        {
            get => isVisible;
            // Property change is raised on every set, even when the value is the same.
            set
            {
                isVisible = value;
                OnPropertyChanged("Visible");
            }
        }


        /// <summary>
        /// Режим работы данного представления
        /// </summary>
        public DeviceViewMode Mode => DeviceViewMode.Control;


        /// <summary>
        /// Регистрация событий
        /// </summary>
        public void EventRegistry()
        { }

        /// <summary>
        /// Снятие регистрации событий
        /// </summary>
        public void EventDeregistry()
        { }

        #endregion // IDeviceViewModel
    }
}
