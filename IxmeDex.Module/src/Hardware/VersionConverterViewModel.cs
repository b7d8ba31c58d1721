/*
 * Builds a new project from a manifest template for a chosen device and version, then exports it
 * to a file. Choosing a device reloads the version list, and Convert stays disabled until a
 * version is picked. During conversion this class is the log service passed to the export, so
 * export messages collect in MessageList. That list is then saved beside the exported file, while
 * overall results go to the injected logService.
 */
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace IxmeDex.Hardware
{
    class VersionConverterViewModel : ViewModel, ILogService
    {
        #region Construction
        private readonly ManifestAction manifest;
        private readonly Editor editor;
        private readonly MakeDocument makeDocument;
        private readonly IDialogService dialogService;
        private readonly ILogService logService;

        public ObservableCollection<string> DeviceList { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> VersionList { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> MessageList { get; } = new ObservableCollection<string>();

        public VersionConverterViewModel(ManifestAction manifest, Editor editor, 
                    MakeDocument makeDocument, IDialogService dialogService, ILogService logService)
        {
            this.manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.makeDocument = makeDocument ?? throw new ArgumentNullException(nameof(makeDocument));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.logService = logService ?? throw new ArgumentNullException(nameof(logService));
            foreach (var device in manifest.QueryDevices())
                DeviceList.Add(device);
            
        }

        #endregion

        string selectedDeviceItem;
        public string SelectedDeviceItem
        {
            get { return selectedDeviceItem; }
            // A new device invalidates the version choice, so UpdateVersionList resets it.
            set { selectedDeviceItem = value; UpdateVersionList(); }
        }
        private void UpdateVersionList()
        {
            // The field is cleared directly, so Convert's can-execute check turns false until the
            // user picks a version of the new device.
            selectedVersionItem = null;
            VersionList.Clear();
            foreach (var version in manifest.QueryDeviceVersions(selectedDeviceItem))
                VersionList.Add(version);
            OnPropertyChanged("VersionList");
        }
        string selectedVersionItem;
        public string SelectedVersionItem
        {
            get { return selectedVersionItem; }
            set { selectedVersionItem = value; OnPropertyChanged("SelectedVersionItem"); }
        }

        RelayCommand convertCommand;
        public RelayCommand ConvertCommand
        {
            get
            {
                return convertCommand ??
                    (convertCommand = new RelayCommand((p) =>
                    {
                        DatabaseService dbService = null;
                        try {
                            // A failing template load is reported into this window's own log and
                            // leaves dbService null, so nothing is exported.
                            dbService = manifest.CreateProject(selectedDeviceItem, ManifestAction.ParseVersion(selectedVersionItem));
                        } catch (Exception ex) {
                            Error(this, string.Format(Culture.Strings.MessageErrorTemplateCorrupt, ex.Message));
                        }
                        if (dbService != null)
                        {
                            // The log is cleared only once a project exists, so the saved log
                            // holds just this export's messages.
                            MessageList.Clear();
                            // Passing this as the log service routes export messages to
                            // MessageList; an empty path leads to the not-saved warning and no log
                            // file.
                            var pathSavedFile = editor.ExportDocument(dbService, this);
                            if (!string.IsNullOrEmpty(pathSavedFile))
                            {
                                logService.Success(this, String.Format(Culture.Strings.MessageInfoProjectSaved, pathSavedFile));
                                // The log path is the exported file's path with its extension
                                // replaced by .log.
                                SaveMessageLog(Path.ChangeExtension(pathSavedFile, "log"));
                            }
                            else
                            {
                                logService.Warning(this, Culture.Strings.MessageWarningProjectNotSaved);
                            }
                        }
                    }, (p) => ((selectedVersionItem != null) && !selectedVersionItem.Equals(String.Empty)))
                );
            }
        }
        /// <summary>
        /// Overwrites any existing file and writes each message as one line in code page 1251. Each
        /// line is first re-encoded from Encoding.Default to 1251 and decoded back, so characters
        /// that 1251 lacks do not come through unchanged. Failures such as an unwritable path are
        /// reported to logService instead of being thrown.
        /// </summary>
        private void SaveMessageLog(String log_filename)
        {
            try
            {
                // .NET knows code page 1251 only once the code pages provider is registered.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Encoding logEncoding = Encoding.GetEncoding("windows-1251");
                using (StreamWriter sw = new StreamWriter(log_filename, false, logEncoding))
                {
                    foreach (string str in MessageList)
                    {
                        byte[] utf8 = Encoding.Default.GetBytes(str);
                        byte[] cp1 = Encoding.Convert(Encoding.Default, logEncoding, utf8);
                        sw.WriteLine(logEncoding.GetString(cp1));
                    }
                    sw.Close();
                }
                // This confirmation goes to logService, not MessageList, so it is not part of the
                // saved log.
                logService.Success(this, String.Format(Culture.Strings.MessageInfoConvertLogSaved, log_filename));
            }
            catch (Exception ex)
            {
                logService.Error(this, String.Format(Culture.Strings.MessageErrorConvertLogSaved, ex.Message));
            }
        }
        public event EventHandler<Object> OnSelectMessage;
        void MessageStub(Object sender, Object e)
        {
            if (OnSelectMessage != null)
                OnSelectMessage(sender, null);
        }

        /// <summary>
        /// Messages are appended, so this list reads oldest first, unlike DeviceViewModel's log,
        /// which inserts at the top.
        /// </summary>
        public void Info(object sender, string text, object source = null)
        {
            MessageList.Add(String.Format(Culture.Strings.MessageInfoFormat, text));
            OnPropertyChanged("MessageList");
        }

        public void Success(object sender, string text, object source = null)
        {
            MessageList.Add(String.Format(Culture.Strings.MessageSuccessFormat, text));
            OnPropertyChanged("MessageList");
        }

        public void Warning(object sender, string text, object source = null)
        {
            MessageList.Add(String.Format(Culture.Strings.MessageWarningFormat, text));
            OnPropertyChanged("MessageList");
        }

        public void Error(object sender, string text, object source = null)
        {
            MessageList.Add(String.Format(Culture.Strings.MessageErrorFormat, text));
            OnPropertyChanged("MessageList");
        }
    }
}
