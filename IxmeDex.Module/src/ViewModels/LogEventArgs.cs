/*
 * Event data carrying only the LogItemType of a log entry, fixed at construction.
 */
namespace IxmeDex.ViewModels
{
    using System;

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(LogItemType logItemType) { LogItemType = logItemType; }
        public LogItemType LogItemType { get;}
    }
}
