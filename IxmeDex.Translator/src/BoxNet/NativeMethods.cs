/*
 * Declares the interop surface of a native post-box library together with a small configuration
 * holder. CnfgBoxParam groups the settings gathered before opening a box: protocol, link,
 * operation and packing types, addresses, port and user values. The static NativeMethods class
 * exposes the library entry points for creating TCP and UDP boxes, sending and receiving blocks,
 * linking boxes and enumerating them. Most entry points take an integer box number, and several
 * report failures through an out error value. FPUCorrect resets the floating-point control word
 * through the C runtime.
 */
using System;
using System.Runtime.InteropServices;

namespace BoxNet;

/// <summary>
/// A plain holder with public fields and no behaviour. Its IPAddress fields have to be converted to
/// the UInt32 address arguments of the native create calls by whatever code uses this class.
/// </summary>
public class CnfgBoxParam
{
    /// <summary>
    /// Starts at -1 rather than 0, so a fresh instance never carries a value equal to box number 0.
    /// </summary>
    public int NumBox = -1;
    public string GroupName;

    public BoxTypeProt TypeProt;
    public BoxTypeLink TypeLink;
    public BoxTypeOper TypeOper;
    public BoxTypePack TypePack;

    public System.Net.IPAddress DistAddr;
    public System.Net.IPAddress BindAddr;
    public UInt32 Port;
    public UInt32 UserInfo;
    public UInt32 ModeCtrl;
}

/// <summary>
/// Class for invoking unmanaged functions
/// </summary>
static class NativeMethods
{
    // For the libraty "msvcrt.dll"
    const int _RC_NEAR      = 0x00000000; // round to nearest or even

    const int _PC_53        = 0x00010000; // 53 bits precision (Intel 80 bit)

    const int _EM_INVALID   = 0x00000010; // invalid
    const int _EM_UNDERFLOW = 0x00000002; // underflow
    const int _EM_ZERODIVIDE= 0x00000008; // divide by zero
    const int _EM_OVERFLOW  = 0x00000004; // overflow
    const int _EM_INEXACT   = 0x00000001; // inexact (precision)
    const int _EM_DENORMAL  = unchecked((int)0x00080000);
    /// <summary>
    /// Sums to 0x0009001F: round-to-nearest (0), 53-bit precision (0x10000), the five exception
    /// bits 0x1F and the denormal bit 0x80000. In the C runtime a set _EM_ bit masks that
    /// exception, so this word masks every floating-point exception instead of letting it trap.
    /// </summary>
    const int _CW_DEFAULT   = 
        _RC_NEAR + 
        _PC_53 + 
        _EM_INVALID + _EM_ZERODIVIDE + _EM_OVERFLOW +
        _EM_UNDERFLOW + _EM_INEXACT + _EM_DENORMAL;

    // For the libraty "PostBox.dll"

    [DllImport("PostBox.dll")]
    internal static extern void ClearBNS();
    /// <summary>
    /// Without a MarshalAs attribute, a bool return is marshalled as a 4-byte Win32 BOOL, and any
    /// nonzero value becomes true. The same applies to the other bool-returning imports here.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern bool IsServise();


    [DllImport("PostBox.dll")]
    internal static extern int SizeHeader();

    [DllImport("PostBox.dll")]
    internal static extern int MaxSizeInfoBlock();

    [DllImport("PostBox.dll")]
    internal static extern int MaxSizeInfoBlockForMPC();

    [DllImport("PostBox.dll")]
    internal static extern int FillHeader(int nNumBox, IntPtr pBlock);

    [DllImport("PostBox.dll")]
    internal static extern int FillHeaderEx(
        IntPtr pBlock, UInt32 dwAddrSend, int nTaskSend, UInt32 dwAddrRecv, int nTaskRecv);

