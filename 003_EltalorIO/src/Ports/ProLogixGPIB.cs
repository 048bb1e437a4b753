/******************************************************************************

    Ports/ProLogixGPIB.cs
    -
        GPIB Controller Device
    -
    Gets info from device, and writes script commands
    -
    v1.0.0.x

******************************************************************************/
using System;
using System.Linq;

namespace Eltalor.IO.Ports
{
    /// <summary>
    /// Drives a GPIB controller over a serial port using "++" text commands. Bytes from the serial
    /// port are re-raised as this port's received data, and writes go out through the writer.
    /// </summary>
    public class ProLogixGPIB : GPIBPort
    {
        public enum EOSType
        {
            None,
            CR,
            LF,
            CRLF,
        }

        IOStreamWriter writer;
        EltalorSerialPort port;
        int address;
        string serial;
        /// <summary>
        /// These defaults are only local values and are sent to the controller only when the
        /// properties are set.
        /// </summary>
        EOSType eos = EOSType.CR;
        bool useEoi = true;

        public ProLogixGPIB(string portString) : base(portString)
        {
            port = new EltalorSerialPort();
            port.Receive += new DataReceiverEvent(port_Receive);
            writer = new IOStreamWriter(port);
        }

        void port_Receive(object sender, byte[] data)
        {
            OnReceive(data);
        }

        
        #region IGPIBPort Members

        public override void Clear()
        {
            Write("++clr");
        }

        public EOSType EOS
        {
            get { return eos; }
            // Each setting sends a "++eos" code: CRLF is 0, CR is 1, LF is 2, and None or any
            // other value is 3. For example, setting LF sends "++eos 2".
            set {
                eos = value;
                int code = 3;
                switch (value)
                {
                    case EOSType.CR: code = 1; break;
                    case EOSType.CRLF: code = 0; break;
                    case EOSType.LF: code = 2; break;
                    case EOSType.None: code = 3; break;
                }

                Write("++eos " + code);
            }
        }

        public bool UseEOI
        {
            get { return useEoi; }
            set 
            {
                useEoi = value;
                Write("++eoi " + (value ? "1" : "0"));
            }
        }

        /// <summary>
        /// The address must split into exactly two parts around ':'. For example, "12:abc" gives
        /// GPIB address 12, and the text "abc" is what DoOpen passes to the serial port. Empty
        /// parts are dropped, and a non-numeric first part makes int.Parse throw.
        /// </summary>
        protected override void OnAddressChanged()
        {
            var parts = Address.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new Exception("Address parse error: " + Address);
            address = int.Parse(parts[0]);
            serial = parts[1];
            base.OnAddressChanged();
        }

        /// <summary>
        /// The address is set before the clear, so "++clr" reaches the configured instrument.
        /// Nothing is sent if the serial port fails to open.
        /// </summary>
        protected override bool DoOpen()
        {
            bool retVal = port.Open(serial);
            if (retVal)
            {
                Write("++addr " + address);
                Clear();
            }
            return retVal;
        }

        protected override void DoClose()
        {
            port.Close();
        }

        /// <summary>
        /// When the next-to-last byte of a write is '?', the controller is also told to read. For
        /// example, "*IDN?\r" triggers a read, but "*IDN?" with no terminator does not. The
        /// returned count covers only the caller's data.
        /// </summary>
        protected override int DoWrite(byte[] data)
        {
            int count = writer.Write(data);
            //this is a quick hack for USBTMC devices. They don't tell us when they are done getting data like
            //real serial devices. :-/
            if(data.Length >= 2 && data[data.Length - 2] == '?')
                writer.Write("++read eoi\r");
            return count;
        }

        /// <summary>
        /// Control messages go to both the base port and the serial port.
        /// </summary>
        public override void IOCtrl(int message, object data)
        {
 	         base.IOCtrl(message, data);
             port.IOCtrl(message, data);
        }
        #endregion
    }
}
