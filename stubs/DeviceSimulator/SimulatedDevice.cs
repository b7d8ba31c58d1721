// Stand-in for the hardware controller reached over TCP (and for the Simulator mode's local
// core). Frames: 0x33, length (bytes after it), command, request ID, payload; replies echo the
// request ID, trace blocks carry ID 0. Every answer is computed from what the device was sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DeviceSimulator
{
    public sealed class SimulatedDevice : IDisposable
    {
        public const string DefaultDeviceType = "Simulator";
        public const uint DefaultFirmware = 0x00010000;

        // Reply codes (IxmeDex.Translator.ProtocolCommand).
        const byte Complete = 64, Incomplete = 65, SectionFirstAck = 66, SectionNextAck = 67, QueryNextAck = 68,
            DeviceInfoAckEx = 70, ProjectAck = 71, LicenseInfoAck = 72, HeartbeatAck = 73, TraceModeAck = 74,
            TraceParameterAck = 75, LinkPrepAck = 76, LinkForcedAck = 77, TraceBreakpointAck = 78, TraceStep = 79, TraceStepTag = 80;
        // File IDs and project control codes (IxmeDex.Translator.FileID, ProjectCtrl).
        const ushort ProjectFile = 1, License = 2, DeviceKey = 3;
        // Trace modes (IxmeDex.Translator.TraceModeType).
        const byte Off = 0, Realtime = 1, StepByTag = 2, StepByTime = 3, Paused = 4;
        // Error codes (IxmeDex.Translator.ApplicationErrors).
        const byte FileNoOperation = 2, APDUType = 3, FileNoData = 4, RcvFileIncomplete = 8, UnknownFile = 11,
            DeniedWriteFile = 12, UnknownTagID = 21, UnknownConID = 22, UnknownParamID = 23, NoModeStepTrace = 27,
            ConfigCtrl = 30, UnknownCtrlCmd = 31, ProjectInfo = 33, SetFileLic = 38;
        // Seconds a loaded project waits to be applied before it is dropped.
        const int ApplyWindow = 60;

        private readonly string deviceType;
        private readonly uint firmware;
        private readonly byte[] uniqueId;
        private readonly DateTime startTime = DateTime.UtcNow;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly object sync = new object();
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private Timer traceTimer;

        private ProjectImage applied, pending;
        private long pendingSince;
        private bool licenseRefused;
        // An applied project waits for a restart before the device runs it.
        private bool waitRestart;
        private byte traceMode = Off;
        private int stepIndex = -1;
        private ushort uploadFile, downloadFile;
        private MemoryStream upload;
        private byte[] download;
        private int downloadPos;

        public SimulatedDevice(string deviceType = DefaultDeviceType, uint firmware = DefaultFirmware)
        {
            this.deviceType = deviceType;
            this.firmware = firmware;
            uniqueId = SHA1.HashData(Encoding.UTF8.GetBytes("DeviceSimulator:" + deviceType));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>"major.minor" to major in the high 16 bits, minor in the low 16.</summary>
        public static uint ParseVersion(string text)
        {
            string[] parts = text.Split('.');
            return ((uint)ushort.Parse(parts[0]) << 16) | ushort.Parse(parts[1]);
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port, see Port).</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            traceTimer = new Timer(_ => OnTraceTimer(), null, Timeout.Infinite, Timeout.Infinite);
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener?.Stop();
            traceTimer?.Dispose();
            lock (sync)
                clients.ForEach(c => c.Close());
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (sync)
                        clients.Add(client);
                    new Thread(() => ReceiveLoop(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        private void ReceiveLoop(TcpClient client)
        {
            List<byte> data = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.AddRange(buffer.Take(count));
                    while (true)
                    {
                        while (data.Count > 0 && data[0] != 0x33)
                            data.RemoveAt(0);
                        if (data.Count < 2 || data.Count < 2 + data[1])
                            break;
                        byte[] frame = data.Skip(2).Take(data[1]).ToArray();
                        data.RemoveRange(0, 2 + frame.Length);
                        if (frame.Length >= 2)
                        {
                            byte[] reply;
                            lock (sync)
                                reply = Handle(frame[0], frame[1], new BinaryReader(new MemoryStream(frame, 2, frame.Length - 2)));
                            Send(client, reply);
                            // A restart reboots the controller: its links drop once the reply is out.
                            if (frame[0] == 8)
                                lock (sync)
                                    clients.ForEach(c => c.Close());
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            lock (sync)
                clients.Remove(client);
            client.Close();
        }

        private void Send(TcpClient client, byte[] frame)
        {
            try
            {
                lock (client)
                    client.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        private void Broadcast(List<byte[]> frames)
        {
            TcpClient[] all;
            lock (sync)
                all = clients.ToArray();
            foreach (TcpClient client in all)
                frames.ForEach(f => Send(client, f));
        }

        private static byte[] Frame(byte code, byte id, Action<BinaryWriter> body = null)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)0x33);
            w.Write((byte)0);
            w.Write(code);
            w.Write(id);
            body?.Invoke(w);
            byte[] frame = ms.ToArray();
            frame[1] = (byte)(frame.Length - 2);
            return frame;
        }

        private static byte[] Error(byte id, byte error) => Frame(Incomplete, id, w => w.Write(error));

        private static byte[] Done(byte id) => Frame(Complete, id, w => w.Write((byte)0));

        /// <summary>1 no project, 3 applied and waiting for a restart, 4 loaded and waiting to be
        /// applied, 5 licence missing.</summary>
        private byte State(out ushort canceledTime)
        {
            canceledTime = 0;
            if (pending != null)
            {
                int left = ApplyWindow - (int)((clock.ElapsedMilliseconds - pendingSince) / 1000);
                if (left > 0)
                {
                    canceledTime = (ushort)left;
                    return 4;
                }
                pending = null;
            }
            if (waitRestart)
                return 3;
            return applied != null || licenseRefused ? (byte)5 : (byte)1;
        }

        private byte[] Handle(byte cmd, byte id, BinaryReader r)
        {
            switch (cmd)
            {
                case 19:
                    byte[] type = Encoding.UTF8.GetBytes(deviceType);
                    return Frame(DeviceInfoAckEx, id, w => { w.Write(firmware); w.Write((ushort)1); w.Write((byte)deviceType.Length); w.Write(type); });
                case 27:
                    ProjectImage shown = pending ?? applied;
                    if (shown == null)
                        return Error(id, ProjectInfo);
                    return Frame(ProjectAck, id, w =>
                    {
                        w.Write((uint)shown.Image.Length);
                        w.Write(shown.UniqueId.ToByteArray());
                        w.Write(shown.VersionId);
                        w.Write((ushort)(shown.Name.Length == 0 ? 0 : shown.Name.Length + 1));
                        if (shown.Name.Length > 0)
                        {
                            w.Write(Encoding.UTF8.GetBytes(shown.Name));
                            w.Write((byte)0);
                        }
                    });
                case 34:
                    return Frame(LicenseInfoAck, id, w => { w.Write((ushort)(applied?.Tags.Count ?? 0)); w.Write((ushort)0); w.Write(uniqueId); });
                case 30:
                    byte state = State(out ushort canceledTime);
                    DateTime now = startTime.AddMilliseconds(clock.ElapsedMilliseconds);
                    return Frame(HeartbeatAck, id, w =>
                    {
                        w.Write((uint)(now - DateTime.UnixEpoch).TotalSeconds);
                        w.Write((uint)now.Millisecond);
                        w.Write(state);
                        w.Write(canceledTime);
                    });
                case 8:
                    waitRestart = false;
                    SetTraceMode(Off, 0);
                    applied?.Links.Values.ToList().ForEach(l => l.Forced = null);
                    return Done(id);
                case 26:
                    byte ctrl = r.ReadByte();
                    if (ctrl != 1 && ctrl != 2)
                        return Error(id, UnknownCtrlCmd);
                    if (State(out _) != 4)
                        return Error(id, ConfigCtrl);
                    if (ctrl == 1)
                    {
                        applied = pending;
                        stepIndex = -1;
                        waitRestart = true;
                    }
                    pending = null;
                    return Done(id);
                case 24:
                    return Frame(TraceModeAck, id, w => w.Write(traceMode));
                case 9:
                    SetTraceMode(Realtime, 250);
                    return Done(id);
                case 12:
                    SetTraceMode(StepByTime, Math.Max(r.ReadUInt32(), 100u));
                    return Done(id);
                case 13:
                    r.ReadUInt32();
                    SetTraceMode(StepByTag, 0);
                    return Done(id);
                case 10:
                    SetTraceMode(Off, 0);
                    return Done(id);
                case 14:
                    if (traceMode != StepByTag && traceMode != StepByTime)
                        return Error(id, NoModeStepTrace);
                    ScheduleStep();
                    return Done(id);
                case 39:
                case 36:
                    ushort tag = r.ReadUInt16();
                    if (applied == null || !applied.Tags.Contains(tag))
                        return Error(id, UnknownTagID);
                    if (cmd == 36)
                    {
                        SetTraceMode(Paused, 0);
                        stepIndex = applied.Tags.IndexOf(tag);
                        return Frame(TraceBreakpointAck, id, w => w.Write(tag));
                    }
                    if (traceMode != StepByTag)
                        return Error(id, NoModeStepTrace);
                    stepIndex = applied.Tags.IndexOf(tag) - 1;
                    ScheduleStep();
                    return Done(id);
                case 21:
                case 22:
                    ushort tagId = r.ReadUInt16();
                    byte num = r.ReadByte();
                    if (applied == null || !applied.Tags.Contains(tagId))
                        return Error(id, UnknownTagID);
                    if (!applied.Parameters.TryGetValue((tagId, num), out RawValue value))
                        return Error(id, UnknownParamID);
                    if (cmd == 22)
                    {
                        value.Type = r.ReadByte();
                        value.Raw = r.ReadUInt32();
                        return Done(id);
                    }
                    return Frame(TraceParameterAck, id, w => { w.Write(tagId); w.Write(num); w.Write(value.Type); w.Write(value.Raw); });
                case 16:
                case 31:
                case 17:
                case 18:
                case 32:
                    ushort linkId = r.ReadUInt16();
                    if (applied == null || !applied.Links.TryGetValue(linkId, out Link link))
                        return Error(id, UnknownConID);
                    switch (cmd)
                    {
                        case 16:
                            link.PrepFlags = r.ReadByte();
                            link.QualityMask = r.ReadUInt16();
                            return Done(id);
                        case 17:
                            link.Forced = new RawValue { Type = r.ReadByte(), Raw = r.ReadUInt32() };
                            return Done(id);
                        case 18:
                            link.Forced = null;
                            return Done(id);
                        case 31:
                            return Frame(LinkPrepAck, id, w => { w.Write(link.ID); w.Write(link.PrepFlags); w.Write(link.QualityMask); });
                        default:
                            RawValue forced = link.Forced ?? new RawValue { Type = 3 };
                            return Frame(LinkForcedAck, id, w => { w.Write(link.ID); w.Write(forced.Type); w.Write(forced.Raw); w.Write((byte)(link.Forced != null ? 1 : 0)); });
                    }
                case 1:
                case 4:
                    ushort file = r.ReadUInt16();
                    if (cmd == 1)
                    {
                        r.ReadUInt32();
                        uploadFile = file;
                        upload = new MemoryStream();
                    }
                    else if (upload == null || file != uploadFile)
                        return Error(id, FileNoOperation);
                    uint size = r.ReadUInt32();
                    bool more = r.ReadByte() == 1;
                    upload.Write(r.ReadBytes((int)size));
                    return more ? Frame(QueryNextAck, id) : EndUpload(id);
                case 2:
                    downloadFile = r.ReadUInt16();
                    download = downloadFile == DeviceKey ? SHA256.HashData(uniqueId)
                        : downloadFile == ProjectFile ? applied?.Image : null;
                    if (download == null)
                        return Error(id, downloadFile == ProjectFile ? FileNoData : UnknownFile);
                    downloadPos = 0;
                    return NextSection(id, true);
                case 5:
                    return download == null ? Error(id, FileNoOperation) : NextSection(id, false);
                default:
                    return Error(id, APDUType);
            }
        }

        private byte[] EndUpload(byte id)
        {
            byte[] data = upload.ToArray();
            upload = null;
            switch (uploadFile)
            {
                case ProjectFile:
                    ProjectImage image = ProjectImage.Parse(data);
                    if (image == null)
                        return Error(id, RcvFileIncomplete);
                    pending = image;
                    pendingSince = clock.ElapsedMilliseconds;
                    return Done(id);
                case License:
                    licenseRefused = true;
                    return Error(id, SetFileLic);
                case DeviceKey:
                    return Error(id, DeniedWriteFile);
                default:
                    return Error(id, UnknownFile);
            }
        }

        private byte[] NextSection(byte id, bool first)
        {
            int size = Math.Min(200, download.Length - downloadPos);
            byte[] section = download.Skip(downloadPos).Take(size).ToArray();
            downloadPos += size;
            bool more = downloadPos < download.Length;
            byte[] frame = Frame(first ? SectionFirstAck : SectionNextAck, id, w =>
            {
                w.Write(downloadFile);
                if (first)
                    w.Write((uint)download.Length);
                w.Write((uint)size);
                w.Write((byte)(more ? 1 : 0));
                w.Write(section);
            });
            if (!more)
                download = null;
            return frame;
        }

        /// <summary>
        /// Real time and step by time send every link's value periodically; step by tag sends one
        /// step right after the reply, then one each time it is asked.
        /// </summary>
        private void SetTraceMode(byte mode, uint period)
        {
            traceMode = mode;
            traceTimer.Change(period == 0 ? Timeout.Infinite : 20, period == 0 ? Timeout.Infinite : period);
            if (mode == StepByTag)
                ScheduleStep();
        }

        private void ScheduleStep() => ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(20); OnTraceTimer(); });

        /// <summary>
        /// Builds one trace step: in step by tag the next tag (TraceStepTag) and the links it
        /// drives, otherwise all links. A forced link carries its forced value and the quality bit
        /// 0x08 (value forced), any other link 0 and good quality.
        /// </summary>
        private void OnTraceTimer()
        {
            List<byte[]> frames = new List<byte[]>();
            lock (sync)
            {
                if (traceMode == Off || traceMode == Paused || applied == null)
                    return;
                IEnumerable<Link> links = applied.Links.Values;
                if (traceMode == StepByTag && applied.Tags.Count > 0)
                {
                    stepIndex = (stepIndex + 1) % applied.Tags.Count;
                    ushort tag = applied.Tags[stepIndex];
                    frames.Add(Frame(TraceStepTag, 0, w => w.Write(tag)));
                    links = links.Where(l => l.Source == tag);
                }
                foreach (Link link in links)
                {
                    RawValue value = link.Forced ?? new RawValue { Type = 3 };
                    frames.Add(Frame(TraceStep, 0, w => { w.Write(link.ID); w.Write(traceMode); w.Write(value.Type); w.Write((ushort)(link.Forced != null ? 0x08 : 0)); w.Write(value.Raw); }));
                }
            }
            Broadcast(frames);
        }
    }
}
