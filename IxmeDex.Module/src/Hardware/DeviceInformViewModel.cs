using IxmeDex.Culture;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using System;
using System.Windows;

namespace IxmeDex.Hardware
{

    /// <summary>
    /// Модель представления дочернего окна устройства
    /// </summary>
    class DeviceInformViewModel : ViewModel, IDeviceViewModel
    {
        private readonly Communicator commDev;      // коммуникатор для устройства

        private bool isVisible;                     // флаг видимости окна
        private RelayCommand shutdownCommand;       // отключение устройства
        private RelayCommand applyCommand;          // применение проекта в устройстве
        private RelayCommand undoCommand;           // отмена применения проекта

        public string Title => Strings.DeviceInformationPageTitle;      // заголовок вкладки

        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceInformViewModel(Communicator commDev)
        {
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev));
        }

        /// <summary>
        /// Визуализация вкладки устройства
        /// </summary>
        public bool Visible
        {
            get => isVisible;
            set
            {
                // Showing or hiding the tab refreshes every bound value, so the panel shows
                // current data even if events arrived while it was hidden.
                isVisible = value;
                OnPropertyChanged(nameof(Visible));
                OnPropertyChanged(nameof(CommunicationType));
                UpdateProperties();
            }
        }
        
        /// <summary>
        /// Режим отображения окна устройства (для шаблона)
        /// </summary>
        public DeviceViewMode Mode => DeviceViewMode.Inform;

        /// <summary>
        /// Тип интерфейса связи с устройством
        /// </summary>
        public string CommunicationType
        {
            get
            {
                // Any communication type other than Device is shown as the simulator.
                if (commDev.CommExSys == TypeCommExsys.Device)
                    return Strings.DeviceTextB;
                return Strings.SimulatorTextB;
            }
        }

        /// <summary>
        /// Обновить свойства, необходимо вызывать при получении ответа о свойствах устройства
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged(nameof(DeviceType));
            OnPropertyChanged(nameof(FirmwareVersion));
            OnPropertyChanged(nameof(FirmwareRelease));
            OnPropertyChanged(nameof(ProjectName));
            OnPropertyChanged(nameof(ProjectVersion));
            OnPropertyChanged(nameof(ProjectUniqueID));
        }

        /// <summary>
        /// Обновить информацию, полученную события проверки связи
        /// </summary>
        private void UpdateHeartbeatInfo()
        {
            OnPropertyChanged(nameof(DeviceState));
            OnPropertyChanged(nameof(DeviceTime));
            OnPropertyChanged(nameof(ShutdownCommandEnabled));
            OnPropertyChanged(nameof(ApplyCommandEnabled));
            OnPropertyChanged(nameof(UndoCommandEnabled));
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceInfoDispatch()
        {
            // Property change notifications must be raised on the UI thread; calls from
            // communicator threads are re-posted through the dispatcher synchronously and then
            // take the first branch.
            if (Application.Current.Dispatcher.CheckAccess())
                UpdateProperties();
            else
                Application.Current.Dispatcher.Invoke(() => { DeviceInfoDispatch(); });
        }

        /// <summary>
        /// Событие о получении информации об IEC-устройстве
        /// </summary>
        void DoDeviceInfo(object sender, EventArgs e)
        {
            // Device info can arrive on a non-UI thread, so it always goes through the dispatcher.
            DeviceInfoDispatch();
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceLinkDispatch()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                UpdateHeartbeatInfo();
                return;
            }
            Application.Current.Dispatcher.Invoke(() => { DeviceLinkDispatch(); });
        }

        /// <summary>
        /// Событие обработки команд от коммуникатора по связи с устройством
        /// </summary>
        void DoCommunicatorAction(object sender, CommunicatorEventArgs e)
        {
            // Every communicator action refreshes state, clock and command availability, whatever
            // the action is.
            DeviceLinkDispatch();
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceHertbeatInfoDispatch()
        {
            if (Application.Current.Dispatcher.CheckAccess())
                UpdateHeartbeatInfo();
            else
                Application.Current.Dispatcher.Invoke(() => { DeviceHertbeatInfoDispatch(); });
        }

        /// <summary>
        /// Событие о проверке связи
        /// </summary>
        void DoDeviceHeartbeat(object sender, EventArgs e)
        {
            DeviceHertbeatInfoDispatch();
        }
        
        /// <summary>
        /// Подключение всех событий из свойств коммуникатора
        /// </summary>
        public void EventRegistry()
        {
            // Each registration must be matched by EventDeregistry, otherwise the communicator
            // keeps this view model alive and keeps updating it.
            commDev.OnDeviceInfo += DoDeviceInfo;
            commDev.OnCommunicatorEvent += DoCommunicatorAction;
            commDev.OnDeviceHeartbeat += DoDeviceHeartbeat;
        }

        /// <summary>
        /// Отключение всех событий из свойств коммуникатора
        /// </summary>
        public void EventDeregistry()
        {
            commDev.OnDeviceInfo -= DoDeviceInfo;
            commDev.OnCommunicatorEvent -= DoCommunicatorAction;
            commDev.OnDeviceHeartbeat -= DoDeviceHeartbeat;
        }

        /// <summary>
        /// Тип устройства
        /// </summary>
        public string DeviceType => commDev.DeviceType;

        /// <summary>
        /// Версия прошивки устройства
        /// </summary>
        public string FirmwareVersion => commDev.FirmwareVersion;

        /// <summary>
        /// Дата выпуска прошивки
        /// </summary>
        public string FirmwareRelease => commDev.FirmwareRelease;

        /// <summary>
        /// Имя загруженного проекта
        /// </summary>
        public string ProjectName => commDev.ProjectName;

        /// <summary>
        /// Версия загруженного проекта
        /// </summary>
        public string ProjectVersion => commDev.ProjectVersion;

        /// <summary>
        /// Идентификатор проекта загруженного в устройство
        /// </summary>
        public string ProjectUniqueID => commDev.ProjectUniqueID.ToUpper();
        
        /// <summary>
        /// Статус устройства
        /// </summary>
        public string DeviceState => commDev.DeviceStateStr;

        /// <summary>
        /// Текущее время в устройстве
        /// </summary>
        public string DeviceTime
        {
            get
            {
                var time = commDev.DeviceTime;
                // A year of 1 means the device time is still the default DateTime, so no clock
                // value has been received yet; an empty string is shown instead.
                if (time.Year != 1)
                {
                    time = commDev.DeviceTime;
                    // The device time is converted to local time before display; ToLocalTime
                    // leaves a value already marked Local unchanged.
                    time = time.ToLocalTime();
                    return time.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Команда устройству на отключение
        /// </summary>
        public bool ShutdownCommandEnabled => commDev.DeviceState != StateDeviceExsys.Unknown;

        /// <summary>
        /// Команда устройству на отключение
        /// </summary>
        public RelayCommand ShutdownCommand
        {
            // The command is created once on first access and then reused.
            get => shutdownCommand ?? (shutdownCommand = new RelayCommand(p => commDev.ShutdownDevice()));
        }

        /// <summary>
        /// Команда применения проекта
        /// </summary>
        public bool ApplyCommandEnabled => commDev.DeviceState == StateDeviceExsys.WaitApply;

        /// <summary>
        /// Команда применения проекта
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get => applyCommand ?? (applyCommand = new RelayCommand(p => commDev.ApplyDeviceProject()));
        }

        /// <summary>
        /// Команда отмены применения проекта
        /// </summary>
        public bool UndoCommandEnabled => commDev.DeviceState == StateDeviceExsys.WaitApply;

        /// <summary>
        /// Команда отмены применения проекта
        /// </summary>
        public RelayCommand UndoCommand
        {
            get => undoCommand ?? (undoCommand = new RelayCommand(p => commDev.UndoDeviceProject()));
        }
    }
}
