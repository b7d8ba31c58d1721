/*
 * Drives the connection screen of a device communicator. It keeps the address and port fields, a
 * history of recently used IP addresses stored in module settings, and a log of communicator
 * messages. The constructor sets itself as the communicator's log service, wraps each child view
 * model, and then fills the fields from the communicator or from saved settings. After
 * EventRegistry subscribes, communicator events call CommunicationStateUpdate, which switches the
 * input fields and commands between their idle and active states. A successful Activate moves the
 * used address to the top of the history and writes the history and port back to settings.
 */
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace IxmeDex.Hardware
{
    class DeviceViewModel : ViewModel, ILogService
    {
        #region Construction
        /// <summary>
        /// Upper bound on the address history kept by ActivateCommand; entries past it are dropped
        /// from the end.
        /// </summary>
        private const int MAX_IP_ADDRESS_SAVE_COUNT = 10;
        private readonly Communicator commDev;
        /// <summary>
        /// Child views in constructor order; the first one becomes the initial selection.
        /// </summary>
        public ObservableCollection<ChildDeviceVM> Views { get; private set; } = new ObservableCollection<ChildDeviceVM>();
        /// <summary>
        /// Recent IP addresses, newest first, copied into Module.Settings.OpenLastIPAddreses after
        /// each successful connect.
        /// </summary>
        public ObservableCollection<string> IPAddressList { get; } = new ObservableCollection<string>();

        public DeviceViewModel(Communicator commDev, params IDeviceViewModel[] childVMs)
        {
            if (commDev == null) throw new ArgumentNullException(nameof(commDev));
            this.commDev = commDev;
            // At least one child view model is required, because Views[0] is selected below and
            // CommunicationStateUpdate writes to SelectedView.Visible.
            if (childVMs.Length == 0) throw new ArgumentNullException(nameof(childVMs));
            // From here on, messages the communicator logs reach MessageList through Info,
            // Success, Warning and Error.
            commDev.LogService = this;
            foreach (var childVM in childVMs)
                Views.Add(new ChildDeviceVM(childVM));
            SelectedView = Views[0];
            // The settings list is created when absent, so the loop below and ActivateCommand can
            // use it without null checks.
            if (Module.Settings.OpenLastIPAddreses == null)
                Module.Settings.OpenLastIPAddreses = new List<string>();
            foreach (var ipadr in Module.Settings.OpenLastIPAddreses)
                IPAddressList.Add(ipadr);
            // Both updates run last because they read the selected view and the settings history
            // prepared above.
            CommunicationParamUpdate();
            CommunicationStateUpdate();
        }
        #endregion

        ChildDeviceVM selectedView;
        public ChildDeviceVM SelectedView
        {
            get { return selectedView; }
            // Setting a view shows every child whose Mode matches the new view's mode and hides
            // the rest; a null value only raises the change notification.
            set {
                selectedView = value;
                if (selectedView != null)
                    UpdateView(selectedView.Mode);
                OnPropertyChanged("SelectedView");
            }
        }

        void UpdateView(DeviceViewMode mode)
        {
            foreach (var c in Views)
                c.Visible = (c.Mode == mode);
        }

        public ObservableCollection<string> MessageList
        {
            // The log belongs to the communicator; this property only exposes it for binding.
            get { return commDev.MessageList; }
        }
        public event EventHandler<Object> OnSelectMessage;
        void MessageStub(Object sender, Object e)
        {
            if (OnSelectMessage != null)
                OnSelectMessage(sender, null);
        }
        /// <summary>
        /// Adds a timestamped line at the top of the log, so the newest message comes first. Calls
        /// from other threads go to the UI dispatcher through a blocking Invoke, which reruns this
        /// method on the UI thread, because the collection is bound to the view.
        /// </summary>
        void MessageListDispatch(string text)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                MessageList.Insert(0, String.Format(Culture.Strings.MessageTimeFormat, System.DateTime.Now.ToString(), text));
                OnPropertyChanged("MessageList");
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    (Action)(() => { MessageListDispatch(text); })
                );
            }
        }

        /// <summary>
        /// The four ILogService methods differ only in the format string wrapped around the text;
        /// sender and source are not used.
        /// </summary>
        public void Info(object sender, string text, object source = null)
        {
            MessageListDispatch(String.Format(Culture.Strings.MessageInfoFormat, text));
        }

        public void Success(object sender, string text, object source = null)
        {
            MessageListDispatch(String.Format(Culture.Strings.MessageSuccessFormat, text));
        }

        public void Warning(object sender, string text, object source = null)
        {
            MessageListDispatch(String.Format(Culture.Strings.MessageWarningFormat, text));
        }

        public void Error(object sender, string text, object source = null)
        {
            MessageListDispatch(String.Format(Culture.Strings.MessageErrorFormat, text));
        }

        bool ipAddressEnabled = false;
        public bool IPAddressEnabled
        {
            get { return ipAddressEnabled; }
        }
        public System.String IPAddress { get; set; }

        bool tcpPortEnabled = false;
        public bool TCPPortEnabled
        {
            get { return tcpPortEnabled; }
        }
        public System.String TCPPort { get; set; }
        bool activateCommandEnabled;
        public bool ActivateCommandEnabled
        {
            get { return activateCommandEnabled; }
        }
        bool deactivateCommandEnabled;
        public bool DeactivateCommandEnabled
        {
            get { return deactivateCommandEnabled; }
        }

        #region Event Registry
        /// <summary>
        /// Until EventRegistry is called, communicator events do not refresh the enable flags. Each
        /// call adds another subscription, so calls should be paired with EventDeregistry.
        /// </summary>
        public void EventRegistry()
        {
            commDev.OnCommunicatorEvent += DoCommunicatorAction;
        }
        public void EventDeregistry()
        {
            commDev.OnCommunicatorEvent -= DoCommunicatorAction;
        }
        #endregion

        /// <summary>
        /// In the Unactive state, address and port are editable, only Activate is enabled, and the
        /// child view is hidden; any other state reverses every flag. The flags have no setters, so
        /// the PropertyChanged calls at the end are the only way bindings learn of the change.
        /// </summary>
        void CommunicationStateUpdate()
        {
            if (commDev.CommState == StateCommExsys.Unactive)
            {
                ipAddressEnabled = true;
                tcpPortEnabled = true;
                activateCommandEnabled = true;
                deactivateCommandEnabled = false;
                isListViewsVisible = false;
                SelectedView.Visible = false;
            }
            else
            {
                ipAddressEnabled = false;
                tcpPortEnabled = false;
                activateCommandEnabled = false;
                deactivateCommandEnabled = true;
                isListViewsVisible = true;
                SelectedView.Visible = true;
            }
            OnPropertyChanged("IPAddressEnabled");
            OnPropertyChanged("IPAddressList");
            OnPropertyChanged("TCPPortEnabled");
            OnPropertyChanged("ActivateCommandEnabled");
            OnPropertyChanged("DeactivateCommandEnabled");
            OnPropertyChanged("ListViewsVisible");
        }

        bool isListViewsVisible;
        public bool ListViewsVisible
        {
            get { return isListViewsVisible; }
        }
        /// <summary>
        /// Prefers the address and port the communicator already holds. If either is missing (an
        /// empty address or port 0), it falls back to the newest history entry and the saved port,
        /// or to the communicator's default port when the saved port is 0. With an empty history,
        /// IPAddress keeps its current value.
        /// </summary>
        void CommunicationParamUpdate()
        {
            if (String.IsNullOrEmpty(commDev.IPAdress) || commDev.TCPPort == 0)
            {
                if ((Module.Settings.OpenLastIPAddreses != null) && (Module.Settings.OpenLastIPAddreses.Count > 0))
                    IPAddress = Module.Settings.OpenLastIPAddreses[0];
                TCPPort = Convert.ToString((Module.Settings.OpenLastTCPPort != 0) ? Module.Settings.OpenLastTCPPort : commDev.TCPPortDefault);
            }
            else
            {
                IPAddress = commDev.IPAdress;
                TCPPort = Convert.ToString(commDev.TCPPort);
            }
            OnPropertyChanged("IPAddress");
            OnPropertyChanged("TCPPort");
        }

        void DoCommunicatorAction(object sender, CommunicatorEventArgs e)
        {
            CommunicationStateUpdate();
        }

        RelayCommand activateCommand;
        /// <summary>
        /// Available only while the communicator is Unactive; DeactivateCommand is available in
        /// every other state.
        /// </summary>
        public RelayCommand ActivateCommand
        {
            get
            {
                return activateCommand ??
                    (activateCommand = new RelayCommand((p) =>
                    {
                        // Nothing is recorded unless Start reports success. Example with history
                        // [A, B, C]: connecting to C moves it to index 0, giving [C, A, B].
                        // Connecting to a new D gives [D, A, B, C], and if that exceeds ten
                        // entries the oldest ones at the end are removed.
                        if (commDev.Start(TypeCommExsys.Device, IPAddress, TCPPort))
                        {
                            bool ipExist = false;
                            for (int i=0; i<IPAddressList.Count; i++)
                            {
                                if (IPAddressList[i].Equals(IPAddress))
                                {
                                    if (i != 0) IPAddressList.Move(i, 0);
                                    ipExist = true;
                                    break;
                                }
                            }
                            if (!ipExist)
                            {
                                IPAddressList.Insert(0, IPAddress);
                                while (IPAddressList.Count > MAX_IP_ADDRESS_SAVE_COUNT)
                                    IPAddressList.RemoveAt(IPAddressList.Count - 1);
                            }
                            // Settings are rewritten from the whole list, so their order matches
                            // the history shown.
                            Module.Settings.OpenLastIPAddreses.Clear();
                            foreach (var ipadr in IPAddressList)
                                Module.Settings.OpenLastIPAddreses.Add(ipadr);

                            // The saved port is read from the communicator, not from the TCPPort
                            // text field.
                            Module.Settings.OpenLastTCPPort = commDev.TCPPort;
                        }
                    }, (p) => commDev.CommState == StateCommExsys.Unactive)
                );
            }
        }

        RelayCommand deactivateCommand;
        public RelayCommand DeactivateCommand
        {
            get
            {
                return deactivateCommand ??
                    (deactivateCommand = new RelayCommand((p) =>
                    {
                        commDev.Stop();
                    }, (p) => commDev.CommState != StateCommExsys.Unactive)
                );
            }
        }
        RelayCommand clearLogCommand;
        public RelayCommand ClearLogCommand
        {
            get
            {
                return clearLogCommand ??
                    (clearLogCommand = new RelayCommand((p) =>
                    {
                        // Clears the communicator's own list, because MessageList returns it
                        // directly.
                        MessageList.Clear();
                        OnPropertyChanged("MessageList");
                    }, (p) => true)
                );
            }
        }
    }
}
