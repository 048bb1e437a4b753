namespace Eltalor.IO.Ports 
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Threading;

  using System.IO.Ports;

  using Eltalor;
  using Eltalor.Threading;

  /// <summary>
  /// The Eltalor.IO.Ports.EltalorSerialPort class represents a port connected to the computer's serial port.
  /// </summary>
  public class EltalorSerialPort : Port {

    public const string NAME_PREFIX = "Serial";
    /// <summary>
    /// Control codes accepted by IOCtrl. They must not collide with those of other port types that
    /// share the same int channel.
    /// </summary>
    public const int MSG_PORTNAME = 5242, MSG_RATE = 5243, MSG_PURGEOUT = 5244, MSG_PURGEIN = 5245;

    /// <summary>
    /// Non-null while the polling loop is running. DoOpen creates it only when it is null, and
    /// DoClose cancels and clears it.
    /// </summary>
    protected ThreadLoopSignal signal;//Object used to manage the SerialPortService asynchronous routine.

    public SerialPort sp = new SerialPort();//The serial port instance

    private object lockObj = new object();

    /// <summary>
    /// If this field is set to false, the SerialPortService routine will not read any data 
    /// off the serial port.
    /// </summary>
    public bool doSerialPortServicing = true;

    /// <summary>
    /// Initialize a port instance using the default port.
    /// </summary>
    public EltalorSerialPort() : base("") { }

    /// <summary>
    /// Initializes a port instance using the supplied parameters
    /// </summary>
    public EltalorSerialPort(string parameters) : base(parameters) { }

    /// <summary>
    /// Runs from the base constructor, before this class's field initialisers have finished for
    /// derived types. sp is a field initialiser, so it is already set by then.
    /// </summary>
    protected override void ProcessParameters(Dictionary<string, string> list) {
      base.ProcessParameters(list);
      this.DecodeParameters(this.sp, list);
    }
    /// <summary>
    /// Keeps the wrapped SerialPort's name in step with Address before listeners are told about the
    /// change.
    /// </summary>
    protected override void OnAddressChanged() {
      sp.PortName = this.Address;
      base.OnAddressChanged();
    }

    /// <summary>
    /// Uses a hashtable to initialize a serial port.
    /// </summary>
    /// <param name="sp"></param>
    /// <param name="params"></param>
    private void DecodeParameters(SerialPort sp, Dictionary<string, string> @params) {

      //1. Determine what portstate is being constructed from:
      string settings = "";      
      //First option: Index: this will fail if "Port" key is contained within the dictionary.
      if ( @params.ContainsKey( "Port" )) {
        // A named "Port" entry wins. Otherwise the second anonymous token "1" holds the settings
        // string, since "0" was already taken as the address.
        settings = @params["Port"];
      }else if ( (@params.Count >= 1) && @params.ContainsKey( "1" ) ) {
        settings = @params["1"];
      }

      if (settings != "") {
        bool isOpen = false;
        // The settings string sets PortName, which an open SerialPort refuses, so an open port is
        // closed and reopened afterwards.
        if (sp.IsOpen) {
          /* Comes up a lot that people want to set the desired port before configuring
            * its port settings, so lets assume that.  If the port is open, close it
            * and reopen it once the settings are applied.
            *  */
  
          isOpen = sp.IsOpen;
          sp.Close();
        }

        // The settings string also sets PortName, which Address then copies back from sp.
        EltalorSerialPort.SerializeFromString(this.sp, settings);

        this.Address = this.sp.PortName;

        if (isOpen) {
          this.sp.Open();
        }
      }
    }

    /// <summary>
    /// Provides an OnException routine for the SerialPortService thread loop callback.
    /// </summary>
    /// <param name="e">The exception that has occurred in the SerialPortService routine</param>
    private void ServiceExceptionHandler(Exception e) {
      this.OnMessage(new Notice(e.Message, NoticeGroup.Error, e, false));
    }

    /// <summary>
    /// Polling routine for serial port to read incoming data.
    /// </summary>
    /// <param name="state"></param>
    /// <returns></returns>
    private bool SerialPortService(object state) {
      bool signaled = true;
      if (this.doSerialPortServicing) {//There is no reason to import data in this stage, so just keep the serial port there.
        // Reads only what is already buffered, so the Read call below should not block waiting for
        // data.
        int length = this.sp.IsOpen ? this.sp.BytesToRead : 0;
        if (length > 0) {
          //Data is available for the port, read it.
          byte[] data = new byte[length];
          try {
            this.sp.Read(data, 0, length);
            this.OnReceive(data);
            // The method returns true on every path, including after an exception, so the loop
            // keeps polling.
            signaled = true;
          } catch (Exception e) {
            this.ServiceExceptionHandler(e);
          }
        } else {
          // Idle back-off of 10 ms when no data is waiting, so the loop does not spin a core.
          Thread.Sleep(10);
        }
      } else {
        Thread.Sleep(10);
      }
      return signaled;
    }

    /// <summary>
    /// Provides a base write command for sending data to the serial port.
    /// </summary>
    /// <param name="data">Data to write</param>
    /// <param name="start">Starting index to write from.</param>
    /// <param name="length">Amount of elements to write</param>
    /// <returns>Amount of elements written from the data array.</returns>
    public override int Write(byte[] data, int start, int length) {
      int bytesWritten = 0;
      if (this.sp.IsOpen) {
        try {
          // The whole length counts as written once the call returns. A failure is reported as a
          // Message and 0 is returned, without throwing.
          this.sp.Write(data, start, length);          
          bytesWritten = length;
        } catch (Exception e) {
          this.OnMessage(new Notice(e.Message, NoticeGroup.Error, e, false));
        }
      }

      return bytesWritten;
    }

    /// <summary>
    /// Provides software for using notification events with the serial port.
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="data"></param>
    public override void IOCtrl(int msg, object data) {
      switch (msg) {
        case MSG_PORTNAME:
          // These casts throw if data is not a string (or an int for MSG_RATE).
          if (( string )data != this.sp.PortName) {
            bool isOpen = this.sp.IsOpen;
            // SerialPort cannot change PortName while it is open, so the port is closed, renamed
            // and reopened.
            this.sp.Close();
            this.sp.PortName = ( string )data;

            if (isOpen) {
              this.sp.Open();
            }
          }
          break;
        case MSG_RATE:
          if (( int )data != this.sp.BaudRate) {
            this.sp.BaudRate = ( int )data;
          }
          break;
        case MSG_PURGEOUT:
          this.sp.DiscardOutBuffer();
          break;
        case MSG_PURGEIN:
          this.sp.DiscardInBuffer();
          if( this.sp.BytesToRead > 0 ) {
            // Shows a modal dialog from whatever thread called IOCtrl.
            System.Windows.Forms.MessageBox.Show("Say, after DiscardInBuffer() there are " + this.sp.BytesToRead + " bytes to read?");
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Provides software for opening the port.
    /// </summary>
    /// <returns></returns>
    protected override bool DoOpen() {
      lock (this.lockObj) {
        try {
          if (!this.sp.IsOpen) {
            // The polling loop is started before sp.Open. If Open throws, the loop keeps running
            // with the port closed until DoClose or Dispose.
            if (this.signal == null) {
              this.doSerialPortServicing = true;
              this.signal = ThreadLoop.QueueUserWorkItem(this.SerialPortService, this.ServiceExceptionHandler);
            }
            this.sp.Open();
          }
        } catch(Exception e) {
          throw e;
        }
      }

      return this.sp.IsOpen;
    }

    /// <summary>
    /// Provides software for closing the port.
    /// </summary>
    protected override void DoClose() {
      lock (this.lockObj) {
        if (this.sp.IsOpen) {
          sp.Close();
        }

        // The loop is cancelled also when the port did not open, so a failed Open leaves none
        // running.
        if (this.signal != null) {
          this.signal.Cancel();
          this.signal = null;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the port is open.
    /// </summary>
    public override bool IsAlive 
      => this.sp.IsOpen;

    #region Properties

    /// <summary>
    /// Gets/Sets the port's Baud Rate.
    /// </summary>
    public int BaudRate {
      get {
        return this.sp.BaudRate;
      }
      set {
        // Setters go through IOCtrl, so property and message paths share the same behaviour,
        // including the reopen on rename.
        this.IOCtrl(EltalorSerialPort.MSG_RATE, value);
      }
    }

    /// <summary>
    /// Gets/Sets the Port's Address
    /// </summary>
    public string PortName {
      get {
        return this.sp.PortName;
      }
      set {
        this.IOCtrl(EltalorSerialPort.MSG_PORTNAME, value);
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Closes the port.
    /// </summary>
    public override void Dispose() {
      lock (this.lockObj) {
        if (this.signal != null) {
          this.signal.Cancel();
        }
      }

      base.Dispose();
    }

    #endregion

    #region ToString & FromString

    #region SerialPort Methods

    #region SerializeToString
    /// <summary>
    /// Converts a serial port to a string containing the port's setup,
    /// and none of the dynamic port data that indicates if it's open or in use.
    /// </summary>
    /// <returns></returns>
    public static string SerializeToString(SerialPort port) {
      // Output has the form "Name,Baud,DataBits,Parity,StopBits,Handshake", for example
      // "COM3,9600,8,None,1,None". SerializeFromString reads it back positionally.
      StringBuilder s = new StringBuilder();
      s.Append(port.PortName);

      s.Append("," + port.BaudRate);

      s.Append("," + port.DataBits);

      s.Append(",");
      switch (port.Parity) {
        case Parity.None: s.Append("None"); break;
        // Only the first letter of parity is read back, so "Event" still parses as Even.
        case Parity.Even: s.Append("Event"); break;
        case Parity.Odd: s.Append("Odd"); break;
        case Parity.Mark: s.Append("Mark"); break;
        case Parity.Space: s.Append("Space"); break;
      }

      s.Append(",");
      switch (port.StopBits) {
        case StopBits.None: s.Append("0"); break;
        case StopBits.One: s.Append("1"); break;
        case StopBits.OnePointFive: s.Append("1.5"); break;
        case StopBits.Two: s.Append("2"); break;
      }

      s.Append(",");
      switch (port.Handshake) {
        case Handshake.None: s.Append("None"); break;
        case Handshake.RequestToSend: s.Append("Rts"); break;
        // "Both" is written here and read back through its initial 'B'.
        case Handshake.RequestToSendXOnXOff: s.Append("Both"); break;
        case Handshake.XOnXOff: s.Append("XonXoff"); break;
      }

      return s.ToString();
    }
    #endregion

    #region SerializeFromString

    /// <summary>
    ///  Sets a serial port's properties using a "," delimitted string:
    /// </summary>
    /// <param name="port"></param>
    /// <param name="settings"></param>
    public static void SerializeFromString(SerialPort port, string settings) {
      // An empty field keeps the port's current value for that position, so ",115200" changes only
      // the baud rate.
      string[] param = settings.Split(new char[] { ',' });

      int offset = 0;

      string trimmed;

      if (param.Length > 0) {
        //First param would normally be the com port string, and that needs to get set first:
        trimmed = param[offset].Trim();
        if (trimmed != "") {
          // A numeric first field is taken as not being a name. Offset -1 shifts every later field
          // down by one, so "9600,8" is read as baud 9600 and data bits 8.
          if (StringExtender.IsNumberOnly(trimmed, false)) {
            //What did the user try to set the port name to? Ignore it though, since its entire format is wrong:
            offset = -1;//This will make the remainder of the parsing of fields erroneous
          } else {
            port.PortName = trimmed;
          }
        }  
      }

      //Parameters in stream are as follows:
      //Port Name, Baud Rate, Data Bits, Parity, Stop Bits, Handshaking

      if (param.Length > (offset + 1)) {
        trimmed = param[offset + 1].Trim();
        if (trimmed != "") {
          // Int32.Parse throws on non-numeric text, leaving the earlier fields already applied.
          port.BaudRate = Int32.Parse(trimmed);
        }
      }

      if (param.Length > (offset + 2)) {
        trimmed = param[offset + 2].Trim();
        if (trimmed != "") {
          port.DataBits = Int32.Parse(trimmed);
        }
      }

      if (param.Length > (offset + 3)) {
        trimmed = param[offset + 3].Trim();
        if (trimmed != "") {
          // Only the first character counts. An unknown letter leaves parity unchanged.
          char parity = trimmed.ToUpper()[0];
          switch (parity) {
            case 'N':
              port.Parity = Parity.None;
              break;
            case 'E':
              port.Parity = Parity.Even;
              break;
            case 'O':
              port.Parity = Parity.Odd;
              break;
            case 'M':
              port.Parity = Parity.Mark;
              break;
            case 'S':
              port.Parity = Parity.Space;
              break;
          }
        }
      }

      if (param.Length > (offset + 4)) {
        trimmed = param[offset + 4].Trim();
        if (trimmed != "") {
          // Parsed with the invariant culture, as SerializeToString writes "1.5". Values other
          // than 0, 1, 1.5 and 2 are ignored.
          float stopBits = Single.Parse(trimmed, System.Globalization.CultureInfo.InvariantCulture);
          if (stopBits == 0) {
            port.StopBits = StopBits.None;
          } else if (stopBits == 1) {
            port.StopBits = StopBits.One;
          } else if (stopBits == 1.5) {
            port.StopBits = StopBits.OnePointFive;
          } else if (stopBits == 2) {
            port.StopBits = StopBits.Two;
          }
        }
      }

      if (param.Length > (offset + 5)) {
        trimmed = param[offset + 5].Trim();
        if (trimmed != "") {
          switch (trimmed.ToUpper()[0]) {
            case 'N':
              port.Handshake = Handshake.None;
              break;
            case 'R':
              port.Handshake = Handshake.RequestToSend;
              break;
            case 'B':
              port.Handshake = Handshake.RequestToSendXOnXOff;
              break;
            case 'X':
              port.Handshake = Handshake.XOnXOff;
              break;
          }
        }
      }
    }

    #endregion

    #endregion

    #region Finding Available Ports

    /// <summary>
    /// Creates a port instance for each serial port on the computer, sorted by port number where possible.
    /// </summary>
    public static EltalorSerialPort[] GetAvailablePorts() {
      string[] portNames = SerialPort.GetPortNames();
      List<EltalorSerialPort> result = new List<EltalorSerialPort>();

      foreach (string name in portNames) {
        EltalorSerialPort port = new EltalorSerialPort(name);
        result.Add(port);
      }

      //Attempt to numerically sort the list so they appear in a neat order:
      try {
        // The comparer throws when a name has no trailing number. The exception is swallowed and
        // the original order from GetPortNames is returned.
        result.Sort(new SerialPortComparer());
      } catch (Exception) { }
      return result.ToArray();
    }
    private class SerialPortComparer : System.Collections.Generic.IComparer<EltalorSerialPort> {
      public int Compare(EltalorSerialPort x, EltalorSerialPort y) {
        string[] sNAX = StringExtender.NumberSplit(x.ToString());
        string sX = sNAX[sNAX.Length - 1];

        string[] sNAY = StringExtender.NumberSplit(y.ToString());
        string sY = sNAY[sNAY.Length - 1];

        // Compares the last piece of each name as a number, for example "COM10" against "COM2"
        // gives 10 - 2 = 8, so COM2 sorts first.
        return Int32.Parse(sX) - Int32.Parse(sY);
      }
    }
    #endregion

    #endregion
  }
}
