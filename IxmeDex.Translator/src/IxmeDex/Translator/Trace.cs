using System;
using System.IO;
using IxmeDex.Translator.Culture;
using IxmeDex.DbAccess;

namespace IxmeDex.Translator
{

	#region Trace

	/// <summary>
	/// Ответ с информацией о режиме трассировки
	/// </summary>
	public class TraceModeInfo : AckResponse
	{
		#region Properties

		/// <summary>
		/// Режим трассировки
		/// </summary>
		public TraceModeType TraceMode;

		#endregion Properties |

		#region Methods

		/// <summary>
		/// Переводит в строковый вид
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
				// The mode comes straight from a reply byte cast to the enum, so any value outside
				// the listed cases falls to the default branch.
				switch (TraceMode)
				{
					case TraceModeType.Off:
						return Strings.TraceOffMode;
					case TraceModeType.Realtime:
						return Strings.TraceRealtimeMode;
					case TraceModeType.StepByTag:
						return Strings.TraceByTagMode;
					case TraceModeType.StepByTime:
						return Strings.TraceByTimeMode;
					case TraceModeType.Paused:
						return Strings.TracePaused;
					default:
						// An unrecognised mode renders as an empty string rather than throwing, so
						// logging a reply with an unexpected mode byte never fails.
						return string.Empty;
				}
		}

		#endregion Methods |
	}

	/// <summary>
	/// Ответ с информацией о значении параметра тега
	/// </summary>
	public class TagParameterInfo : AckResponse
	{
		#region Properties

		/// <summary>
		/// Идентификатор тега, к которому относится параметр
		/// </summary>
		public ushort TagID;

		/// <summary>
		/// Номер параметра
		/// </summary>
		public byte ParamNum;

		/// <summary>
		/// Значение параметра
		/// </summary>
		public ProcessValue ParamValue;

		#endregion Properties

		#region Methods

		/// <summary>
		/// Переводит в строковый вид
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The argument order of tag ID, parameter number and value must match the placeholders
			// in the localized format string.
			return string.Format(Strings.ParameterInfo, this.TagID, this.ParamNum, this.ParamValue);
		}

		#endregion Methods |
	}


	/// <summary>
	/// Ответ с информацией по связи
	/// </summary>
	public class LinkPrepInfo : AckResponse
	{
		/// <summary>
		/// Идентификатор связи
		/// </summary>
		public ushort LinkID;

		/// <summary>
		/// Флаги конвертирования
		/// </summary>
		public byte	PrepFlags;

		/// <summary>
		/// Битовая маска состояния качества
		/// </summary>
		public ushort QualityMask;

		/// <summary>
		/// Переводит в строковый вид
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The flags and quality mask are passed as raw numbers, so the format string decides
			// how they are displayed.
			return string.Format(Strings.LinkPrepInfo, this.LinkID, this.PrepFlags, this.QualityMask);
		}
	}


	/// <summary>
	/// Ответ с информацией по форсированию связи
	/// </summary>
	public class LinkForcedInfo : AckResponse
	{
		/// <summary>
		/// Идентификатор связи
		/// </summary>
		public ushort LinkID;

		/// <summary>
		/// Значение параметра
		/// </summary>
		public ProcessValue ParamValue;

		/// <summary>
		/// Флаг: истина - форсирование установлено, ложь - снято
		/// </summary>
		public bool SetFlag;


		/// <summary>
		/// Переводит в строковый вид
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The forced value is shown only when forcing is set. A reset reply still carries a
			// value on the wire, but it is left out of the text.
			if (this.SetFlag)
			{
            return string.Format(Strings.LinkForceSetInfo, this.LinkID, this.ParamValue);
			}
			else
			{
            // This format string receives only the link ID, so it must not reference a second
            // placeholder.
            return string.Format(Strings.LinkForceResetInfo, this.LinkID);
			}
		}
	}

	/// <summary>
	/// Ответ с информацией о лицензии
	/// </summary>
	public class LicenseInfo: AckResponse
	{
		/// <summary>
		/// Требуемое количество тегов
		/// </summary>
		public ushort Required;

		/// <summary>
		/// Фактическое количество тегов
		/// </summary>
		public ushort Actual;

		/// <summary>
		/// Уникальный идентификатор устройства
		/// </summary>
		public byte[] DeviceUniq = new byte[20];

		/// <summary>
		/// Переводит в строковый вид
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The text is fixed and does not include the tag counts or the device identifier.
			return Strings.LicenseInfo;
		}
	}
	#endregion

	/// <summary>
	/// Ответ с информацией о первом разделе, пересылаемой по запросу LoadFirstSection
	/// </summary>
	public class LoadFirstSectionInfo: AckResponse
	{
		/// <summary>
		/// Идентификатор пересылаемого файла
		/// </summary>
		public ushort FileID;

		/// <summary>
		/// Полный размер файла
		/// </summary>
		public uint FileSize;

		/// <summary>
		/// Размер данных в текущем разделе
		/// </summary>
		public uint SectionSize;

		/// <summary>
		/// Флаг наличия последующих данных
		/// </summary>
		public byte IsAnotherSection;

		/// <summary>
		/// Данные раздела файла
		/// </summary>
		public byte[] SectionData;
	}

	/// <summary>
	/// Ответ с информацией о следующем разделе, пересылаемой по запросу LoadNextSection
	/// </summary>
	public class LoadNextSectionInfo: AckResponse
	{
		/// <summary>
		/// Идентификатор пересылаемого файла
		/// </summary>
		public ushort FileID;

		/// <summary>
		/// Размер данных в текущем разделе
		/// </summary>
		public uint SectionSize;

		/// <summary>
		/// Флаг наличия последующих данных
		/// </summary>
		public byte IsAnotherSection;

		/// <summary>
		/// Данные раздела файла
		/// </summary>
		public byte[] SectionData;
	}

	/// <summary>
	/// Ответ с информацией о запросе следующего раздела файла
	/// </summary>
	public class QueryNextSectionInfo: AckResponse
	{
        /// <summary>
        /// Переводит в строковый вид
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
			// This reply carries only the request ID, so there is nothing beyond fixed text to
			// render.
			return Strings.RequestNextFileSectionInfo;
		}
	}

	/// <summary>
	/// Ответ с блоком пересылки файлов
	/// </summary>
	public class FileResponse: ResponseObject
	{
		/// <summary>
		/// Поток данных для пересылаемого файла
		/// </summary>
		public Stream Data
		{
			// This property is get-only and set once in the constructor, so the stream reference
			// cannot be swapped later.
			get;
		}

		/// <summary>
		/// Конструктор - создание объекта ответа
		/// </summary>
		/// <param name="SourceStream">Поток данных для пересылаемого файла</param>
		public FileResponse(Stream SourceStream)
		{
			// The stream is stored by reference. This class neither reads, rewinds nor disposes
			// it, so its position and lifetime stay with whoever passed it in.
			this.Data = SourceStream;
		}
	}


    #region TracePausedInfo
    /// <summary>
    /// Информация о паузе трассировки
    /// </summary>
    public class TracePausedInfo : AckResponse
    {
        /// <summary>
        /// Идентификатор тега в точке останова.
        /// </summary>
        public UInt16 TagID;

        /// <summary>
        /// Переводит в строковый вид
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The tag ID is the tag at which the breakpoint stopped the trace.
            return string.Format(Strings.TracePausedInfo, this.TagID);
        }
    }
    #endregion


}
