/*
 * Keeps one TCP client connection to a host or IP address alive and hands received bytes to the
 * base session's putReceivedBytes callback. A connect call starts an asynchronous connect. Its
 * callback opens one outstanding read, and each read callback passes the bytes on and then starts
 * the next read. Every callback and public call runs under a lock on rcTimer. Each asynchronous
 * call carries the TcpClient it was started on, so results from a client that StartConnect has
 * since replaced are dropped. Failed connects, read or write errors, a peer that closed and a
 * reply timeout all lead back to StartConnect while reqConnect is set.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Timers;
using System.Threading.Tasks;
using System.Threading;

namespace IxmeDex.Translator
{
    /// <summary>
    /// Connection target and receive state for one session; the connect methods fill either
    /// tcpAddress or tcpHost and clear the other.
    /// </summary>
    internal class TcpStateObject
    {
        public int tcpPort;
        public string tcpAddress = string.Empty;
        public string tcpHost = string.Empty;
        public NetworkStream workStream = null;
        /// <summary>
        /// Used as the reply timer's interval; a completed write arms the timer and received data
        /// disarms it.
        /// </summary>
        public int ReconnectTimeout = 10000; // 10 secs
        public const int BufferSize = 10240;
        /// <summary>
        /// Shared by every read; the next read, started right after putReceivedBytes returns,
        /// overwrites it.
        /// </summary>
        public byte[] buffer = new byte[BufferSize];
    }


    public class ExSysNETSession : ExSysSession
    {
        public ExSysNETSession(PutReceivedBytes PutReceived, EventHandler NotifyOperation): base(PutReceived, NotifyOperation)
        {
            tcpState = new TcpStateObject();
            tcpClient = new TcpClient();
            // The timer keeps raising Elapsed each interval until it is disabled, since AutoReset
            // is on by default, so a silent peer brings a reconnect every 10 s.
            rcTimer = new System.Timers.Timer((double)tcpState.ReconnectTimeout);
            rcTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimer);
        }

        /// <summary>
        /// The address wins over the host name; the connect methods keep only one of them
        /// non-empty.
        /// </summary>
        private string GetServerAddress()
        {
            if (!tcpState.tcpAddress.Equals(string.Empty))
                return tcpState.tcpAddress;
            return tcpState.tcpHost;
        }

        private void OnTimer(object source, ElapsedEventArgs e)
        {
            // Fires when no data has arrived since a write; the reconnect turns the timer off
            // again through StopConnect.
            lock(rcTimer)
                DoReconnect();
        }

        private void OnConnect(IAsyncResult ar)
        {
            lock(rcTimer)
            {
                TcpClient client = (TcpClient)ar.AsyncState;

                // A callback for a client that StopConnect has replaced is ignored, so old
                // attempts can't touch the current connection.
                if(this.tcpClient != client)
                    return;

                if(client.Connected)
                {
                    // Only after EndConnect is the stream fetched and the first read started; the
                    // completion message comes last.
                    client.EndConnect(ar);
                    tcpState.workStream = client.GetStream();
                    StartReceiver();
                    MessageInvoke(new MessageEventArgs(MessageCategory.mcInformation, InformConsts.SESSION_CONNECTION_COMPLETE, string.Format(IxmeDex.Translator.Culture.Strings.ConnectionComplete, GetServerAddress(), tcpState.tcpPort)));
                }
                else
                {
                    // EndConnect completes the failed attempt and throws its error, which the
                    // retry below answers.
                    try { client.EndConnect(ar); } catch (SocketException) { }
                    // Failed attempt: retry after one second, off the lock, and only while a
                    // connection is still wanted and this client is still the session's; Disconnect
                    // and Dispose clear reqConnect and a new connect replaces the client, any of them
                    // ends the loop.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1000);
                        lock(rcTimer)
                            if(reqConnect && this.tcpClient == client)
                                StartConnect();
                    }, TaskCreationOptions.AttachedToParent);
                }
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            lock(rcTimer)
            {
                TcpClient client = (TcpClient)ar.AsyncState;

                if(this.tcpClient != client)
                    return;

                try
                {
                    // A reset from the peer ends the read with the client already marked not
                    // connected; the link is then reconnected while a connection is still wanted.
                    if(!client.Connected)
                    {
                        if(reqConnect)
                            DoReconnect();
                        return;
                    }

                    NetworkStream stm = client.GetStream();

                    int count = stm.EndRead(ar);

                    // A read of zero bytes means the peer closed its side, so the link is rebuilt.
                    if(count > 0)
                    {
                        // Any data counts as a reply and stops the reply timer that the last write
                        // armed.
                        rcTimer.Enabled = false;
                        this.putReceivedBytes(tcpState.buffer, count);
                        // The next read starts only after putReceivedBytes returns, so the buffer
                        // stays unchanged while that callback runs.
                        stm.BeginRead(tcpState.buffer, 0, TcpStateObject.BufferSize, new AsyncCallback(OnReceive), this.tcpClient);
                    }
                    else
                        DoReconnect();
                }
                catch(Exception e)
                {                
                    // These errors come from a closed or broken stream; they are reported and the
                    // link is rebuilt, while any other error propagates out of the callback.
                    if(e is ObjectDisposedException || 
                        e is ArgumentException ||
                        e is ArgumentNullException ||
                        e is System.IO.IOException )
                    {
                        MessageInvoke(new MessageEventArgs(MessageCategory.mcError, InformConsts.SESSION_RECEIVE_EXCEPTION, e.Message));
                        DoReconnect();
                    }
                    else 
                        throw;
                }
            }
        }

        private void OnSend(IAsyncResult ar)
        {
            lock(rcTimer)
            {
                TcpClient client = (TcpClient)ar.AsyncState;

                if(this.tcpClient != client)
                    return;

                try
                {
                    // Arms the reply timer: if no data arrives within ReconnectTimeout after a
                    // write, OnTimer reconnects.
                    if(!rcTimer.Enabled)
                            rcTimer.Enabled = true;
                    client.GetStream().EndWrite(ar);
                }
                catch(Exception e)
                {
                    if(e is ObjectDisposedException || 
                        e is ArgumentException ||
                        e is ArgumentNullException ||
                        e is System.IO.IOException )
                    {
                        MessageInvoke(new MessageEventArgs(MessageCategory.mcError, InformConsts.SESSION_SEND_EXCEPTION, e.Message));
                        DoReconnect();
                    }
                    else 
                        throw;
                }
            }
        }

        /// <summary>
        /// Swaps in a fresh, unconnected client so that callbacks still pending on the old one see
        /// a different tcpClient and return early; it also stops the reply timer.
        /// </summary>
        private void StopConnect()
        {
            rcTimer.Enabled = false;
            tcpClient.Close();
            tcpClient.Dispose();
            tcpClient = new TcpClient();
        }

        private void StartConnect()
        {
            StopConnect();
            try
            {
                // With an empty address, BeginConnect resolves the host name. Otherwise the
                // address is parsed, and a malformed one throws FormatException, which is reported
                // below without any retry being scheduled.
                if(tcpState.tcpAddress.Equals(string.Empty))
                    tcpClient.BeginConnect(tcpState.tcpHost, tcpState.tcpPort, new AsyncCallback(OnConnect), tcpClient);
                else
                    tcpClient.BeginConnect(IPAddress.Parse(tcpState.tcpAddress), tcpState.tcpPort, new AsyncCallback(OnConnect), tcpClient);
            }
            catch(Exception e)
            {
                MessageInvoke(new MessageEventArgs(MessageCategory.mcError, InformConsts.SESSION_CONNECT_EXCEPTION, e.Message));
            }
        }

        private void StartReceiver()
        {
            try
            {
                // The current client goes along as AsyncState so OnReceive can tell it from a
                // replaced one.
                this.tcpState.workStream.BeginRead(this.tcpState.buffer, 0, TcpStateObject.BufferSize, new AsyncCallback(OnReceive), this.tcpClient);
            }	
            catch(Exception e)
            {
                MessageInvoke(new MessageEventArgs(MessageCategory.mcError, InformConsts.SESSION_RECEIVE_EXCEPTION, e.Message));
            }
        }

        private void DoDisconnect()
        {
            // The close message goes out only when the link was up; the client is replaced in
            // either case.
            if(tcpClient.Connected)
                MessageInvoke(new MessageEventArgs(MessageCategory.mcInformation, InformConsts.SESSION_CONNECTION_CLOSE, string.Format(IxmeDex.Translator.Culture.Strings.ConnectionClose, GetServerAddress(), tcpState.tcpPort)));
            StopConnect();
        }

        private void DoReconnect()
        {
            // This close report is raised even when no connection was up. It goes out before the
            // new attempt begins: a connect that completes at once reports itself from within
            // StartConnect, and a close reported after it would end the new link's session.
            MessageInvoke(new MessageEventArgs(MessageCategory.mcInformation, InformConsts.SESSION_CONNECTION_CLOSE, string.Format(IxmeDex.Translator.Culture.Strings.ConnectionClose, GetServerAddress(), tcpState.tcpPort)));
            StartConnect();
        }

        public override void ConnectByAddess(string address, int port)
        {
            lock(rcTimer)
            {
                tcpState.tcpAddress = address;
                tcpState.tcpHost = string.Empty;
                tcpState.tcpPort = port;
                
                // Marks a connection as wanted, which lets failed attempts and dropped links retry
                // until Disconnect or Dispose.
                reqConnect = true;
                StartConnect();
            }
        }

        public override void ConnectByHost(string hostname, int port)
        {
            lock(rcTimer)
            {
                tcpState.tcpAddress = string.Empty;
                tcpState.tcpHost = hostname;
                tcpState.tcpPort = port;

                reqConnect = true;
                StartConnect();
            }
        }

        public override void Disconnect()
        {
            // Cleared before the lock is taken, so a retry waiting on the lock finds that no
            // connection is wanted.
            reqConnect = false;
            lock(rcTimer)
            {
                DoDisconnect();
            }
        }

        public override bool Send(Stream sendStream)
        {
            lock(rcTimer)
            {
                // False when not connected, telling the caller that nothing was queued.
                if(!tcpClient.Connected)
                    return false; 
                sendStream.Position = 0;
                byte[] Data;
                // The whole stream, from position 0, is copied into one array and sent in a single
                // asynchronous write.
                sendStream.Read(Data = new byte[sendStream.Length], 0, (int) sendStream.Length);
                try
                {
                    // A true result only means the write was started; a failure at completion is
                    // reported by OnSend and leads to a reconnect.
                    tcpState.workStream.BeginWrite(Data, 0, (int) sendStream.Length, new AsyncCallback(OnSend), tcpClient);
                }
                catch(Exception)
                {
                    return false; 
                }
            }
            return true;
        }


        protected override void Dispose(bool disposing)
        {
            lock(rcTimer)
            {
                // When not disposing, nothing is released here.
                if(!disposing)
                    return;

                // A retry still pending sees that no connection is wanted any more.
                reqConnect = false;
                rcTimer.Enabled = false;
                tcpClient.Close();
                tcpClient.Dispose();
            }
        }

        #region Fields

        private System.Net.Sockets.TcpClient            tcpClient;
        private TcpStateObject                          tcpState;
        private System.Timers.Timer				        rcTimer;
        private bool								    reqConnect;

        #endregion
    }
}
