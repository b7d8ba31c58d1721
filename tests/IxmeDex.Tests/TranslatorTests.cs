/*
 * Tests an ExSysApplication client over TCP loopback. It is run against a simulated device for
 * project upload, against a bare listener for reconnection, and against a scripted peer that
 * replays handcrafted reply frames to test how replies are split and joined. Client wraps a
 * connected application and queues every response block raised as an event. NextBlock drains that
 * queue under one 5-second deadline. SmallProject builds a two-unit repository that Image
 * serializes into the bytes a project upload sends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        /// <summary>
        /// Used both in the serialized project and by the simulated device, so an uploaded image
        /// names the type the device reports.
        /// </summary>
        private const string DeviceType = "TestDevice";
        private const uint Firmware = 0x00010002;
        /// <summary>
        /// Fixed so the serialized images and the scripted project reply carry the same project ID.
        /// </summary>
        private static readonly Guid ProjectId = new Guid("6f1c2a3b-4d5e-4f60-8172-93a4b5c6d7e8");

        /// <summary>
        /// A client connected to 127.0.0.1:port; unsolicited blocks are collected.
        /// </summary>
        private sealed class Client : IDisposable
        {
            public readonly ExSysApplication App;
            /// <summary>
            /// Filled from the application's event callback and drained by Next; blocks that no
            /// caller waits for stay queued.
            /// </summary>
            public readonly BlockingCollection<ResponseObject> Blocks = new BlockingCollection<ResponseObject>();
            /// <summary>
            /// Set on the first open-connection event; the constructor blocks on it.
            /// </summary>
            private readonly ManualResetEventSlim connected = new ManualResetEventSlim(false);

            public Client(int port)
            {
                // The callback sees every event: open-connection events release the constructor,
                // and response events queue their data.
                App = new ExSysApplication(2000, (s, e) =>
                {
                    if (e is ConnectionEventArgs c && c.IsOpen)
                        connected.Set();
                    if (e is ResponseEventArgs r)
                        Blocks.Add(r.Data);
                });
                App.ConnectByAddess("127.0.0.1", port);
                // Fails the test if no open connection is reported within 5 s, so callers can
                // issue requests right after construction.
                Assert.True(connected.Wait(5000), "not connected");
            }

            /// <summary>The first collected block of type T that matches, waiting up to 5 s.</summary>
            public T Next<T>(Func<T, bool> match) where T : ResponseObject => NextBlock(Blocks, match);

            public void Dispose() => App.Dispose();
        }

        /// <summary>The first block of type T in blocks that matches, waiting up to 5 s.</summary>
        internal static T NextBlock<T>(BlockingCollection<ResponseObject> blocks, Func<T, bool> match) where T : ResponseObject
        {
            // One deadline for the whole search, not one per block.
            DateTime deadline = DateTime.UtcNow.AddSeconds(5);
            // Each wait is only the time left, clamped to zero so no negative timeout is passed.
            // If a non-matching block is taken after 3 s, the next wait is about 2000 ms.
            while (blocks.TryTake(out ResponseObject block, (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                // Blocks of another type, or ones that fail match, are discarded, not put back.
                if (block is T t && match(t))
                    return t;
            }
            // Null means nothing matching arrived before the deadline.
            return null;
        }

        /// <summary>
        /// Two units of one type (constants 1 structure number, 2 instance count, 3 float gain, 7 an
        /// empty text; a parameter 4) and a link from unit 1 to unit 2.
        /// </summary>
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
            repo.Template = new TemplDataRepository { TemplTagTypes = new List<TemplTagType> { unit }, ViewCtrls = new List<ViewCtrlItem>() };
            TemplConstant structNum = new TemplConstant { Num = 1, UnitType = unit, ConstantType = new TemplByteConst() };
            TemplConstant instances = new TemplConstant { Num = 2, UnitType = unit, ConstantType = new TemplUInt16Const() };
            TemplConstant gain = new TemplConstant { Num = 3, UnitType = unit, ConstantType = new TemplFloatConst() };
            TemplConstant text = new TemplConstant { Num = 7, UnitType = unit, ConstantType = new TemplStringConst() };
            // The constant templates are listed as 3, 1, 2, 7. The instance-count constant 2
            // receives no value in the loop below.
            unit.TemplConstants.AddRange(new[] { gain, structNum, instances, text });
            TemplParam param = new TemplParam { Num = 4, UnitType = unit, ParamType = new TemplFloatVal() };
            TemplOutput output = new TemplOutput { Num = 5, UnitType = unit, OutputType = new TemplFloatVal() };
            TemplInput input = new TemplInput { Num = 6, UnitType = unit, InputType = new TemplFloatVal() };
            unit.TemplParams.Add(param);
            unit.TemplOutputs.Add(output);
            unit.TemplInputs.Add(input);
            LogicChain chain = repo.MainChain;
            GenericTag t1 = new GenericTag { ID = 1, UnitType = unit, Order = 1 };
            GenericTag t2 = new GenericTag { ID = 2, UnitType = unit, Order = 2 };
            // Tags are listed as t2 then t1, against their Order fields. The loop assigns constant
            // IDs in list order, so t2 gets IDs 1 to 3 and t1 gets 4 to 6.
            chain.Tags.AddRange(new[] { t2, t1 });
            ushort id = 1;
            foreach (GenericTag t in chain.Tags)
            {
                // Each tag gets three values: structure number 7, gain 0.5 and an empty text.
                chain.Constants.Add(new Constant { ID = id++, Tag = t, TemplProperty = structNum, Value = new ConstantValue(7, ConstantTypes.Byte) });
                chain.Constants.Add(new Constant { ID = id++, Tag = t, TemplProperty = gain, Value = new ConstantValue(0.5f, ConstantTypes.Float) });
                chain.Constants.Add(new Constant { ID = id++, Tag = t, TemplProperty = text, Value = new ConstantValue(string.Empty, ConstantTypes.String) });
            }
            chain.Parameters.Add(new Parameter { ID = 1, Tag = t1, TemplProperty = param, Value = new DataValue(1.5f, ValueTypes.Float) });
            // The two parameter values use different value types, float 1.5 and integer -3.
            chain.Parameters.Add(new Parameter { ID = 2, Tag = t2, TemplProperty = param, Value = new DataValue(-3, ValueTypes.Integer) });
            // The single link feeds output 5 of unit 1 into input 6 of unit 2, with every
            // quality-mask bit set.
            chain.Associations.Add(new Association { ID = 1, Source = t1, SrcOut = output, Destination = t2, DstIn = input, PrepFlags = 0, QualityMask = 0xFFFF });
            return repo;
        }

        private static byte[] Image(string name) =>
            ((MemoryStream)ProjectConfiguration.BinSerialize(ProjectId, 3, name, SmallProject())).ToArray();

        [Fact]
        public async Task NotConnected_RequestsAnswerNoConnect()
        {
            using ExSysApplication app = new ExSysApplication(500, null);
            // With no connection ever made, both the synchronous and the awaited request answer
            // NoConnectResponse.
            Assert.IsType<NoConnectResponse>(app.GetDeviceInfoSync());
            Assert.IsType<NoConnectResponse>(await app.SetParameterAsync(1, 4, "1"));
        }

        [Fact]
        public void EmptyStrings_SizedWithoutTerminator()
        {
            byte[] image = Image(string.Empty);
            // With an empty name, the header is 16+4+2+4+2 bytes plus the 10 device-type
            // characters and one terminator, 39 in all. No terminator byte is counted for the
            // empty name.
            int expected = 16 + 4 + 2 + 4 + 2 + DeviceType.Length + 1;
            Assert.Equal((uint)expected, BitConverter.ToUInt32(image, 4));
            // The second size field covers everything after the 12-byte prefix and the header.
            Assert.Equal((uint)(image.Length - 12 - expected), BitConverter.ToUInt32(image, 8));

            using SimulatedDevice device = new SimulatedDevice(DeviceType, Firmware);
            device.Start(0);
            using Client client = new Client(device.Port);
            Assert.IsType<CompleteOperation>(client.App.UploadFileSync((ushort)FileID.ProjectFile, new MemoryStream(image)));
            // Round trip: the device must store and report back the empty name.
            Assert.Equal(string.Empty, Assert.IsType<ProjectInfo>(client.App.GetProjectInfoSync()).ProjectName);
        }

        [Fact]
        public void PeerReset_Reconnects_DisposedSessionDoesNot()
        {
            // Port 0 lets the system pick a free port, read back on the next line.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                using (new Client(port))
                {
                    Socket first = listener.AcceptSocket();
                    // A zero linger timeout makes Close reset the connection instead of shutting
                    // it down gracefully.
                    first.LingerState = new LingerOption(true, 0);
                    first.Close();
                    // A listening socket polls readable when a connection is pending, here the
                    // client's reconnect. The timeout is in microseconds, 5 s.
                    Assert.True(listener.Server.Poll(5000000, SelectMode.SelectRead), "not reconnected");
                }
                // The port refuses while the session retries once a second; a session disposed
                // meanwhile makes no further attempt.
                listener.Stop();
                // Connects to the stopped port, so every attempt is refused until disposal 300 ms
                // later.
                ExSysApplication app = new ExSysApplication(500, null);
                app.ConnectByAddess("127.0.0.1", port);
                Thread.Sleep(300);
                app.Dispose();
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                // 2.5 s spans more than two retry intervals, so any surviving retry would show up
                // as a pending connection.
                Assert.False(listener.Server.Poll(2500000, SelectMode.SelectRead), "reconnected after disposal");
            }
            finally
            {
                // Stops whichever listener is current, including the one reopened on the same
                // port.
                listener.Stop();
            }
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
                // The background thread accepts one client only and serves its requests in order.
                new Thread(() =>
                {
                    try
                    {
                        using TcpClient peer = listener.AcceptTcpClient();
                        // Sends each chunk without waiting to merge it with the next. The 200 ms
                        // pause makes separate arrival at the client likely.
                        peer.NoDelay = true;
                        NetworkStream stream = peer.GetStream();
                        byte[] head = new byte[4];
                        // Header bytes: marker, length, command, request ID. The length counts
                        // every byte after the first two. Reading stops without throwing when the
                        // client closes and fewer than 4 bytes arrive.
                        while (stream.ReadAtLeast(head, 4, false) == 4)
                        {
                            // Skips the rest of the request. A frame is length plus 2 bytes, of
                            // which 4 are already read.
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
            // Length 10 gives a 12-byte frame. Index 3 is the request ID, filled per request.
            byte[] reply = { 0x33, 10, ProtocolCommand.DeviceInfoAck, 0, 2, 0, 1, 0, 3, (byte)'A', (byte)'B', (byte)'C' };
            using ScriptedPeer peer = new ScriptedPeer((cmd, id) =>
            {
                // Echoing the request ID lets the client match the reply to its pending request.
                reply[3] = id;
                // The first write holds only the marker byte, so the client must keep it and join
                // it with the rest, which arrives 200 ms later.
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
                // A length of 34 covers the 36-byte frame minus its first two bytes.
                w.Write(new byte[] { 0x33, 34, ProtocolCommand.ProjectAck, id });
                w.Write(100u);
                w.Write(ProjectId.ToByteArray());
                w.Write(3u);
                // The name length 6 counts the five characters plus the zero byte written after
                // them.
                w.Write((ushort)6);
                w.Write(Encoding.ASCII.GetBytes("a.idx"));
                w.Write((byte)0);
                // A second, 6-byte trace frame for tag 7 in the same write. The client must parse
                // it after the project reply rather than drop the rest of the chunk.
                w.Write(new byte[] { 0x33, 4, ProtocolCommand.TraceStepTag, 0, 7, 0 });
                return new[] { ms.ToArray() };
            });
            using Client client = new Client(peer.Port);

            Assert.Equal("a.idx", Assert.IsType<ProjectInfo>(client.App.GetProjectInfoSync()).ProjectName);
            // The trace frame carries request ID 0 and reaches the test only through the queued
            // event blocks.
            Assert.NotNull(client.Next<TraceTagResponse>(t => t.TagID == 7));
        }
    }
}
