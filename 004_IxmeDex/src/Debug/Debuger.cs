namespace IxmeDex.Debug
{
    /// <summary>
    /// Pause is listed separately from the stepping modes.
    /// </summary>
    public enum DebugerMode
    {
        Stop,
        Realtime,
        StepByTag,
        StepByTime,
        Pause
    }

    public enum DebugerType
    {
        Simulator,
        Device
    }
}
