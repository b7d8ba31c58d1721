/*
 * Event arguments carrying one response object, set once at construction.
 */
namespace IxmeDex.Translator
{
	using System;

	public class ResponseEventArgs : EventArgs
	{
		public ResponseEventArgs(ResponseObject responseObject) => Data = responseObject;
		public ResponseObject Data { get; }
	}
}
