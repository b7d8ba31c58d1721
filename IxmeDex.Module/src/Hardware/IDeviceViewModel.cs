/*
 * Declares the device view modes and the title, mode and visibility each device view exposes.
 */
namespace IxmeDex.Hardware
{
    public enum DeviceViewMode
    {
        None,
        Inform,
        Loader,
        Control,
        License
    }

    public interface IDeviceViewModel
    {
        string Title { get; }
        DeviceViewMode Mode { get; }

        bool Visible { get; set; }
    }
}
