/*
 * Turns a session-level byte channel into a request and response protocol with a remote device.
 * Each request method builds a frame, sends it through the session and blocks until the receive
 * callback stores a reply or the timeout runs out. Frames in both directions start with marker
 * byte 51 and a length byte that counts the bytes after it; outgoing frames then carry a command
 * code and a request ID from a counter that runs from 1 to 255. Incoming bytes arrive in
 * Session_PutReceivedBytes, which rebuilds frames split across reads, decodes them, and either
 * hands the result to the waiting caller through responseObject and waitEvent or raises it as a
 * notification. Session connect and close messages switch responseObject between
 * NoConnectResponse, which refuses requests, and NullResponse, the idle state, and only one
 * request is awaited at a time. The Async variants run the same blocking sequence on the thread
 * pool through Task.Run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxmeDex.DbAccess;

namespace IxmeDex.Translator
{
    /// <summary>
    /// Класс, который обеспечивает доступ к платам удаленных устройств.
    /// </summary>
    /// <remarks>
    /// Работа с ним начинается с подключения к устройству с помощью метода <see cref="ConnectByAddess"/>
    /// или <see cref="ConnectByHost"/>. Запросы выполняются синхронно (методы с суффиксом Sync)
    /// или асинхронно (методы с суффиксом Async, результат доступен через <see cref="Task{TResult}.Result"/>).
    /// </remarks>
    public class ExSysApplication : IDisposable
    {
        /// <summary>
        /// Milliseconds passed to WaitOne for each reply; CheckRequestPossibility waits twice this
        /// long for an earlier request to end.
        /// </summary>
        private int timeoutOperation;
        /// <summary>
        /// Transport below this class: it delivers received bytes to Session_PutReceivedBytes,
        /// status messages to Session_OnNotifyOperation, and carries every outgoing frame.
        /// </summary>
        private ExSysSession sessionLevel;
        /// <summary>
        /// ID of the last request built; an acknowledgment becomes the answer only when its
        /// RequestID equals this value.
        /// </summary>
        private byte currentReqID;
        /// <summary>
        /// Bytes of an incomplete frame left from the previous read, starting at its marker byte;
        /// null when no frame is pending.
        /// </summary>
        private MemoryStream deferredStream;
        /// <summary>
        /// Subscribers receive unsolicited decoded blocks, decode errors, session messages and
        /// connection changes through this event.
        /// </summary>
        private event EventHandler OnNotifyOperation;
        /// <summary>
        /// Signaled while no request is awaited, and created signaled so the first request does not
        /// wait. It is reset when a request is marked waiting, and set again by a reply, a timeout
        /// or a disconnect.
        /// </summary>
        private ManualResetEvent waitEvent = new ManualResetEvent(true);
        /// <summary>
        /// Guards only the check-and-mark step in CheckRequestPossibility, not the whole exchange.
        /// </summary>
        private readonly object requestLock = new object();
        /// <summary>
        /// Shared result slot and state marker: NoConnectResponse before connecting and after
        /// closing, NullResponse when idle or after a timeout, WaitResponse while a reply is
        /// awaited, then the decoded reply or IncorrectResponse. Starting with NoConnectResponse
        /// makes every request refuse until the session reports a completed connection.
        /// </summary>
        private ResponseObject responseObject = new NoConnectResponse();

        /// <summary>
        /// TimeoutOperation is in milliseconds because it goes straight to WaitOne. The session is
        /// created here, so it exists before any connect call, and its two callbacks route received
        /// bytes and status messages back into this instance.
        /// </summary>
        public ExSysApplication(int TimeoutOperation, EventHandler NotifyOperation)
        {
            timeoutOperation = TimeoutOperation;
            OnNotifyOperation += NotifyOperation;
            sessionLevel = new ExSysNETSession(new PutReceivedBytes(Session_PutReceivedBytes), new EventHandler(Session_OnNotifyOperation));
        }

        /// <summary>
        /// Called with each chunk the session receives. It joins any deferred partial frame with
        /// the new bytes in one stream, then decodes complete frames one after another until the
        /// stream is used up, a non-marker byte is met, or a frame is incomplete.
        /// </summary>
        private void Session_PutReceivedBytes(byte[] buffer, int byteCount)
        {
            MemoryStream packetStream = new MemoryStream();
            if (deferredStream != null)
            {
                // The deferred bytes go first, so a frame split across reads is rebuilt in order
                // before the new chunk is appended.
                deferredStream.CopyTo(packetStream);
                deferredStream.Close();
                deferredStream = null;
            }
            packetStream.Write(buffer, 0, byteCount);
            BinaryReader reader = new BinaryReader(packetStream);
            // Writing left the position at the end; rewinding makes parsing start at the first
            // deferred byte, or at the chunk's first byte when nothing was deferred.
            packetStream.Position = 0;
            while (packetStream.Position < packetStream.Length)
            {
                // A byte other than the marker ends parsing of this chunk; the bytes after it are
                // neither decoded nor deferred.
                if (reader.ReadByte() != 51)
                {
                    break;
                }
                // The second byte is the frame length, counting the bytes after it. If it has not
                // arrived yet, or fewer bytes have arrived than it announces, the frame is split
                // across network reads.
                long frameStart = packetStream.Position - 1;
                // Example: with 51, 6 and three more bytes in the stream, the length byte is read
                // at position 1, leaving position 2 of 5; 6 exceeds the 3 bytes left, so the frame
                // is deferred. A length equal to the bytes left counts as complete.
                if (packetStream.Position == packetStream.Length || reader.ReadByte() > packetStream.Length - packetStream.Position)
                {
                    // Step back to the marker so the saved remainder starts with the frame's
                    // header. The next call puts it in front of the new bytes and parses the frame
                    // again from its start.
                    packetStream.Position = frameStart;
                    deferredStream = new MemoryStream(reader.ReadBytes((int)(packetStream.Length - packetStream.Position)));
                    return;
                }
                try
                {
                    // Decode gets the stream positioned just after the length byte; the loop goes
                    // on from wherever Decode leaves the position and expects the next frame's
                    // marker there.
                    ResponseObject received = ProtocolBlockFactory.Decode(packetStream);
                    // Only while a caller is waiting can a block become a request result; at any
                    // other time it goes to subscribers as a notification.
                    if (responseObject is WaitResponse)
                    {
                        if (received is AckResponse ack)
                        {
                            // GetNextReqID never produces 0, so an acknowledgment with RequestID 0
                            // cannot answer a request; it is forwarded and the caller keeps
                            // waiting.
                            if (ack.RequestID == 0)
                            {
                                OnNotifyOperation?.Invoke(this, new ResponseEventArgs(received));
                            }
                            else
                            {
                                // A reply with another ID, such as a late answer to a request that
                                // already timed out, still ends the wait, but yields
                                // IncorrectResponse.
                                if (ack.RequestID == currentReqID)
                                {
                                    responseObject = received;
                                }
                                else
                                {
                                    responseObject = new IncorrectResponse();
                                }
                                waitEvent.Set();
                            }
                        }
                        else
                        {
                            // Any block that is not an acknowledgment ends the wait as
                            // IncorrectResponse, so result types the callers test for, such as
                            // TagParameterInfo or LoadFirstSectionInfo, reach them only through
                            // the AckResponse branch.
                            responseObject = new IncorrectResponse();
                            waitEvent.Set();
                        }
                    }
                    else
                    {
                        OnNotifyOperation?.Invoke(this, new ResponseEventArgs(received));
                    }
                }
                catch (ExSysApplicationException ex)
                {
                    // A decode failure is reported and also ends the wait. This happens even when
                    // no request is pending, in which case the idle NullResponse is replaced by
                    // IncorrectResponse.
                    OnNotifyOperation?.Invoke(this, new MessageEventArgs(MessageCategory.mcError, InformConsts.APPLICATION_DECODE_EXCEPTION, ex.Message));
                    responseObject = new IncorrectResponse();
                    waitEvent.Set();
                }
            }
        }

        /// <summary>
        /// Moves from the refusing state to idle, which lets CheckRequestPossibility accept
        /// requests, then tells subscribers the link is up.
        /// </summary>
        private void DoConnect()
        {
            responseObject = new NullResponse();
            OnNotifyOperation?.Invoke(this, new ConnectionEventArgs(true));
        }

        /// <summary>
        /// NoConnectResponse is stored before waitEvent is set, so a caller blocked in WaitOne
        /// wakes with success and returns NoConnectResponse instead of WaitResponse. The deferred
        /// partial frame is dropped so that bytes from the old connection are not joined to those
        /// of a new one.
        /// </summary>
        private void DoDisconnect()
        {
            responseObject = new NoConnectResponse();
            waitEvent.Set();
            if (deferredStream != null)
            {
                deferredStream.Close();
                deferredStream = null;
            }
            OnNotifyOperation?.Invoke(this, new ConnectionEventArgs(false));
        }

        /// <summary>
        /// The session's message is forwarded first, so subscribers see it before the
        /// ConnectionEventArgs raised by DoConnect or DoDisconnect. Other codes and non-message
        /// arguments only pass through.
        /// </summary>
        private void Session_OnNotifyOperation(object sender, EventArgs e)
        {
            OnNotifyOperation?.Invoke(sender, e);
            if (e is MessageEventArgs messageArgs)
            {
                switch (messageArgs.Code)
                {
                    case InformConsts.SESSION_CONNECTION_COMPLETE:
                        DoConnect();
                        break;
                    case InformConsts.SESSION_CONNECTION_CLOSE:
                        DoDisconnect();
                        break;
                }
            }
        }

        /// <summary>
        /// Подключение к удаленному устройству по его сетевому адресу и порту.
        /// </summary>
        /// <param name="address">Сетевой адрес устройства, с которым устанавливается взаимодействие.</param>
        /// <param name="port">Сетевой порт устройства.</param>
        public void ConnectByAddess(string address, int port)
        {
            // Returns once the session call returns; requests stay refused until the session
            // reports SESSION_CONNECTION_COMPLETE and DoConnect runs.
            sessionLevel.ConnectByAddess(address, port);
        }

        /// <summary>
        /// Подключение к удаленному устройству по его имени в сети.
        /// </summary>
        /// <param name="hostname">Имя в сети устройства, с которым устанавливается взаимодействие.</param>
        /// <param name="port">Сетевой порт устройства.</param>
        public void ConnectByHost(string hostname, int port)
        {
            sessionLevel.ConnectByHost(hostname, port);
        }

        /// <summary>
        /// Closes the session and then resets local state directly, which releases any waiting
        /// caller with NoConnectResponse.
        /// </summary>
        public void Disconnect()
        {
            sessionLevel.Disconnect();
            DoDisconnect();
        }

        /// <summary>
        /// IDs run from 1 to 255 and then wrap to 1, skipping 0, the value that marks unsolicited
        /// acknowledgments. For example, 254 gives 255 and the next call gives 1; the initial 0
        /// also gives 1.
        /// </summary>
        private byte GetNextReqID()
        {
            if (currentReqID == 0 || currentReqID == 255)
            {
                currentReqID = 1;
            }
            else
            {
                currentReqID++;
            }
            return currentReqID;
        }

        /// <summary>
        /// Frame layout shared by the request builders: marker 51, the count of bytes after the
        /// length byte, command code, request ID, then any payload, with multi-byte values written
        /// little-endian by BinaryWriter. Here the length 2 counts the command code and the ID.
        /// </summary>
        private void SendDeviceInfoReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)19);
            // The ID is drawn while the frame is built, so currentReqID already holds it when the
            // reply is matched.
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        private void SendProjectInfoReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)27);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        private void SendLicenseInfoReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)34);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        private void SendTraceRealtimeReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)9);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 6 counts the command code, the ID and the four-byte uint interval.
        /// </summary>
        private void SendTraceByTimeReq(uint TimeInterval)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)6);
            writer.Write((byte)12);
            writer.Write(GetNextReqID());
            writer.Write(TimeInterval);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Same layout and length as SendTraceByTimeReq under another command code; the argument is
        /// again a four-byte uint.
        /// </summary>
        private void SendTraceByTagReq(uint TimeInterval)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)6);
            writer.Write((byte)13);
            writer.Write(GetNextReqID());
            writer.Write(TimeInterval);
            sessionLevel.Send(request);
        }

        private void SendTraceNextStepReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)14);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 4 counts the command code, the ID and the two-byte ushort TagID.
        /// </summary>
        private void SendTracePassToReq(ushort TagID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)39);
            writer.Write(GetNextReqID());
            writer.Write(TagID);
            sessionLevel.Send(request);
        }

        private void SendTraceOffReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)10);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Same four-byte layout as SendTracePassToReq under another command code.
        /// </summary>
        private void SendTracePausedReq(ushort TagID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)36);
            writer.Write(GetNextReqID());
            writer.Write(TagID);
            sessionLevel.Send(request);
        }

        private void SendTraceModeInfoReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)24);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        private void SendRestartReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)8);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 7 is command code 1, ID 1, LinkID 2, PrepFlags 1 and QualityMask 2.
        /// </summary>
        private void SendPrepConnectionReq(ushort LinkID, byte PrepFlags, ushort QualityMask)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)7);
            writer.Write((byte)16);
            writer.Write(GetNextReqID());
            writer.Write(LinkID);
            writer.Write(PrepFlags);
            writer.Write(QualityMask);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 10 covers the command code, the ID, TagID (2), ParamNum, the data-type byte and
        /// four more bytes for SourceValue, whose width comes from the BinaryWriter overload chosen
        /// for its type.
        /// </summary>
        private void SendWriteParameterReq(ushort TagID, byte ParamNum, ProcessValue ParamValue)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)10);
            writer.Write((byte)22);
            writer.Write(GetNextReqID());
            writer.Write(TagID);
            writer.Write(ParamNum);
            writer.Write((byte)ParamValue.DataType);
            writer.Write(ParamValue.SourceValue);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 5 counts the command code, the ID, TagID (2) and ParamNum.
        /// </summary>
        private void SendReadParameterReq(ushort TagID, byte ParamNum)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)5);
            writer.Write((byte)21);
            writer.Write(GetNextReqID());
            writer.Write(TagID);
            writer.Write(ParamNum);
            sessionLevel.Send(request);
        }

        private void SendReadPrepConReq(ushort LinkID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)31);
            writer.Write(GetNextReqID());
            writer.Write(LinkID);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 9 is that of the parameter write less the ParamNum byte, with LinkID in place of
        /// TagID.
        /// </summary>
        private void SendForcedConReq(ushort LinkID, ProcessValue ParamValue)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)9);
            writer.Write((byte)17);
            writer.Write(GetNextReqID());
            writer.Write(LinkID);
            writer.Write((byte)ParamValue.DataType);
            writer.Write(ParamValue.SourceValue);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Length 4 counts the command code, the ID and the ushort LinkID; GetForcedConReq and
        /// SendReadPrepConReq use the same layout.
        /// </summary>
        private void ResetForcedConReq(ushort LinkID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)18);
            writer.Write(GetNextReqID());
            writer.Write(LinkID);
            sessionLevel.Send(request);
        }

        private void GetForcedConReq(ushort LinkID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)32);
            writer.Write(GetNextReqID());
            writer.Write(LinkID);
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Opens a download with the command code, the ID and FileID; the later
        /// SendDownloadNextSectionReq frames carry no file ID.
        /// </summary>
        private void SendDownloadFirstSectionReq(ushort FileID)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)4);
            writer.Write((byte)2);
            writer.Write(GetNextReqID());
            writer.Write(FileID);
            sessionLevel.Send(request);
        }

        private void SendDownloadNextSectionReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)5);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        /// <summary>
        /// Sends the next section of SourceStream, starting at its current position, and reports
        /// whether data remains after it.
        /// </summary>
        private bool SendUploadSectionReq(ushort FileID, Stream SourceStream, bool FirstFlag)
        {
            // Header bytes counted by the length field: 4 for the command code, ID and FileID, 4
            // for the total size on the first section only, 4 for the section size and 1 for the
            // more-sections flag. That gives 13 on the first section and 9 on later ones.
            byte headerLength = (byte)(4 + (FirstFlag ? 4 : 0) + 4 + 1);
            // Keeps header plus data at or below 253 so the total fits the one-byte length field:
            // 240 data bytes on the first section and 244 on later ones.
            ushort maxSectionSize = (ushort)(253 - headerLength);
            long remaining = SourceStream.Length - SourceStream.Position;
            // With nothing left, no frame is built and false is returned.
            if (remaining == 0)
            {
                return false;
            }
            // Example with a 500-byte stream at position 0: sections of 240, 244 and 16 bytes,
            // with flags 1, 1 and 0.
            ushort sectionSize = (ushort)Math.Min(remaining, maxSectionSize);
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)(headerLength + sectionSize));
            // The first section and the later ones use different command codes.
            writer.Write(FirstFlag ? (byte)1 : (byte)4);
            writer.Write(GetNextReqID());
            writer.Write(FileID);
            if (FirstFlag)
            {
                // The total sent is the count of bytes left from the current position, not the
                // stream's full length.
                writer.Write((uint)remaining);
            }
            writer.Write((uint)sectionSize);
            // Computed before reading, from the position where this section starts. In the
            // 500-byte example, 240 + 244 = 484 < 500 keeps it true after the second section, and
            // 484 + 16 = 500 makes it false.
            bool hasMoreSections = SourceStream.Position + sectionSize < SourceStream.Length;
            writer.Write((byte)(hasMoreSections ? 1 : 0));
            // Reading advances SourceStream, so the next call continues where this one stopped.
            BinaryReader reader = new BinaryReader(SourceStream);
            writer.Write(reader.ReadBytes(sectionSize));
            sessionLevel.Send(request);
            return hasMoreSections;
        }

        /// <summary>
        /// Length 3 counts the command code, the ID and the one-byte CtrlCode.
        /// </summary>
        private void SendConfigCtrlReq(byte CtrlCode)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)3);
            writer.Write((byte)26);
            writer.Write(GetNextReqID());
            writer.Write(CtrlCode);
            sessionLevel.Send(request);
        }

        private void SendDeviceStateReq()
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(request);
            writer.Write((byte)51);
            writer.Write((byte)2);
            writer.Write((byte)30);
            writer.Write(GetNextReqID());
            sessionLevel.Send(request);
        }

        private ResponseObject GetResponseObject()
        {
            return responseObject;
        }

        /// <summary>
        /// The event is reset and the state set to waiting before any send, so a fast reply finds
        /// WaitResponse and is taken as the answer instead of a notification.
        /// </summary>
        private void SetWaitingResponse()
        {
            waitEvent.Reset();
            responseObject = new WaitResponse();
        }

        /// <summary>
        /// Refuses while disconnected. Otherwise it waits up to twice the operation timeout for a
        /// request already in flight to finish, and marks the new request as waiting under a lock,
        /// so two requests never pass together. If that request does not finish, the caller sends
        /// nothing and returns whatever responseObject holds at that moment.
        /// </summary>
        private bool CheckRequestPossibility()
        {
            // Tested outside the lock, so while disconnected the call refuses at once instead of
            // waiting for the lock or the event.
            if (responseObject is NoConnectResponse)
            {
                return false;
            }
            lock (requestLock)
            {
                // Twice the reply timeout gives a request already in flight time to run out its
                // own wait and set the event again.
                if (!waitEvent.WaitOne(2 * timeoutOperation))
                {
                    return false;
                }
                SetWaitingResponse();
                return true;
            }
        }

        /// <summary>
        /// Shared request sequence: claim the slot, mark waiting, send, and wait up to
        /// timeoutOperation. The result is whatever the receive path stored, or NoConnectResponse
        /// if the link closed during the wait.
        /// </summary>
        public ResponseObject GetDeviceInfoSync()
        {
            if (CheckRequestPossibility())
            {
                // Marking waiting again right before the send keeps the required order of reset
                // event, WaitResponse state, then frame.
                SetWaitingResponse();
                SendDeviceInfoReq();
                // On timeout the slot is freed by setting the event, and the caller gets a
                // NullResponse, the same type as the idle state.
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос информации о лицензии платы.
        /// </summary>
        public ResponseObject GetLicenseInfoSync()
        {
            // Same sequence as GetDeviceInfoSync, with a license-information frame.
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendLicenseInfoReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос информации о конфигурации платы.
        /// </summary>
        public Task<ResponseObject> GetDeviceInfoAsync()
        {
            // Task.Run moves the blocking wait to a thread-pool thread; the task result is the
            // Sync method's return value.
            return Task.Run(() => GetDeviceInfoSync());
        }

        /// <summary>
        /// Same sequence, with a project-information frame.
        /// </summary>
        public ResponseObject GetProjectInfoSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendProjectInfoReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос информации о проекте контроллера.
        /// </summary>
        public Task<ResponseObject> GetProjectInfoAsync()
        {
            return Task.Run(() => GetProjectInfoSync());
        }

        /// <summary>
        /// Same sequence; the two-byte frame carries no argument.
        /// </summary>
        public ResponseObject TraceRealtimeOnSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceRealtimeReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос реалтайм-расчета проекта.
        /// </summary>
        public Task<ResponseObject> TraceRealtimeOnAsync()
        {
            return Task.Run(() => TraceRealtimeOnSync());
        }

        /// <summary>
        /// TimeInterval is written unchanged as a four-byte uint; no range is checked here.
        /// </summary>
        public ResponseObject TraceByTimeOnSync(uint TimeInterval)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceByTimeReq(TimeInterval);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        public Task<ResponseObject> TraceByTimeOnAsync(uint TimeInterval)
        {
            return Task.Run(() => TraceByTimeOnSync(TimeInterval));
        }

        /// <summary>
        /// Same sequence as TraceByTimeOnSync, with its own command code.
        /// </summary>
        public ResponseObject TraceByTagOnSync(uint TimeInterval)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceByTagReq(TimeInterval);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <param name="TimeInterval">Временной интервал обновления состояния.</param>
        public Task<ResponseObject> TraceByTagOnAsync(uint TimeInterval)
        {
            return Task.Run(() => TraceByTagOnSync(TimeInterval));
        }

        /// <summary>
        /// TagID is written as given, without checks.
        /// </summary>
        public ResponseObject TracePausedSync(ushort TagID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTracePausedReq(TagID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос расчета проекта до окончания очередного такта сканирования.
        /// </summary>
        /// <param name="TagID">Идентификатор тэга, с которым синхронизируется расчет.</param>
        public Task<ResponseObject> TracePausedAsync(ushort TagID)
        {
            return Task.Run(() => TracePausedSync(TagID));
        }

        /// <summary>
        /// Same sequence with a two-byte frame and no argument.
        /// </summary>
        public ResponseObject TraceNextStepSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceNextStepReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос расчета проекта до следующего шага.
        /// </summary>
        public Task<ResponseObject> TraceNextStepAsync()
        {
            return Task.Run(() => TraceNextStepSync());
        }

        /// <summary>
        /// Same sequence as TracePausedSync with another command code; TagID is again written
        /// unchecked.
        /// </summary>
        public ResponseObject TracePassToSync(ushort TagID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTracePassToReq(TagID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос расчета проекта до окончания расчета очередного прохода тэга.
        /// </summary>
        /// <param name="TagID">Идентификатор тега.</param>
        public Task<ResponseObject> TracePassToAsync(ushort TagID)
        {
            return Task.Run(() => TracePassToSync(TagID));
        }

        /// <summary>
        /// Same sequence with a two-byte frame and no argument.
        /// </summary>
        public ResponseObject TraceOffSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceOffReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос отключения трассировки.
        /// </summary>
        public Task<ResponseObject> TraceOffAsync()
        {
            return Task.Run(() => TraceOffSync());
        }

        /// <summary>
        /// Same sequence; the answer type is decided by the decoder.
        /// </summary>
        public ResponseObject TraceModeInfoSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendTraceModeInfoReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос информации о способе трассировки.
        /// </summary>
        public Task<ResponseObject> TraceModeInfoAsync()
        {
            return Task.Run(() => TraceModeInfoSync());
        }

        /// <summary>
        /// Запрос перезапуска устройства.
        /// </summary>
        public Task<ResponseObject> DeviceRestartAsync()
        {
            // Runs the shared request sequence inline on a thread-pool thread; the result is read
            // from the shared slot when the wait ends.
            return Task.Run(() =>
            {
                if (CheckRequestPossibility())
                {
                    SetWaitingResponse();
                    SendRestartReq();
                    if (!waitEvent.WaitOne(timeoutOperation))
                    {
                        responseObject = new NullResponse();
                        waitEvent.Set();
                    }
                }
                return responseObject;
            });
        }

        /// <summary>
        /// Sends the four-byte read request for LinkID and returns the decoded reply.
        /// </summary>
        public ResponseObject GetPrepConnectionSync(ushort LinkID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendReadPrepConReq(LinkID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// The three arguments are written as given into the seven-byte request.
        /// </summary>
        public ResponseObject SetPrepConnectionSync(ushort LinkID, byte PrepFlags, ushort QualityMask)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendPrepConnectionReq(LinkID, PrepFlags, QualityMask);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        public Task<ResponseObject> SetPrepConnectionAsync(ushort LinkID, byte PrepFlags, ushort QualityMask)
        {
            return Task.Run(() => SetPrepConnectionSync(LinkID, PrepFlags, QualityMask));
        }

        public ResponseObject SetParameterSync(ushort TagID, byte ParamNum, DataValue ParamValue)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                // ParamValue is converted into the ProcessValue whose DataType and SourceValue
                // form the frame payload.
                ProcessValue processValue = ProcessValueFactory.CreateProcessValue(ParamValue);
                SendWriteParameterReq(TagID, ParamNum, processValue);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Установка конкретного параметра для указанного тэга контроллера.
        /// </summary>
        /// <param name="TagID">Идентификатор тэга.</param>
        /// <param name="ParamNum">Код параметра.</param>
        /// <param name="StringParamValue">Новое значение параметра, представленное строкой.</param>
        public Task<ResponseObject> SetParameterAsync(ushort TagID, byte ParamNum, string StringParamValue)
        {
            // Two exchanges in one call: a read of the parameter to learn its current data type,
            // then a write of the string parsed to that type.
            return Task.Run(() =>
            {
                if (CheckRequestPossibility())
                {
                    ProcessValue newValue = null;
                    SetWaitingResponse();
                    SendReadParameterReq(TagID, ParamNum);
                    if (!waitEvent.WaitOne(timeoutOperation))
                    {
                        responseObject = new NullResponse();
                        waitEvent.Set();
                        return responseObject;
                    }
                    // Any reply other than TagParameterInfo ends the call with IncorrectResponse
                    // and nothing is written.
                    if (!(responseObject is TagParameterInfo parameterInfo))
                    {
                        return new IncorrectResponse();
                    }
                    // Only the four listed data types are handled; for any other type newValue
                    // stays null.
                    switch (parameterInfo.ParamValue.DataType)
                    {
                        case ValueTypes.Discret:
                            // bool.TryParse accepts True or False in any letter case with
                            // surrounding white space; texts such as 1 or 0 do not parse.
                            if (bool.TryParse(StringParamValue, out bool boolValue))
                            {
                                newValue = new ProcessValueDiscret() { Value = boolValue };
                            }
                            break;
                        case ValueTypes.Float:
                            // Uses the current culture's separators: under a culture whose decimal
                            // separator is a comma, 1,5 parses to 1.5.
                            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;
                            if (float.TryParse(StringParamValue, NumberStyles.Float, numberFormat, out float floatValue))
                            {
                                newValue = new ProcessValueFloat() { Value = floatValue };
                            }
                            break;
                        case ValueTypes.Integer:
                            // The default integer style allows white space and a leading sign;
                            // values outside the Int32 range fail.
                            if (int.TryParse(StringParamValue, out int intValue))
                            {
                                newValue = new ProcessValueInteger() { Value = intValue };
                            }
                            break;
                        case ValueTypes.Unsigned:
                            // A negative text such as -1 fails for Unsigned.
                            if (uint.TryParse(StringParamValue, out uint uintValue))
                            {
                                newValue = new ProcessValueUnsigned() { Value = uintValue };
                            }
                            break;
                    }
                    // Unparseable text, or a type not handled above, returns ArgReqResponse
                    // without sending a write.
                    if (newValue == null)
                    {
                        return new ArgReqResponse();
                    }
                    // The write draws a new request ID, so the read's reply cannot count as its
                    // answer.
                    SetWaitingResponse();
                    SendWriteParameterReq(TagID, ParamNum, newValue);
                    if (!waitEvent.WaitOne(timeoutOperation))
                    {
                        responseObject = new NullResponse();
                        waitEvent.Set();
                    }
                }
                return responseObject;
            });
        }

        public ResponseObject GetParameterSync(ushort TagID, byte ParamNum)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendReadParameterReq(TagID, ParamNum);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос конкретного параметра для указанного тэга контроллера.
        /// </summary>
        /// <param name="TagID">Идентификатор тэга.</param>
        /// <param name="ParamNum">Код параметра.</param>
        public Task<ResponseObject> GetParameterAsync(ushort TagID, byte ParamNum)
        {
            return Task.Run(() => GetParameterSync(TagID, ParamNum));
        }

        /// <summary>
        /// Same sequence with the four-byte LinkID frame.
        /// </summary>
        public ResponseObject GetForcedConSync(ushort LinkID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                GetForcedConReq(LinkID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос состояния форсированного соединения.
        /// </summary>
        /// <param name="LinkID">Идентификатор соединения.</param>
        public Task<ResponseObject> GetForcedConAsync(ushort LinkID)
        {
            return Task.Run(() => GetForcedConSync(LinkID));
        }

        /// <summary>
        /// ParamValue is written as given; unlike SetParameterSync, no DataValue conversion takes
        /// place.
        /// </summary>
        public ResponseObject SetForcedConSync(ushort LinkID, ProcessValue ParamValue)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendForcedConReq(LinkID, ParamValue);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос установки форсированного значения соединения.
        /// </summary>
        /// <param name="LinkID">Идентификатор соединения.</param>
        /// <param name="ParamValue">Значение параметра.</param>
        public Task<ResponseObject> SetForcedConAsync(ushort LinkID, ProcessValue ParamValue)
        {
            return Task.Run(() => SetForcedConSync(LinkID, ParamValue));
        }

        /// <summary>
        /// Same sequence with the four-byte LinkID frame under the reset command code.
        /// </summary>
        public ResponseObject ResetForcedConSync(ushort LinkID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                ResetForcedConReq(LinkID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос сброса форсированного состояния соединения.
        /// </summary>
        /// <param name="LinkID">Идентификатор соединения.</param>
        public Task<ResponseObject> ResetForcedConAsync(ushort LinkID)
        {
            return Task.Run(() => ResetForcedConSync(LinkID));
        }

        /// <summary>
        /// Downloads a file section by section in one call: the first request names FileID, each
        /// later request asks for the next section, and the loop runs while the last section
        /// reported IsAnotherSection equal to 1.
        /// </summary>
        public ResponseObject DownloadFileSync(ushort FileID)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendDownloadFirstSectionReq(FileID);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                    return responseObject;
                }
                // A reply of any other type, such as IncorrectResponse, is returned as it is.
                if (responseObject is LoadFirstSectionInfo firstSection)
                {
                    MemoryStream fileStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(fileStream);
                    writer.Write(firstSection.SectionData);
                    // Only the value 1 means more sections follow; any other value ends the
                    // download with the data already written.
                    if (firstSection.IsAnotherSection == 1)
                    {
                        LoadNextSectionInfo nextSection;
                        do
                        {
                            SetWaitingResponse();
                            SendDownloadNextSectionReq();
                            if (!waitEvent.WaitOne(timeoutOperation))
                            {
                                responseObject = new NullResponse();
                                waitEvent.Set();
                                return responseObject;
                            }
                            // A reply that is not a next section stops the download; the bytes
                            // collected so far are dropped and that reply is returned.
                            nextSection = responseObject as LoadNextSectionInfo;
                            if (nextSection == null)
                            {
                                return responseObject;
                            }
                            writer.Write(nextSection.SectionData);
                        } while (nextSection.IsAnotherSection == 1);
                    }
                    // The collected bytes are handed over in a new MemoryStream whose position is
                    // left after the last byte written.
                    return new FileResponse(fileStream);
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос файла с устройства.
        /// </summary>
        /// <param name="FileID">Идентификатор запрашиваемого файла.</param>
        public Task<ResponseObject> DownloadFileAsync(ushort FileID)
        {
            return Task.Run(() => DownloadFileSync(FileID));
        }

        /// <summary>
        /// Sends the stream section by section and continues only while more data remains and each
        /// reply is QueryNextSectionInfo; the reply to the last section sent is returned.
        /// </summary>
        public ResponseObject UploadFileSync(ushort FileID, Stream SourceStream)
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                // If SourceStream has nothing left at its current position, no frame is sent and
                // the wait below ends with NullResponse after the timeout.
                bool hasMoreSections = SendUploadSectionReq(FileID, SourceStream, true);
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                    return responseObject;
                }
                // Any other reply type stops the upload part-way and is returned, with
                // SourceStream positioned after the last section sent.
                while (hasMoreSections && responseObject is QueryNextSectionInfo)
                {
                    SetWaitingResponse();
                    hasMoreSections = SendUploadSectionReq(FileID, SourceStream, false);
                    if (!waitEvent.WaitOne(timeoutOperation))
                    {
                        responseObject = new NullResponse();
                        waitEvent.Set();
                        return responseObject;
                    }
                }
            }
            return responseObject;
        }

        public Task<ResponseObject> UploadFileAsync(ushort FileID, Stream SourceStream)
        {
            // SourceStream is read on the thread-pool thread while the task runs.
            return Task.Run(() => UploadFileSync(FileID, SourceStream));
        }

        /// <summary>
        /// Отправка активному проекту управляющего воздействия, т.е. отправка команды.
        /// </summary>
        /// <param name="CtrlCode">Код команды.</param>
        public Task<ResponseObject> ConfigCtrlCmdAsync(byte CtrlCode)
        {
            // Same inline sequence as DeviceRestartAsync, with the one-byte CtrlCode as the
            // payload.
            return Task.Run(() =>
            {
                if (CheckRequestPossibility())
                {
                    SetWaitingResponse();
                    SendConfigCtrlReq(CtrlCode);
                    if (!waitEvent.WaitOne(timeoutOperation))
                    {
                        responseObject = new NullResponse();
                        waitEvent.Set();
                    }
                }
                return responseObject;
            });
        }

        /// <summary>
        /// Same sequence with a two-byte frame and no argument.
        /// </summary>
        public ResponseObject GetDeviceStateSync()
        {
            if (CheckRequestPossibility())
            {
                SetWaitingResponse();
                SendDeviceStateReq();
                if (!waitEvent.WaitOne(timeoutOperation))
                {
                    responseObject = new NullResponse();
                    waitEvent.Set();
                }
            }
            return responseObject;
        }

        /// <summary>
        /// Запрос состояния платы (старт, стоп, выполняется).
        /// </summary>
        public Task<ResponseObject> GetDeviceStateAsync()
        {
            return Task.Run(() => GetDeviceStateSync());
        }

        /// <summary>
        /// Equals, GetHashCode and ToString only defer to object, which keeps reference equality
        /// and the default type-name text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Only the session is disposed, and only on the disposing path; the class declares no
        /// finalizer, so the false branch does nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                sessionLevel.Dispose();
            }
        }

        /// <summary>
        /// Standard dispose pattern: SuppressFinalize covers derived classes that add a finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
