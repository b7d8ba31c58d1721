/*
 * Models a process parameter as a raw 32-bit word plus a declared value type, and exposes it as a
 * typed object. ProcessValueAbstract<T> routes the untyped Value property to per-type GetValue and
 * SetValue overrides. Each concrete class reinterprets the same SourceValue bits as an int, float,
 * uint or bool through BitConverter, so Value and SourceValue are two views of one stored word.
 * ProcessValueFactory picks the concrete class from a ValueTypes member or from a DataValue.
 * ApplicationErrors maps numeric error codes to localized message strings.
 */
using System;
using System.Globalization;
using IxmeDex.DbAccess;

namespace IxmeDex.Translator;

/// <summary>
/// Класс для работы с параметрами
/// </summary>
public class ProcessValue
{
    /// <summary>
    /// Тип параметра
    /// </summary>
    public IxmeDex.DbAccess.ValueTypes DataType;

    /// <summary>
    /// Значение параметра
    /// </summary>
    public virtual object Value
    {
        // This is a plain auto-property in the base class. The typed subclasses override it so
        // that reads and writes go to SourceValue instead of this backing field.
        get; set;
    }

    /// <summary>
    /// Значение параметра в "сыром" виде
    /// </summary>
    public uint SourceValue;
}

/// <summary>
/// Class of preparation configuration
/// </summary>
public class PrepConValue
{
    /// <summary>
    /// Preparation configuration flags
    /// </summary>
    public Byte PrepFlags;

    /// <summary>
    /// Quality mask
    /// </summary>
    public UInt16 QualityMask;
}

/// <summary>
/// Абстрактный класс типового параметра
/// </summary>
/// <typeparam name="T">Тип значения параметра</typeparam>
public abstract class ProcessValueAbstract<T> : ProcessValue
{
    public override object Value
    {
        get { return GetValue(); }
        // The (T)value cast unboxes, so the boxed type must be exactly T. Assigning a boxed int to
        // a float parameter, or a double such as 1.5, throws InvalidCastException rather than
        // converting the number.
        set { SetValue((T)value); }
    }

    /// <summary>
    /// Each subclass decodes and encodes SourceValue here; these overrides are the only link
    /// between Value and the raw word.
    /// </summary>
    protected abstract T GetValue();
    protected abstract void SetValue(T value);
}

/// <summary>
/// Класс типового параметра "Целое"
/// </summary>
public class ProcessValueInteger : ProcessValueAbstract<int>
{
    /// <summary>
    /// Конструктор класса типового параметра "Целое"
    /// </summary>
    public ProcessValueInteger() { DataType = ValueTypes.Integer; }

