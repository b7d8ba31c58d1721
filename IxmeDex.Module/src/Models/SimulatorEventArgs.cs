namespace IxmeDex.Models
{
    /// <summary>
    /// Custom Event Arguments for Storing Simulator Events
    /// </summary>
    public class SimulatorEventArgs : CommunicatorEventArgs
    {

        /// <summary>
        /// Passes null as the device, so handlers must not assume CommDev is set when the args are
        /// simulator events.
        /// </summary>
        public SimulatorEventArgs(EventCommExsys action) : base(null, action)
        {
        }
    }
}
