/*
 * Collects timestamped Info, Success, Warning and Error messages and shows them in a list that can
 * be filtered by type. Every item is kept in a full private history, newest first, while LogItems
 * holds only the items whose type filter is on. Inserts from other threads are marshalled to the
 * WPF dispatcher, and the OnLogType event is raised for errors and warnings. Filter commands
 * rebuild the visible list from the history, and Save writes the whole history to a
 * semicolon-separated file.
 */
using System;
using System.Windows;
using IxmeDex.Core;
using System.Collections.Generic;
using IxmeDex.Culture;
using System.IO;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Application = System.Windows.Application;

namespace IxmeDex.ViewModels
{
	public class LogViewModel : ViewModel, ILogService
	{
        /// <summary>
        /// Full history, newest first, which neither filters nor ClearAll change. It is the source
        /// for Resort, RestoreAll and Save.
        /// </summary>
        private readonly List<LogItem> _items = new List<LogItem>();
        public ObservableCollection<LogItem> LogItems { get; private set; } = new ObservableCollection<LogItem>();

        public static string LOG_FILE_TEMPLATE = "*.csv";

        public event EventHandler<LogEventArgs> OnLogType;

        private LogItem selectedLogItem;
        /// <summary>
        /// Selecting an item raises OnSelectMessage with its Sender and Source; clearing the
        /// selection raises nothing.
        /// </summary>
        public LogItem SelectedLogItem
        {
            get { return selectedLogItem; }
            set
            {
                selectedLogItem = value;
                OnPropertyChanged(nameof(SelectedLogItem));
                if (selectedLogItem != null)
                    OnSelectMessage?.Invoke(selectedLogItem.Sender, selectedLogItem.Source);
            }
        }

        public event EventHandler<object> OnSelectMessage;

        public void Info(object sender, string text, object source = null) { Insert(LogItemType.Info, sender, text, source); }

        public void Success(object sender, string text, object source = null) { Insert(LogItemType.Success, sender, text, source); }

        public void Warning(object sender, string text, object source = null) { Insert(LogItemType.Warning, sender, text, source); }

        public void Error(object sender, string text, object source = null) { Insert(LogItemType.Error, sender, text, source); }

