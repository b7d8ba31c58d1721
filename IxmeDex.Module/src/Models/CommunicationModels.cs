/*
 * Enumerates communicator events, connection and device states, and link types. Debuger starts
 * device tracing only when the state is Connected, and it reaches its local core as Device.
 */
namespace IxmeDex.Models
{
    public enum EventCommExsys
    {
        Deactivate,
        Activate,
        Connecting,
        Disconnecting
    }

    public enum StateCommExsys
    {
        Unactive,
        Disconnected,
        Connected
    }

    public enum StateDeviceExsys
    {
        Unknown,
        Tuning,
        Job,
        WaitRestart,
        WaitApply,
        WaitLicense,
        LimitedJob
    }

    public enum TypeCommExsys
    {
        Simulator,
        Device
    }
}
