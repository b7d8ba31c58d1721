namespace IxmeDex.Translator
{
    /// <summary>
    /// Коды ответов устройства. Коды запросов записаны числами в ExSysApplication (1..39);
    /// коды ответов лежат вне этого диапазона.
    /// </summary>
    public static class ProtocolCommand
    {
        public const byte Complete = 64;
        public const byte Incomplete = 65;
        public const byte FileTransferSectionFirstAck = 66;
        public const byte FileTransferSectionNextAck = 67;
        public const byte FileTransferQueryNextAck = 68;
        public const byte DeviceInfoAck = 69;
        public const byte DeviceInfoAckEx = 70;
        public const byte ProjectAck = 71;
        public const byte LicenseInfoAck = 72;
        public const byte HeartbeatAck = 73;
        public const byte TraceModeAck = 74;
        public const byte TraceParameterAck = 75;
        public const byte LinkPrepAck = 76;
        public const byte LinkForcedAck = 77;
        public const byte TraceBreakpointAck = 78;
        public const byte TraceStep = 79;
        public const byte TraceStepTag = 80;
    }

    /// <summary>
    /// Режим трассировки. Off..Paused передаются устройством; Expectation есть только у клиента:
    /// он ждёт режим, сообщённый устройством, и принимает его.
    /// </summary>
    public enum TraceModeType : byte
    {
        Off = 0,
        Realtime = 1,
        StepByTag = 2,
        StepByTime = 3,
        Paused = 4,
        Expectation = 5
    }

    /// <summary>
    /// Идентификаторы файлов, пересылаемых в устройство и из него.
    /// </summary>
    public enum FileID : ushort
    {
        ProjectFile = 1,
        License = 2,
        DeviceKey = 3
    }

    /// <summary>
    /// Команды управления загруженным проектом.
    /// </summary>
    public enum ProjectCtrl : byte
    {
        /// <summary>
        /// Принять загруженный проект (с полной проверкой).
        /// </summary>
        ProjFullCheckEnab = 1,

        /// <summary>
        /// Отменить загруженный проект.
        /// </summary>
        ProjCancel = 2
    }
}
