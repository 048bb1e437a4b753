/*
 * Contract for a byte stream: writes and control calls go out, while received data, control
 * replies and messages come back as events.
 */
namespace Eltalor.IO
{
    public interface IIOStream
    {
        event MessageEvent Message;
        event DataReceiverEvent Receive;
        event IOCtrlReceiverEvent IOCtrlReceive;
        IIOStream Port { get; set; }

        int Write(byte[] data, int start, int length);
        void IOCtrl(int message, object data);
    }
}
