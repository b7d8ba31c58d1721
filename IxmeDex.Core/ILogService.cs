using System;

namespace IxmeDex.Core
{
    /// <summary>
    /// Журнал сообщений программы
    /// </summary>
    public interface ILogService
    {
        void Info(object sender, string text, object source = null);
        void Success(object sender, string text, object source = null);
        void Warning(object sender, string text, object source = null);
        void Error(object sender, string text, object source = null);
        /// <summary>
        /// Выбрано сообщение журнала: источник сообщения
        /// </summary>
        event EventHandler<object> OnSelectMessage;
    }
}
