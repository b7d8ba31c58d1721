/*
 * Runs a client TCP session through a BoxNet PostBoxObject and reports its state changes as
 * messages. ConnectByAddess builds the link configuration and creates the object with
 * PostBoxCallback. The object then calls it to report an opened or hung-up channel and pending
 * data. Received blocks are copied out of unmanaged memory and passed to putReceivedBytes, and
 * Send copies outgoing bytes into unmanaged memory for SendBlock.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using BoxNet;

namespace IxmeDex.Translator
{
    public class ExSysPostBoxSession : ExSysSession
    {
        public ExSysPostBoxSession(PutReceivedBytes PutReceived, EventHandler NotifyOperation): base(PutReceived, NotifyOperation)
        {
        }

        /// <summary>
        /// Operation codes other than the three handled below are ignored.
        /// </summary>
        void PostBoxCallback(int nCodOper, int nNumBox, int nAddInf, UInt32 dwUser)
        {
            PostBoxOperation oper = (PostBoxOperation)nCodOper;
            switch(oper)
            {
                case PostBoxOperation.BOX_OPNCNL:
                    DoConnect();
                    break;

                case PostBoxOperation.BOX_HANGUPCNL:
                    DoDisconnect();
                    break;

                case PostBoxOperation.RECEIVE_DATA:
                    int bytesCount = 0;
                    do 
                    {
                        // The value returned for a zero-length call is taken as the size of the
                        // next pending block; the loop reads block by block until that value is 0.
                        bytesCount = postBoxObject.RecvBlock(IntPtr.Zero, 0);
                        if(bytesCount != 0)
                        {
                            // Each block goes through its own unmanaged buffer, which is freed
                            // right after the copy into a managed array.
                            IntPtr data = Marshal.AllocHGlobal(bytesCount);
                            postBoxObject.RecvBlock(data, (uint)bytesCount);
                            byte[] tmp = new byte[bytesCount];
                            Marshal.Copy(data, tmp, 0, bytesCount);
                            Marshal.FreeHGlobal(data);
                            this.putReceivedBytes?.Invoke(tmp, bytesCount);
                        }
                    } while(bytesCount != 0);
                    break;
            }
        }

        private readonly string TCPGrpName = IxmeDex.Translator.Culture.Strings.TechnologyClient;
        /// <summary>
        /// Captured on the thread that constructs the session, since field initializers run there;
        /// DoConnect restores them on the callback's thread so ConnectionComplete is formatted in
        /// that culture.
        /// </summary>
        readonly System.Globalization.CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
        readonly System.Globalization.CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

        private void DoConnect()
        {
            Thread.CurrentThread.CurrentUICulture = currentUICulture;
            Thread.CurrentThread.CurrentCulture = currentCulture;
            MessageInvoke(new MessageEventArgs(MessageCategory.mcInformation, InformConsts.SESSION_CONNECTION_COMPLETE, string.Format(IxmeDex.Translator.Culture.Strings.ConnectionComplete, postBoxObject.Configure.DistAddr.ToString(), postBoxObject.Configure.Port.ToString())));
        }

        private void DoDisconnect()
        {
            MessageInvoke(new MessageEventArgs(MessageCategory.mcInformation, InformConsts.SESSION_CONNECTION_CLOSE, string.Format(IxmeDex.Translator.Culture.Strings.ConnectionClose, postBoxObject.Configure.DistAddr.ToString(), postBoxObject.Configure.Port.ToString())));
        }

        public override void ConnectByAddess(string address, int port)
        {
            // A TCP client bound to any local address; IPAddress.Parse throws on a malformed
            // address before any object is created.
            CnfgBoxParam param = new CnfgBoxParam()
            {
                GroupName = TCPGrpName,
                BindAddr = IPAddress.Any,
                DistAddr = IPAddress.Parse(address),
                Port = (uint)port,
                TypeLink = BoxTypeLink.Client,
                TypeProt = BoxTypeProt.TCP,
                TypeOper = BoxTypeOper.All,
                TypePack = BoxTypePack.WithoutHeader
            };
            // Each call creates a new PostBoxObject and replaces the field.
            postBoxObject = new PostBoxObject(param, 0, new fcbPostBox(PostBoxCallback));
            postBoxObject.Connect();
        }

        public override void Disconnect()
        {
            postBoxObject?.Dispose();
        }

        public override bool Send(Stream sendStream)
        {
            if(postBoxObject == null)
            {
                return false;
            }
            IntPtr unmanagedBytes;
            // The length comes from the original stream, and exactly that many bytes are copied
            // from the array.
            int iSize = (int)sendStream.Length;
            unmanagedBytes = Marshal.AllocHGlobal(iSize);
            MemoryStream memStream = sendStream as MemoryStream;
            if(memStream == null)
            {
                memStream = new MemoryStream();
                sendStream.Position = 0;
                sendStream.CopyTo(memStream);
            }
            else
            {
                memStream.Position = 0;
            }
            // ToArray returns the whole stream content whatever its position.
            Marshal.Copy(memStream.ToArray(), 0, unmanagedBytes, iSize);
            // Returns SendBlock's own result; the unmanaged buffer is freed afterwards either way.
            bool sent = postBoxObject.SendBlock(unmanagedBytes, (uint)iSize, 0, 0);
            Marshal.FreeHGlobal(unmanagedBytes);
            return sent;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                postBoxObject?.Dispose();
            }
        }

        #region Fields

        private PostBoxObject postBoxObject;

        #endregion
    }
}
