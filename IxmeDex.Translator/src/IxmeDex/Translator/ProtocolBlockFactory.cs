/*
 * Decodes one controller response block from a stream. The first byte is an operation code that
 * selects which response object to build, and the fields after it are read in order with a
 * BinaryReader, which reads multi-byte integers little-endian. File-section payloads are copied by
 * ReadSection up to their declared size. Trace steps and typed parameter values get their concrete
 * class from a factory keyed on a value-type byte. An unknown code raises
 * ExSysApplicationException, and the reader is never disposed, so the source stream is left open
 * for the caller.
 */
using System;
using System.IO;
using IxmeDex.DbAccess;
using IxmeDex.Translator.Culture;

namespace IxmeDex.Translator
{
	/// <summary>
	/// Фабрика блоков протокола
	/// </summary>
	public static class ProtocolBlockFactory
	{
		/// <summary>
		/// Декодирование переданного блока
		/// </summary>
		/// <param name="source">Переданный блок данных</param>
		/// <returns>Объект, описывающий ответ</returns>
		public static ResponseObject Decode(Stream source)
		{
			//Создаем поток декодирования
			BinaryReader reader = new BinaryReader(source);
			//Читаем код операции из блока
			byte code = reader.ReadByte();
			// Each case assigns this before breaking, and the default case throws instead.
			ResponseObject retValue = null;

			//Декодируем в зависимоти от кода операции
			// Every case must read fields in exactly the controller's wire order, since the reader
			// has no framing. One missing or extra read shifts every later field.
			switch (code)
			{
//Ответы по блокам пересылки файлов
				case ProtocolCommand.FileTransferSectionFirstAck:
					retValue = new LoadFirstSectionInfo();
					((LoadFirstSectionInfo)retValue).RequestID = reader.ReadByte();
					((LoadFirstSectionInfo)retValue).FileID = reader.ReadUInt16();
					((LoadFirstSectionInfo)retValue).FileSize = reader.ReadUInt32();
					// Switch sections share one scope, so this local is also assigned by the
					// next-section case without being redeclared; the same value is stored on the
					// object and used as the payload byte count.
					uint SectionSize = ((LoadFirstSectionInfo)retValue).SectionSize = reader.ReadUInt32();
                    ((LoadFirstSectionInfo)retValue).IsAnotherSection = reader.ReadByte();
                    ((LoadFirstSectionInfo)retValue).SectionData = ReadSection(reader, SectionSize);
					break;

				case ProtocolCommand.FileTransferSectionNextAck:
					retValue = new LoadNextSectionInfo();
					((LoadNextSectionInfo)retValue).RequestID = reader.ReadByte();
					((LoadNextSectionInfo)retValue).FileID = reader.ReadUInt16();
					// Same wire layout as the first-section ack, except it has no FileSize field.
					SectionSize = ((LoadNextSectionInfo)retValue).SectionSize = reader.ReadUInt32();
					((LoadNextSectionInfo)retValue).IsAnotherSection = reader.ReadByte();
					((LoadNextSectionInfo)retValue).SectionData = ReadSection(reader, SectionSize);
					break;

				case ProtocolCommand.FileTransferQueryNextAck:
					retValue = new QueryNextSectionInfo();
					((QueryNextSectionInfo)retValue).RequestID = reader.ReadByte();
					break;

				case ProtocolCommand.Incomplete:
					retValue = new IncompleteOperation();
					((IncompleteOperation)retValue).RequestID = reader.ReadByte();
					((IncompleteOperation)retValue).ErrorCode = reader.ReadByte();
					break;

				case ProtocolCommand.Complete:
					retValue = new CompleteOperation();
					((CompleteOperation)retValue).RequestID = reader.ReadByte();
					reader.ReadByte();   // Удаление лишнего байта, предназначавшегося для кода ошибки
					break;

//Ответы по трассировке
				case ProtocolCommand.TraceStep:
					// All fields are read into locals first because the type byte, which picks the
					// concrete class, comes after RequestID, ID and Mode on the wire.
					byte RequestID = reader.ReadByte();
					UInt16 ID = reader.ReadUInt16();
					byte Mode = reader.ReadByte();
					byte Type = reader.ReadByte();
					UInt16 Quality = reader.ReadUInt16();
					UInt32 SourceValue = reader.ReadUInt32();
                    // The result is cast to TraceLinker below, so every class this factory returns
                    // must derive from it.
                    retValue = TraceLinkerFactory.CreateTraceInfo((ValueTypes)Type);

					((TraceLinker)retValue).RequestID = RequestID;
					((TraceLinker)retValue).ID = ID;
					((TraceLinker)retValue).Mode = Mode;
					((TraceLinker)retValue).Quality = Quality;
					((TraceLinker)retValue).SourceValue = SourceValue;

					break;

				case ProtocolCommand.TraceStepTag:
					retValue = new TraceTagResponse();
					((TraceTagResponse)retValue).RequestID = reader.ReadByte();
					((TraceTagResponse)retValue).TagID = reader.ReadUInt16();
					break;

//Ответы по информации
				case ProtocolCommand.DeviceInfoAck:
				// Both codes share one layout; the extended form adds a 16-bit release number
				// right after the firmware version.
				case ProtocolCommand.DeviceInfoAckEx:
					retValue = new DeviceInfo();
					((DeviceInfo)retValue).RequestID = reader.ReadByte();
					((DeviceInfo)retValue).FirmwareVersion = reader.ReadUInt32();
                    if (code == ProtocolCommand.DeviceInfoAckEx)
                    {
                        ((DeviceInfo)retValue).FirmwareRelease = reader.ReadUInt16();
                    }
					// This is a count of characters, not bytes, in the range 0–255. ReadChars
					// decodes with the reader's encoding, which is UTF-8 for this constructor, so
					// a non-ASCII character uses more than one byte.
					byte Size = reader.ReadByte();
					((DeviceInfo)retValue).DeviceType = string.Empty;
					// A zero length skips the read and keeps DeviceType empty instead of null.
					if (Size > 0)
					{
						// ReadChars allocates and returns the array itself.
						char[] chars = reader.ReadChars(Size);
						((DeviceInfo)retValue).DeviceType = new String(chars);
					}
					break;

				case ProtocolCommand.TraceParameterAck:
					// The value-type byte comes before the 32-bit raw value; the factory builds
					// the typed holder, and the raw bits are stored in it unchanged.
					retValue = new TagParameterInfo();
					((TagParameterInfo)retValue).RequestID = reader.ReadByte();
					((TagParameterInfo)retValue).TagID = reader.ReadUInt16();
					((TagParameterInfo)retValue).ParamNum = reader.ReadByte();
					((TagParameterInfo)retValue).ParamValue = ProcessValueFactory.CreateProcessValue((ValueTypes)reader.ReadByte());
					((TagParameterInfo)retValue).ParamValue.SourceValue = reader.ReadUInt32();
					break;

				case ProtocolCommand.TraceModeAck:
					retValue = new TraceModeInfo();
					((TraceModeInfo)retValue).RequestID = reader.ReadByte();
					((TraceModeInfo)retValue).TraceMode = (TraceModeType)reader.ReadByte();
					break;

				// UniqueId uses the Guid byte-array constructor, which reads the first three
				// groups of the 16 bytes little-endian.
				case ProtocolCommand.ProjectAck:
					//Запрос информации о проекте
					retValue = new ProjectInfo();
					((ProjectInfo)retValue).RequestID = reader.ReadByte();
					((ProjectInfo)retValue).InfoSize = reader.ReadUInt32();
					((ProjectInfo)retValue).UniqueId = new Guid(reader.ReadBytes(16));
					((ProjectInfo)retValue).VersionId = reader.ReadUInt32();
					// Example: a declared size of 6 yields a 5-character name followed by one
					// discarded character; a size of 1 yields an empty name.
					UInt16 ProjectSize = reader.ReadUInt16();
					((ProjectInfo)retValue).ProjectName = string.Empty;
					if (ProjectSize > 0)
					{
						// The declared length counts the name and its terminator: the name is read
						// as one character fewer, then the terminator is read and dropped.
						ProjectSize--;
						char[] chars = reader.ReadChars(ProjectSize);
						((ProjectInfo)retValue).ProjectName = new String(chars);
						reader.ReadChar();
					}
					break;

				case ProtocolCommand.HeartbeatAck:
					retValue = new HeartbeatInfo();
					((HeartbeatInfo)retValue).RequestID = reader.ReadByte();
					((HeartbeatInfo)retValue).Second = reader.ReadUInt32();
					((HeartbeatInfo)retValue).Millisecond = reader.ReadUInt32();
					((HeartbeatInfo)retValue).DeviceState = reader.ReadByte();
					((HeartbeatInfo)retValue).CanceledTime = reader.ReadUInt16();
					break;

				case ProtocolCommand.LinkPrepAck:
					retValue = new LinkPrepInfo();
					((LinkPrepInfo)retValue).RequestID = reader.ReadByte();
					((LinkPrepInfo)retValue).LinkID = reader.ReadUInt16();
					((LinkPrepInfo)retValue).PrepFlags = reader.ReadByte();
					((LinkPrepInfo)retValue).QualityMask = reader.ReadUInt16();
					break;
				case ProtocolCommand.LinkForcedAck:
					// Same value encoding as the parameter ack, followed by one flag byte in which
					// any nonzero value means true.
					retValue = new LinkForcedInfo();
					((LinkForcedInfo)retValue).RequestID = reader.ReadByte();
					((LinkForcedInfo)retValue).LinkID = reader.ReadUInt16();
					((LinkForcedInfo)retValue).ParamValue = ProcessValueFactory.CreateProcessValue((ValueTypes)reader.ReadByte());
					((LinkForcedInfo)retValue).ParamValue.SourceValue = reader.ReadUInt32();
					((LinkForcedInfo)retValue).SetFlag = reader.ReadByte() != 0;
					break;
				case ProtocolCommand.LicenseInfoAck:
					// ReadBytes replaces the 20-byte default array and returns a shorter array,
					// without throwing, if the stream ends early.
					retValue = new LicenseInfo();
					((LicenseInfo)retValue).RequestID = reader.ReadByte();
					((LicenseInfo)retValue).Required = reader.ReadUInt16();
					((LicenseInfo)retValue).Actual = reader.ReadUInt16();
                    ((LicenseInfo)retValue).DeviceUniq = reader.ReadBytes(20);
					break;

//Ответы по точке останова
				case ProtocolCommand.TraceBreakpointAck:
				    retValue = new TracePausedInfo();
                    ((TracePausedInfo)retValue).RequestID = reader.ReadByte();
                    ((TracePausedInfo)retValue).TagID = reader.ReadUInt16();
					break;

				default:
					// The unrecognised code is formatted into the localized message; no bytes
					// after it are consumed.
					throw new ExSysApplicationException(string.Format(Strings.UnknownCode, code));
			}

			return retValue;
		}

		/// <summary>
		/// Чтение данных раздела файла по мере их поступления
		/// </summary>
		/// <param name="reader">Поток декодирования</param>
		/// <param name="size">Заявленный размер данных раздела</param>
		/// <returns>Прочитанные данные раздела</returns>
		private static byte[] ReadSection(BinaryReader reader, uint size)
		{
			using (MemoryStream buffer = new MemoryStream())
			{
				// The fixed chunk bounds each Read call, so a large declared size never causes one
				// huge allocation up front.
				byte[] chunk = new byte[4096];
				// A long holds any uint size. Math.Min against 4096 keeps the int cast in range.
				long remaining = size;
				while (remaining > 0)
				{
					// Read may return fewer bytes than requested, so the loop continues until the
					// declared size is reached. Example: a size of 10000 is read as 4096, 4096 and
					// 1808 bytes when each read is filled.
					int read = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
					// Zero means the stream has ended. The loop stops, and the returned data is
					// then shorter than SectionSize.
					if (read == 0)
					{
						break;
					}
					buffer.Write(chunk, 0, read);
					remaining -= read;
				}
				// ToArray returns exactly the bytes written, so an empty array results when the
				// size is zero.
				return buffer.ToArray();
			}
		}
	}
}
