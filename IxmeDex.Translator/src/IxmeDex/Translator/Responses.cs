/*
 * Defines the response types, all derived from the empty ResponseObject. Status outcomes such as
 * no response, wait or no connection carry no data and only render a localized text through
 * ToString. AckResponse and its descendants carry the request number plus a payload: an error
 * code, a traced value, device, project or heartbeat data. Traced values keep the raw 32-bit word
 * and a quality mask in TraceLinker. The typed subclasses built by TraceLinkerFactory reinterpret
 * that word and format it in a short and a full form.
 */
using System;
using IxmeDex.DbAccess;
using IxmeDex.Translator.Culture;
using System.Globalization;

namespace IxmeDex.Translator;

/// <summary>
/// Parent responses class
/// </summary>
public abstract class ResponseObject
{
}

/// <summary>
/// Immutable: the single flag is set in the constructor and has no setter.
/// </summary>
public class ConnectionEventArgs : EventArgs
{
    public bool IsOpen { get; }
    
    public ConnectionEventArgs(bool isOpen)
    {
        IsOpen = isOpen;
    }
}

/// <summary>
/// Null response
/// </summary>
public class NullResponse : ResponseObject
{
    /// <summary>
    /// Each status response class here holds no state and renders one fixed localized string.
    /// </summary>
    public override string ToString()
    {
        return Strings.DeviceNoResponse;
    }
}

/// <summary>
/// Argument request response
/// </summary>
public class ArgReqResponse : ResponseObject
{
    public override string ToString()
    {
        return Strings.ArgumentRequestError;
    }
}

/// <summary>
/// Wait response
/// </summary>
public class WaitResponse : ResponseObject
{
    public override string ToString()
    {
        return Strings.WaitResponse;
    }
}

/// <summary>
/// Incorrect response
/// </summary>
public class IncorrectResponse : ResponseObject
{
    public override string ToString()
    {
        return Strings.IncorrectResponse;
    }
}

/// <summary>
/// No connect response
/// </summary>
public class NoConnectResponse : ResponseObject
{
    public override string ToString()
    {
        return Strings.NoConnectResponse;
    }
}

/// <summary>
/// Basic APDU response
/// </summary>
public class AckResponse : ResponseObject
{
    /// <summary>
    /// Number of the request
    /// </summary>
    public byte RequestID;
}

/// <summary>
/// Operation complete response
/// </summary>
public class CompleteOperation : AckResponse
{
    public override string ToString()
    {
        return Strings.OperationComplete;
    }
}

/// <summary>
/// Operation incomplete response
/// </summary>
public class IncompleteOperation : AckResponse
{
    /// <summary>
    /// Error code
    /// </summary>
    public byte ErrorCode;

    /// <summary>
    /// Error message
    /// </summary>
    public string ErrorMessage
    {
        // Empty for any code ApplicationErrors does not know, including 0.
        get { return ApplicationErrors.ToString(ErrorCode); }
    }
    
    public override string ToString()
    {
        string errorMsg = ApplicationErrors.ToString(ErrorCode);
        // An unknown code has no message, so the number is shown instead. For example, code 41
        // goes through IncompleteOperationCode, while code 3 is shown with the APDUTypeError text.
        if (errorMsg.Equals(string.Empty))
        {
            return string.Format(Strings.IncompleteOperationCode, ErrorCode);
        }

        return string.Format(Strings.IncompleteOperationMessage, errorMsg);
    }
}

/// <summary>
/// Trace linker info response
/// </summary>
public class TraceLinker : AckResponse
{
    /// <summary>
    /// Number of link
    /// </summary>
    public UInt16 ID;

    /// <summary>
    /// Trace mode
    /// </summary>
    public byte Mode;

    /// <summary>
    /// Quality mask
    /// </summary>
    public ushort Quality;

    /// <summary>
    /// Value type
    /// </summary>
    public ValueTypes TypeValue;

    /// <summary>
    /// Value in source
    /// </summary>
    public UInt32 SourceValue;

    /// <summary>
    /// This is the fallback when a subclass does not override it: the raw word in decimal. A float
    /// 1.0 stored here would show as 1065353216.
    /// </summary>
    protected virtual string GetStringValue()
    {
        return Convert.ToString(SourceValue);
    }

    protected virtual string GetFullStringValue()
    {
        return Convert.ToString(SourceValue);
    }