        /// <summary>
        /// With no WPF Application the item is dropped. Off the UI thread, Dispatcher.Invoke waits
        /// while this method runs again on the UI thread, so all collection changes happen there.
        /// </summary>
        private void InsertLogItemDispatch(LogItem item)
        {
            if (Application.Current != null)
            {
                // если вызов из текущего потока, то действуем напрямую, иначе запускаем в потоке текущего окна
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    _items.Insert(0, item);
                    if (IsTypeChecked(item.T))
                        LogItems.Insert(0, item);

                    // Only errors and warnings raise OnLogType; it fires even when that type is
                    // filtered out of the view.
                    if (item.IsError | item.IsWarning)
                        OnLogType?.Invoke(this, new LogEventArgs(item.T));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        InsertLogItemDispatch(item);
                    });
                }
            }
        }

        private void Insert(LogItemType t, object sender, string text, object source = null)
        {
            LogItem li = new LogItem
            {
                T = t,
                Sender = sender,
                Source = source,
                Text = string.Format(Strings.MessageTimeFormat, DateTime.Now.ToString(), text)
            };
            InsertLogItemDispatch(li);
        }

        #region === for UI ===

        private bool errorChecked = true;
        private bool infoChecked = true;
        private bool successChecked = true;
        private bool warningChecked = true;

        /// <summary>
        /// All four filters start on. An unknown type counts as off and is never shown.
        /// </summary>
        private bool IsTypeChecked(LogItemType t)
        {
            switch (t)
            {
                case LogItemType.Error: return errorChecked;
                case LogItemType.Info: return infoChecked;
                case LogItemType.Success: return successChecked;
                case LogItemType.Warning: return warningChecked;
            }
            return false;
        }

        private string MessageTypeString(LogItemType t)
        {
            switch (t)
            {
                case LogItemType.Error: return Strings.MessageTypeErrors;
                case LogItemType.Info: return Strings.MessageTypeInformation;
                case LogItemType.Success: return Strings.MessageTypeSuccessfully;
                case LogItemType.Warning: return Strings.MessageTypeWarnings;
            }
            return string.Empty;
        }

        /// <summary>
        /// Setting a flag does not refilter by itself; the list changes only when the matching
        /// command runs Resort.
        /// </summary>
        public bool ErrorChecked
        {
            get
            {
                return errorChecked;
            }
            set
            {
                errorChecked = value;
                OnPropertyChanged("ErrorChecked");
            }
        }

        public bool InfoChecked
        {
            get
            {
                return infoChecked;
            }
            set
            {
                infoChecked = value;
                OnPropertyChanged("InfoChecked");
            }
        }

        public bool SuccessChecked
        {
            get
            {
                return successChecked;
            }
            set
            {
                successChecked = value;
                OnPropertyChanged("SuccessChecked");
            }
        }

        public bool WarningChecked
        {
            get
            {
                return warningChecked;
            }
            set
            {
                warningChecked = value;
                OnPropertyChanged("WarningChecked");
            }
        }

        #region === COMMANDS ===


        RelayCommand errorCommand;
        public RelayCommand ErrorCommand
        {
            get
            {
                return errorCommand ??
                    (errorCommand = new RelayCommand(p => Resort(LogItemType.Error, errorChecked)));
            }
        }

        RelayCommand infoCommand;
        public RelayCommand InfoCommand
        {
            get
            {
                return infoCommand ??
                    (infoCommand = new RelayCommand(p => Resort(LogItemType.Info, infoChecked)));
            }
        }

        RelayCommand successCommand;
        public RelayCommand SuccessCommand
        {
            get
            {
                return successCommand ??
                    (successCommand = new RelayCommand(p => Resort(LogItemType.Success, successChecked)));
            }
        }

        RelayCommand warningCommand;
        public RelayCommand WarningCommand
        {
            get
            {
                return warningCommand ??
                    (warningCommand = new RelayCommand(p => Resort(LogItemType.Warning, warningChecked)));
            }
        }

        RelayCommand clearAllCommand;
        public RelayCommand ClearAllCommand
        {
            get
            {
                return clearAllCommand ??
                    (clearAllCommand = new RelayCommand(p => {
                        LogItems.Clear(); 
                    }));
            }
        }

        RelayCommand restoreAllCommand;
        public RelayCommand RestoreAllCommand
        {
            get
            {
                return restoreAllCommand ??
                    (restoreAllCommand = new RelayCommand(p => {
                        LogItems.Clear();
                        // Turns all filters back on and shows the whole history again, newest
                        // first, including items hidden by ClearAll.
                        ErrorChecked = InfoChecked = SuccessChecked = WarningChecked = true;
                        _items.ForEach(item => {
                            LogItems.Add(item);
                        });
                    }));
            }
        }

        RelayCommand saveCommand;
        public RelayCommand SaveCommand
        {
            get
            {
                return saveCommand ??
                    (saveCommand = new RelayCommand(p => {

                        SaveFileDialog s = new SaveFileDialog()
                        {
                            FileName = Strings.LogFileName,
                            Filter = string.Format(Strings.LogFileTemplate, LOG_FILE_TEMPLATE)
                        };
                        if (s.ShowDialog() == DialogResult.OK)
                        {
                            StringWriter f = new StringWriter();
                            // Writes every item in the history, newest first, whatever the current
                            // filters, one "type;text" line each with the localized type name.
                            foreach (LogItem item in _items)
                            {
                                f.WriteLine($"{MessageTypeString(item.T)};{item.Text}");
                            }
                            File.WriteAllText(s.FileName, f.ToString());
                        }
                    }));
            }
        }

        /// <summary>
        /// Ignores both parameters and rebuilds the visible list from the full history using all
        /// four current flags, keeping the newest-first order.
        /// </summary>
        private void Resort(LogItemType t, bool isChecked)
        {
            LogItems.Clear();
            foreach (LogItem item in _items)
            {
                if (IsTypeChecked(item.T))
                    LogItems.Add(item);
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// One log entry. The Is* flags let the view style each row by its type.
    /// </summary>
    public class LogItem
    {
        public LogItemType T { get; set; }

        public object Sender { get; set; }

        public object Source { get; set; }

        public string Text { get; set; }

        public bool IsInfo { get { return T == LogItemType.Info; } }

        public bool IsSuccess { get { return T == LogItemType.Success; } }

        public bool IsWarning { get { return T == LogItemType.Warning; } }

        public bool IsError { get { return T == LogItemType.Error; } }
    }
}
