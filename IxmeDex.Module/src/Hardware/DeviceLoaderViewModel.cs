using System;
using System.Windows;
using IxmeDex.Core;
using IxmeDex.Culture;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.ViewModels;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Модель представления дочернего окна устройства
    /// </summary>
    class DeviceLoaderViewModel : ViewModel, IDeviceViewModel
    {
        private readonly Communicator commDev;      // коммуникатор для устройства
        private readonly Document document;         // документ открытого проекта
        private readonly Editor editor;             // доступ к редактору

        private bool isVisible;                     // флаг видимости окна
        private RelayCommand loadCommand;           // команда загрузки проекта
        private bool hasLoadBlocking;               // флаг блокирования загрузки проекта
        private Style reasonStyle;                  // стилевое оформление окна причин

        public string Title => Strings.ProjectLoadingPageTitle;     // заголовок вкладки

        private string reasonText = string.Empty;   // текст причины ошибки

        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceLoaderViewModel(Communicator commDev, Document document, Editor editor)
        {
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
        }

        /// <summary>
        /// Визуализация вкладки устройства
        /// </summary>
        public bool Visible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                OnPropertyChanged(nameof(Visible));
                UpdateProperties();
            }
        }
        
        /// <summary>
        /// Режим отображения окна устройства (для шаблона)
        /// </summary>
        public DeviceViewMode Mode => DeviceViewMode.Loader;

        /// <summary>
        /// Обновляет все свойства
        /// </summary>
        private void UpdateProperties()
        {
            // Checks run in priority order and only the first failing one sets the reason; later
            // checks assume the earlier ones passed, for example the type check assumes a
            // connection.
            if (commDev.CommState != StateCommExsys.Connected)
            {
                reasonText = Strings.LoaderErrorNoConnect;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (!commDev.DeviceType.Equals(DeviceType))
            {
                reasonText = Strings.LoaderErrorDeviceType;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (commDev.DeviceType.Equals(DeviceType) && !commDev.FirmwareVersion.Equals(FirmwareVersion))
            {
                reasonText = Strings.LoaderErrorFirmwareVersion;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (editor.IsModified)
            {
                reasonText = Strings.LoaderErrorProjectNotSaved;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (!editor.HasSystemTag)
            {
                reasonText = Strings.LoaderErrorInvalidSystemTag;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (!editor.HasTaskTag)
            {
                reasonText = Strings.LoaderErrorInvalidTaskTag;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else if (commDev.DeviceState == StateDeviceExsys.WaitRestart)
            {
                reasonText = commDev.DeviceStateStr;
                hasLoadBlocking = true;
                reasonStyle = (Style)Application.Current.FindResource("ErrorMessageStyle");
            }
            else
            {
                // An empty device project ID means no project is loaded, so there is nothing to
                // differ from; a differing project only warns and still allows loading.
                if (!commDev.ProjectUniqueID.Equals(string.Empty) && !commDev.ProjectUniqueID.Equals(document.UniqueId.ToString()))
                {
                    reasonText = Strings.LoaderWarningProjectDiffer;
                    hasLoadBlocking = false;
                    reasonStyle = (Style)Application.Current.FindResource("WarningMessageStyle");
                }
                else if (!commDev.ProjectVersion.Equals(string.Empty) && Convert.ToInt32(commDev.ProjectVersion) > document.VersionId)
                {
                    reasonText = Strings.LoaderWarningProjectLater;
                    hasLoadBlocking = false;
                    reasonStyle = (Style)Application.Current.FindResource("WarningMessageStyle");
                }
                else
                {
                    // With no reason, the style is left as it was because the reason text is
                    // hidden.
                    reasonText = string.Empty;
                    hasLoadBlocking = false;
                }
            }
            // Notifications are raised after all fields are set so bindings read a consistent
            // reason, style and command state.
            OnPropertyChanged(nameof(HasReasonText));
            OnPropertyChanged(nameof(ReasonText));
            OnPropertyChanged(nameof(LoadCommandEnabled));
            OnPropertyChanged(nameof(ReasonStyle));
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceLinkDispatch(CommunicatorEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (e.Action == EventCommExsys.Connecting)
                {
                    UpdateProperties();
                    return;
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { DeviceLinkDispatch(e); });
            }
        }

        /// <summary>
        /// Событие обработки команд от коммуникатора по связи с устройством
        /// </summary>
        void DoCommunicatorAction(object sender, CommunicatorEventArgs e)
        {
            if (e.Action == EventCommExsys.Connecting)
                DeviceLinkDispatch(e);
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceInfoDispatch()
        {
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
            DeviceInfoDispatch();
        }
        
        /// <summary>
        /// Обновить информацию, полученную событием проверки связи
        /// </summary>
        private void UpdateHeartbeatInfo()
        {
            // A heartbeat re-runs the full check, since state, connection and editor changes all
            // affect whether loading is allowed.
            DeviceInfoDispatch();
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
            commDev.OnCommunicatorEvent += DoCommunicatorAction;
            commDev.OnDeviceInfo += DoDeviceInfo;
            commDev.OnDeviceHeartbeat += DoDeviceHeartbeat;
        }

        /// <summary>
        /// Отключение всех событий из свойств коммуникатора
        /// </summary>
        public void EventDeregistry()
        {
            commDev.OnCommunicatorEvent -= DoCommunicatorAction;
            commDev.OnDeviceInfo -= DoDeviceInfo;
            commDev.OnDeviceHeartbeat -= DoDeviceHeartbeat;
        }

        /// <summary>
        /// Тип устройства
        /// </summary>
        public string DeviceType => document.Data.DeviceInfo.DeviceType;

        /// <summary>
        /// Версия прошивки устройства
        /// </summary>
        public string FirmwareVersion => string.Format(Strings.FirmwareVersionNumber, document.Data.DeviceInfo.Version >> 16, document.Data.DeviceInfo.Version & 0xffff);

        /// <summary>
        /// Имя загруженного проекта
        /// </summary>
        public string ProjectName => document.FullName;

        /// <summary>
        /// Версия загруженного проекта
        /// </summary>
        public string ProjectVersion => document.VersionId.ToString();

        /// <summary>
        /// Идентификатор проекта загруженного в устройство
        /// </summary>
        public string ProjectUniqueID => document.UniqueId.ToString().ToUpper();

        /// <summary>
        /// Возможность приема проекта
        /// </summary>
        public bool LoadCommandEnabled => !hasLoadBlocking && commDev.DeviceState != StateDeviceExsys.Unknown;

        /// <summary>
        /// Команда загрузки проекта в устройство
        /// </summary>
        public RelayCommand LoadCommand
        {
            get => loadCommand ?? (loadCommand = new RelayCommand(p => commDev.UploadProject(document)));
        }
        
        /// <summary>
        /// Флаг наличия строки причины ошибки
        /// </summary>
        public bool HasReasonText => !reasonText.Equals(string.Empty);

        /// <summary>
        /// Текст причины ошибки
        /// </summary>
        public string ReasonText => reasonText;

        /// <summary>
        /// Стилевое оформление текста причины ошибки
        /// </summary>
        public Style ReasonStyle
        {
            get => reasonStyle;
            set
            {
                reasonStyle = value;
                OnPropertyChanged(nameof(ReasonStyle));
            }
        }
    }
}