    protected override int GetValue()
    {
        // Reinterprets the bits instead of converting the number: SourceValue 0xFFFFFFFF becomes
        // -1, and 0x80000000 becomes int.MinValue.
        return BitConverter.ToInt32(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(int value)
    {
        // The inverse of GetValue, so -1 is stored as 0xFFFFFFFF and the round trip is exact for
        // every int.
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
    }

    public override string ToString()
    {
        // Value boxes the decoded int, so this prints the signed decimal form, for example -1 for
        // a raw word of 0xFFFFFFFF.
        return Value.ToString();
    }
}

/// <summary>
/// Класс типового параметра "Дробное"
/// </summary>
public class ProcessValueFloat : ProcessValueAbstract<float>
{
    /// <summary>
    /// Конструктор класса типового параметра "Дробное"
    /// </summary>
    public ProcessValueFloat() { DataType = ValueTypes.Float; }

    protected override float GetValue()
    {
        // The word is read as an IEEE-754 single. So 0x3F800000 reads as 1.0, while a raw word of
        // 1 reads as a tiny denormal, not as 1.
        return BitConverter.ToSingle(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(float value)
    {
        // Stores the float's bit pattern, so 1.0f is kept as 0x3F800000 rather than as the number
        // 1.
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
    }

    public override string ToString()
    {
        // Uses the current culture's separator, so 1.5 prints as "1,5" under a culture whose
        // decimal separator is a comma.
        NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
        return Convert.ToString(Value, nfi);
    }
}

/// <summary>
/// Класс типового параметра "Беззнаковое"
/// </summary>
public class ProcessValueUnsigned : ProcessValueAbstract<UInt32>
{
    /// <summary>
    /// Конструктор класса типового параметра "Беззнаковое"
    /// </summary>
    public ProcessValueUnsigned() { DataType = ValueTypes.Unsigned; }

    protected override uint GetValue()
    {
        // No conversion happens: the unsigned view is the raw word itself.
        return SourceValue;
    }
    
    protected override void SetValue(uint value)
    {
        SourceValue = value;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}

/// <summary>
/// Класс типового параметра "Дискретное"
/// </summary>
public class ProcessValueDiscret : ProcessValueAbstract<bool>
{
    /// <summary>
    /// Конструктор класса типового параметра "Дискретное"
    /// </summary>
    public ProcessValueDiscret() { DataType = ValueTypes.Discret; }

    protected override bool GetValue()
    {
        // BitConverter.ToBoolean looks only at the first of the four bytes, which on little-endian
        // machines is the lowest byte. A word of 0x00000001 reads true, but 0x00000100 reads
        // false.
        return BitConverter.ToBoolean(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(bool value)
    {
        // Stores exactly 0 or 1, so a value written here reads back unchanged.
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value ? 1 : 0), 0);
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}

/// <summary>
/// Класс фабрики типовых параметров
/// </summary>
public static class ProcessValueFactory
{
    /// <summary>
    /// Создание объекта типового параметра
    /// </summary>
    /// <param name="typeValue">Тип значения параметра</param>
    /// <returns>Созданный объект</returns>
    public static ProcessValue CreateProcessValue(IxmeDex.DbAccess.ValueTypes typeValue)
    {
        ProcessValue value;
        // The object initializer runs after the constructor, so DataType ends up as the requested
        // typeValue. In the default branch, the unsigned wrapper therefore keeps whatever other
        // ValueTypes member was passed.
        switch (typeValue)
        {
            case ValueTypes.Discret:
                value = new ProcessValueDiscret { DataType = typeValue };
                break;
            case ValueTypes.Float:
                value = new ProcessValueFloat { DataType = typeValue };
                break;
            case ValueTypes.Integer:
                value = new ProcessValueInteger { DataType = typeValue };
                break;
            default:
                value = new ProcessValueUnsigned { DataType = typeValue };
                break;
        }
        return value;
    }

    /// <summary>
    /// Unlike the overload above, this one also converts the DataValue to the matching CLR type,
    /// and its default branch forces DataType to Unsigned. Convert.ToX on an object goes through
    /// IConvertible. The converted value is boxed as exactly T, so the Value setter's unboxing
    /// succeeds.
    /// </summary>
    public static ProcessValue CreateProcessValue(DataValue dataValue)
    {
        ProcessValue value;
        switch (dataValue.DataType)
        {
            case ValueTypes.Discret:
                value = new ProcessValueDiscret { DataType = ValueTypes.Discret, Value = Convert.ToBoolean(dataValue) };
                break;
            case ValueTypes.Float:
                value = new ProcessValueFloat { DataType = ValueTypes.Float, Value = Convert.ToSingle(dataValue) };
                break;
            case ValueTypes.Integer:
                value = new ProcessValueInteger { DataType = ValueTypes.Integer, Value = Convert.ToInt32(dataValue) };
                break;
            default:
                value = new ProcessValueUnsigned { DataType = ValueTypes.Unsigned, Value = Convert.ToUInt32(dataValue) };
                break;
        }
        return value;
    }
}

public static class ApplicationErrors
{
    /// <summary>
    /// Codes 1 to 40 map to localized strings. Code 0 and anything above 40 return string.Empty,
    /// which IncompleteOperation uses to fall back to showing the number.
    /// </summary>
    public static string ToString(Byte ErrorCode)
    {
        switch (ErrorCode)
        {
            case 1:
                return Culture.Strings.APDUIncompleteError;
            case 2:
                return Culture.Strings.FileNoOperationError;
            case 3:
                return Culture.Strings.APDUTypeError;
            case 4:
                return Culture.Strings.FileNoDataError;
            case 5:
                return Culture.Strings.FileReadError;
            case 6:
                return Culture.Strings.FlashOperationError;
            case 7:
                return Culture.Strings.RcvBuffOverfullError;
            case 8:
                return Culture.Strings.RcvFileIncompleteError;
            case 9:
                return Culture.Strings.RcvFileTooBigError;
            case 10:
                return Culture.Strings.DontRestartError;
            case 11:
                return Culture.Strings.UnknownFileError;
            case 12:
                return Culture.Strings.DeniedWriteFileError;
            case 13:
                return Culture.Strings.DeniedReadFileError;
            case 14:
                return Culture.Strings.CreateHandleError;
            case 15:
                return Culture.Strings.TraceCtrlError;
            case 16:
                return Culture.Strings.SetPrepConError;
            case 17:
                return Culture.Strings.SetForceConError;
            case 18:
                return Culture.Strings.DeviceTypeInfoError;
            case 19:
                return Culture.Strings.GetTagParamError;
            case 20:
                return Culture.Strings.SetTagParamError;
            case 21:
                return Culture.Strings.UnknownTagIDError;
            case 22:
                return Culture.Strings.UnknownConIDError;
            case 23:
                return Culture.Strings.UnknownParamIDError;
            case 24:
                return Culture.Strings.TaskQueueOverfullError;
            case 25:
                return Culture.Strings.APDUSizeError;
            case 26:
                return Culture.Strings.NoModeTraceError;
            case 27:
                return Culture.Strings.NoModeStepTraceError;
            case 28:
                return Culture.Strings.AlreadyTraceError;
            case 29:
                return Culture.Strings.GetTraceModeInfoError;
            case 30:
                return Culture.Strings.ConfigCtrlError;
            case 31:
                return Culture.Strings.UnknownCtrlCmdError;
            case 32:
                return Culture.Strings.ConfigSelectError;
            case 33:
                return Culture.Strings.ProjectInfoError;
            case 34:
                return Culture.Strings.GetPrepConError;
            case 35:
                return Culture.Strings.GetForcedConError;
            case 36:
                return Culture.Strings.ExsysTaskBusyError;
            case 37:
                return Culture.Strings.NotCreateKeyFileError;
            case 38:
                return Culture.Strings.SetFileLicError;
            case 39:
                return Culture.Strings.TraceNoPausedError;
            case 40:
                return Culture.Strings.TraceTagNotRunError;
            default:
                return string.Empty;
        }
    }
}
