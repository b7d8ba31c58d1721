using System;

namespace BoxNet;

/// <summary>
/// Callback of PostBox.dll: operation code (PostBoxOperation), box number, extra info and the
/// user value given when the box was created.
/// </summary>
public delegate void fcbPostBox(int nCodOper, int nNumBox, int nAddInf, UInt32 dwUser);

/// <summary>
/// Start/stop callback of PostBox.dll (no managed caller registers one).
/// </summary>
public delegate void fcbStartStop(bool blStart);

/// <summary>
/// Message callback of PostBox.dll (no managed caller registers one).
/// </summary>
public delegate void fcbMessages(IntPtr pMessage);

public enum BoxTypeProt
{
    TCP,
    UDP
}

public enum BoxTypeLink
{
    Client
}

public enum BoxTypeOper
{
    All
}

public enum BoxTypePack
{
    WithoutHeader,
    BYTE
}

public enum PostBoxOperation
{
    BOX_OPNCNL,
    BOX_HANGUPCNL,
    RECEIVE_DATA
}
