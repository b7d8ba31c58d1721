/*
 * Event data carrying one boolean flag, set by the constructor, for debugger state changes.
 */
using System;

namespace IxmeDex.Models
{
    public class DebugerStateEventArgs : EventArgs
    {
        /// <summary>
        /// A public writable field, so any handler can change it after construction.
        /// </summary>
        public bool ActiveFlag;
        public DebugerStateEventArgs(bool activeFlag) {
            ActiveFlag = activeFlag;
        }
    }
    
}
