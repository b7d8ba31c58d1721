/*
 * Exception type that adds nothing to Exception beyond passing the message and inner exception to
 * its base.
 */
namespace IxmeDex.Translator
{
	using System;

	public class ExSysApplicationException : Exception
	{

		public ExSysApplicationException()
		{
		}

		public ExSysApplicationException(string message) : base(message)
		{
		}

		public ExSysApplicationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
