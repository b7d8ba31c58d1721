/*
 * Wraps one native post box built from a configuration. The constructor only stores the settings,
 * a callback and a user value. Connect creates the box and writes its number into the
 * configuration, and receive, send and Dispose pass that number to the native calls.
 */
using System;
using System.Security;

namespace BoxNet
{
public class PostBoxObject
{
	readonly uint unUser;

	readonly fcbPostBox pFunc;

	bool blDisposed;

	public PostBoxObject(CnfgBoxParam cnfgParam, uint unUser, fcbPostBox pFunc)
	{
		Configure = cnfgParam;
		this.unUser = unUser;
		this.pFunc = pFunc;
	}

	public void Connect()
	{
		uint unErrBox;
		// Addresses become uint values from their bytes in the machine's byte order. A negative
		// result signals failure, with the error code in unErrBox.
		this.Configure.NumBox = NativeMethods.CreatePostBox(
			(int)Configure.TypeProt,
			(int)Configure.TypeLink,
			(int)Configure.TypeOper,
			(int)Configure.TypePack,
			BitConverter.ToUInt32(Configure.DistAddr.GetAddressBytes()),
			BitConverter.ToUInt32(Configure.BindAddr.GetAddressBytes()),
			Configure.Port,
			pFunc,
			unUser,
			out unErrBox);
		NativeMethods.FPUCorrect();
		// The number is stored before this check, so after a failure it stays negative and Dispose
		// skips deletion.
		if (this.Configure.NumBox < 0)
			throw new InvalidOperationException($"CreatePostBox failed, error {unErrBox}.");
	}

	~PostBoxObject() => Dispose();

	public void Dispose()
	{
		// This guard makes explicit calls and the finalizer delete the box at most once.
		if (blDisposed) return;
		blDisposed = true;

		if (Configure != null)
			if (Configure.NumBox >= 0)
				NativeMethods.DeletePostBox(Configure.NumBox);
	}

	public int Box => Configure.NumBox;

	public CnfgBoxParam Configure { get; }

	public int RecvBlock(IntPtr pBlock, uint dwLen) => RecvBlock(pBlock, dwLen, out uint pdwAddr, out uint pdwPort);

	public int RecvBlock(IntPtr pBlock, uint dwLen, out uint pdwAddr, out uint pdwPort)
	{
		return NativeMethods.RecvBlockEx(Configure.NumBox, pBlock, dwLen, out pdwAddr, out pdwPort, out uint unErrBox);
	}

	/// <summary>
	/// False when the library reports a failed send by a negative result, as CreatePostBox does.
	/// </summary>
	public bool SendBlock(IntPtr pBlock, uint dwLen, uint dwAddr, uint dwPort)
	{
		// Only BYTE packing writes a header into the block first: TCP takes it from the box, and
		// UDP from the bind address and destination. Any other combination is sent unchanged.
		switch (Configure.TypePack)
		{
			case BoxTypePack.BYTE:
				switch (Configure.TypeProt)
				{
					case BoxTypeProt.TCP:
						NativeMethods.FillHeader(Configure.NumBox, pBlock);
						break;
					case BoxTypeProt.UDP:
						NativeMethods.FillHeaderEx(
							pBlock,
							BitConverter.ToUInt32(Configure.BindAddr.GetAddressBytes()),
							0,
							dwAddr,
							0);
						break;
				}
				break;
		}
		return NativeMethods.SendBlockEx(Configure.NumBox, pBlock, dwLen, dwAddr, dwPort, out uint unErrBox) >= 0;
	}

	public static int SizeHeader() => NativeMethods.SizeHeader();

	public static int MaxSizeInfoBlock() => NativeMethods.MaxSizeInfoBlock();

	public static int MaxSizeInfoBlockForMPC() => NativeMethods.MaxSizeInfoBlockForMPC();

	public static void OpenStatrStopCallBack(fcbStartStop proCallBack) => NativeMethods.OpenStatrStopCallBack(proCallBack);

	public bool IsActiveLine(IntPtr pBlock) => NativeMethods.IsActiveLine(pBlock);
	}
}
