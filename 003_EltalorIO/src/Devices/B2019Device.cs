/*
 * Drives a device over an IOStream: commands go out as single ASCII characters through the writer,
 * and incoming bytes are built into CR-terminated text lines. OnReceive feeds each byte to Parser,
 * which buffers characters until a carriage return. At that point Parser tests the line against
 * the current and line-state patterns and raises _2019Receive once per match, or once as Unknown.
 * The last current reading is cached for GetLastCurrent. The constructor runs InitialiseParser so
 * both patterns exist before any data can be parsed.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Eltalor.IO.Devices
{
    public class B2019Device : IOStream
    {
        /// <summary>
        /// Characters of the line being received; partial lines survive across OnReceive calls
        /// until a carriage return empties it.
        /// </summary>
        private List<char> buffer = new List<char>();
        private Encoding encoder = new UTF8Encoding();
        /// <summary>
        /// Raised from the receive path with the kind of line and the matched text as UTF-8 bytes.
        /// </summary>
        public event _2019ReceiverEvent _2019Receive;
        /// <summary>
        /// Commands go through Write, which adds no line terminator, so each command is exactly its
        /// own characters.
        /// </summary>
        public IOStreamWriter writer;
        /// <summary>
        /// Last value parsed from a Current line; stays 0 until one arrives.
        /// </summary>
        private int current;
        private Regex reCurrent;
        private Regex reLineStates;

        public B2019Device() : base()
        {
            writer = new IOStreamWriter(this);
            InitialiseParser();
        }

        protected override void OnReceive(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes one char directly, with no text decoding, so a multi-byte
                // sequence turns into separate chars.
                Parser((char)(data[i]));
            }
        }

        private void InitialiseParser()
        {
            // The two hex runs after 'Current:' are later joined into one number, e.g. 'Current:
            // 01 2F' gives 012F.
            reCurrent = new Regex("Current\\s*:\\s*(?<val1>[0-9a-fA-F]+)\\s*(?<val2>[0-9a-fA-F]+)");
            // Matches three 8-digit binary groups joined by hyphens anywhere in the line.
            reLineStates = new Regex("(?<val1>[0-1]{8})\\-(?<val2>[0-1]{8})\\-(?<val3>[0-1]{8})");
        }

        private void Parser(char ch)
        {
            string out_str = "";
            int matches = 0;
            // A line feed is not an end of line: it stays in the buffer, but since Match is
            // unanchored a leading LF does not stop the next line from matching.
            if (ch == '\r')
            {
                string str = new string(buffer.ToArray());
                Match mat = reCurrent.Match(str);
                if (mat.Success)
                {
                    out_str = mat.Groups["val1"].Value + mat.Groups["val2"].Value;
                    // Worked: 012F hex parses to 303. A combined value wider than 32 bits makes
                    // Int32.Parse throw here, inside the receive path.
                    current = Int32.Parse(out_str, NumberStyles.HexNumber);
                    if (_2019Receive != null)
                    {
                        _2019Receive(this, B2019DataType.Current, encoder.GetBytes(out_str));
                    }
                    matches++;
                }
                // Both patterns are tried on the same line, so one line can raise two events.
                mat = reLineStates.Match(str);
                if (mat.Success)
                {
                    // The 24 binary digits are joined without hyphens, e.g.
                    // 00000001-00000000-11111111 becomes 000000010000000011111111.
                    out_str = mat.Groups["val1"].Value + mat.Groups["val2"].Value + mat.Groups["val3"].Value;
                    if (_2019Receive != null)
                    {
                        _2019Receive(this, B2019DataType.LineState, encoder.GetBytes(out_str));
                    }
                    matches++;
                }
                // Unmatched lines are still reported with their text, so listeners see every
                // CR-terminated line.
                if (matches == 0 && _2019Receive != null)
                {
                    _2019Receive(this, B2019DataType.Unknown, encoder.GetBytes(str));
                }
                // The CR itself is never stored; the buffer restarts empty for the next line.
                buffer.Clear();
            }
            else
            {
                buffer.Add(ch);
            }
        }

        public void SetInductor(int idx, bool state)
        {
            string str = "";
            // Only indexes 1 to 14 are accepted; anything else throws before a character is sent.
            if (idx > 14 || idx < 1) throw new IndexOutOfRangeException();
            if (state)
            {
                // Switching on uses the unshifted keys 1..9, 0, -, =, [ and ]; switching off uses
                // the shifted character of the same US keyboard key, e.g. index 3 sends '3' on and
                // '#' off.
                switch (idx)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                        // One key each: 10 is the '0' key, below the ')' that turns it off.
                        str = (idx % 10).ToString();
                        break;
                    case 11:
                        str = "-";
                        break;
                    case 12:
                        str = "=";
                        break;
                    case 13:
                        str = "[";
                        break;
                    case 14:
                        str = "]";
                        break;
                }
            }
            else
            {
                switch (idx)
                {
                    case 1:
                        str = "!";
                        break;
                    case 2:
                        str = "@";
                        break;
                    case 3:
                        str = "#";
                        break;
                    case 4:
                        str = "$";
                        break;
                    case 5:
                        str = "%";
                        break;
                    case 6:
                        str = "^";
                        break;
                    case 7:
                        str = "&";
                        break;
                    case 8:
                        str = "*";
                        break;
                    case 9:
                        str = "(";
                        break;
                    case 10:
                        str = ")";
                        break;
                    case 11:
                        str = "_";
                        break;
                    case 12:
                        str = "+";
                        break;
                    case 13:
                        str = "{";
                        break;
                    case 14:
                        str = "}";
                        break;
                }
            }
            writer.Write(str);
            // Each inductor command blocks for 70 ms after writing.
            Thread.Sleep(70);
        }

        /// <summary>
        /// Sends all 14 inductor commands in order from 1 to 14, blocking roughly 980 ms from the
        /// sleeps alone.
        /// </summary>
        public void SetInductors(bool state)
        {
            for (int i = 0; i < 14; i++)
            {
                SetInductor(i + 1, state);
            }
        }

        public void SetPreamp(bool state)
        {
            // A lowercase letter switches on and an uppercase one switches off; SetPad follows the
            // same scheme.
            writer.Write(state ? "a" : "A");
        }

        public void SetPad(bool state)
        {
            writer.Write(state ? "p" : "P");
        }

        /// <summary>
        /// Each supported ratio is one letter; any other enum value throws and nothing is written.
        /// </summary>
        public void SetImpedence(Impedance z)
        {
            string str = "";
            switch (z)
            {
                case Impedance.One2One:
                    str = "W";
                    break;
                case Impedance.One2Four:
                    str = "Q";
                    break;
                case Impedance.Four2Nine:
                    str = "E";
                    break;
                default:
                    throw new Exception("Impedance match not supported!");
            }
            writer.Write(str);
        }

        public int GetLastCurrent()
        {
            // Returns the cached value without querying the device.
            return current;
        }

        /// <summary>
        /// Sends one letter per function; an unsupported value throws before anything is written.
        /// </summary>
        public void ExecuteFunction(Function func)
        {
            string str = "";
            switch (func)
            {
                case Function.BinarySearch:
                    str = "B";
                    break;
                case Function.HighFTune:
                    str = "U";
                    break;
                case Function.ImpedanceMatch:
                    str = "Z";
                    break;
                case Function.Reset:
                    str = "~";
                    break;
                case Function.Tune:
                    str = "T";
                    break;
                case Function.WhipTune:
                    str = "X";
                    break;
                default:
                    throw new Exception("Function not supported!");
            }
            writer.Write(str);
        }

        public void Refresh()
        {
            // Sends a bare line feed; any reply comes back through OnReceive.
            writer.Write("\n");
        }
    }

    /// <summary>
    /// Each value maps to one command letter in SetImpedence.
    /// </summary>
    public enum Impedance
    {
        One2One,
        One2Four,
        Four2Nine
    };

    /// <summary>
    /// Each value maps to one command letter in ExecuteFunction.
    /// </summary>
    public enum Function
    {
        BinarySearch,
        ImpedanceMatch,
        Tune,
        WhipTune,
        HighFTune,
        Reset
    };
    /// <summary>
    /// Kind of line reported by _2019Receive; Parser raises Current, LineState and Unknown.
    /// </summary>
    public enum B2019DataType
    {
        LineState,
        Current,
        RelayStatus,
        Unknown
    };
    /// <summary>
    /// data holds the matched text as UTF-8: hex digits for Current, 24 binary digits for
    /// LineState, the whole line for Unknown.
    /// </summary>
    public delegate void _2019ReceiverEvent(object sender, B2019DataType type, byte[] data);
}
