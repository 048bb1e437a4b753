/*
 * Talks to a serial device with text queries whose replies arrive in frames, and moves EEPROM
 * images in and out in a raw capture mode. In normal mode OnReceive runs each byte through Parse,
 * which collects a frame that starts at 0x13 and ends with 0x0A followed by 0x11, then passes the
 * completed frame to the base OnReceive. GetEEPROM and SetEEPROM turn on capture, which makes
 * OnReceive keep every byte as received. They also raise the baud rate to 115200, then drop back
 * to 9600 and normal mode when done. The buffer and capture flag are shared between these paths
 * under lockObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Eltalor.Data.B2050;
using System.IO.Ports;

namespace Eltalor.IO.Devices
{
    public class B2050Device : SerialDevice
    {
        /// <summary>
        /// Default QueryTimeout set in the constructor; GetIDFChannels raises it for one query.
        /// </summary>
        private const int defaultTimeout = 4000;
        /// <summary>
        /// When true, OnReceive stores every byte untouched instead of framing it.
        /// </summary>
        private bool capture = false;
        /// <summary>
        /// Set by a 0x13 byte; while set, incoming bytes are collected into the current frame.
        /// </summary>
        private bool isDel = false;
        private object lockObj = new object();
        private List<byte> buffer = new List<byte>();

        public B2050Device()
            : base()
        {
            QueryTimeout = defaultTimeout;
        }

        /// <summary>
        /// Drops any half-built frame before a new query, so stale bytes cannot prefix its reply.
        /// </summary>
        protected override void OnBeforeQuery()
        {
            buffer.Clear();
            isDel = false;
            base.OnBeforeQuery();
        }

        /// <summary>
        /// Changing mode clears the buffer under the lock, so bytes from one mode never carry over
        /// into the other.
        /// </summary>
        protected void SetCapture(bool capture)
        {
            lock (lockObj)
            {
                this.capture = capture;
                buffer.Clear();
            }
        }

        protected override void OnReceive(byte[] data)
        {
            // Holds the latest frame completed in this chunk, or null if none; the base receives
            // that value either way.
            byte[] res = null;
            lock (lockObj)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (capture)
                    {
                        buffer.Add(data[i]);
                    }
                    else
                    {
                        if (Parse(data[i]))
                        {
                            res = buffer.ToArray();
                            buffer.Clear();
                        }
                    }
                }
            }
            // Called outside the lock, after every byte of the chunk has been handled.
            base.OnReceive(res);
        }

        /// <summary>
        /// Worked: bytes 13 4F 4B 0A 11 clear the buffer, collect O, K and LF, and the 0x11 after
        /// LF completes the frame 'OK\n'. The closing 0x11 is not stored, and a 0x11 not preceded
        /// by LF is kept as data.
        /// </summary>
        private bool Parse(byte ch)
        {
            bool complete = false;
            if (isDel || ch == 0x11)  // Are we waiting for the second frame of a DEL
            {
                if (ch == 0x11 && buffer.Count > 0 && buffer[buffer.Count - 1] == 0x0A)
                {
                    isDel = false;
                    complete = true;
                }
                else
                {
                    buffer.Add(ch);
                }
            }
            else
            {
                // A 0x13 outside a frame starts a new one and discards anything collected so far;
                // inside a frame a 0x13 is kept as data.
                if (ch == 0x13)
                {
                    buffer.Clear();
                    isDel = true;
                }
                else
                {
                    buffer.Add(ch);
                }
            }
            return complete;
        }

        public void ClearAllChannels()
        {
            Query("XEC\r");
        }

        public IDFChannel[] GetIDFChannels()
        {
            List<IDFChannel> channels = new List<IDFChannel>();
            int tmpTimeout = QueryTimeout;
            // The timeout is raised to 12000 for this one query and restored right after it.
            QueryTimeout = 12000;
            string res = Query("IDF\r");
            QueryTimeout = tmpTimeout;
            if (res != null)
            {
                // The reply is read as fixed 20-character records: a 4-digit id, an 8-digit Rx and
                // an 8-digit Tx. A trailing partial record is ignored, e.g. 45 characters give 2
                // channels, and non-digit text makes Int32.Parse throw.
                int chanCount = res.Length / 20;
                for (int i = 0; i < chanCount; i++)
                {
                    char[] idStr = res.Skip(i * 20).Take(4).ToArray();
                    char[] RxStr = res.Skip(i * 20 + 4).Take(8).ToArray();
                    char[] TxStr = res.Skip(i * 20 + 12).Take(8).ToArray();
                    IDFChannel idf = new IDFChannel()
                    {
                        Id = Int32.Parse(idStr.ToStr()),
                        Rx = Int32.Parse(RxStr.ToStr()),
                        Tx = Int32.Parse(TxStr.ToStr())
                    };
                    channels.Add(idf);
                }
            }
            // A null reply gives an empty array.
            return channels.ToArray();
        }

        public bool ProgramChannel(int channel, int rxfreqkhz, int txfreqkhz, Power power, Modulation mode, Antenna ant)
        {
            StringBuilder str = new StringBuilder("P");
            // A channel of 0 or less leaves out the C field.
            if (channel > 0)
            {
                // D4 pads to at least four digits and only the first four are kept, so 5 becomes
                // 0005 and 12345 becomes 1234; the frequencies use eight digits the same way.
                str.Append("C" + new string(channel.ToString("D4").ToCharArray(0, 4)));
            }
            str.Append("R" + new string(rxfreqkhz.ToString("D8").ToCharArray(0, 8)));
            str.Append("T" + new string(txfreqkhz.ToString("D8").ToCharArray(0, 8)));
            str.Append("ZY");
            str.Append("SN");
            str.Append("H");
            // A Power value not listed here appends nothing after the H; the mode and antenna
            // switches behave the same.
            switch (power)
            {
                case Power.Low:
                    str.Append("L");
                    break;
                case Power.Medium:
                    str.Append("M");
                    break;
                case Power.High:
                    str.Append("H");
                    break;
            }
            str.Append("B");
            switch (mode)
            {
                case Modulation.CW:
                    str.Append("A");
                    break;
                case Modulation.LSB:
                    str.Append("L");
                    break;
                case Modulation.USB:
                    str.Append("U");
                    break;
                case Modulation.FM:
                    str.Append("F");
                    break;
                case Modulation.CwAsk:
                    str.Append("C");
                    break;
            }
            str.Append("L000");
            str.Append("A");
            switch (ant)
            {
                case Antenna.A1:
                    str.Append("1");
                    break;
                case Antenna.A2:
                    str.Append("2");
                    break;
            }
            // Worked: channel 5, 7050000 kHz both ways, High, USB and A1 give
            // PC0005R07050000T07050000ZYSNHHBUL000A1 followed by CR.
            string res = Query(str + "\r");
            // Success only when the reply begins with OK; a null or shorter reply counts as
            // failure.
            if (res != null && res.Length >= 2)
            {
                if (!(res[0] == 'O' && res[1] == 'K'))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public void SetPTT(bool state)
        {
            Query(state ? "XP1\r" : "XP0\r");
        }

        public void SetChannel(int channel)
        {
            // The channel number is sent without padding, e.g. XC12.
            Query("XC" + channel.ToString() + "\r");
        }

        /// <summary>
        /// Returns an empty array if the device sends nothing. While reading, update gets the byte
        /// count with 0x8000 as the total, then the final count twice.
        /// </summary>
        public byte[] GetEEPROM(EEPROMMap map, BufferCountDelegate update)
        {
            byte[] res = new byte[0];
            int count = 0;
            int last_count = 0;
            if (map == EEPROMMap.ALE)
            {
                // ALE selects the SAR read command and Standard selects SCR.
                Query("SAR\r");
            }
            else
            {
                Query("SCR\r");
            }
            // Capture is on before the baud rate changes, so the first raw bytes are kept rather
            // than framed.
            SetCapture(true);
            IOCtrl((int)IOControl.SetBaudRate, 115200);
            while (buffer.Count == 0)
            {
                // Sends 0x13 then 0x11 every 200 ms until bytes arrive. After 26 attempts, about
                // 5.2 seconds, it gives up, restores 9600 baud and leaves capture mode.
                Write("\x13\x11");
                Thread.Sleep(200);
                if (count++ == 25)
                {
                    IOCtrl((int)IOControl.SetBaudRate, 9600);
                    SetCapture(false);
                    return res;
                }
            }
            // Reading ends once the buffer has not grown during a 500 ms pause.
            while (last_count != buffer.Count)
            {
                last_count = buffer.Count;
                if (update != null)
                {
                    update(last_count, 0x8000);
                }
                Thread.Sleep(500);
            }
            if (update != null)
            {
                update(last_count, last_count);
            }
            IOCtrl((int)IOControl.SetBaudRate, 9600);
            // The snapshot is taken before SetCapture(false), which clears the buffer.
            res = buffer.ToArray();
            SetCapture(false);
            return res;
        }

        /// <summary>
        /// Sends data in 1000-byte blocks once the device answers at the higher rate. Before each
        /// block, update receives the bytes sent so far and the total, then the final count twice.
        /// </summary>
        public void SetEEPROM(EEPROMMap map, byte[] data, BufferCountDelegate update)
        {
            int count = 0;
            int cur_count = 0;
            int step = 0;
            int block_size = 0;
            if (map == EEPROMMap.ALE)
            {
                Query("SAW\r");
            }
            else
            {
                Query("SCW\r");
            }
            SetCapture(true);
            IOCtrl((int)IOControl.SetBaudRate, 115200);
            // Unlike GetEEPROM, nothing is sent while waiting; the same 26 polls of 200 ms apply
            // before giving up.
            while (buffer.Count == 0)
            {
                Thread.Sleep(200);
                if (count++ == 25)
                {
                    IOCtrl((int)IOControl.SetBaudRate, 9600);
                    SetCapture(false);
                    return;
                }
            }
            // The bytes that signalled readiness are discarded before writing.
            buffer.Clear();
            do
            {
                // Worked: 2500 bytes go out as 1000, 1000 and 500. The loop stops on the first
                // block shorter than 1000, so 2000 bytes end with an empty write.
                block_size = data.Length - step * 1000;
                block_size = (block_size > 1000) ? 1000 : block_size;
                Write(data, step * 1000, block_size);
                if (update != null)
                {
                    update(cur_count, data.Length);
                }
                Thread.Sleep(300);
                cur_count += block_size;
                step++;
            } while (block_size == 1000);
            if (update != null)
            {
                update(cur_count, cur_count);
            }
            IOCtrl((int)IOControl.SetBaudRate, 9600);
            SetCapture(false);
        }

        /// <summary>
        /// count is the number of bytes so far; total is the expected size, or 0x8000 while
        /// reading.
        /// </summary>
        public delegate void BufferCountDelegate(int count, int total);
        /// <summary>
        /// Standard selects the SC read and write commands, ALE the SA ones.
        /// </summary>
        public enum EEPROMMap { Standard, ALE }
    }
}
