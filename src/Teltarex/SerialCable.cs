/*
 * Declares callback signatures for open, closed and finished notifications; open and closed also
 * pass a driver handle.
 */
using Teltarex;
using ZalteFen;
using System;
using System.IO.Ports;

namespace Teltarex
{
    public delegate void ClosedDelegate(IntPtr DriverHandle);

    public delegate void FinishedDelegate();

    public delegate void OpenDelegate(IntPtr DriverHandle);

    public delegate void SerialCableClosedDelegate();
}
