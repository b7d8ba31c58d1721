using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceSimulator;
using IxmeDex.DbAccess;
using IxmeDex.Translator;
using IxmeDex.Translator.ExSysStruct;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// ExSysApplication over loopback against the device stand-in (stubs/DeviceSimulator), and the
    /// frame handling against a scripted peer.
    /// </summary>
    public class TranslatorTests
    {
        private const string DeviceType = "TestDevice";
        private const uint Firmware = 0x00010002;
        private static readonly Guid ProjectId = new Guid("6f1c2a3b-4d5e-4f60-8172-93a4b5c6d7e8");

        /// <summary>
        /// A client connected to 127.0.0.1:port; unsolicited blocks are collected.
        /// </summary>
        private sealed class Client : IDisposable
        {
            public readonly ExSysApplication App;
            public readonly BlockingCollection<ResponseObject> Blocks = new BlockingCollection<ResponseObject>();
            private readonly ManualResetEventSlim connected = new ManualResetEventSlim(false);

            public Client(int port)
            {
                App = new ExSysApplication(2000, (s, e) =>
                {
                    if (e is ConnectionEventArgs c && c.IsOpen)
                        connected.Set();
                    if (e is ResponseEventArgs r)
                        Blocks.Add(r.Data);
                });
                App.ConnectByAddess("127.0.0.1", port);
                Assert.True(connected.Wait(5000), "not connected");
            }

            /// <summary>The first collected block of type T that matches, waiting up to 5 s.</summary>
            public T Next<T>(Func<T, bool> match) where T : ResponseObject => NextBlock(Blocks, match);

            public void Dispose() => App.Dispose();
        }

        /// <summary>
        /// Two units of one type (constants 1 structure number, 2 instance count, 3 float gain; a
        /// parameter 4) and a link from unit 1 to unit 2.
        /// </summary>
        /// <summary>The first block of type T in blocks that matches, waiting up to 5 s.</summary>
        internal static T NextBlock<T>(BlockingCollection<ResponseObject> blocks, Func<T, bool> match) where T : ResponseObject
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(5);
            while (blocks.TryTake(out ResponseObject block, (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (block is T t && match(t))
                    return t;
            }
            return null;
        }

        private static DataRepository SmallProject()
        {
            DataRepository repo = DatabaseService.CreateRepository();
            repo.DeviceInfo = new DeviceInfoCfg { DeviceType = DeviceType, Version = Firmware };
            TemplTagType unit = new TemplTagType
            {
                Num = 5, Label = "Unit",
                TemplConstants = new List<TemplConstant>(), TemplParams = new List<TemplParam>(),
                TemplInputs = new List<TemplInput>(), TemplOutputs = new List<TemplOutput>(), TemplCharacters = new List<TemplCharacter>()
            };
            repo.Template = new TemplDataRepository { TemplTagTypes = new List<TemplTagType> { unit } };
            TemplConstant structNum = new TemplConstant { Num = 1, UnitType = unit, ConstantType = new TemplByteConst() };
            TemplConstant instances = new TemplConstant { Num = 2, UnitType = unit, ConstantType = new TemplUInt16Const() };
            TemplConstant gain = new TemplConstant { Num = 3, UnitType = unit, ConstantType = new TemplFloatConst() };
            unit.TemplConstants.AddRange(new[] { gain, structNum, instances });
            TemplParam param = new TemplParam { Num = 4, UnitType = unit, ParamType = new TemplFloatVal() };
            TemplOutput output = new TemplOutput { Num = 5, UnitType = unit, OutputType = new TemplFloatVal() };
            TemplInput input = new TemplInput { Num = 6, UnitType = unit, InputType = new TemplFloatVal() };
            unit.TemplParams.Add(param);
            unit.TemplOutputs.Add(output);
            unit.TemplInputs.Add(input);
            LogicChain chain = repo.MainChain;
            GenericTag t1 = new GenericTag { ID = 1, UnitType = unit, Order = 1 };
            GenericTag t2 = new GenericTag { ID = 2, UnitType = unit, Order = 2 };
            chain.Tags.AddRange(new[] { t2, t1 });
            ushort id = 1;
            foreach (GenericTag t in chain.Tags)
            {
                chain.Constants.Add(new Constant { ID = id++, Tag = t, TemplProperty = structNum, Value = new ConstantValue(7, ConstantTypes.Byte) });
                chain.Constants.Add(new Constant { ID = id++, Tag = t, TemplProperty = gain, Value = new ConstantValue(0.5f, ConstantTypes.Float) });
            }
            chain.Parameters.Add(new Parameter { ID = 1, Tag = t1, TemplProperty = param, Value = new DataValue(1.5f, ValueTypes.Float) });
            chain.Parameters.Add(new Parameter { ID = 2, Tag = t2, TemplProperty = param, Value = new DataValue(-3, ValueTypes.Integer) });
            chain.Associations.Add(new Association { ID = 1, Source = t1, SrcOut = output, Destination = t2, DstIn = input, PrepFlags = 0, QualityMask = 0xFFFF });
            return repo;
        }

        private static byte[] Image(string name) =>
            ((MemoryStream)ProjectConfiguration.BinSerialize(ProjectId, 3, name, SmallProject())).ToArray();

        /// <summary>Uploads the image, applies it, and checks both replies.</summary>
        private static async Task LoadProject(ExSysApplication app, byte[] image)
        {
            Assert.IsType<CompleteOperation>(app.UploadFileSync((ushort)FileID.ProjectFile, new MemoryStream(image)));
            Assert.IsType<CompleteOperation>(await app.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjFullCheckEnab));
        }

        [Fact]
        public async Task NotConnected_RequestsAnswerNoConnect()
        {
            using ExSysApplication app = new ExSysApplication(500, null);
            Assert.IsType<NoConnectResponse>(app.GetDeviceInfoSync());
            Assert.IsType<NoConnectResponse>(await app.SetParameterAsync(1, 4, "1"));
        }

        [Fact]
        public void Connect_ReadsDeviceInfoStateAndClock()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);

            DeviceInfo info = Assert.IsType<DeviceInfo>(client.App.GetDeviceInfoSync());
            Assert.Equal(DeviceType, info.DeviceType);
            Assert.Equal("1.2", info.FirmwareVersionStr);
            HeartbeatInfo beat = Assert.IsType<HeartbeatInfo>(client.App.GetDeviceStateSync());
            Assert.Equal(1, beat.DeviceState);
            Assert.InRange(beat.Second, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
            Assert.Equal(TraceModeType.Off, Assert.IsType<TraceModeInfo>(client.App.TraceModeInfoSync()).TraceMode);
            Assert.Equal(33, Assert.IsType<IncompleteOperation>(client.App.GetProjectInfoSync()).ErrorCode);

            client.App.Disconnect();
            Assert.IsType<NoConnectResponse>(client.App.GetDeviceInfoSync());
        }

        [Fact]
        public async Task ProjectUpload_ApplyAndReadBack()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            // A long name makes the image span several upload and download sections.
            string name = "Проект " + new string('x', 150) + ".idx";
            byte[] image = Image(name);
            Assert.True(image.Length > 253);

            Assert.IsType<CompleteOperation>(client.App.UploadFileSync((ushort)FileID.ProjectFile, new MemoryStream(image)));
            HeartbeatInfo beat = Assert.IsType<HeartbeatInfo>(client.App.GetDeviceStateSync());
            Assert.Equal(4, beat.DeviceState);
            Assert.True(beat.CanceledTime > 0);
            ProjectInfo info = Assert.IsType<ProjectInfo>(client.App.GetProjectInfoSync());
            Assert.Equal(name, info.ProjectName);
            Assert.Equal(ProjectId, info.UniqueId);
            Assert.Equal(3u, info.VersionId);

            Assert.IsType<CompleteOperation>(await client.App.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjFullCheckEnab));
            Assert.Equal(5, Assert.IsType<HeartbeatInfo>(client.App.GetDeviceStateSync()).DeviceState);
            FileResponse file = Assert.IsType<FileResponse>(client.App.DownloadFileSync((ushort)FileID.ProjectFile));
            Assert.Equal(image, ((MemoryStream)file.Data).ToArray());
            // Nothing is waiting to be applied any more.
            Assert.Equal(30, Assert.IsType<IncompleteOperation>(await client.App.ConfigCtrlCmdAsync((byte)ProjectCtrl.ProjCancel)).ErrorCode);
        }

        [Fact]
        public async Task License_InfoAndRefusedUpload()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            await LoadProject(client.App, Image("lic.idx"));

            LicenseInfo info = Assert.IsType<LicenseInfo>(client.App.GetLicenseInfoSync());
            Assert.Equal(2, info.Required);
            Assert.Equal(0, info.Actual);
            Assert.Equal(20, info.DeviceUniq.Length);
            FileResponse key = Assert.IsType<FileResponse>(client.App.DownloadFileSync((ushort)FileID.DeviceKey));
            Assert.Equal(SHA256.HashData(info.DeviceUniq), ((MemoryStream)key.Data).ToArray());

            IncompleteOperation refused = Assert.IsType<IncompleteOperation>(
                client.App.UploadFileSync((ushort)FileID.License, new MemoryStream(Encoding.ASCII.GetBytes("licence"))));
            Assert.Equal(38, refused.ErrorCode);
            Assert.Equal(IxmeDex.Translator.Culture.Strings.SetFileLicError, refused.ErrorMessage);
            Assert.Equal(5, Assert.IsType<HeartbeatInfo>(client.App.GetDeviceStateSync()).DeviceState);
        }

        [Fact]
        public async Task OnlineValues_ParametersLinksAndForcing()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            await LoadProject(client.App, Image("values.idx"));
            ExSysApplication app = client.App;

            TagParameterInfo param = Assert.IsType<TagParameterInfo>(app.GetParameterSync(1, 4));
            Assert.Equal(1.5f, param.ParamValue.Value);
            Assert.IsType<CompleteOperation>(app.SetParameterSync(1, 4, new DataValue(2.25f, ValueTypes.Float)));
            Assert.Equal(2.25f, Assert.IsType<TagParameterInfo>(app.GetParameterSync(1, 4)).ParamValue.Value);
            Assert.IsType<CompleteOperation>(await app.SetParameterAsync(2, 4, "-7"));
            Assert.Equal(-7, Assert.IsType<TagParameterInfo>(app.GetParameterSync(2, 4)).ParamValue.Value);
            Assert.Equal(23, Assert.IsType<IncompleteOperation>(app.GetParameterSync(1, 9)).ErrorCode);

            Assert.IsType<CompleteOperation>(app.SetPrepConnectionSync(1, 1, 0x00F0));
            LinkPrepInfo prep = Assert.IsType<LinkPrepInfo>(app.GetPrepConnectionSync(1));
            Assert.Equal(1, prep.PrepFlags);
            Assert.Equal(0x00F0, prep.QualityMask);
            Assert.Equal(22, Assert.IsType<IncompleteOperation>(app.GetPrepConnectionSync(99)).ErrorCode);

            Assert.IsType<CompleteOperation>(app.SetForcedConSync(1, new ProcessValueFloat { Value = 4.5f }));
            LinkForcedInfo forced = Assert.IsType<LinkForcedInfo>(app.GetForcedConSync(1));
            Assert.True(forced.SetFlag);
            Assert.Equal(4.5f, forced.ParamValue.Value);
            Assert.IsType<CompleteOperation>(app.ResetForcedConSync(1));
            Assert.False(Assert.IsType<LinkForcedInfo>(app.GetForcedConSync(1)).SetFlag);
        }

        [Fact]
        public async Task Trace_RealtimeAndStepByTagSendBlocks()
        {
            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            await LoadProject(client.App, Image("trace.idx"));
            ExSysApplication app = client.App;
            Assert.IsType<CompleteOperation>(app.SetForcedConSync(1, new ProcessValueFloat { Value = 4.5f }));

            Assert.IsType<CompleteOperation>(app.TraceRealtimeOnSync());
            Assert.Equal(TraceModeType.Realtime, Assert.IsType<TraceModeInfo>(app.TraceModeInfoSync()).TraceMode);
            TraceLinkerFloat step = client.Next<TraceLinkerFloat>(t => t.ID == 1);
            Assert.NotNull(step);
            Assert.Equal(0, step.RequestID);
            Assert.Equal(4.5f, step.Value);

            Assert.IsType<CompleteOperation>(app.TraceByTagOnSync(0));
            Assert.NotNull(client.Next<TraceTagResponse>(t => t.TagID == 1));
            Assert.IsType<CompleteOperation>(app.TraceNextStepSync());
            Assert.NotNull(client.Next<TraceTagResponse>(t => t.TagID == 2));
            Assert.Equal((ushort)2, Assert.IsType<TracePausedInfo>(app.TracePausedSync(2)).TagID);

            Assert.IsType<CompleteOperation>(app.TraceOffSync());
            Assert.Equal(TraceModeType.Off, Assert.IsType<TraceModeInfo>(app.TraceModeInfoSync()).TraceMode);
            Assert.Equal(27, Assert.IsType<IncompleteOperation>(app.TraceNextStepSync()).ErrorCode);
        }

        [Fact]
        public void EmptyProjectName_HeaderSizeHasNoTerminator()
        {
            byte[] image = Image(string.Empty);
            int expected = 16 + 4 + 2 + 4 + 2 + DeviceType.Length + 1;
            Assert.Equal((uint)expected, BitConverter.ToUInt32(image, 4));
            Assert.Equal((uint)(image.Length - 12 - expected), BitConverter.ToUInt32(image, 8));

            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            Assert.IsType<CompleteOperation>(client.App.UploadFileSync((ushort)FileID.ProjectFile, new MemoryStream(image)));
            Assert.Equal(string.Empty, Assert.IsType<ProjectInfo>(client.App.GetProjectInfoSync()).ProjectName);
        }

        /// <summary>
        /// A peer on a loopback port that answers each request frame (command, request ID) with
        /// the chunks the script returns, one write each, 200 ms apart.
        /// </summary>
        private sealed class ScriptedPeer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public ScriptedPeer(Func<byte, byte, byte[][]> script)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        using TcpClient peer = listener.AcceptTcpClient();
                        peer.NoDelay = true;
                        NetworkStream stream = peer.GetStream();
                        byte[] head = new byte[4];
                        while (stream.ReadAtLeast(head, 4, false) == 4)
                        {
                            stream.ReadExactly(new byte[head[1] - 2]);
                            foreach (byte[] chunk in script(head[2], head[3]))
                            {
                                stream.Write(chunk);
                                Thread.Sleep(200);
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public void Dispose() => listener.Stop();
        }

        [Fact]
        public void Frame_SplitRightAfterMarker_IsJoined()
        {
            byte[] reply = { 0x33, 10, ProtocolCommand.DeviceInfoAck, 0, 2, 0, 1, 0, 3, (byte)'A', (byte)'B', (byte)'C' };
            using ScriptedPeer peer = new ScriptedPeer((cmd, id) =>
            {
                reply[3] = id;
                return new[] { reply.Take(1).ToArray(), reply.Skip(1).ToArray() };
            });
            using Client client = new Client(peer.Port);

            DeviceInfo info = Assert.IsType<DeviceInfo>(client.App.GetDeviceInfoSync());
            Assert.Equal("ABC", info.DeviceType);
            Assert.Equal("1.2", info.FirmwareVersionStr);
        }

        [Fact]
        public void Frame_AfterProjectInfoInSameChunk_IsNotLost()
        {
            using ScriptedPeer peer = new ScriptedPeer((cmd, id) =>
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                w.Write(new byte[] { 0x33, 34, ProtocolCommand.ProjectAck, id });
                w.Write(100u);
                w.Write(ProjectId.ToByteArray());
                w.Write(3u);
                w.Write((ushort)6);
                w.Write(Encoding.ASCII.GetBytes("a.idx"));
                w.Write((byte)0);
                w.Write(new byte[] { 0x33, 4, ProtocolCommand.TraceStepTag, 0, 7, 0 });
                return new[] { ms.ToArray() };
            });
            using Client client = new Client(peer.Port);

            Assert.Equal("a.idx", Assert.IsType<ProjectInfo>(client.App.GetProjectInfoSync()).ProjectName);
            Assert.NotNull(client.Next<TraceTagResponse>(t => t.TagID == 7));
        }
    }
}
