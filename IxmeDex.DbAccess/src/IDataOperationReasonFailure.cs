namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Interface reason failure.
    /// </summary>
    public interface IDataOperationReasonFailure
    {
        /// <summary>
        /// Set reason of failure.
        /// </summary>
        /// <param name="message">      Failure reason.</param>
        void SetReason(string message);
    }
}
