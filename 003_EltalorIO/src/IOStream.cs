namespace Eltalor.IO {
  using System;
  using System.Linq;

  using Eltalor;

  /// <summary>
  /// <para>IOStream </para>
  /// </summary>
  public class IOStream : IIOStream, IDisposable {

    #region Members

    /// <summary>
    /// Backing delegates for the public events below; the add/remove accessors lock on this
    /// instance so that subscribing from several threads does not lose handlers.
    /// </summary>
    event DataReceiverEvent eventReceive;
    event IOCtrlReceiverEvent eventIOCtrlReceive;
    event MessageEvent eventMessage;

    #endregion

    #region IIOStream Members

    /// <summary>Occurs when data is received.</summary>
    public event DataReceiverEvent Receive {
      add {
        lock (this) {
          this.eventReceive += value;
        }
      }
      remove {
        lock (this) {
          this.eventReceive -= value;
        }
      }
    }

    /// <summary>Occurs when a notification event is triggered.</summary>
    public event IOCtrlReceiverEvent IOCtrlReceive {
      add {
        lock (this) {
          this.eventIOCtrlReceive += value;
        }
      }
      remove {
        lock (this) {
          this.eventIOCtrlReceive -= value;
        }
      }
    }

    /// <summary>Occurs when a message is sent from the stream.</summary>
    public event MessageEvent Message {
      add {
        lock (this) {
          this.eventMessage += value;
        }
      }
      remove {
        lock (this) {
          this.eventMessage -= value;
        }
      }
    }

    #endregion

    /// <summary>An empty byte array.</summary>
    public static byte[] Empty = new byte[] { };

    /// <summary>
    /// The wrapped stream. Its events are re-raised from this object, so subscribers see this
    /// IOStream as the sender, not the inner port.
    /// </summary>
    IIOStream port;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public IOStream() { }

    /// <summary>Gets/Sets the base stream used.</summary>
    public IIOStream Port {
      get { return this.port; }
      set { SetPort(value); }
    }

    /// <summary>Asigns a stream to IOStream.</summary>
    /// <param name="port"></param>
    protected virtual void SetPort(IIOStream port) {
      // Detatch the current stream's event handlers:
      if (this.port != null) {
        // Unhooking the old stream first keeps a replaced port from still forwarding data into
        // this wrapper.
        this.port.Receive -= stream_Receive;
        this.port.IOCtrlReceive -= stream_IOCtrlReceive;
        this.port.Message -= stream_Message;
      }

      // A null port is allowed. Write then returns 0 and IOCtrl does nothing.
      this.port = port;

      if (port != null) {
        port.Receive += stream_Receive;
        port.IOCtrlReceive += stream_IOCtrlReceive;
        port.Message += stream_Message;
      }
    }

    /// <summary>
    /// Sends the Message event after the base stream generates a message.
    /// </summary>
    private void stream_Message(object sender, Notice msg) {
      OnMessage(msg);
    }

    /// <summary>
    /// Sends the IOCtrlReceive event after the base stream notifies of a notification event.
    /// </summary>
    private void stream_IOCtrlReceive(object sender, int message, object data) {
      OnIOCtrlReceive(message, data);
    }

    /// <summary>
    /// Sends the Receive event after the base stream notifies of a receive event.
    /// </summary>
    private void stream_Receive(object sender, byte[] data) {
      OnReceive(data);
    }

    /// <summary>Triggers the Receive event.</summary>
    /// <param name="data">Data received.</param>
    protected virtual void OnReceive(byte[] data) {
      // The field is read once, so a handler removed on another thread cannot leave it null here.
      DataReceiverEvent handler = eventReceive;
      if (handler != null) {
        handler(this, data);
      }
    }

    /// <summary>Triggers the IOCtrlReceive event.</summary>
    /// <param name="msg">Event identifier.</param>
    /// <param name="data">Event data.</param>
    protected virtual void OnIOCtrlReceive(int msg, object data) {
      if (eventIOCtrlReceive != null) {
        eventIOCtrlReceive(this, msg, data);
      }
    }

    /// <summary>Triggers the Notice-Receive event.</summary>
    /// <param name="message">The notice.</param>
    protected virtual void OnMessage(Notice message) {
      if (eventMessage != null) {
        eventMessage(this, message);
      }
    }

    #region Overridable Members: Write

    /// <summary>
    /// Overridable method for writing to the base stream.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="start"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public virtual int Write(byte[] data, int start, int length) {
      // With no port attached, nothing is written and 0 is returned instead of throwing.
      if (port != null) {
        return port.Write(data, start, length);
      } else {
        return 0;
      }
    }

    #endregion

    #region Overridable Methods: NotifyIO

    /// <summary>Overridable method for sending a custom IO control command to the base stream.</summary>
    /// <param name="message">The control message.</param>
    /// <param name="data">The data to send with the notification event.</param>
    public virtual void IOCtrl(int message, object data) {
      if (port != null) {
        port.IOCtrl(message, data);
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose only detaches from the inner stream. It does not dispose or close that stream.
    /// </summary>
    public virtual void Dispose() {
      SetPort(null);
    }

    #endregion
  }
}
