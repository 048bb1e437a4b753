namespace Eltalor.IO
{
  using System;
  using System.Collections.Generic;

  using Eltalor;

  /// <summary>
  /// <para>Port</para>
  /// <para>Base class for implementing port types.</para>
  /// </summary>
  /// <threadsafety static="true" instance="false"/>
  public abstract class Port : IConnection, IIOStream, IDisposable {

    #region Members

    /// <summary>
    /// Internal so that only code in this assembly can mark a port as present or missing. Open
    /// returns false while it is false.
    /// </summary>
    internal void SetAvailablility(bool available) {
      this.IsAvailable = available;
    }

    /// <summary>Called when the port is opening.</summary>
    /// <returns></returns>
    protected abstract bool DoOpen();

    /// <summary>Called when the port is closing.</summary>
    protected abstract void DoClose();

    /// <summary>
    /// Gets a value indicating if the port is currently connected.
    /// </summary>
    public abstract bool IsAlive { get; }

    #endregion

    #region IConnection Members

    /// <summary>
    /// Port event: Triggered when the port's open state changes.
    /// </summary>
    public event PortStateChangeEvent IsOpenChanged;

    /// <summary>
    /// Port event: Triggered when the port's address changes.
    /// </summary>
    public event EventHandler AddressChanged;

    /// <summary>
    /// Gets a Dictionary of all parameters used to initialize this port.
    /// </summary>
    private Dictionary<string, string> @params = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new port
    /// </summary>
    /// <param name="portString"></param>
    public Port(string portString) {
      // Order matters: the string is parsed, then Addr is pulled out, and only then does
      // ProcessParameters see what is left. Overrides therefore run before the derived constructor
      // body.
      this.@params = ParsePortString(portString);
      this.ExtractParameters(this.@params);
      SetAvailablility(true);
    }

    /// <summary>
    /// Parses a parameter string and converts it to a Dictionary.
    /// </summary>
    /// <param name="portString"></param>
    /// <returns></returns>
    private Dictionary<string, string> ParsePortString(string portString) {
      Dictionary<string, string> temp = new Dictionary<string, string>();
      // Empty segments are dropped, so "COM1;;9600" yields two entries. An empty string yields an
      // empty dictionary.
      string[] itemTokens = portString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      int index = 0;
      // A single '=' anywhere makes every token named. A token without exactly one '=' throws, so
      // "Addr=COM1;9600" fails.
      if (portString.Contains("=")) {
        foreach (string token in itemTokens) {
          string[] param = token.Split(new char[] { '=' });
          if (param.Length == 2) {
            // A repeated key makes Dictionary.Add throw.
            temp.Add(param[0].Trim(), param[1].Trim());
          } else {
            throw new Exception("Parameters parse error: Either all named (i.e. using '=') or anonymous.");
          }
        }
      } else {//Must use indexed items:
        foreach (string value in itemTokens) {
          // Anonymous tokens are keyed "0", "1", ... in order. For example, "COM1;COM1,9600" gives
          // 0=COM1 and 1=COM1,9600.
          temp.Add(index.ToString(), value.Trim());
          index++;
        }
      }
      return temp;
    }

    /// <summary>
    /// Allows the port to be reconfigured after its been initialized
    /// </summary>
    /// <param name="portString"></param>
    public void Configure(string portString) {
      this.@params = this.ParsePortString(portString);
      // Unlike the constructor, this skips ExtractParameters. Addr or "0" is not applied as the
      // address here and stays in the dictionary passed on.
      this.ProcessParameters(this.@params);
    }

    /// <summary>
    /// Software for processing port construction parameters.
    /// </summary>
    /// <param name="params"></param>
    protected virtual void ProcessParameters(Dictionary<string, string> @params) {
    }

    public const string ADDR = "Addr";
    private void ExtractParameters(Dictionary<string, string> @params) {
      // A named Addr wins over the anonymous index "0". The key that was used is removed so that
      // ProcessParameters does not see it again.
      if (@params.ContainsKey("Addr")) {
        this.Address = @params["Addr"];
        @params.Remove("Addr");
      } else if (@params.ContainsKey("0")) {
        this.Address = @params["0"];
        @params.Remove("0");
      }
      this.ProcessParameters(@params);
    }

    /// <summary>
    /// Triggers the AddressChanged event.
    /// </summary>
    protected virtual void OnAddressChanged() {
      if (this.AddressChanged != null) {
        this.AddressChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Methods to open the port.
    /// </summary>
    /// <returns>True if the port is open, false otherwise.</returns>
    public bool Open() {
      //Check if port is ready and exists:
      if (!this.IsAvailable) {
        return false;
      }

      // Reopening an open port closes it first, which raises IsOpenChanged(false) before the new
      // open result.
      if (this.IsOpen) {
        this.Close();
      }

      this.IsOpen = this.DoOpen();

      if (this.IsOpenChanged != null) {
        this.IsOpenChanged(this, this.IsOpen);
      }

      return this.IsOpen;
    }

    /// <summary>
    /// Method to open the port using the given format.
    /// </summary>
    /// <param name="portString">A new set of parameters</param>
    /// <returns>True if the port is open, false otherwise.</returns>
    public bool Open(string portString) {
      //Check if port is ready and exists:
      if (!this.IsAvailable) { return false; }

      // The string is parsed before the close, so a malformed string throws while the port is
      // still open.
      Dictionary<string, string> @params = ParsePortString(portString);

      if (this.IsOpen) {
        this.Close();
      }

      // These parameters replace the address and settings for this open. Unlike Configure, they
      // are not saved into the stored @params field.
      this.ExtractParameters(@params);

      this.IsOpen = this.DoOpen();

      if (this.IsOpenChanged != null) {
        this.IsOpenChanged(this, this.IsOpen);
      }

      return this.IsOpen;
    }

    /// <summary>
    /// Method to close the port.
    /// </summary>
    public void Close() {
      this.DoClose();

      // IsOpen is forced false and the event is raised even if DoClose did nothing, because the
      // port was not open.
      this.IsOpen = false;

      if (this.IsOpenChanged != null) {
        this.IsOpenChanged(this, this.IsOpen);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the port is open.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Gets a value indicating whether or not the port exists.
    /// </summary>
    public bool IsAvailable { get; private set; }

    /// <summary>
    /// Gets a value indicating the port's address. This will be different for each port type.
    /// </summary>
    public string Address {
      get {
        return address;
      }
      protected set {
        // The event only fires on an actual change. Setting the same address again is silent.
        if (address != value) {
          address = value;
          OnAddressChanged();
        }
      }
    }
    string address;

    /// <summary>
    /// Abstract write.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="start"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public abstract int Write(byte[] data, int start, int length);

    /// <summary>
    /// Abstract ioctrl
    /// </summary>
    /// <param name="message"></param>
    /// <param name="data"></param>
    public abstract void IOCtrl(int message, object data);

    /// <summary>
    /// Gets the address.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return this.Address + (this.IsAvailable ? "" : " - n/a");
    }

    /// <summary>
    /// Gets/Sets an object that can be associated with this port instance.
    /// </summary>
    public object Tag {
      get;
      set;
    }

    #endregion

    #region IIOStream Members

    /// <summary>Occurs when a message is sent from the stream.</summary>
    public event MessageEvent Message;

    /// <summary>Occurs when data is received.</summary>
    public event DataReceiverEvent Receive;

    /// <summary>Occurs when a notification event is triggered.</summary>
    public event IOCtrlReceiverEvent IOCtrlReceive;

    /// <summary>Triggers the Notice-Receive event.</summary>
    /// <param name="msg"></param>
    protected virtual void OnMessage(Notice msg) {
      if (this.Message != null) {
        this.Message(this, msg);
      }
    }

    /// <summary>Triggers the Receive event.</summary>
    /// <param name="data">Data received.</param>
    protected virtual void OnReceive(byte[] data) {
      if (this.Receive != null) {
        this.Receive(this, data);
      }
    }

    /// <summary>Triggers the IOCtrlReceive event.</summary>
    /// <param name="message"></param>
    /// <param name="data"></param>
    protected virtual void OnIOCtrlReceive(int message, object data) {
      if (this.IOCtrlReceive != null) {
        this.IOCtrlReceive(this, message, data);
      }
    }

    #endregion

    #region IIOStream Members

    /// <summary>
    /// A Port is an end point and cannot wrap another stream, so this explicit IIOStream.Port
    /// always throws.
    /// </summary>
    IIOStream IIOStream.Port {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    #endregion

    #region IDisposable Members

    public virtual void Dispose() {
      // Only IsOpenChanged is cleared. Receive, Message and AddressChanged handlers stay attached.
      this.IsOpenChanged = null;
    }

    #endregion
  }
}
