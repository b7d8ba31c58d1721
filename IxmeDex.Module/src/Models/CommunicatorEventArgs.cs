using System;

namespace IxmeDex.Models
{
    /// <summary>
    /// Custom Event Arguments for Storing Connection Events
    /// </summary>
    public class CommunicatorEventArgs : EventArgs
    {
        public CommunicatorEventArgs(Communicator commDev, EventCommExsys action)
        {
            CommDev = commDev;
            Action = action;
        }

        /// <summary>
        /// Set once in the constructor; the device is never replaced after the event is raised.
        /// </summary>
        public Communicator CommDev { get; }
        public EventCommExsys Action  { get; }
    }
}
