using Eltalor.IO.Ports;

namespace Eltalor.IO
{
    /// <summary>
    /// IOCtrl message codes, the ones the serial port reads.
    /// </summary>
    public enum IOControl
    {
        SetPortDevice = EltalorSerialPort.MSG_PORTNAME,
        SetBaudRate = EltalorSerialPort.MSG_RATE,
        DiscardOutBuffer = EltalorSerialPort.MSG_PURGEOUT,
        DiscardInBuffer = EltalorSerialPort.MSG_PURGEIN
    }
}
