/*
 * Wraps a TCP link to one device. Start checks the link type and port, clears the cached device
 * details and asks the ExSysApplication object to connect. That object reports back through
 * OnAppProtocolLevelNotify. When it reports the connection open, a thread-pool timer starts: it
 * fires at once and then every 5000 ms. While no device type is cached, each tick fetches device,
 * project and license details and reconciles the trace mode. Every tick also sends a state
 * request, and the reply updates DeviceState, DeviceStateStr and DeviceTime. Each public request
 * method needs the Connected state, postpones the next tick, sends one request and logs or returns
 * the result.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Drawio;
using IxmeDex.Culture;
using IxmeDex.Core;
using IxmeDex.Translator;
using IxmeDex.Translator.ExSysStruct;
using IxmeDex.DbAccess;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net;

namespace IxmeDex.Models
{
    /// <summary>
    /// Owns the protocol object and the heartbeat timer, so both are released together by Dispose.
    /// Request results are cached in private fields, exposed through read-only properties and
    /// announced through events.
    /// </summary>
    public class Communicator : IDisposable
    {

        /// <summary>
        /// Created in the constructor and never replaced. Every device request and the
        /// connect/disconnect calls go through this instance.
        /// </summary>
        private ExSysApplication commApp;
        /// <summary>
        /// The heartbeat period in milliseconds. It is passed to Timer.Change both as the due time
        /// and as the repeat period.
        /// </summary>
        private const int PING_TIMER = 5000;

        public ILogService LogService { get; set; } = null;

        /// <summary>
        /// Starts as Simulator. Start only ever stores Device, and only after checking that it was
        /// asked for Device.
        /// </summary>
        private TypeCommExsys commExSys = TypeCommExsys.Simulator;
        public TypeCommExsys CommExSys { get { return commExSys; } }
        private string ipAddress;
        public string IPAdress { get { return ipAddress; } }
        private ushort tcpPort;
        public ushort TCPPort { get { return tcpPort; } }
        /// <summary>
        /// The port ClearLastAddress falls back to. It is a public mutable field, so callers can
        /// change the fallback before clearing.
        /// </summary>
        public ushort TCPPortDefault = 12000;

        /// <summary>
        /// Moves Unactive → Disconnected in Start, Disconnected → Connected when the link reports
        /// open, back to Disconnected when the link reports closed, and to Unactive in Stop. Almost
        /// every request method returns early unless this is Connected.
        /// </summary>
        private StateCommExsys commState = StateCommExsys.Unactive;
        public StateCommExsys CommState { get { return commState; } }

        public ObservableCollection<string> MessageList = new ObservableCollection<string>();

        /// <summary>
        /// Binds a listener on loopback port 0 so the operating system picks an unused port, reads
        /// the chosen port, then releases it. The port is only known to be free at the moment of
        /// the call; another process may take it before the caller binds it.
        /// </summary>
        public static int FreeTcpPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private Timer hbTimer;

        /// <summary>
        /// The timer is built with Timeout.Infinite for both due time and period, so nothing ticks
        /// until the link reports open and StartPingTimer arms it.
        /// </summary>
        public Communicator()
        {
            commExSys = TypeCommExsys.Simulator;
            // OnAppProtocolLevelNotify is passed as the single callback for messages, responses
            // and connection changes coming from the protocol layer.
            commApp = new ExSysApplication(2000,
                new EventHandler(OnAppProtocolLevelNotify));
            hbTimer = new System.Threading.Timer((a) => { DeviceTimerProc(); }, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Off by default. Expectation is a special value: when the device is first queried, it
        /// means "adopt whatever mode the device reports" instead of pushing a mode to it.
        /// </summary>
        private TraceModeType traceModeType = TraceModeType.Off;
        /// <summary>
        /// True for every mode other than Off, including Expectation.
        /// </summary>
        public bool TraceMode { get { return traceModeType != TraceModeType.Off; } }
        private uint traceInterval = 0;

        /// <summary>
        /// What happens depends on the link state. While Unactive, only Off is accepted and other
        /// modes are ignored. While Disconnected, the mode is stored but traceInterval is not, and
        /// the device is not contacted; the first heartbeat after connecting compares it with the
        /// device's mode. While Connected, mode and interval are both stored and sent at once.
        /// Example: calling StepByTime with 500 while Disconnected keeps the earlier interval, and
        /// that earlier interval is what gets sent later.
        /// </summary>
        public void SetTraceMode(TraceModeType traceModeType, uint traceInterval = 0)
        {
            switch (commState)
            {
                case StateCommExsys.Unactive:
                    {
                        if (traceModeType == TraceModeType.Off)
                            this.traceModeType = traceModeType;
                        break;
                    }
                case StateCommExsys.Disconnected:
                    {
                        this.traceModeType = traceModeType;
                        break;
                    }
                case StateCommExsys.Connected:
                    {
                        this.traceModeType = traceModeType;
                        this.traceInterval = traceInterval;
                        SetDeviceTraceMode();
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends the stored traceModeType and traceInterval to the device. Expectation has no case
        /// here, so that value sends nothing.
        /// </summary>
        private void SetDeviceTraceMode()
        {
            switch (traceModeType)
            {
                case TraceModeType.Realtime:
                    {
                        SetTraceRealtime();
                        break;
                    }
                case TraceModeType.StepByTag:
                    {
                        SetTraceByTag(traceInterval);
                        break;
                    }
                case TraceModeType.StepByTime:
                    {
                        SetTraceByTime(traceInterval);
                        break;
                    }
                case TraceModeType.Off:
                    {
                        SetTraceOff();
                        break;
                    }
            }
        }

        /// <summary>
        /// Like the other three trace senders, it returns silently unless Connected. It postpones
        /// the heartbeat before the blocking request. A CompleteOperation reply is logged as info;
        /// any other reply text is logged as an error.
        /// </summary>
        private void SetTraceRealtime()
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = commApp.TraceRealtimeOnSync();
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, Strings.TraceRealtimeOn, null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.TraceOnError, responseObject.ToString()), null);
            }
        }

        /// <summary>
        /// timeInterval is passed straight to the protocol request.
        /// </summary>
        private void SetTraceByTag(uint timeInterval)
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = commApp.TraceByTagOnSync(timeInterval);
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, Strings.TraceByTagOn, null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.TraceOnError, responseObject.ToString()), null);
            }
        }

        /// <summary>
        /// timeInterval is passed straight to the protocol request, as in SetTraceByTag; only the
        /// request and the log text differ.
        /// </summary>
        private void SetTraceByTime(uint timeInterval)
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = commApp.TraceByTimeOnSync(timeInterval);
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, Strings.TraceByTimeOn, null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.TraceOnError, responseObject.ToString()), null);
            }
        }

        /// <summary>
        /// It uses its own error text, TraceOffError, unlike the three "on" senders, which share
        /// TraceOnError.
        /// </summary>
        private void SetTraceOff()
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = commApp.TraceOffSync();
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, Strings.TraceOff, null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.TraceOffError, responseObject.ToString()), null);
            }
        }

        /// <summary>
        /// Raised with Activate from Start, Connecting when the link opens, Disconnecting when it
        /// closes and Deactivate from Stop.
        /// </summary>
        public event EventHandler<CommunicatorEventArgs> OnCommunicatorEvent;
        public event EventHandler<ResponseEventArgs> OnResponse;
        /// <summary>
        /// Raised with null args after every device/project info refresh, whether it succeeded or
        /// not. When reached from the heartbeat, handlers run on the timer's thread-pool thread.
        /// </summary>
        public event EventHandler OnDeviceInfo;
        public event EventHandler OnLicenseInfo;
        public event EventHandler OnDeviceHeartbeat;
        public event EventHandler OnProjectApply;
        public event EventHandler<SelectedCommDevShapeEventArgs> OnSelectedCommDevShape;
        /// <summary>
        /// Only relays the shape to OnSelectedCommDevShape subscribers; no device traffic.
        /// </summary>
        public void SelectSimpleShape(Shape shape)
        {
            OnSelectedCommDevShape?.Invoke(this, new SelectedCommDevShapeEventArgs(shape));
        }
        public bool IsActiveDebug { get; private set; } = false;
        public event EventHandler<DebugerStateEventArgs> OnDebugerState;
        /// <summary>
        /// Sets IsActiveDebug before raising the event, so handlers already see the new value.
        /// </summary>
        public void ChangeDebugerState(bool isActive)
        {
            IsActiveDebug = isActive;
            OnDebugerState?.Invoke(this, new DebugerStateEventArgs(isActive));
        }

        /// <summary>
        /// Treats the value as whole seconds after the start of 1970 and returns a DateTime with
        /// unspecified kind. Example: 86400 gives exactly one day after that start; 0 gives the
        /// start itself.
        /// </summary>
        private DateTime Second1970ToDateTime(int second)
        {
            DateTime dateTime1970 = new DateTime(1970, 1, 1);
            dateTime1970 = dateTime1970.Add(new TimeSpan(0, 0, second));
            return dateTime1970;
        }

        /// <summary>
        /// Blanks the address and resets the port to TCPPortDefault. It does not touch the
        /// connection or commState.
        /// </summary>
        public void ClearLastAddress()
        {
            ipAddress = string.Empty;
            tcpPort = TCPPortDefault;
        }

        /// <summary>
        /// Returns false without connecting if the type is not Device or the port text is not a
        /// valid ushort. ushort.Parse throws for non-numeric text, null and values above 65535, and
        /// each of these is caught and logged. The type and address are stored before the parse, so
        /// they stay set even when parsing fails. On success, Activate is raised even though the
        /// link is not yet open.
        /// </summary>
        public bool Start(TypeCommExsys commExSys, string ipAddress, string tcpPort)
        {
            if (commExSys != TypeCommExsys.Device)
            {
                LogService?.Error(this, Strings.CommunicationTypeError, null);
                return false;
            }
            this.commExSys = commExSys;
            this.ipAddress = ipAddress;
            try
            {
                // Example: "12000" parses; "70000" overflows ushort and lands in the catch.
                this.tcpPort = ushort.Parse(tcpPort);
            }
            catch (Exception ex)
            {
                LogService?.Error(this, string.Format(Strings.CommunicationPortError, ex.Message), null);
                return false;
            }
            // Cached details are blanked before connecting, so listeners never see values from an
            // earlier device. The state stays Disconnected until the protocol layer reports the
            // connection open, which it does on its own thread as soon as the connect completes.
            deviceTime = DateTime.MinValue;
            commState = StateCommExsys.Disconnected;
            deviceStateStr = string.Empty;
            deviceState = StateDeviceExsys.Unknown;
            deviceType = string.Empty;
            firmwareVersion = string.Empty;
            firmwareRelease = string.Empty;
            projectName = string.Empty;
            projectVersion = string.Empty;
            projectUniqueID = string.Empty;
            licenseReq = string.Empty;
            licenseAct = string.Empty;
            deviceUniqID = string.Empty;
            try
            {
                // A synchronous throw here is logged and turns into false; Activate is then not
                // raised and commState stays Disconnected.
                commApp.ConnectByAddess(this.ipAddress, this.tcpPort);
            }
            catch (Exception ex)
            {
                LogService?.Error(this, string.Format(Strings.CommunicationInitError, ex.Message), null);
                return false;
            }
            OnCommunicatorEvent?.Invoke(this, new CommunicatorEventArgs(this, EventCommExsys.Activate));
            return true;
        }

        /// <summary>
        /// Calls Disconnect and then forces Unactive. After this, SetTraceMode accepts only Off and
        /// every request method returns early.
        /// </summary>
        public void Stop()
        {
            commApp.Disconnect();
            commState = StateCommExsys.Unactive;
            OnCommunicatorEvent?.Invoke(this, new CommunicatorEventArgs(this, EventCommExsys.Deactivate));
        }

        /// <summary>
        /// The checks are separate ifs rather than else-ifs, so an argument matching several types
        /// is handled by each branch. Only ConnectionEventArgs changes state.
        /// </summary>
        private void OnAppProtocolLevelNotify(object sender, EventArgs e)
        {
            if (e is MessageEventArgs)
            {
                LogService?.Info(this, (e as MessageEventArgs).Message, null);                
            }
            if (e is ResponseEventArgs)
            {
                OnResponse?.Invoke(this, e as ResponseEventArgs);
            }
            if (e is ConnectionEventArgs)
            {
                if ((e as ConnectionEventArgs).IsOpen)
                {
                    // The state is set before Connecting is raised and the timer starts. Handlers
                    // and the first tick therefore already pass the Connected checks.
                    commState = StateCommExsys.Connected;
                    OnCommunicatorEvent?.Invoke(this, new CommunicatorEventArgs(this, EventCommExsys.Connecting));
                    // A due time of 0 makes the first tick run immediately. Because deviceType is
                    // still empty, that tick fetches device, project and license info.
                    StartPingTimer();
                }
                else
                {
                    // The timer is stopped first, so no heartbeat runs against a closed link.
                    // Clearing deviceType makes the first tick after a later reconnect fetch
                    // device info again. Project, license and time fields keep their last values
                    // here; Start blanks them.
                    StopPingTimer();
                    deviceType = string.Empty;
                    firmwareVersion = string.Empty;
                    firmwareRelease = string.Empty;
                    commState = StateCommExsys.Disconnected;
                    deviceStateStr = Strings.DeviceStateNoConnect;
                    deviceState = StateDeviceExsys.Unknown;
                    OnCommunicatorEvent?.Invoke(this, new CommunicatorEventArgs(this, EventCommExsys.Disconnecting));
                }
            }
        }

        /// <summary>
        /// These cached values are filled by the info, license and heartbeat requests. They are
        /// blanked by Start and partly by a disconnect, and read through the properties beside
        /// them.
        /// </summary>
        string deviceType = string.Empty;
        public string DeviceType { get { return deviceType; } }
        string firmwareVersion = string.Empty;
        public string FirmwareVersion { get { return firmwareVersion; } }
        string firmwareRelease = string.Empty;
        public string FirmwareRelease { get { return firmwareRelease; } }
        string projectName = string.Empty;
        public string ProjectName { get { return projectName; } }
        string projectVersion = string.Empty;
        public string ProjectVersion { get { return projectVersion; } }
        string projectUniqueID = string.Empty;
        public string ProjectUniqueID { get { return projectUniqueID; } }
        private DateTime deviceTime = DateTime.MinValue;
        public DateTime DeviceTime { get { return deviceTime; } }
        StateDeviceExsys deviceState = StateDeviceExsys.Unknown;
        public StateDeviceExsys DeviceState { get { return deviceState; } }
        string deviceStateStr = string.Empty;
        public string DeviceStateStr { get { return deviceStateStr; } }
        string licenseReq = string.Empty;
        public string LicenceReq { get { return licenseReq; } }
        string licenseAct = string.Empty;
        public string LicenseAct { get { return licenseAct; } }
        string deviceUniqID = string.Empty;
        public string DeviceUniqID { get { return deviceUniqID; } }

        /// <summary>
        /// Moves the next tick a full period away from now. Each request method calls this first,
        /// so the heartbeat fires 5000 ms after the latest request rather than on a fixed schedule.
        /// </summary>
        private void ResetPingTimer()
        {
            hbTimer.Change(PING_TIMER, PING_TIMER);
        }

        /// <summary>
        /// Fires at once and then every PING_TIMER ms.
        /// </summary>
        private void StartPingTimer()
        {
            hbTimer.Change(0, PING_TIMER);
        }

        private void StopPingTimer()
        {
            // Timeout.Infinite for both due time and period disables the timer until
            // StartPingTimer.
            hbTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Sends two blocking requests in turn: device info, then project info. Each failure clears
        /// only its own three fields and logs the reply text. OnDeviceInfo is raised whatever the
        /// outcome. If the device request fails, deviceType stays empty, so the next tick repeats
        /// the whole info sequence.
        /// </summary>
        private void GetDeviceInfoSync()
        {

            LogService?.Info(this, Strings.RequestDeviceInfo, null);
            ResponseObject deviceInfoResponse =  commApp.GetDeviceInfoSync();
            if (deviceInfoResponse is DeviceInfo)
            {
                DeviceInfo deviceInfo = (deviceInfoResponse as DeviceInfo);
                deviceType = deviceInfo.DeviceType;
                firmwareVersion = deviceInfo.FirmwareVersionStr;
                firmwareRelease = deviceInfo.FirmwareReleaseStr;
            }
            else
            {
                deviceType = string.Empty;
                firmwareVersion = string.Empty;
                firmwareRelease = string.Empty;
                LogService?.Info(this, deviceInfoResponse.ToString(), null);
            }

            LogService?.Info(this, Strings.RequestProjectInfo, null);
            ResponseObject projectInfoResponse = commApp.GetProjectInfoSync();
            if (projectInfoResponse is ProjectInfo)
            {
                ProjectInfo projectInfo = (projectInfoResponse as ProjectInfo);
                projectName = projectInfo.ProjectName;
                // VersionId and UniqueId are stored as their ToString text.
                projectVersion = projectInfo.VersionId.ToString();
                projectUniqueID = projectInfo.UniqueId.ToString();
            }
            else
            {
                projectName = string.Empty;
                projectVersion = string.Empty;
                projectUniqueID = string.Empty;
                LogService?.Info(this, projectInfoResponse.ToString(), null);
            }
            OnDeviceInfo?.Invoke(this, null);
            // Called from inside the timer callback, this pushes the next tick a full period past
            // the end of the info fetch.
            ResetPingTimer();
        }
        /// <summary>
        /// On a LicenseInfo reply, stores the required and actual values as text and rebuilds
        /// deviceUniqID. Any other reply clears all three fields and logs its text. OnLicenseInfo
        /// is raised either way.
        /// </summary>
        private void GetLicenseInfoSync()
        {
            LogService?.Info(this, Strings.RequestLicenseInfo, null);
            ResponseObject response = commApp.GetLicenseInfoSync();
            if (response is LicenseInfo)
            {
                LicenseInfo licenseInfo = (response as LicenseInfo);
                licenseReq = licenseInfo.Required.ToString();
                licenseAct = licenseInfo.Actual.ToString();
                deviceUniqID = string.Empty;                
                // Reads DeviceUniq bytes 0 to 19 as 10 pairs. Each pair becomes 4 upper-case hex
                // digits, and the groups are joined with '-'. Example: bytes 0x01, 0xAB, 0x00,
                // 0x0F, … give "01AB-000F-…", 49 characters in all.
                for (int i = 0; i < 10 * 2; i += 2)
                {
                    string id2 = string.Empty;
                    // Adds the dash before every group except the first, because deviceUniqID is
                    // still empty when the first group is built.
                    if (!string.IsNullOrEmpty(deviceUniqID))
                        deviceUniqID += '-';
                    for (int j = i; j < (i + 2); ++j)
                    {
                        id2 += string.Format("{0:X2}", licenseInfo.DeviceUniq[j]);
                    }
                    deviceUniqID += id2;
                }
            }
            else
            {
                licenseReq = string.Empty;
                licenseAct = string.Empty;
                deviceUniqID = string.Empty;
                LogService?.Info(this, response.ToString(), null);
            }
            OnLicenseInfo?.Invoke(this, null);
            ResetPingTimer();
        }

        /// <summary>
        /// The same steps as GetDeviceInfoSync, but awaiting the async requests. As async void, its
        /// exceptions are not returned to any caller.
        /// </summary>
        private async void GetDeviceInfoAsync()
        {            
            LogService?.Info(this, Strings.RequestDeviceInfo, null);
            ResponseObject deviceInfoResponse = await commApp.GetDeviceInfoAsync();
            if (deviceInfoResponse is DeviceInfo)
            {
                DeviceInfo deviceInfo = (deviceInfoResponse as DeviceInfo);                
                deviceType = deviceInfo.DeviceType;
                firmwareVersion = deviceInfo.FirmwareVersionStr;
                firmwareRelease = deviceInfo.FirmwareReleaseStr;
            }
            else
            {
                deviceType = string.Empty;
                firmwareVersion = string.Empty;
                firmwareRelease = string.Empty;
                LogService?.Info(this, deviceInfoResponse.ToString(), null);
            }

            LogService?.Info(this, Strings.RequestProjectInfo, null);
            ResponseObject projectInfoResponse = await commApp.GetProjectInfoAsync();
            if (projectInfoResponse is ProjectInfo)
            {
                ProjectInfo projectInfo = (projectInfoResponse as ProjectInfo);                
                projectName = projectInfo.ProjectName;
                projectVersion = projectInfo.VersionId.ToString();
                projectUniqueID = projectInfo.UniqueId.ToString();
            }
            else
            {
                projectName = string.Empty;
                projectVersion = string.Empty;
                projectUniqueID = string.Empty;
                LogService?.Info(this, projectInfoResponse.ToString(), null);
            }
            OnDeviceInfo?.Invoke(this, null);
            ResetPingTimer();
        }
        /// <summary>
        /// Reports false with Off when the link is not Connected or the reply is not TraceModeInfo.
        /// Callers can therefore tell "no answer" apart from a real Off only by the return value.
        /// </summary>
        private bool GetTraceModeSync(out TraceModeType givenTraceMode)
        {
            if (commState != StateCommExsys.Connected)
            {
                givenTraceMode = TraceModeType.Off;
                return false;
            }
            ResponseObject response = commApp.TraceModeInfoSync();
            if (response is TraceModeInfo)
            {
                TraceModeInfo traceModeInfo = (response as TraceModeInfo);
                givenTraceMode = traceModeInfo.TraceMode;
                return true;
            }
            givenTraceMode = TraceModeType.Off;
            return false;
        }
        /// <summary>
        /// Runs on a thread-pool thread at each tick. While deviceType is empty (the first tick
        /// after connecting, or after a failed info fetch), it first loads device, project and
        /// license details and reconciles the trace mode. Then it always sends the state request.
        /// </summary>
        private void DeviceTimerProc()
        {
            if (deviceType == string.Empty)
            {
                GetDeviceInfoSync();
                GetLicenseInfoSync();
                if (GetTraceModeSync(out TraceModeType givenTraceMode))
                {
                    // If the device already runs the local mode, nothing is sent.
                    if (givenTraceMode != traceModeType)
                    {
                        // Expectation means the local side takes the device's mode. Any other
                        // local mode is pushed to the device with the stored interval.
                        if (traceModeType == TraceModeType.Expectation)
                            traceModeType = givenTraceMode;
                        else SetDeviceTraceMode();
                    }
                }
            }

            GetDeviceStatePingSync();
        }
        /// <summary>
        /// Blocking state request. Only a HeartbeatInfo reply changes anything. Other replies leave
        /// the cached state untouched, raise no event and are not logged.
        /// </summary>
        private void GetDeviceStatePingSync()
        {
            ResponseObject deviceStateResponse =  commApp.GetDeviceStateSync();
            if (deviceStateResponse is HeartbeatInfo)
            {
                HeartbeatInfo heartbeatInfo = (deviceStateResponse as HeartbeatInfo);
                // The raw Second value is cast to int before conversion.
                deviceTime = Second1970ToDateTime((int)heartbeatInfo.Second);
                // Maps the raw state code: 1 Tuning, 2 Job, 3 WaitRestart, 4 WaitApply, 5
                // WaitLicense, 6 LimitedJob. Any other code becomes Unknown.
                if (heartbeatInfo.DeviceState == 2)
                {
                    deviceState = StateDeviceExsys.Job;
                    deviceStateStr = Strings.DeviceStateJob;                    
                }
                else if (heartbeatInfo.DeviceState == 1)
                {
                    deviceState = StateDeviceExsys.Tuning;
                    deviceStateStr = Strings.DeviceStateTuning;
                }
                else if (heartbeatInfo.DeviceState == 3)
                {
                    deviceState = StateDeviceExsys.WaitRestart;
                    deviceStateStr = Strings.DeviceStateWaitRestart;
                }
                else if (heartbeatInfo.DeviceState == 4)
                {
                    deviceState = StateDeviceExsys.WaitApply;
                    // Only this state puts an extra value, CanceledTime, into its display text.
                    deviceStateStr = string.Format(Strings.DeviceStateWaitCommit, heartbeatInfo.CanceledTime);
                }
                else if (heartbeatInfo.DeviceState == 5)
                {
                    deviceState = StateDeviceExsys.WaitLicense;
                    deviceStateStr = Strings.DeviceStateWaitLicense;
                }
                else if (heartbeatInfo.DeviceState == 6)
                {
                    deviceState = StateDeviceExsys.LimitedJob;
                    deviceStateStr = Strings.DeviceStateLimitedJob;
                }
                else
                {
                    deviceState = StateDeviceExsys.Unknown;
                    deviceStateStr = Strings.DeviceStateUnknown; 
                }
                // Raised only for a HeartbeatInfo reply. Handlers run on whichever thread called
                // this: the timer thread for heartbeats, or the caller of ApplyDeviceProject or
                // UploadProject.
                OnDeviceHeartbeat?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Same mapping as GetDeviceStatePingSync, awaited. It does not raise OnDeviceHeartbeat, so
        /// listeners are not told of changes it makes.
        /// </summary>
        private async void GetDeviceStatePingAsync()
        {
            ResponseObject deviceStateResponse = await commApp.GetDeviceStateAsync();
            if (deviceStateResponse is HeartbeatInfo)
            {
                HeartbeatInfo heartbeatInfo = (deviceStateResponse as HeartbeatInfo);
                deviceTime = Second1970ToDateTime((int)heartbeatInfo.Second);
                if (heartbeatInfo.DeviceState == 2)
                {
                    deviceState = StateDeviceExsys.Job;
                    deviceStateStr = Strings.DeviceStateJob;
                }
                else if (heartbeatInfo.DeviceState == 1)
                {
                    deviceState = StateDeviceExsys.Tuning;
                    deviceStateStr = Strings.DeviceStateTuning;
                }
                else if (heartbeatInfo.DeviceState == 3)
                {
                    deviceState = StateDeviceExsys.WaitRestart;
                    deviceStateStr = Strings.DeviceStateWaitRestart;
                }
                else if (heartbeatInfo.DeviceState == 4)
                {
                    deviceState = StateDeviceExsys.WaitApply;
                    deviceStateStr = string.Format(Strings.DeviceStateWaitCommit, heartbeatInfo.CanceledTime);
                }
                else if (heartbeatInfo.DeviceState == 5)
                {
                    deviceState = StateDeviceExsys.WaitLicense;
                    deviceStateStr = Strings.DeviceStateWaitLicense;
                }
                else if (heartbeatInfo.DeviceState == 6)
                {
                    deviceState = StateDeviceExsys.LimitedJob;
                    deviceStateStr = Strings.DeviceStateLimitedJob;
                }
                else
                {
                    deviceState = StateDeviceExsys.Unknown;
                    deviceStateStr = Strings.DeviceStateUnknown;
                }
            }
        }

        /// <summary>
        /// Sends the device restart request, not a shutdown command. It only logs the reply text
        /// and changes no cached state.
        /// </summary>
        public async void ShutdownDevice()
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestDeviceRestart, null);
            ResponseObject response = await commApp.DeviceRestartAsync();
            LogService?.Info(this, response.ToString(), null);
        }

        /// <summary>
        /// Sends the project control command with ProjFullCheckEnab. Only on CompleteOperation are
        /// OnProjectApply raised and the device state refreshed at once. Because this is async
        /// void, callers cannot await it or observe its exceptions.
        /// </summary>
        public async void ApplyDeviceProject()
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestProjectApply, null);
            ResponseObject response = await commApp.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjFullCheckEnab);
            LogService?.Info(this, response.ToString(), null);
            if (response is CompleteOperation)
            {
                OnProjectApply?.Invoke(this, null);
                // Refreshing the state right away lets DeviceState and its text follow the apply
                // without waiting up to 5000 ms for the next tick.
                GetDeviceStatePingSync();
            }
        }

        public async void UndoDeviceProject()
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestProjectUndo, null);
            // Sends the ProjCancel control command. The reply is only logged; the state is
            // refreshed by the next tick.
            ResponseObject response = await  commApp.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjCancel);
            LogService?.Info(this, response.ToString(), null);
        }

        /// <summary>
        /// Serializes the document's unique id, version id, bare file name and data into one
        /// stream, uploads it as the project file, and refreshes the device state on success.
        /// </summary>
        public void UploadProject(IxmeDex.DOM.Document project_doc)
        { 
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestProjectUploadBegin, null);
            Stream project_ss = ProjectConfiguration.BinSerialize(project_doc.UniqueId, project_doc.VersionId, Path.GetFileName(project_doc.FullName), project_doc.Data);
            // Rewinds the stream so the upload reads the serialized content from its start.
            project_ss.Position = 0;
            ResponseObject response = commApp.UploadFileSync((ushort)FileID.ProjectFile, project_ss);
            LogService?.Info(this, response.ToString(), null);
            if (response is CompleteOperation)
            {
                GetDeviceStatePingSync();
            }
        }

        /// <summary>
        /// Rewinds the caller's stream before uploading. Setting Position on a non-seekable stream
        /// throws NotSupportedException, so the stream must support seeking. The stream is not
        /// disposed here.
        /// </summary>
        public void UploadLicense(Stream license)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestLicenseUploadBegin, null);
            license.Position = 0;
            ResponseObject response = commApp.UploadFileSync((ushort)FileID.License, license);
            LogService?.Info(this, response.ToString(), null);
            if (response is CompleteOperation)
            {
                // Re-reads the license so LicenceReq, LicenseAct and DeviceUniqID reflect the
                // uploaded license, and OnLicenseInfo fires.
                GetLicenseInfoSync();
            }
        }

        /// <summary>
        /// Returns the Data stream from a FileResponse. It returns null both when not Connected and
        /// when the device answers with anything else; only the second case is logged.
        /// </summary>
        public Stream DownloadDeviceKey()
        {
            if (commState != StateCommExsys.Connected)
                return null;
            ResetPingTimer();
            LogService?.Info(this, Strings.RequestDevKeyDownloadBegin, null);
            ResponseObject response = commApp.DownloadFileSync((ushort)FileID.DeviceKey);
            if (response is FileResponse)
            {
                FileResponse fileResponse = (FileResponse)response;
                return fileResponse.Data;
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestFileError, response.ToString()), null);
                return null;
            }
        }

        /// <summary>
        /// param_full_id is used only in the error text. Null is returned when not Connected or
        /// when the reply is not TagParameterInfo.
        /// </summary>
        public ProcessValue GetParameterValue(ushort tag_id, byte param_num, string param_full_id)
        {
            if (commState != StateCommExsys.Connected)
                return null;
            ResetPingTimer();

            ResponseObject response = commApp.GetParameterSync(tag_id, param_num);
            if (response is TagParameterInfo)
            {
                TagParameterInfo parameterInfo = (TagParameterInfo)response;
                return parameterInfo.ParamValue;
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestGetParamError, param_full_id, response.ToString()), null);
                return null;
            }
        }

        /// <summary>
        /// Copies only PrepFlags and QualityMask from the reply into a new PrepConValue. It returns
        /// null on a wrong reply or when not Connected.
        /// </summary>
        public PrepConValue GetPrepConValue(ushort link_id)
        {
            if (commState != StateCommExsys.Connected)
                return null;
            ResetPingTimer();
            ResponseObject response = commApp.GetPrepConnectionSync(link_id);
            if (response is LinkPrepInfo)
            {
                LinkPrepInfo info = (LinkPrepInfo)response;
                return new PrepConValue()
                {
                    PrepFlags = info.PrepFlags,
                    QualityMask = info.QualityMask
                };
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestGetPrepConError, link_id, response.ToString()), null);                
                return null;
            }
        }

        /// <summary>
        /// dataValue goes to the device unchanged. Convert.ToString of it is used only for the
        /// success log. Failures are logged, not thrown or returned.
        /// </summary>
        public void SetParameterValue(ushort tag_id, byte param_num, DataValue dataValue, string param_full_id)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = commApp.SetParameterSync(tag_id, param_num, dataValue);
            if (response is CompleteOperation)
            {                
                LogService?.Info(this, string.Format(Strings.RequestSetParam, param_full_id, Convert.ToString(dataValue)), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestSetParamError, param_full_id, response.ToString()), null);
            }
        }
        /// <summary>
        /// The three arguments go to the device unchanged. All three appear in the success log;
        /// only link_id appears in the error log.
        /// </summary>
        public void SetPrepConValue(ushort link_id, byte prep_flags, ushort quality_mask)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = commApp.SetPrepConnectionSync(link_id, prep_flags, quality_mask);
            if (response is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestSetPrepCon, link_id, prep_flags, quality_mask), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestSetPrepConError, link_id, response.ToString()), null);
            }
        }

        /// <summary>
        /// Awaitable twin of GetForceConValueSync. It maps ParamValue to DeviceValue and SetFlag to
        /// SetForcedFlag, and returns null on failure or when not Connected.
        /// </summary>
        public async Task<ForcedValue> GetForceConValueAsync(ushort link_id)
        {
            if (commState != StateCommExsys.Connected)
                return null;
            ResetPingTimer();
            ResponseObject response = await commApp.GetForcedConAsync(link_id);
            if (response is LinkForcedInfo)
            {
                LinkForcedInfo info = (LinkForcedInfo)response;
                return new ForcedValue()
                {
                    DeviceValue = info.ParamValue,
                    SetForcedFlag = info.SetFlag
                };
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestGetForcedConError, link_id, response.ToString()), null);
                return null;
            }
        }

        public ForcedValue GetForceConValueSync(ushort link_id)
        {
            if (commState != StateCommExsys.Connected)
                return null;
            ResetPingTimer();
            ResponseObject response = commApp.GetForcedConSync(link_id);
            if (response is LinkForcedInfo)
            {
                LinkForcedInfo info = (LinkForcedInfo)response;
                return new ForcedValue()
                {
                    DeviceValue = info.ParamValue,
                    SetForcedFlag = info.SetFlag
                };
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestGetForcedConError, link_id, response.ToString()), null);
                return null;
            }
        }

        /// <summary>
        /// As async void, callers cannot know when the request finished or whether it succeeded,
        /// except through the log.
        /// </summary>
        public async void SetForceConValueAsync(ushort link_id, ProcessValue paramValue)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = await commApp.SetForcedConAsync(link_id, paramValue);
            if (response is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestSetForcedCon, link_id, paramValue.ToString()), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestSetForcedConError, link_id, response.ToString()), null);
            }
        }

        /// <summary>
        /// Blocking twin of SetForceConValueAsync. The success log calls paramValue.ToString, so
        /// paramValue must not be null when the device accepts it.
        /// </summary>
        public void SetForceConValueSync(ushort link_id, ProcessValue paramValue)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = commApp.SetForcedConSync(link_id, paramValue);
            if (response is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestSetForcedCon, link_id, paramValue.ToString()), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestSetForcedConError, link_id, response.ToString()), null);
            }
        }

        /// <summary>
        /// Async void twin of ResetForceConValueSync; completion can only be seen in the log.
        /// </summary>
        public async void ResetForceConValueAsync(ushort link_id)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = await commApp.ResetForcedConAsync(link_id);
            if (response is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestResetForcedCon, link_id), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestResetForcedConError, link_id, response.ToString()), null);
            }
        }
        public void ResetForceConValueSync(ushort link_id)
        {
            if (commState != StateCommExsys.Connected)
                return;
            ResetPingTimer();
            ResponseObject response = commApp.ResetForcedConSync(link_id);
            if (response is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestResetForcedCon, link_id), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestResetForcedConError, link_id, response.ToString()), null);
            }
        }
        /// <summary>
        /// Asks the device to advance one trace step. The result is only logged.
        /// </summary>
        public async void SetNextStepTraceAsync()
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = await commApp.TraceNextStepAsync();
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestGoNextStep), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestGoNextStepError, responseObject.ToString()), null);
            }
        }

        /// <summary>
        /// Returns the TagID from a TracePausedInfo reply. It returns 0 when not Connected or on
        /// any other reply, so a caller cannot tell a failure from a reply carrying tag 0. Its
        /// failure log reuses the TraceOnError text.
        /// </summary>
        public async Task<ushort> SetTracePausedAsync(ushort tagID)
        {
            if (commState != StateCommExsys.Connected)
                return 0;

            ResetPingTimer();
            ResponseObject responseObject = await commApp.TracePausedAsync(tagID);
            if (responseObject is TracePausedInfo pausedInfo)
            { 
                return pausedInfo.TagID;                
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.TraceOnError, responseObject.ToString()), null);
                return 0;
            }
        }

        /// <summary>
        /// Sends tagID to the device's pass-to command and only logs the outcome.
        /// </summary>
        public async void SetTracePassToAsync(ushort tagID)
        {
            if (commState != StateCommExsys.Connected)
                return;

            ResetPingTimer();
            ResponseObject responseObject = await commApp.TracePassToAsync(tagID);
            if (responseObject is CompleteOperation)
            {
                LogService?.Info(this, string.Format(Strings.RequestPassTo, tagID), null);
            }
            else
            {
                LogService?.Error(this, string.Format(Strings.RequestPassToError, responseObject.ToString()), null);
            }
        }


        /// <summary>
        /// True only for the Job and WaitLicense states, as last set by a heartbeat reply. After a
        /// disconnect it is false, because the state is reset to Unknown.
        /// </summary>
        public bool AlgoritmReady
        {
            get
            {
                return deviceState == StateDeviceExsys.Job || deviceState == StateDeviceExsys.WaitLicense;                
            }
        }

        /// <summary>
        /// The heartbeat timer and commApp are released. With disposing false, nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                hbTimer.Dispose();
                commApp.Dispose();
            }
        }

        /// <summary>
        /// Disposes the timer and then the protocol object, and suppresses finalization for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
