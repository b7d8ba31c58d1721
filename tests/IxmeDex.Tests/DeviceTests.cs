/*
 * Tests drive the device jobs end to end over loopback TCP: a Communicator talks to a
 * SimulatedDevice that opens a free port, and a project built through the Editor is serialised,
 * uploaded, applied and run on it. NewProject builds and saves a four-unit document. Link starts
 * the device and the Communicator and turns their events into counters, a block queue and a log.
 * LoadAndApply brings the device to a running project. Each test then reads counters, log lines or
 * blocks that other threads fill, waiting on them with Until. Each test instance gets its own
 * temporary folder, which is deleted when the instance is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceSimulator;
using Drawio;
using Drawio.Shapes;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.Debug;
using IxmeDex.DOM;
using IxmeDex.Files;
using IxmeDex.Models;
using IxmeDex.Translator;
using IxmeDex.Translator.ExSysStruct;
using Xunit;
using S = IxmeDex.Culture.Strings;
using TS = IxmeDex.Translator.Culture.Strings;

namespace IxmeDex.Tests
{
    /// <summary>
    /// The device jobs from their view models' calls to the wire: Communicator, and what
    /// Debuger rests on, against the stand-in device on a free loopback port. The view models
    /// (internal or WPF-bound) and Debuger (WPF brushes) are read; a test doing their part names it.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// The catalogue device type, passed both to the manifest that builds projects and to every
        /// SimulatedDevice, so a project built here is accepted by the device it is uploaded to.
        /// </summary>
        private const string DeviceType = "DemoCtrl";
        /// <summary>
        /// Default wait in milliseconds for Until and for the ManualResetEventSlim waits.
        /// </summary>
        private const int Wait = 20000;
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test writes into its
        /// own folder under the temp path, named with a 32-hex-digit Guid.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ixmedex-device-" + Guid.NewGuid().ToString("N"));
        private readonly Log log = new Log();
        private readonly Dialogs dialogs = new Dialogs();
        /// <summary>
        /// Counts the projects made by this instance, so that successive NewProject calls save to
        /// Plant1, Plant2 and so on instead of overwriting one file.
        /// </summary>
        private int projects;

        public DeviceTests() => Directory.CreateDirectory(dir);

        /// <summary>
        /// Deletes recursively, which removes every saved project, key and licence file the test
        /// wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>Log lines as "I text", "E text" (Info, Error, Warning, Success), from any thread.</summary>
        private sealed class Log : ILogService
        {
            /// <summary>
            /// A ConcurrentQueue because the Communicator logs from its own session threads while
            /// the test thread reads the lines.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public event EventHandler<object> OnSelectMessage;
            /// <summary>
            /// Each line is a one-letter level prefix followed by the text, so tests can match a
            /// level and a message with a single string.
            /// </summary>
            public void Info(object sender, string text, object source = null) => Lines.Enqueue("I " + text);
            public void Success(object sender, string text, object source = null) => Lines.Enqueue("S " + text);
            public void Warning(object sender, string text, object source = null) => Lines.Enqueue("W " + text);
            public void Error(object sender, string text, object source = null) => Lines.Enqueue("E " + text);
            /// <summary>
            /// Counts exact matches with a linear scan, so a message logged twice counts 2; tests
            /// use this to wait for the nth occurrence of a reply.
            /// </summary>
            public int Count(string line) => Lines.Count(l => l == line);
        }

        private sealed class Dialogs : IDialogService
        {
            /// <summary>
            /// The path the save dialog answers with; null makes SaveFile return null, as a
            /// cancelled dialog does.
            /// </summary>
            public string SaveAs;
            public object Owner => null;
            public string GetFile(string defaultFileName, string filter, string caption = "") => null;
            public string GetFolder(bool showNewFolderButton, string selectedPath, string caption = "") => null;
            public string SaveFile(ref string path, string defaultFileName, string filter, FileIsValid validate, string caption = "")
                => SaveAs != null && validate(SaveAs) ? SaveAs : null;
            /// <summary>
            /// Answers Yes to every message box, so no confirmation ever blocks a test.
            /// </summary>
            public ShowMessageResult ShowMessage(string message, ShowBoxButton button, ShowBoxImage icon) => ShowMessageResult.Yes;
        }

        /// <summary>
        /// Polls done every 10 ms on the calling thread and fails the test with "timed out waiting
        /// for" plus what once ms has elapsed, so a hung device fails after about 20 s instead of
        /// hanging the run.
        /// </summary>
        private static void Until(Func<bool> done, string what, int ms = Wait)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Builds the exact text an IncompleteOperation with this error code renders, so expected
        /// log lines can be compared with what the Communicator logged for that code.
        /// </summary>
        private static string Failed(byte code) => new IncompleteOperation { ErrorCode = code }.ToString();

        /// <summary>
        /// The manifest is read from the test output folder, so the build must copy it there.
        /// </summary>
        private static string ShippedManifest =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, S.ManifestFileName);

        private sealed class Project
        {
            public Document Doc;
            public Editor Editor;
            public GenericTag Pid1, Pid2;
            public ConnShape WireShape;
            /// <summary>
            /// The cast throws if the connector's data is not an Association; NewProject asserts
            /// that type right after drawing the wire.
            /// </summary>
            public Association Wire => (Association)WireShape.Data;
        }

        /// <summary>
        /// As Module.FileNew/FileSave make it: the catalogue's database; task, system unit and two Pid
        /// units drawn as UnitView does, a wire Pid1.Out to Pid2.In; saved with its first version.
        /// </summary>
        private Project NewProject()
        {
            // The database comes from the manifest for DeviceType at version 1.0, the same version
            // the Link's device reports.
            DatabaseService ds = new ManifestAction(ShippedManifest).CreateProject(DeviceType, ManifestAction.ParseVersion("1.0"));
            var doc = new Document(10, ds.Data, ds.Data.MainChain);
            doc.Pages.Add(new Page(doc, 800, 600, string.Format(S.PageDefaultName, 1)));
            // Text is measured as 6 units per character and 12 high, so "Pid" gives an 18 by 12
            // box, and shapes report their own rectangle as their bounds; this way layout runs
            // without a rendering surface.
            var ed = new Editor(doc, 32, dialogs, log, new Models.Clipboard())
            {
                TextMeter = (text, font) => new Drawio.Rect(0, 0, text.Length * 6, 12),
                ActialBoundPosition = s => new Drawio.Rect(s.X, s.Y, s.Width, s.Height)
            };
            var p = new Project { Doc = doc, Editor = ed };
            // Units are created in this order, so their Order values run Task, SystemCnfg, Pid,
            // Pid; the step-by-tag test depends on that order.
            Unit(ed, "Task", 20, 20);
            Unit(ed, "SystemCnfg", 120, 20);
            p.Pid1 = Unit(ed, "Pid", 20, 200);
            p.Pid2 = Unit(ed, "Pid", 300, 200);
            // The output pin of Pid1 is connected to the input pin of Pid2, which gives the single
            // association the tests force, trace and convert.
            p.WireShape = ed.DrawConnector(Pin(ed, p.Pid1, "Out", false), Pin(ed, p.Pid2, "In", true), null);
            Assert.IsType<Association>(p.WireShape.Data);
            // The prefix increment runs first, so the first project of a test is saved as Plant1
            // with the storage extension.
            doc.FullName = Path.Combine(dir, "Plant" + ++projects + TypeStoragePresentation.DIADEM_EXTENSION);
            using (JsonStorage storage = JsonStorage.CreateNew(doc.FullName, null, TypeStoragePresentation.GetStoragePresentation(doc.FullName)))
            {
                // The version is updated before the first save; the heartbeat test expects the
                // device to report project version "1" for a project saved this way.
                doc.UpdateVersion();
                storage.Save(doc);
                storage.Close();
            }
            ed.Save();
            return p;
        }

        private static GenericTag Unit(Editor ed, string label, double x, double y)
        {
            RectShape shape = ed.DrawRectangle(x, y, 80, 60);
            ed.SelectShape(shape);
            // Single throws unless exactly one template tag type has this label; the unit is
            // created from the shape selected just before.
            ed.CreateUnit(ed.DBService.Data.Template.TemplTagTypes.Single(t => t.Label == label));
            return Assert.IsType<GenericTag>(shape.Data);
        }

        private static JackShape Pin(Editor ed, GenericTag tag, string label, bool input)
        {
            // Selecting the unit's shape first matters because the Editor adds pins to the current
            // selection.
            ed.SelectShape(ed.ActivePage.Shapes.Single(s => s.Data == tag));
            // Inputs and outputs come from different Editor calls; the pin is then chosen by its
            // template label and must be unique.
            ConnectionPoint cp = (input ? ed.GetInputs(tag) : ed.GetOutput(tag)).Single(c => c.TemplProperty.Label == label);
            return input ? ed.AddInput(cp) : ed.AddOutput(cp);
        }

        /// <summary>
        /// The stand-in on a free loopback port (before: sent it before the program comes) and a
        /// Communicator started on it as DeviceViewModel.ActivateCommand does, its first heartbeat over.
        /// </summary>
        private sealed class Link : IDisposable
        {
            public readonly SimulatedDevice Device;
            public readonly Communicator Comm = new Communicator();
            public readonly Log Log = new Log();
            public readonly BlockingCollection<ResponseObject> Blocks = new BlockingCollection<ResponseObject>();
            public readonly ConcurrentQueue<EventCommExsys> Events = new ConcurrentQueue<EventCommExsys>();
            public int Infos, Licences, Beats, Applies;

            public Link(Action<int> before = null)
            {
                // Device version 1.0, matching the project's catalogue version so that uploads are
                // accepted.
                Device = new SimulatedDevice(DeviceType, SimulatedDevice.ParseVersion("1.0"));
                // Port 0 lets the OS choose a free port; Device.Port holds the chosen one
                // afterwards.
                Device.Start(0);
                // Runs before the Communicator exists, so Preload can put a project on the device
                // that the first heartbeat then reports.
                before?.Invoke(Device.Port);
                Comm.LogService = Log;
                // Counters are bumped with Interlocked because the handlers run on the
                // Communicator's threads while tests read them.
                Comm.OnDeviceInfo += (s, e) => Interlocked.Increment(ref Infos);
                Comm.OnLicenseInfo += (s, e) => Interlocked.Increment(ref Licences);
                Comm.OnDeviceHeartbeat += (s, e) => Interlocked.Increment(ref Beats);
                Comm.OnProjectApply += (s, e) => Interlocked.Increment(ref Applies);
                Comm.OnCommunicatorEvent += (s, e) => Events.Enqueue(e.Action);
                // Every response block goes into Blocks, where Next takes them in arrival order.
                Comm.OnResponse += (s, e) => Blocks.Add(e.Data);
                Assert.True(Comm.Start(TypeCommExsys.Device, "127.0.0.1", Device.Port.ToString()));
                // A Link is only returned after a heartbeat, so device state, type and project
                // fields are filled when a test starts.
                Until(() => Beats > 0, "the first heartbeat");
            }

            /// <summary>The first collected block of type T that matches, within 5 s.</summary>
            public T Next<T>(Func<T, bool> match) where T : ResponseObject => TranslatorTests.NextBlock(Blocks, match);

            public void Dispose()
            {
                // The session is stopped before disposal, and the device is closed last so that
                // the Communicator does not see its port vanish while still running.
                Comm.Stop();
                Comm.Dispose();
                Device.Dispose();
            }
        }

        /// <summary>
        /// DeviceLoaderViewModel.LoadCommand, DeviceInformViewModel.ApplyCommand once the state allows
        /// it, then its ShutdownCommand: the device waits for the restart, drops the link, and runs the
        /// project once the program has reconnected.
        /// </summary>
        private static void LoadAndApply(Link link, Document doc)
        {
            // Snapshots of the counters, so the waits below count only events caused by this call:
            // with Beats at 3 the wait needs Beats of at least 5 and one more apply.
            int beats = link.Beats, applies = link.Applies;
            Upload(link, doc);
            link.Comm.ApplyDeviceProject();
            // Two further heartbeats make sure the state read next was reported after the apply
            // took effect, not before.
            Until(() => link.Applies > applies && link.Beats >= beats + 2, "the apply and its state");
            Assert.Equal((StateDeviceExsys.WaitRestart, S.DeviceStateWaitRestart), (link.Comm.DeviceState, link.Comm.DeviceStateStr));
            link.Comm.ShutdownDevice();
            // With no licence loaded, the device comes back from its restart in WaitLicense, and
            // the Communicator must have reconnected by itself.
            Until(() => link.Comm.DeviceState == StateDeviceExsys.WaitLicense, "the heartbeat after the restart");
            Assert.Equal(StateCommExsys.Connected, link.Comm.CommState);
        }

        private static void Upload(Link link, Document doc)
        {
            link.Comm.UploadProject(doc);
            // If the upload is refused, the failure message carries the last log line, which holds
            // the device's reply.
            Assert.True(link.Comm.DeviceState == StateDeviceExsys.WaitApply, "the device's reply: " + link.Log.Lines.Last());
        }

        /// <summary>Another client loads and applies the project and restarts the device before the program connects.</summary>
        private static void Preload(int port, Document doc)
        {
            using var connected = new ManualResetEventSlim();
            using var closed = new ManualResetEventSlim();
            // The single connection callback sets connected or closed depending on IsOpen, so the
            // waits below can see both the link coming up and going down.
            using var app = new ExSysApplication(2000, (s, e) => { if (e is ConnectionEventArgs c) (c.IsOpen ? connected : closed).Set(); });
            app.ConnectByAddess("127.0.0.1", port);
            Assert.True(connected.Wait(Wait));
            // The image is built the same way the program builds it: unique id, version, file name
            // and the project data.
            Stream image = ProjectConfiguration.BinSerialize(doc.UniqueId, doc.VersionId, Path.GetFileName(doc.FullName), doc.Data);
            // The stream is rewound so the upload sends the image from its first byte.
            image.Position = 0;
            Assert.IsType<CompleteOperation>(app.UploadFileSync((ushort)FileID.ProjectFile, image));
            // Result blocks until the device answers the project control command.
            Assert.IsType<CompleteOperation>(app.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjFullCheckEnab).Result);
            // The restart drops the link as its reply goes out.
            app.DeviceRestartAsync();
            // The method only returns after the link is closed, so the Communicator started
            // afterwards finds the device already restarted with the project.
            Assert.True(closed.Wait(Wait));
        }

        [Fact]
        public void Heartbeat_FillsDeviceProjectLicenceStateAndClock_StopEnds()
        {
            Project p = NewProject();
            using Link link = new Link(before: port => Preload(port, p.Doc));
            Communicator comm = link.Comm;

            Assert.Equal(StateCommExsys.Connected, comm.CommState);
            // The TCP port is cast to int so that both sides of the tuple comparison have the same
            // element types.
            Assert.Equal(("127.0.0.1", link.Device.Port), (comm.IPAdress, (int)comm.TCPPort));
            Assert.Equal((DeviceType, "1.0", "1"), (comm.DeviceType, comm.FirmwareVersion, comm.FirmwareRelease));
            Assert.Equal((Path.GetFileName(p.Doc.FullName), "1", p.Doc.UniqueId.ToString()),
                (comm.ProjectName, comm.ProjectVersion, comm.ProjectUniqueID));
            // The licence the project needs is its unit count; none is set.
            Assert.Equal(("4", "0"), (comm.LicenceReq, comm.LicenseAct));
            // The device id must be ten dash-separated groups of four upper-case hex digits.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){9}$", comm.DeviceUniqID);
            Assert.Equal((StateDeviceExsys.WaitLicense, S.DeviceStateWaitLicense), (comm.DeviceState, comm.DeviceStateStr));
            Assert.True(comm.AlgoritmReady);
            // The device clock is accepted within a minute either side of the current UTC time.
            Assert.InRange(comm.DeviceTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(link.Infos > 0 && link.Licences > 0);
            Assert.Contains(EventCommExsys.Activate, link.Events);
            Assert.Contains(EventCommExsys.Connecting, link.Events);

            comm.Stop();
            Assert.Equal(StateCommExsys.Unactive, comm.CommState);
            // Stop clears the device fields: the state goes back to Unknown with the no-connection
            // text, and the type becomes empty.
            Assert.Equal((StateDeviceExsys.Unknown, S.DeviceStateNoConnect, ""), (comm.DeviceState, comm.DeviceStateStr, comm.DeviceType));
            Assert.Equal(EventCommExsys.Deactivate, link.Events.Last());
            Assert.Contains(EventCommExsys.Disconnecting, link.Events);
            // Once stopped, requests to the device return null instead of throwing.
            Assert.Null(comm.DownloadDeviceKey());
        }

        [Fact]
        public void WrongPort_RefusedOrRetriedUntilTheDeviceListens()
        {
            using Communicator comm = new Communicator { LogService = log };
            int beats = 0;
            comm.OnDeviceHeartbeat += (s, e) => Interlocked.Increment(ref beats);
            // A port that is free now, so nothing listens on it until the device below starts
            // there.
            int port = Communicator.FreeTcpPort();
            // Unactive: only Off is taken.
            comm.SetTraceMode(TraceModeType.Realtime);
            // Before Start the mode request is ignored, so TraceMode stays false.
            Assert.False(comm.TraceMode);

            // A port that does not parse, and any type but Device, are refused before connecting.
            Assert.False(comm.Start(TypeCommExsys.Device, "127.0.0.1", "70000"));
            // Takes the framework's own overflow message so the logged port error can be matched
            // word for word.
            string parseError = Assert.Throws<OverflowException>(() => ushort.Parse("70000")).Message;
            Assert.Contains("E " + string.Format(S.CommunicationPortError, parseError), log.Lines);
            Assert.False(comm.Start(TypeCommExsys.Simulator, "127.0.0.1", port.ToString()));
            Assert.Contains("E " + S.CommunicationTypeError, log.Lines);
            Assert.Equal(StateCommExsys.Unactive, comm.CommState);

            // Nothing listens: the session retries each second, the link stays Disconnected and
            // requests do nothing; a trace mode chosen meanwhile is kept.
            Assert.True(comm.Start(TypeCommExsys.Device, "127.0.0.1", port.ToString()));
            // 1.5 s covers at least one retry of the session, and the state must still be
            // Disconnected afterwards.
            Thread.Sleep(1500);
            Assert.Equal(StateCommExsys.Disconnected, comm.CommState);
            Assert.Null(comm.DownloadDeviceKey());
            // Requests return null while disconnected and do not wait for a reply.
            Assert.Null(comm.GetPrepConValue(1));
            Assert.Equal(0, beats);
            comm.SetTraceMode(TraceModeType.Realtime);
            Assert.True(comm.TraceMode);

            using SimulatedDevice device = new SimulatedDevice(DeviceType, 0x00010000);
            device.Start(port);
            Until(() => beats > 0, "the heartbeat once the device listens");
            Assert.Equal((StateCommExsys.Connected, DeviceType), (comm.CommState, comm.DeviceType));
            // The first heartbeat pushes the kept mode to the device.
            Assert.Contains("I " + S.TraceRealtimeOn, log.Lines);
            comm.Stop();
        }

        [Fact]
        public void ConnectAfterAWrongPortAndDisconnect_ConnectsOnceAndStays()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, 0x00010000);
            device.Start(0);
            using Communicator comm = new Communicator { LogService = log };
            int connects = 0;
            // Counts only Connecting events; a second connect would show up here.
            comm.OnCommunicatorEvent += (s, e) => { if (e.Action == EventCommExsys.Connecting) Interlocked.Increment(ref connects); };

            // DeviceViewModel: a port where nothing listens (the session retries each second),
            // disconnect, then the device's port.
            Assert.True(comm.Start(TypeCommExsys.Device, "127.0.0.1", Communicator.FreeTcpPort().ToString()));
            // Stops the session while it is still retrying the empty port.
            Thread.Sleep(500);
            comm.Stop();
            Assert.True(comm.Start(TypeCommExsys.Device, "127.0.0.1", device.Port.ToString()));
            Until(() => connects > 0, "the connect");
            // Waits two more seconds so that a second connect, if a retry left over from the first
            // Start fired, would have happened before the count is checked.
            Thread.Sleep(2000);
            Assert.Equal((1, StateCommExsys.Connected), (connects, comm.CommState));
            comm.Stop();
        }

        [Fact]
        public void UploadUndoApplyRestart_DeviceReportsTheProjectsGuidAndVersion()
        {
            Project p = NewProject();
            using Link link = new Link();
            Communicator comm = link.Comm;
            // A new device holds no project: its project id is empty and it is in Tuning.
            Assert.Equal((string.Empty, StateDeviceExsys.Tuning), (comm.ProjectUniqueID, comm.DeviceState));
            // With no project on the device, connecting logs the incomplete-operation text for
            // code 33 at Info level, not as an error.
            Assert.Contains("I " + Failed(33), link.Log.Lines);

            Upload(link, p.Doc);
            // The WaitCommit text is a format string, so only the part before its first
            // placeholder is compared.
            Assert.StartsWith(S.DeviceStateWaitCommit.Split('{')[0], comm.DeviceStateStr);
            // The upload is answered with exactly one OperationComplete.
            Assert.Equal(1, link.Log.Count("I " + TS.OperationComplete));
            // Undo drops the loaded project: applying then finds nothing and says so.
            comm.UndoDeviceProject();
            // The undo is confirmed by a second OperationComplete line.
            Until(() => link.Log.Count("I " + TS.OperationComplete) == 2, "the undo");
            int applies = link.Applies;
            comm.ApplyDeviceProject();
            // Code 30 comes back for an apply with nothing loaded, and no OnProjectApply event is
            // raised for it.
            Until(() => link.Log.Count("I " + Failed(30)) == 1, "the refused apply");
            Assert.Equal(applies, link.Applies);

            // Apply, then restart: the device drops the link; the program reconnects and reads the
            // project it runs (DocViewModel allows device debugging once this id is the document's).
            LoadAndApply(link, p.Doc);
            // The restart ran through a disconnect, and the Communicator reconnected on its own.
            Assert.Contains(EventCommExsys.Disconnecting, link.Events);
            Assert.Equal((p.Doc.UniqueId.ToString(), p.Doc.VersionId.ToString(), Path.GetFileName(p.Doc.FullName)),
                (comm.ProjectUniqueID, comm.ProjectVersion, comm.ProjectName));
        }

        [Fact]
        public void DeviceKeyFileWritten_LicenceRefusedAndStateSaysSo()
        {
            using Link link = new Link();
            Communicator comm = link.Comm;
            // A device without a project requires no licence and has none.
            Assert.Equal((StateDeviceExsys.Tuning, "0", "0"), (comm.DeviceState, comm.LicenceReq, comm.LicenseAct));

            // DeviceLicenseViewModel.DownloadKeyCommand: the stream rewound and copied into the chosen file.
            Stream key = comm.DownloadDeviceKey();
            Assert.NotNull(key);
            string keyFile = Path.Combine(dir, "Plant.key");
            using (var f = new FileStream(keyFile, FileMode.Create, FileAccess.Write))
            {
                // Rewound before copying, so the file gets the whole key whatever position the
                // stream was left at.
                key.Position = 0;
                key.CopyTo(f);
            }
            Assert.NotEmpty(File.ReadAllBytes(keyFile));
            // The cast requires the key to be a MemoryStream; ToArray gives its bytes regardless
            // of position.
            Assert.Equal(((MemoryStream)key).ToArray(), File.ReadAllBytes(keyFile));

            // UploadLicCommand: the chosen file handed over; the device refuses it.
            string licFile = Path.Combine(dir, "Plant.lic");
            File.WriteAllText(licFile, "licence");
            int beats = link.Beats, licences = link.Licences;
            using (var f = new FileStream(licFile, FileMode.Open, FileAccess.Read))
                comm.UploadLicense(f);
            // The refusal is code 38, whose text contains the licence-file error message.
            Assert.Contains("I " + Failed(38), link.Log.Lines);
            Assert.Contains(TS.SetFileLicError, Failed(38));
            // A refused licence raises no OnLicenseInfo.
            Assert.Equal(licences, link.Licences);
            // The next heartbeat (5 s on) shows the licence missing.
            Until(() => link.Beats > beats, "the next heartbeat");
            // The state only changes with the following heartbeat, so the test waits for one
            // before checking.
            Assert.Equal((StateDeviceExsys.WaitLicense, S.DeviceStateWaitLicense, "0"), (comm.DeviceState, comm.DeviceStateStr, comm.LicenseAct));
        }

        [Fact]
        public async Task ParameterPrepFlagsAndForcedValue_RoundTrips()
        {
            Project p = NewProject();
            using Link link = new Link();
            LoadAndApply(link, p.Doc);
            Communicator comm = link.Comm;

            // ParamSynchroViewModel: the device value read as the project parameter's type; written; read back.
            Parameter set = p.Doc.Chain.Parameters.Single(x => x.Tag == p.Pid1 && x.TemplProperty.Label == "Set");
            // The parameter number on the device is the template property's Num, narrowed to a
            // byte.
            byte num = (byte)set.TemplProperty.Num;
            string name = string.Format(S.ParameterFullFormat, "Pid", p.Pid1.ID, "Set");
            ProcessValue read = comm.GetParameterValue(p.Pid1.ID, num, name);
            // The device's raw value is wrapped in the parameter's own data type and both are
            // compared as strings, so a float and its device form compare alike.
            Assert.Equal(Convert.ToString(set.Value), Convert.ToString(new DataValue(read.Value, set.Value.DataType)));
            DataValue value = new DataValue(12.5f, set.Value.DataType);
            comm.SetParameterValue(p.Pid1.ID, num, value, name);
            Assert.Contains("I " + string.Format(S.RequestSetParam, name, Convert.ToString(value)), link.Log.Lines);
            Assert.Equal(12.5f, comm.GetParameterValue(p.Pid1.ID, num, name).Value);
            // Pid2 uses the same parameter number, and its value must not change: the write
            // addressed Pid1 only.
            Assert.NotEqual(12.5f, comm.GetParameterValue(p.Pid2.ID, num, name).Value);

            // AssociationSynchroViewModel: prep flags and quality mask of the wire.
            comm.SetPrepConValue(p.Wire.ID, 1, 0x000F);
            PrepConValue prep = comm.GetPrepConValue(p.Wire.ID);
            // The flags and the mask written to the wire are read back unchanged.
            Assert.Equal((1, 0x000F), (prep.PrepFlags, prep.QualityMask));

            // AssociationForceViewModel: the value forced, read back, unforced.
            comm.SetForceConValueSync(p.Wire.ID, ProcessValueFactory.CreateProcessValue(new DataValue(4.5f, ValueTypes.Float)));
            // The async read is awaited and must show the forced flag and the float value.
            ForcedValue forced = await comm.GetForceConValueAsync(p.Wire.ID);
            Assert.True(forced.SetForcedFlag);
            Assert.Equal((ValueTypes.Float, (object)4.5f), (forced.DeviceValue.DataType, forced.DeviceValue.Value));
            comm.ResetForceConValueSync(p.Wire.ID);
            // After the reset, a sync read shows the flag cleared.
            Assert.False(comm.GetForceConValueSync(p.Wire.ID).SetForcedFlag);
            // No request in this test may have logged an error.
            Assert.DoesNotContain(link.Log.Lines, l => l.StartsWith("E "));
        }

        /// <summary>As Debuger.OnTraceData: a block for a link goes into that association's TraceBuffer.</summary>
        private static void BufferTrace(Communicator comm, Document doc) => comm.OnResponse += (s, e) =>
        {
            // Blocks for other ids, or for ids with no association in the document, are ignored;
            // each matching block replaces the previous TraceBuffer.
            if (e.Data is TraceLinker linker && doc.Chain.Associations.Find(a => a.ID == linker.ID) is Association conn)
                conn.TraceBuffer = new TraceItem { TraceObject = linker };
        };

        [Fact]
        public void Realtime_WiresValueAndQualityReachTraceBufferAndHint_StopEnds()
        {
            Project p = NewProject();
            using Link link = new Link();
            LoadAndApply(link, p.Doc);
            Communicator comm = link.Comm;
            BufferTrace(comm, p.Doc);
            // The wire is forced before tracing starts, so the first trace block already carries
            // the forced value.
            comm.SetForceConValueSync(p.Wire.ID, new ProcessValueFloat { Value = 4.5f });

            // Debuger.Start(Realtime, 0).
            comm.SetTraceMode(TraceModeType.Realtime);
            Assert.True(comm.TraceMode);
            Assert.Contains("I " + S.TraceRealtimeOn, link.Log.Lines);
            Until(() => p.Wire.TraceBuffer != null, "a trace block for the wire");
            // The forced float makes the block a TraceLinkerFloat.
            TraceLinker linker = Assert.IsType<TraceLinkerFloat>(((TraceItem)p.Wire.TraceBuffer).TraceObject);
            Assert.Equal((byte)TraceModeType.Realtime, linker.Mode);
            // StringValue is formatted in the current culture, so 4.5 is compared in that
            // culture's form.
            Assert.Equal(Convert.ToString(4.5f, CultureInfo.CurrentCulture), linker.StringValue);
            // A forced value is reported with bad quality.
            Assert.False(linker.IsGood);

            // DebugerHint on the wire's connector shows the buffered trace at once (its communicator
            // idle, so nothing reaches its dispatcher-bound queue).
            string hint = null;
            using (Communicator idle = new Communicator())
            {
                // The hint is built on a Communicator that was never started, so it shows only
                // what is already in the wire's TraceBuffer.
                DebugerHint driver = new DebugerHint(idle, p.Doc);
                try
                {
                    // The callback is expected to run synchronously inside Subscribe, because the
                    // hint is read right after Close.
                    driver.Subscribe(p.WireShape, t => hint = t);
                    driver.Unsubscribe();
                }
                finally
                {
                    // Close runs in finally so the hint object is released even if Subscribe
                    // throws.
                    driver.Close();
                }
            }
            Assert.Contains(linker.FullStringValue, hint);
            // Bad quality with the value 8 and the force mask item must both show in the hint
            // text.
            Assert.Contains(string.Format(S.QualityFormat, S.TextBadQuality, 8), hint);
            Assert.Contains(string.Format(S.TextItemFormat, S.TextMaskValueForce), hint);

            // Unforced, the wire's value comes with good quality.
            comm.ResetForceConValueSync(p.Wire.ID);
            // Once unforced, blocks for the wire must turn good with value "0"; Next skips earlier
            // blocks that still carry the forced value.
            Assert.NotNull(link.Next<TraceLinker>(l => l.ID == p.Wire.ID && l.IsGood && l.StringValue == "0"));

            // Debuger.Stop.
            comm.SetTraceMode(TraceModeType.Off);
            Assert.False(comm.TraceMode);
            Assert.Contains("I " + S.TraceOff, link.Log.Lines);
            // The pause lets blocks already in flight arrive before the queue is drained.
            Thread.Sleep(100);
            while (link.Blocks.TryTake(out _)) { }
            // Any block arriving within 600 ms after draining would mean tracing had not stopped.
            Assert.False(link.Blocks.TryTake(out _, 600));
        }

        [Fact]
        public async Task StepByTimeAndByTag_PauseAtUnit_PassTo_Step()
        {
            Project p = NewProject();
            using Link link = new Link();
            LoadAndApply(link, p.Doc);
            Communicator comm = link.Comm;
            // The image lists the units in their order; step by tag follows it.
            ushort[] order = p.Doc.Chain.Tags.OrderBy(t => t.Order).Select(t => t.ID).ToArray();

            // Debuger.Start(StepByTime, 200), then Step.
            comm.SetTraceMode(TraceModeType.StepByTime, 200);
            // Step by time with 200 sends wire blocks marked with the StepByTime mode.
            Assert.NotNull(link.Next<TraceLinker>(l => l.ID == p.Wire.ID && l.Mode == (byte)TraceModeType.StepByTime));
            // The step is not awaited; the log line below confirms it was sent.
            comm.SetNextStepTraceAsync();
            Until(() => link.Log.Count("I " + S.RequestGoNextStep) == 1, "the step");
            comm.SetTraceMode(TraceModeType.Off);

            // Debuger.Start(StepByTag, 0): the unit reached comes first; Step goes to the next one;
            // PassTo runs to the given unit, whose wires follow.
            comm.SetTraceMode(TraceModeType.StepByTag);
            // The first tag reached after step by tag starts is the first unit in Order.
            Assert.Equal(order[0], link.Next<TraceTagResponse>(t => true).TagID);
            comm.SetNextStepTraceAsync();
            Assert.Equal(order[1], link.Next<TraceTagResponse>(t => true).TagID);
            Until(() => link.Log.Count("I " + S.RequestGoNextStep) == 2, "the step");
            // Pass to Pid1 must stop at Pid1, and the next wire block must follow it in StepByTag
            // mode.
            comm.SetTracePassToAsync(p.Pid1.ID);
            Assert.Equal(p.Pid1.ID, link.Next<TraceTagResponse>(t => true).TagID);
            Assert.Equal((byte)TraceModeType.StepByTag, link.Next<TraceLinker>(l => l.ID == p.Wire.ID).Mode);
            Until(() => link.Log.Count("I " + string.Format(S.RequestPassTo, p.Pid1.ID)) == 1, "the pass to");
            comm.SetTraceMode(TraceModeType.Off);

            // DocViewModel.DebugPauseChecked in real time: Debuger.Paused at a unit; the trace stops there.
            comm.SetTraceMode(TraceModeType.Realtime);
            Assert.NotNull(link.Next<TraceLinker>(l => l.ID == p.Wire.ID));
            // Pausing returns the id of the unit paused at; after that no trace block may arrive.
            Assert.Equal(p.Pid2.ID, await comm.SetTracePausedAsync(p.Pid2.ID));
            Thread.Sleep(100);
            while (link.Blocks.TryTake(out _)) { }
            Assert.False(link.Blocks.TryTake(out _, 600));
            comm.SetTraceMode(TraceModeType.Off);
            Assert.DoesNotContain(link.Log.Lines, l => l.StartsWith("E "));
        }

        [Fact]
        public void ConvertToTheCataloguesOtherVersion_SavesItAsANewProject()
        {
            Project p = NewProject();
            // VersionConverterViewModel: device and version picked from the manifest, then ConvertCommand.
            var manifest = new ManifestAction(ShippedManifest);
            // The manifest lists exactly two versions for this device type, in this order.
            Assert.Equal(new[] { "1.0", "1.1" }, manifest.QueryDeviceVersions(DeviceType));
            DatabaseService target = manifest.CreateProject(DeviceType, ManifestAction.ParseVersion("1.1"));
            dialogs.SaveAs = Path.Combine(dir, "Plant-1.1" + TypeStoragePresentation.DIADEM_EXTENSION);
            Log messages = new Log();
            // The export returns the path the save dialog gave and logs to its own Log, so only
            // conversion messages are checked.
            Assert.Equal(dialogs.SaveAs, p.Editor.ExportDocument(target, messages));
            Assert.Contains("I " + S.EndProjectConvertation, messages.Lines);
            Assert.DoesNotContain(messages.Lines, l => l.StartsWith("E "));

            Document back;
            // The converted file is reopened from disk, so these checks cover what was saved, not
            // what is in memory.
            using (JsonStorage storage = JsonStorage.CreateExisting(dialogs.SaveAs, null, TypeStoragePresentation.GetStoragePresentation(dialogs.SaveAs)))
            {
                back = storage.Open();
                storage.Close();
            }
            Assert.Equal(0x00010001u, back.Data.DeviceInfo.Version);
            // The converted project is a new project with its own unique id.
            Assert.NotEqual(p.Doc.UniqueId, back.UniqueId);
            LogicChain chain = back.Data.MainChain;
            // Units keep their ids and types, in the same order.
            Assert.Equal(p.Doc.Chain.Tags.Select(t => (t.ID, t.UnitType.Label)), chain.Tags.Select(t => (t.ID, t.UnitType.Label)));
            Association wire = Assert.Single(chain.Associations);
            Assert.Equal((p.Wire.ID, p.Pid1.ID, p.Pid2.ID), (wire.ID, wire.Source.ID, wire.Destination.ID));
            // The parameter new in 1.1 is given to each Pid; the others keep their values.
            Assert.Equal(2, chain.Parameters.Count(x => x.TemplProperty.Label == "Hyst"));
            Assert.Equal(p.Doc.Chain.Parameters.Count + 2, chain.Parameters.Count);
            // The page keeps the same number of shapes, and the wire's connector still points at
            // the converted association.
            Assert.Equal(p.Doc.Pages[0].Shapes.Count, back.Pages[0].Shapes.Count);
            Assert.Contains(back.Pages[0].Shapes, s => s.Data is Association a && a.ID == wire.ID);
        }

        [Fact]
        public async Task Errors_IncompleteReplies_AreLoggedWithTheCodesTexts()
        {
            Project p = NewProject();
            using Link link = new Link();
            LoadAndApply(link, p.Doc);
            Communicator comm = link.Comm;
            // Every code expected below has non-empty text.
            Assert.All(new byte[] { 21, 22, 23, 27 }, c => Assert.NotEmpty(ApplicationErrors.ToString(c)));

            // Each call addresses an id or parameter number the project lacks, so it fails and
            // logs exactly one error line.
            Assert.Null(comm.GetParameterValue(p.Pid1.ID, 9, "P9"));
            comm.SetParameterValue(999, 1, new DataValue(1f, ValueTypes.Float), "T999");
            Assert.Null(comm.GetPrepConValue(99));
            comm.SetPrepConValue(99, 1, 1);
            Assert.Null(comm.GetForceConValueSync(99));
            comm.SetForceConValueSync(99, new ProcessValueFloat { Value = 1f });
            comm.ResetForceConValueSync(99);
            // A pause at an unknown unit returns 0.
            Assert.Equal(0, await comm.SetTracePausedAsync(999));
            comm.SetNextStepTraceAsync();
            // The step is not awaited, so the test waits for its error line before comparing the
            // log.
            Until(() => link.Log.Lines.Any(l => l.StartsWith("E " + S.RequestGoNextStepError.Split('{')[0])), "the refused step");

            // The comparison checks order and count, so these nine lines must be the only error
            // lines, LoadAndApply included, and in call order.
            Assert.Equal(new[]
            {
                string.Format(S.RequestGetParamError, "P9", Failed(23)),
                string.Format(S.RequestSetParamError, "T999", Failed(21)),
                string.Format(S.RequestGetPrepConError, 99, Failed(22)),
                string.Format(S.RequestSetPrepConError, 99, Failed(22)),
                string.Format(S.RequestGetForcedConError, 99, Failed(22)),
                string.Format(S.RequestSetForcedConError, 99, Failed(22)),
                string.Format(S.RequestResetForcedConError, 99, Failed(22)),
                string.Format(S.TraceOnError, Failed(21)),
                string.Format(S.RequestGoNextStepError, Failed(27))
            }.Select(t => "E " + t), link.Log.Lines.Where(l => l.StartsWith("E ")));
        }

        [Fact]
        public void Errors_ReplyCutShort_TimesOutWithTheNoResponseText()
        {
            // A peer that answers the first request with half a frame, then stays silent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using TcpClient peer = listener.AcceptTcpClient();
                    NetworkStream stream = peer.GetStream();
                    byte[] head = new byte[4];
                    // Reads the first request's four-byte header.
                    stream.ReadExactly(head);
                    // Six bytes answer the request, with the request's fourth header byte echoed
                    // back.
                    stream.Write(new byte[] { 0x33, 10, ProtocolCommand.DeviceInfoAck, head[3], 2, 0 });
                    // Keeps reading and discards everything until the Communicator closes the
                    // link.
                    while (stream.Read(head) > 0) { }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                using Communicator comm = new Communicator { LogService = log };
                int infos = 0;
                comm.OnDeviceInfo += (s, e) => Interlocked.Increment(ref infos);
                Stopwatch sw = Stopwatch.StartNew();
                Assert.True(comm.Start(TypeCommExsys.Device, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                // Device info and project info each wait the 2 s timeout; OnDeviceInfo still comes.
                Until(() => infos > 0, "the device info after the timeouts");
                // Two 2 s timeouts make 4000 ms; the lower bound of 3800 leaves 200 ms for timer
                // jitter.
                Assert.InRange(sw.ElapsedMilliseconds, 3800, Wait);
                // Each timeout is logged once at Info level.
                Assert.Equal(2, log.Count("I " + TS.DeviceNoResponse));
                // Neither reply completed, so the device type and project name stay empty.
                Assert.Equal((string.Empty, string.Empty), (comm.DeviceType, comm.ProjectName));
                comm.Stop();
            }
            finally
            {
                // The listener is stopped in finally so the port is released even when an
                // assertion fails.
                listener.Stop();
            }
        }
    }
}