    public string StringValue
    {
        get
        {
            return GetStringValue();
        }
    }

    public string FullStringValue
    {
        get
        {
            return GetFullStringValue();
        }
    }

    /// <summary>
    /// Any nonzero bit in the quality mask marks the value as not good; for example, Quality 0x0001
    /// gives false.
    /// </summary>
    public bool IsGood
    {
        get
        {
            return Quality == 0;
        }
    }
}

/// <summary>
/// Abstract trace linker info response
/// </summary>
/// <typeparam name="T">Value type</typeparam>
public abstract class TraceLinkerAbstract<T> : TraceLinker
{
    /// <summary>
    /// A typed view of SourceValue. Reads and writes go through the subclass overrides, so setting
    /// Value replaces the raw word.
    /// </summary>
    public T Value
    {
        get { return GetValue(); }
        set { SetValue(value); }
    }

    protected abstract T GetValue();
    protected abstract void SetValue(T value);
}

/// <summary>
/// Integer trace linker info response
/// </summary>
public class TraceLinkerInteger : TraceLinkerAbstract<int>
{
    protected override int GetValue()
    {
        // Reinterprets the bits as in the integer process value: 0xFFFFFFFF reads as -1.
        return BitConverter.ToInt32(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(int value)
    {
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
    }

    public override string ToString()
    {
        return String.Format(Strings.TraceLinker, ID, Value, Quality);
    }

    protected override string GetStringValue()
    {
        return Convert.ToString(Value);
    }

    /// <summary>
    /// The full form adds the localized type label in parentheses after the value.
    /// </summary>
    protected override string GetFullStringValue()
    {
        return string.Format("{0} ({1})",
            Convert.ToString(Value),
            Strings.ValueCrInteger);
    }
}

/// <summary>
/// Float trace linker info response
/// </summary>
public class TraceLinkerFloat : TraceLinkerAbstract<float>
{
    protected override float GetValue()
    {
        return BitConverter.ToSingle(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(float value)
    {
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
    }

    public override string ToString()
    {
        // CurrentCulture.NumberFormat can be read-only, so a clone is taken before the separator
        // is changed; the clone also leaves the shared culture untouched. ToString therefore
        // always prints a point, for example 1.5 under a comma culture, unlike StringValue and
        // FullStringValue, which keep the culture's separator.
        System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
        nfi.NumberDecimalSeparator = ".";
        return String.Format(Strings.TraceLinker, ID, Convert.ToString(Value, nfi), Quality);
    }

    protected override string GetStringValue()
    {
        System.Globalization.NumberFormatInfo nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
        float dValue = Value;
        // The number of decimals shrinks as the magnitude grows. Up to 10 keeps 3, so 3.14159
        // gives 3.142. Above 10 up to 20 keeps 2, so 15.678 gives 15.68. Above 20 up to 200 keeps
        // 1, so 123.456 gives 123.5. Above 200 the value is not rounded here.
        if (Math.Abs(dValue) <= 200.0f)
        {
            if (Math.Abs(dValue) <= 20.0f)
            {
                if (Math.Abs(dValue) <= 10.0f)
                {
                    dValue = (float)Math.Round(dValue, 3); // 0,001
                }
                else
                {
                    dValue = (float)Math.Round(dValue, 2); // 0,01
                }
            }
            else
            {
                dValue = (float)Math.Round(dValue, 1); // 0,1
            }
        }
        if (Math.Abs(dValue) < 10.0f)
        {
            dValue = (float)Math.Round(dValue, 3); // 0,001
        }
        // Formatted with the current culture, so the separator here may be a comma.
        return Convert.ToString(dValue, nfi);
    }

    protected override string GetFullStringValue()
    {
        // The full form skips the magnitude-based rounding of StringValue and shows the float as
        // Convert.ToString renders it.
        System.Globalization.NumberFormatInfo nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
        return string.Format("{0} ({1})",
            Convert.ToString(Value, nfi),
            Strings.ValueCrFloat);
    }
}

/// <summary>
/// Unsigned trace linker info response
/// </summary>
public class TraceLinkerUnsigned : TraceLinkerAbstract<UInt32>
{
    protected override UInt32 GetValue()
    {
        return SourceValue;
    }
    
    protected override void SetValue(uint value)
    {
        SourceValue = value;
    }

    public override string ToString()
    {
        // The decimal value followed by fixed 8-digit hex, for example 255 prints as "255
        // [0x000000FF]".
        string value = string.Format("{0} [0x{1:X8}]", Value, Value);
        return String.Format(Strings.TraceLinker, ID, value, Quality);
    }

    protected override string GetStringValue()
    {
        return Convert.ToString(Value);
    }

    protected override string GetFullStringValue()
    {
        return string.Format("{0} ({1})",
            string.Format("{0} [0x{1:X8}]", Value, Value),
            Strings.ValueCrUnsigned);
    }
}

/// <summary>
/// Discret trace linker info response
/// </summary>
public class TraceLinkerDiscret : TraceLinkerAbstract<bool>
{
    protected override bool GetValue()
    {
        // Only the first byte of the word decides the flag, as in ProcessValueDiscret.
        return BitConverter.ToBoolean(BitConverter.GetBytes(SourceValue), 0);
    }
    
    protected override void SetValue(bool value)
    {
        SourceValue = BitConverter.ToUInt32(BitConverter.GetBytes(value ? 1 : 0), 0);
    }

    public override string ToString()
    {
        return String.Format(Strings.TraceLinker, ID, Value, Quality);
    }

    protected override string GetStringValue()
    {
        // Shown as 1 or 0, while ToString prints the bool as text.
        return Convert.ToString(Value == true ? 1 : 0);
    }

    protected override string GetFullStringValue()
    {
        return string.Format("{0} ({1})",
            Convert.ToString(Value == true ? 1 : 0),
            Strings.ValueCrDiscret);
    }
}

/// <summary>
/// Trace tag ID response
/// </summary>
public class TraceTagResponse : AckResponse
{
    /// <summary>
    /// Tag ID
    /// </summary>
    public UInt16 TagID;

    public override string ToString()
    {
        return String.Format(Strings.TraceTagIDResponse, TagID);
    }
}

static public class TraceLinkerFactory
{
    static public TraceLinker CreateTraceInfo(ValueTypes typeValue)
    {
        TraceLinker traceInfo;
        // Every type other than Discret, Float or Integer, including Unsigned, gets the unsigned
        // class, and TypeValue keeps the requested member.
        switch (typeValue)
        {
            case ValueTypes.Discret:
                traceInfo = new TraceLinkerDiscret { TypeValue = typeValue };
                break;
            case ValueTypes.Float:
                traceInfo = new TraceLinkerFloat { TypeValue = typeValue };
                break;
            case ValueTypes.Integer:
                traceInfo = new TraceLinkerInteger { TypeValue = typeValue };
                break;
            default:
                traceInfo = new TraceLinkerUnsigned { TypeValue = typeValue };
                break;
        }
        return traceInfo;
    }
}


/// <summary>
/// Device info response
/// </summary>
public class DeviceInfo : AckResponse
{
    public string DeviceType;

    public uint FirmwareVersion;

    public string FirmwareVersionStr
    {
        // Splits the word into its upper and lower 16 bits, so 0x00020005 is formatted as 2 and 5.
        get { return string.Format(Strings.FirmwareVersion, FirmwareVersion >> 16, FirmwareVersion & 0xFFFF); }
    }

    public uint FirmwareRelease;

    public string FirmwareReleaseStr
    {
        // A release of 0 yields an empty string instead of "0".
        get { return FirmwareRelease != 0 ? Convert.ToString(FirmwareRelease) : string.Empty; }
    }
    
    public override string ToString()
    {
        // Uses the same 16-bit split as FirmwareVersionStr and leaves FirmwareRelease out.
        return string.Format(Strings.DeviceInfoResponse, DeviceType, FirmwareVersion >> 16, FirmwareVersion & 0xFFFF);
    }
}

/// <summary>
/// Project info response
/// </summary>
public class ProjectInfo : AckResponse
{
    public Guid UniqueId;

    public uint VersionId;

    public uint InfoSize;

    public string ProjectName;

    public override string ToString()
    {
        return string.Format(Strings.ProjectInfoResponse, ProjectName, UniqueId, VersionId);
    }
}

/// <summary>
/// Heartbeat command response
/// </summary>
public class HeartbeatInfo : AckResponse
{
    /// <summary>
    /// HeartbeatInfo has no ToString override, so printing it gives the type's full name from
    /// object.ToString.
    /// </summary>
    public uint Second;

    public uint Millisecond;

    public byte DeviceState;

    public ushort CanceledTime;
}
