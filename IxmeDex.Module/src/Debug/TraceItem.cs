namespace IxmeDex.Debug
{
    /// <summary>
    /// Буфер трассировки связи, хранимый в Association.TraceBuffer: последний ответ устройства
    /// по этой связи.
    /// </summary>
    public class TraceItem
    {
        public object TraceObject { get; set; }
    }
}
