/*
 * Immutable event data for session and application messages: a category, a numeric code such as
 * those in InformConsts, the text and optional extra data.
 */
using System;

namespace IxmeDex.Translator
{
	public class MessageEventArgs: EventArgs 
	{
        public MessageEventArgs(MessageCategory MsgCategory, uint MsgCode, string MsgString)
        {
            Category = MsgCategory;
            Code = MsgCode;
            Message = MsgString;
        }
        public MessageEventArgs(MessageCategory MsgCategory, uint MsgCode, string MsgString, object MsgData)
        {
            Category = MsgCategory;
            Code = MsgCode;
            Message = MsgString;
            Data = MsgData;
        }


        public MessageCategory Category { get; }

        public uint Code { get; }

        public string Message { get; }

        /// <summary>
        /// Null when the three-argument constructor was used.
        /// </summary>
        public object Data { get; }
    }
}