    /// <summary>
    /// The pFunc delegate is turned into a native function pointer. The caller must keep the
    /// managed delegate referenced for as long as the box can call it, or the garbage collector may
    /// reclaim it while native code still holds the pointer.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern int CreateTcpServerPostBox(
        UInt32 dwAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    /// <summary>
    /// Each Create...Ex declaration here matches its plain counterpart with an extra unBindAddr
    /// argument placed before the port.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern int CreateTcpServerPostBoxEx(
        UInt32 dwAddr, UInt32 unBindAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateTcpClientPostBox(
        UInt32 dwAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateTcpClientPostBoxEx(
        UInt32 dwAddr, UInt32 unBindAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateUdpPostBoxSR(
        UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateUdpPostBoxSREx(
        UInt32 unBindAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateUdpPostBoxS(
        UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int CreateUdpPostBoxSEx(
        UInt32 unBindAddr, UInt32 dwPort, fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int DeletePostBox(int nNumBox);

    [DllImport("PostBox.dll")]
    internal static extern int GetMode(int nNumBox, out UInt32 pdwMode, out UInt32 pdwRecv, out UInt32 pdwSend);

    [DllImport("PostBox.dll")]
    internal static extern int SendBlock(
        int nNumBox, IntPtr pBlock, UInt32 dwLen, UInt32 dwAddr, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int SendBlockEx(
        int nNumBox, IntPtr pBlock, UInt32 dwLen, UInt32 dwAddr, UInt32 dwPort, out UInt32 pdwError);

    /// <summary>
    /// pBlock must point to unmanaged or pinned memory of at least dwLen bytes, because the library
    /// receives only the raw address and writes through it.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern int RecvBlock(
        int nNumBox, IntPtr pBlock, UInt32 dwLen, out UInt32 pdwAddr, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int RecvBlockEx(
        int nNumBox, IntPtr pBlock, UInt32 dwLen, out UInt32 pdwAddr, out UInt32 pdwPort, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int WaitRecvBlock(int nNumBox, 
        UInt32 dwWait, IntPtr pBlock, UInt32 dwLen, out UInt32 pdwAddr, out UInt32 pdwPort, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int NewExtraCommand(int nNumBox, IntPtr pBlock, UInt32 dwLen);

    [DllImport("PostBox.dll")]
    internal static extern int AddExtraCommand(int nNumBox, IntPtr pBlock, UInt32 dwLen);

    [DllImport("PostBox.dll")]
    internal static extern int DelExtraCommand(int nNumBox);

    [DllImport("PostBox.dll")]
    internal static extern int LinkBox(int nMainBox, int nResrBox, bool IsExtenDirect);

    [DllImport("PostBox.dll")]
    internal static extern int UnLinkBox(int nMainBox, int nResrBox);

    [DllImport("PostBox.dll")]
    internal static extern int GetDoubleMode(int nNumBox, out UInt32 pdwActv, out UInt32 pdwMain, out UInt32 pdwResr);

    /// <summary>
    /// The same delegate lifetime rule as for pFunc applies to proCallBack, which stays registered
    /// until the matching Close call.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern void OpenStatrStopCallBack(fcbStartStop proCallBack);

    [DllImport("PostBox.dll")]
    internal static extern void CloseStatrStopCallBack();

    [DllImport("PostBox.dll")]
    internal static extern void OpenCallBackMessage(fcbMessages proCallBack);

    [DllImport("PostBox.dll")]
    internal static extern void CloseCallBackMessage();

    [DllImport("PostBox.dll")]
    internal static extern bool IsActiveLine(IntPtr pBlock);

    [DllImport("PostBox.dll")]
    internal static extern bool OpenTaceSlot(int nNumBox, out int pnError);

    [DllImport("PostBox.dll")]
    internal static extern bool CloseTaceSlot(int nNumBox, out int pnError);

    [DllImport("PostBox.dll")]
    internal static extern int CountPostBox();

    [DllImport("PostBox.dll")]
    internal static extern int FindFirstPostBox(IntPtr pPstBox);

    [DllImport("PostBox.dll")]
    internal static extern int FindNextPostBox(int nNext, IntPtr pPstBox);

    /// <summary>
    /// This is the generic form of the create calls: the kind of box is chosen by the four int type
    /// selectors instead of by the function name, and both a destination and a bind address are
    /// passed.
    /// </summary>
    [DllImport("PostBox.dll")]
    internal static extern int CreatePostBox(
        int nTypeProt, int nTypeLink, int nTypeOper, int nTypePack,
        UInt32 dwAddr, UInt32 unBindAddr, UInt32 dwPort,
        fcbPostBox pFunc, UInt32 dwUser, out UInt32 pdwError);

    [DllImport("PostBox.dll")]
    internal static extern int UnlinkCanal(int nNumBox);

    [DllImport("PostBox.dll")]
    internal static extern int SendTraceKadr(
        int nNumBox, UInt32 dwAddr, IntPtr pBlock, UInt32 dwLen);

    /// <summary>
    /// Declared Cdecl to match the C runtime export, unlike the PostBox imports, which use the
    /// default Winapi convention.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int _controlfp(int newControl, int mask);

    internal static void FPUCorrect()
    {
        // The mask 0x0FFFFF makes every rounding, precision and exception-mask bit in that range
        // take its value from _CW_DEFAULT instead of keeping its current setting. The previous
        // control word returned by the call is discarded.
        _controlfp(_CW_DEFAULT, 0x0FFFFF); // All Double
    }
}
