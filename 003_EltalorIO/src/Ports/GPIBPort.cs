namespace Eltalor.IO.Ports
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  using Eltalor;

  public abstract class GPIBPort : Port
  {
    /// <summary>
    /// GPIB control codes handled by IOCtrl below.
    /// </summary>
    public const int MSG_RESET = 6100, MSG_CLEAR = 6101;

    public GPIBPort(string portString) : base(portString) { }

    /// <summary>
    /// Clear and DoWrite are left to concrete ports to implement.
    /// </summary>
    public abstract void Clear();

    public void Reset() {
      this.Write("*rst");
    }

    public override bool IsAlive
    {
      get { return this.IsOpen; }
    }

    protected abstract int DoWrite(byte[] data);

    public override int Write(byte[] data, int index, int count) {
      //We have to append a <cr> (13) on the end of the array. If the user provided a newline for the end
      //of it, then we'll just strip it and put the correct char in:
      List<byte> dataModified = new List<byte>(data.Skip(index).Take(count));
      int endIndex = (dataModified.Count - 1);
      // A trailing '\n' is replaced by '\r', an existing '\r' is kept, and anything else gets '\r'
      // appended. For example, "ab\n" is sent as "ab\r". A count of 0 sends nothing.
      if (endIndex < 0) {
        return 0;
      }
      if (dataModified[endIndex] == 10) {//'\n'
        dataModified[endIndex] = ASCII.CR;
      } else if (dataModified[endIndex] != ASCII.CR) {//If the User tried to pass '\r' manually, don't tack on another..
        dataModified.Add(ASCII.CR);
      }


      return this.DoWrite(dataModified.ToArray());
    }

    public virtual void Write(params string[] commands) {
      if (commands != null) {
        StringBuilder temp = new StringBuilder();

        for (int i = 0; i < commands.Length; i++) {
          // Commands are joined with "; " and a single '\r' is added at the end. For example,
          // ("*cls","*rst") becomes "*cls; *rst\r".
          if (i < commands.Length - 1) {
            temp.Append(commands[i] + "; ");
          } else {
            temp.Append(commands[i]);
          }
        }

        if (temp.Length > 0) {
          temp.Append("\r");
          this.DoWrite(StringExtender.ToBytesAscii(temp.ToString()));
        }
      }
    }

    /// <summary>
    /// Handle Custom IO Messages
    /// </summary>
    /// <param name="message"></param>
    /// <param name="data"></param>
    public override void IOCtrl(int message, object data) {
      switch (message) {
        case GPIBPort.MSG_CLEAR:
          this.Clear();
          break;
        case GPIBPort.MSG_RESET:
          this.Reset();
          break;
      }
    }
  }
}
