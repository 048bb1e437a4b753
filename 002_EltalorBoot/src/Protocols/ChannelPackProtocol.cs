/*
 * Programs a channel pack into a device over a serial stream as a chain of states driven by
 * StateMachine: connect at 9600, erase the channels, then write labels, channels and scan tables
 * one command at a time. Each command is a text line ending in CR, and the next item is sent only
 * after LoaderTools.TestForOk sees a reply. Initialise must run before Execute, since it stores
 * the loader, pack, device and reader and resets the state and counters. Progress goes to the
 * signal as confirmed items over total items.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Eltalor.IO;
using Eltalor.Data;
using Eltalor.Data.B2050;
using Eltalor.Threading;
using Eltalor.Boot.Providers;

namespace Eltalor.Boot.Protocols
{
    public class ChannelPackProtocol : IProtocol
    {
        const int CONNECT_RATE = 9600;
        /// <summary>
        /// This is the IOControl code passed to IOCtrl to change the baud rate, not a rate itself.
        /// </summary>
        const int SERIAL_DATARATE = (int)IOControl.SetBaudRate;

        /// <summary>
        /// Enum order is not run order: Erase moves to SendLabels, which leads to SendChannel and
        /// then SendScanTables.
        /// </summary>
        private enum State { Connect, Erase, SendChannel, SendLabels, SendScanTables, Completed }
        
        private IIOStream device   = null;
        private IOStreamReader reader = null;
        private StdChannelPack pack   = null;
        private StateMachine sm;
        private MonitoredWorker.Signal signal;
        /// <summary>
        /// The same list is passed to every TestForOk call, so it lives across polls and states.
        /// </summary>
        private List<byte> readBuffer;

        /// <summary>
        /// icount counts confirmed items; itotal is a float so icount / itotal yields a fraction
        /// rather than integer division.
        /// </summary>
        private int icount;
        private float itotal;
        
        public ChannelPackProtocol()
        {
            this.ConnectionRates = new[] { ChannelPackProtocol.CONNECT_RATE };
            this.LoadRateAuto = ChannelPackProtocol.CONNECT_RATE;
            this.LoadRateFast = ChannelPackProtocol.CONNECT_RATE;
            sm = new StateMachine(this.LoaderStateMachine);

        }

        public bool Initialise(Loader loader, IProvider src, IIOStream device)
        {
            // Only a ChannelPackProvider carries the StdChannelPack this protocol sends; any other
            // source throws.
            if (!(src is ChannelPackProvider)) throw new Exception("Code provider not supported.");
            this.loader = loader;
            this.pack = ((ChannelPackProvider)src).Pack;
            this.device = device;
            this.reader = new IOStreamReader(device);
            this.readBuffer = new List<byte>();
            sm.Reset((int)State.Connect);
            // Total items are labels plus channels plus every scan table entry; e.g. 2 labels, 3
            // channels and one table of 5 give 10, so each confirmation adds 0.1 to completion.
            itotal = (float)pack.Labels.Count + pack.Channels.Count;
            for (int i = 0; i < pack.ScanTables.Length; i++)
            {
                itotal += pack.ScanTables[i].Count;
            }
            // Counters and indexes start from zero for each run.
            icount = 0;
            lidx = 0;
            idx = 0;
            jdx = 0;
            return true;
        }

        public void Execute(MonitoredWorker.Signal signal)
        {
            this.signal = signal;
            // A true result from StateMachineLoop is reported as a timeout and ends the job.
            if (sm.StateMachineLoop())
            {
                signal.QueueError("Timeout waiting for response...");
                signal.Complete();
            }
        }

        Loader loader;
        /// <summary>
        /// idx is the item being sent, lidx the last item whose command was written, and jdx the
        /// scan table; lidx != idx means the next command is due, equal means a reply is awaited.
        /// </summary>
        int lidx = 0, idx = 0, jdx = 0;

        /// <summary>
        /// Called by StateMachine with the current state and substate; the returned value names the
        /// state to be in next, so assigning another State to the local is how a transition is
        /// made. Each state sets sm.Timeout on entry or after each command.
        /// </summary>
        public int LoaderStateMachine(StateMachine sm, int si, SubState ss)
        {
            State state = ((State)si);
            switch (state)
            {
                case State.Connect:
                    switch (ss)
                    {
                        case SubState.Enter:
                            signal.QueueMessage("Connecting to device at " + ConnectionRates[0] + "...");
                            this.SetDataRate(ConnectionRates[0]);
                            // A single CR is the connect probe; the Running substate then waits
                            // for an ok within the 2000 timeout.
                            this.device.WriteByte(ASCII.CR);
                            sm.Timeout = 2000;
                            break;
                        case SubState.Running:
                            if (LoaderTools.TestForOk(false, this.readBuffer, this.signal, this.reader))
                                state = State.Erase;
                            break;
                    }
                    break;
                case State.Erase:                    
                    switch (ss)
                    {
                        case SubState.Enter:
                            signal.QueueMessage("Erasing channels...");
                            this.EraseChannels();
                            // Erasing gets a longer timeout (5000) than the 2000 used for connect,
                            // channels and scan tables.
                            sm.Timeout = 5000;
                            break;
                        case SubState.Running:
                            if (LoaderTools.TestForOk(false, this.readBuffer, this.signal, this.reader))
                                state = State.SendLabels;
                            break;
                    }
                    break;
                case State.SendLabels:
                    switch (ss)
                    {
                        case SubState.Enter:
                            // lidx = -1 differs from idx 0, so the first Running call sends label
                            // 0 at once.
                            lidx = -1;
                            idx = 0;
                            signal.QueueMessage("Prgramming labels...");
                            // An empty label list skips straight to channels without sending
                            // anything.
                            if (this.pack.Labels.Count == 0)
                            {
                                state = State.SendChannel;
                                signal.QueueMessage("No labels for programming.");
                            }
                            break;
                        case SubState.Running:
                            // Send phase: write the command for idx, or move on once every label
                            // has been confirmed.
                            if (lidx != idx)
                            {
                                if (idx != pack.Labels.Count)
                                {
                                    ProgramLabel(idx);
                                    sm.Timeout = 5000;
                                    lidx = idx;
                                }
                                else
                                {
                                    state = State.SendChannel;
                                }
                            }
                            else
                            {
                                //check the response
                                if (LoaderTools.TestForOk(false, this.readBuffer, this.signal, this.reader))
                                {
                                    // Confirmation advances idx, so the next Running call sees
                                    // lidx != idx and sends the following label.
                                    signal.SetCompletion(++icount / itotal);
                                    idx++;
                                }
                            }
                            break;
                    }
                    break;

                case State.SendChannel:
                    switch (ss)
                    {
                        case SubState.Enter:
                            lidx = -1;
                            idx = 0;
                            signal.QueueMessage("Programming channels...");
                            break;
                        case SubState.Running:
                            // Same send and confirm handshake as labels; an empty channel list
                            // moves on at the first Running call.
                            if (lidx != idx)
                            {
                                if (idx != pack.Channels.Count)
                                {
                                    ProgramChannel(idx);
                                    sm.Timeout = 2000;
                                    lidx = idx;
                                }
                                else
                                {
                                    state = State.SendScanTables;
                                }
                            }
                            else
                            {
                                //check the response
                                if (LoaderTools.TestForOk(false, this.readBuffer, this.signal, this.reader))
                                {
                                    signal.SetCompletion(++icount / itotal);
                                    idx++;
                                }
                            }
                            break;
                    }
                    break;

                case State.SendScanTables:
                    switch (ss)
                    {
                        case SubState.Enter:
                            lidx = -1;
                            idx = 0;
                            jdx = 0;
                            signal.QueueMessage("Programming scan tables...");
                            break;
                        case SubState.Running:
                            if (lidx != idx)
                            {
                                // Tables are run in order; when idx reaches a table's count, jdx
                                // moves on and lidx = -1 so the next table's first entry is sent.
                                // Empty tables are passed over with no command.
                                if (jdx != pack.ScanTables.Length)
                                {
                                    if (idx != pack.ScanTables[jdx].Count)
                                    {
                                        ProgramScantable(jdx, idx);
                                        sm.Timeout = 2000;
                                        lidx = idx;
                                    }
                                    else
                                    {
                                        jdx++;
                                        idx = 0;
                                        lidx = -1;
                                    }
                                }
                                else
                                    state = State.Completed;
                            }
                            else
                            {
                                //check the response
                                if (LoaderTools.TestForOk(false, this.readBuffer, this.signal, this.reader))
                                {
                                    signal.SetCompletion(++icount / itotal);
                                    idx++;
                                }
                            }
                            break;
                    }
                    break;

                case State.Completed:
                    signal.QueueMessage("Completed (" + DateTime.Now.ToLongTimeString() + ").");
                    signal.Complete();
                    break;
            }
            return (int)state;
        }

         private void EraseChannels()
        {
            // XEC followed by CR is the erase command; its ok is awaited in the Erase state.
            byte[] erase = "XEC\r".Bytes();
            this.device.Write(erase, 0, erase.Length);
        }

        private void ProgramLabel(int index)
        {
            // Label command: EL, the index through Fixed(3), T, the label text through Upto(20),
            // then CR.
            byte[] plabel = ("EL" + index.Fixed(3) + "T" + pack.Labels[index].Upto(20) + "\r").Bytes();
            this.device.Write(plabel, 0, plabel.Length);
        }

        private void ProgramScantable(int scanTable, int chanIndex)
        {
            StdChannel channel = pack.ScanTables[scanTable][chanIndex];
            // Scan table numbers are 1-based in the command: table index 0 is sent as ES1,
            // followed by A and the channel id through Fixed(4).
            byte[] escan = ("ES" + (scanTable + 1) + "A" + channel.ChannelId.Fixed(4) + "\r").Bytes();
            this.device.Write(escan, 0, escan.Length);
        }

        private void ProgramChannel(int index)
        {
            StdChannel channel = pack.Channels[index];
            // Builds one P command whose fields come in a fixed order, each a letter tag then its
            // value: C id, R receive and T transmit frequencies, Z selcall, S fixed to N, H power,
            // B modulation, L label index and A antenna, ending in CR.
            StringBuilder sb = new StringBuilder("P");
            sb.Append("C" + channel.ChannelId.Fixed(4));
            sb.Append("R" + channel.RxFrequency.Fixed(8));
            sb.Append("T" + channel.TxFrequency.Fixed(8));
            sb.Append('Z');
            {
                switch (channel.SelcallMode)
                {
                    case SelcallMode.Off: sb.Append('N'); break;
                    case SelcallMode.Std: sb.Append('S'); break;
                    case SelcallMode.FleetCall: sb.Append('W'); break;
                    case SelcallMode.RFDS: sb.Append('R'); break;
                    // Silent selcall has no letter here and aborts programming with an exception.
                    case SelcallMode.Silent: throw new Exception("RFDS selcall mode not supported for programming.");
                }
            }
            sb.Append("SN");
            sb.Append("H");
            {
                switch (channel.Power)
                {
                    case Power.Low: sb.Append("L"); break;
                    case Power.Medium: sb.Append("M"); break;
                    case Power.High: sb.Append("H"); break;
                }
            }
            sb.Append("B");
            {
                switch (channel.Modulation)
                {
                    case Modulation.AM: sb.Append("A"); break;
                    case Modulation.LSB: sb.Append("L"); break;
                    case Modulation.USB: sb.Append("U"); break;
                    case Modulation.FM: sb.Append("F"); break;
                    case Modulation.CW: sb.Append("C"); break;
                }
            }
            sb.Append("L" + channel.LabelIndex.Fixed(3));
            sb.Append("A");
            {
                switch (channel.Antenna)
                {
                    case Antenna.One: sb.Append("1"); break;
                    case Antenna.Two: sb.Append("2"); break;
                }
            }            
            sb.Append('\r');

            byte[] programChannel = sb.ToString().Bytes();
            this.device.Write(programChannel, 0, programChannel.Length);
        }
        #region IProtocol Members

        /// <summary>
        /// Does nothing without a device; after changing the rate it waits 200 ms before anything
        /// else is written.
        /// </summary>
        protected void SetDataRate(int rate)
        {
            if (this.device != null)
            {
                this.device.IOCtrl(SERIAL_DATARATE, rate);
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Only the first entry is used, by the Connect state.
        /// </summary>
        public int[] ConnectionRates { get; set; }

        public int LoadRateAuto { get; set; }

        public int LoadRateFast { get; set; }

        #endregion
    }
}
