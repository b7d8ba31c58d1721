/*
 * Declares an exception type that adds no members beyond System.Exception's constructors.
 */
namespace IxmeDex.Translator.ExSysStruct;

public class ProjectDecodeException : System.Exception
{
    public ProjectDecodeException()
    {
    }

    public ProjectDecodeException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Wraps the underlying failure, exposed afterwards through InnerException.
    /// </summary>
    public ProjectDecodeException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }
}
