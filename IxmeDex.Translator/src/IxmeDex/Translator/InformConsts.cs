/*
 * Message codes: the high 16 bits hold the group, 1 for session and 2 for application, and the low
 * bits hold the event, so SESSION_CONNECTION_CLOSE is 0x10002.
 */
namespace IxmeDex.Translator
{
	public class InformConsts
	{
		public const uint SESSION_CONNECTION_COMPLETE = ((uint)1<<16) | ((uint)1<<0);
		public const uint SESSION_CONNECTION_CLOSE = ((uint)1<<16) | ((uint)1<<1);
		public const uint SESSION_SEND_EXCEPTION = ((uint)1<<16) | 3;
		public const uint SESSION_RECEIVE_EXCEPTION = ((uint)1<<16) | 4;
		public const uint SESSION_CONNECT_EXCEPTION = ((uint)1<<16) | 5;

		public const uint APPLICATION_DECODE_EXCEPTION = ((uint)2<<16) | ((uint)1<<0);

	}
}
