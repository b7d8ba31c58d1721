using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace IxmeDex.Translator
{
    /// <summary>
    /// Передача принятых байтов прикладному уровню.
    /// </summary>
    /// <param name="buffer">Буфер с принятыми байтами.</param>
    /// <param name="byteCount">Количество принятых байтов в буфере.</param>
    public delegate void PutReceivedBytes(byte[] buffer, int byteCount);

    /// <summary>
    /// Категория сообщения сеансового уровня.
    /// </summary>
    public enum MessageCategory
    {
        mcInformation,
        mcError
    }

    /// <summary>
    /// Сеансовый уровень связи с устройством: соединение, отправка блоков и передача принятых байтов.
    /// </summary>
    public abstract class ExSysSession : IDisposable
    {
        /// <summary>
        /// Получатель принятых байтов.
        /// </summary>
        protected PutReceivedBytes putReceivedBytes;

        private event EventHandler OnNotifyOperation;

        protected ExSysSession(PutReceivedBytes PutReceived, EventHandler NotifyOperation)
        {
            putReceivedBytes = PutReceived;
            OnNotifyOperation += NotifyOperation;
        }

        /// <summary>
        /// Передача сообщения сеанса (соединение, разрыв, ошибка) подписчику.
        /// </summary>
        protected void MessageInvoke(MessageEventArgs e)
        {
            OnNotifyOperation?.Invoke(this, e);
        }

        /// <summary>
        /// Подключение к устройству по его сетевому адресу и порту.
        /// </summary>
        public abstract void ConnectByAddess(string address, int port);

        /// <summary>
        /// Подключение к устройству по его имени в сети: имя разрешается в адрес IPv4.
        /// </summary>
        public virtual void ConnectByHost(string hostname, int port)
        {
            IPAddress address = Dns.GetHostAddresses(hostname).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            ConnectByAddess(address.ToString(), port);
        }

        public abstract void Disconnect();

        /// <summary>
        /// Отправка блока; false, если отправка невозможна.
        /// </summary>
        public abstract bool Send(Stream sendStream);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
