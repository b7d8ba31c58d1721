using IxmeDex.Core;
using IxmeDex.Culture;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using System;
using System.IO;
using System.Windows;

namespace IxmeDex.Hardware
{

    /// <summary>
    /// Модель представления дочернего окна устройства
    /// </summary>
    class DeviceLicenseViewModel : ViewModel, IDeviceViewModel
    {
        private readonly Communicator commDev;          // коммуникатор для устройства
        private readonly Document document;
        private readonly IDialogService dialogSrvc;     // служба диалогов

        private bool isVisible;                         // флаг видимости окна
        private RelayCommand downloadKeyCommand;        // загрузка лицензионного ключа устройства
        private bool hasLicenseBlocking;                // флаг блокирования загрузки лицензии
        private RelayCommand uploadLicCommand;          // загрузка лицензии на устройство

        public string Title => Strings.ProjectLicensePageTitle;     // заголовок вкладки

        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceLicenseViewModel(Communicator commDev, Document document, IDialogService dialogService)
        {
            this.commDev = commDev ?? throw new ArgumentNullException(nameof(commDev));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            dialogSrvc = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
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
        public DeviceViewMode Mode => DeviceViewMode.License;

        /// <summary>
        /// Обновляет все свойства
        /// </summary>
        private void UpdateProperties()
        {
            // The licence commands are blocked whenever the link is not in the Connected state;
            // this flag is recalculated only here.
            if (commDev.CommState != StateCommExsys.Connected)
                hasLicenseBlocking = true;
            else
                hasLicenseBlocking = false;
            
            OnPropertyChanged(nameof(DownloadKeyCommandEnabled));
            OnPropertyChanged(nameof(UploadLicCommandEnabled));
            OnPropertyChanged(nameof(DeviceUniqID));
            OnPropertyChanged(nameof(RequiredLicCount));
            OnPropertyChanged(nameof(ActualLicCount));
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void DeviceLinkDispatch(CommunicatorEventArgs e)
        {
            // On the UI thread the Connecting action (raised when the link opens) refreshes.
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
            // Other communicator actions are ignored, so a disconnect does not reset the blocking
            // flag until the next refresh.
            if (e.Action == EventCommExsys.Connecting)
                DeviceLinkDispatch(e);
        }
        
        /// <summary>
        /// Подключение всех событий из свойств коммуникатора
        /// </summary>
        public void EventRegistry()
        {
            commDev.OnCommunicatorEvent += DoCommunicatorAction;
            commDev.OnLicenseInfo += DoLicenseInfo;
            commDev.OnDeviceHeartbeat += DoDeviceHeartbeat;
        }

        /// <summary>
        /// Отключение всех событий из свойств коммуникатора
        /// </summary>
        public void EventDeregistry()
        {
            commDev.OnCommunicatorEvent -= DoCommunicatorAction;
            commDev.OnLicenseInfo -= DoLicenseInfo;
            commDev.OnDeviceHeartbeat -= DoDeviceHeartbeat;
        }

        /// <summary>
        /// Метод использует диспетчер для исполнения команд из различных потоков
        /// </summary>
        private void LicenseInfoDispatch()
        {
            if (Application.Current.Dispatcher.CheckAccess())
                UpdateProperties();
            else
                Application.Current.Dispatcher.Invoke(() => { LicenseInfoDispatch(); });
        }

        /// <summary>
        /// Событие о получении информации об IEC-устройстве
        /// </summary>
        void DoLicenseInfo(object sender, EventArgs e)
        {
            LicenseInfoDispatch();
        }

        /// <summary>
        /// Обновить информацию, полученную событием проверки связи
        /// </summary>
        private void UpdateHeartbeatInfo()
        {
            // Heartbeats refresh only command availability, not the device identifier or licence
            // counts.
            OnPropertyChanged(nameof(DownloadKeyCommandEnabled));
            OnPropertyChanged(nameof(UploadLicCommandEnabled));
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
        /// Команда загрузки ключа с устройства
        /// </summary>
        public bool DownloadKeyCommandEnabled => !hasLicenseBlocking && commDev.DeviceState != StateDeviceExsys.Unknown;

        /// <summary>
        /// Команда загрузки ключа с устройства
        /// </summary>
        public RelayCommand DownloadKeyCommand
        {
            get => downloadKeyCommand ?? (downloadKeyCommand = new RelayCommand(p => 
            {
                var keyStream = commDev.DownloadDeviceKey();
                // A null stream means the key could not be read; nothing is saved and no dialog is
                // shown.
                if (keyStream == null)
                    return;
                var tmpKeyFileName = string.Empty;
                // The suggested file name is the open project's name without extension.
                var keyFileName = dialogSrvc.SaveFile(ref tmpKeyFileName, Path.GetFileNameWithoutExtension(document.FullName),
                    string.Format(Strings.KeyFilesTemplate, Module.DEV_KEY_FILE_TEMPLATE), (s) => 
                    {
                        // The validator returns true only if the chosen path is free or the
                        // existing file was deleted after confirmation; false keeps the dialog
                        // from accepting the path.
                        if (File.Exists(s))
                        {
                            if (dialogSrvc.ShowMessage(string.Format(Strings.FileExistsQuestion, s), ShowBoxButton.YesNo,
                                ShowBoxImage.Warning) == ShowMessageResult.Yes)
                            {
                                try
                                {
                                    // A delete failure is reported and the path is rejected
                                    // instead of being overwritten.
                                    File.Delete(s);
                                }
                                catch (Exception exc)
                                {
                                    dialogSrvc.ShowMessage(exc.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return true;
                    });
                // An empty name means the user cancelled the dialog; this is logged as a warning.
                if (string.IsNullOrEmpty(keyFileName))
                {
                    commDev.LogService.Warning(this, Strings.KeyNotSaved);
                    return;
                }
                // FileMode.Create truncates any file that appeared after the existence check.
                using (var fstream = new FileStream(keyFileName, FileMode.Create, FileAccess.Write))
                {
                    // The stream is rewound because the communicator may return it positioned at
                    // its end after writing.
                    keyStream.Position = 0;
                    try
                    {
                        keyStream.CopyTo(fstream);
                        fstream.Close();
                    }
                    catch (Exception exc)
                    {
                        dialogSrvc.ShowMessage(exc.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                        commDev.LogService.Warning(this, Strings.KeyNotSaved);
                        return;
                    }
                    // Reached only when the copy succeeded.
                    commDev.LogService.Info(this, string.Format(Strings.KeyWasSaved, keyFileName));
                }
            }));
        }

        /// <summary>
        /// Команда загрузки лицензии на устройство
        /// </summary>
        public bool UploadLicCommandEnabled => !hasLicenseBlocking && commDev.DeviceState != StateDeviceExsys.Unknown;

        /// <summary>
        /// Команда загрузки лицензии на устройство
        /// </summary>
        public RelayCommand UploadLicCommand
        {
            get => uploadLicCommand ?? (uploadLicCommand = new RelayCommand(p =>
            {
                var licFileName = dialogSrvc.GetFile(string.Empty, string.Format(Strings.LicFilesTemplate,
                        Module.DEV_LIC_FILE_TEMPLATE));
                // An empty name means the dialog was cancelled; nothing is uploaded.
                if (!string.IsNullOrEmpty(licFileName))
                {
                    // Errors opening the file or during upload are reported to the user instead of
                    // escaping the command.
                    try
                    {
                        using (var fstream = new FileStream(licFileName, FileMode.Open, FileAccess.Read))
                        {
                            commDev.UploadLicense(fstream);
                        }
                    }
                    catch(Exception exc)
                    {
                        dialogSrvc.ShowMessage(exc.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                    }
                }
            }));
        }
                
        /// <summary>
        /// Уникальный идентификатор устройства
        /// </summary>
        public string DeviceUniqID => commDev.DeviceUniqID;

        /// <summary>
        /// Необходимое количество лицензий
        /// </summary>
        public string RequiredLicCount => commDev.LicenceReq;

        /// <summary>
        /// Текущее количество лицензий
        /// </summary>
        public string ActualLicCount => commDev.LicenseAct;
    }
}
