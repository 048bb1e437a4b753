/*
 * Drives a serial firmware upload to a DSP target as a polled state machine of four phases:
 * connect, erase, send and finish. Initialise binds the loader, data provider and serial stream,
 * resets counters and puts the machine in Connect; each later Execute call advances it one step
 * through StateMachineLoop. Connect and Finish repeatedly send a carriage return and rotate
 * through ConnectionRates until LoaderTools.TestForOk succeeds. Erase announces the byte count,
 * and Send writes section 0 in fixed-size chunks at LoadRateAuto while reporting progress through
 * the shared signal. A machine timeout turns into a queued error and a cancel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Eltalor.Boot.Protocols;
using System.Diagnostics.CodeAnalysis;
using Eltalor.IO.Ports;
using Eltalor.Threading;
using Eltalor.IO;
using System.Windows.Forms;
using System.Threading;
using Timeout = Eltalor.Threading.Timeout;

#region SuppressMessages
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Scope = "member", Target = "Eltalor.Boot.Protocols.LegacyDSPes.Protocol.#ProtocolStateMachine(Eltalor.Threading.StateMachine,Eltalor.Threading.SubState)")]
#endregion

namespace Eltalor.Boot.Protocols
{
    /// <summary>
    /// Initialise must be called before Execute, because the state handlers use signal, device,
    /// reader and readBuffer, which are set only there and in Execute.
    /// </summary>
    public class LegacyDSPProtocol : IProtocol
    {
        #region Declarations
        
        /// <summary>
        /// Phases in the order they run; the state machine handler returns one of these as an int
        /// to move on.
        /// </summary>
        protected enum State
        {
            Connect,
            Erase,
            Send,
            Finish
        }

        /// <summary>
        /// Rate used for the connection cycle's second entry, for LoadRateAuto and for LoadRateFast
        /// by default.
        /// </summary>
        protected const int UPLOAD_RATE_LS = 115200;
        /// <summary>
        /// Number of retry ticks spent at one connection rate before moving to the next entry of
        /// ConnectionRates.
        /// </summary>
        protected const int BAUDRATE_FLIP = 2;
        /// <summary>
        /// Interval handed to cTimeout between carriage-return retries while connecting.
        /// </summary>
        protected const int CONNECT_RATE = 500;
        
        /// <summary>
        /// Values assigned to sm.Timeout on entering each phase; StateMachineLoop reporting true is
        /// treated as a timeout by Execute.
        /// </summary>
        protected const int CONNECT_TIMEOUT = 10000;
        protected const int ERASE_TIMEOUT = 1000;
        protected const int SEND_TIMEOUT = 1000;
        protected const int END_TIMEOUT = 60000;
        protected const int SYNC_TIMEOUT = 1000;

        #endregion

        private Loader loader;
        private StateMachine sm;
        private IProvider src;
        private IIOStream device;
        private Eltalor.IO.IOStreamReader reader;
        private MonitoredWorker.Signal signal;

        /// <summary>
        /// Chunk size for Send; with a 2500-byte image the writes are 1000, 1000 and 500 bytes.
        /// </summary>
        private int partWidth = 1000;   //The number of bytes to be sent per write
        /// <summary>
        /// Chunks already written; also the chunk index that sets the write offset sendCnt *
        /// partWidth.
        /// </summary>
        private int sendCnt;            //The current count.
        /// <summary>
        /// Chunk count, ceil(Length / partWidth); Send moves to Finish when sendCnt reaches it.
        /// </summary>
        private int total;            //The total number of loops
        

        /// <summary>
        /// Index into ConnectionRates of the rate currently in use while connecting or
        /// synchronising; wraps to 0 past the last entry.
        /// </summary>
        private int rateCount;
        
        //Anomaly correction
        private int lastRateCnt;
        /// <summary>
        /// Retry timer for the connect and synchronise loops, restarted after every resend.
        /// </summary>
        private Timeout cTimeout = new Timeout();

        /// <summary>
        /// Receive buffer shared by every TestForOk call and kept across states; it is created anew
        /// only in Initialise.
        /// </summary>
        private List<byte> readBuffer;   //A private buffer

        #region IProtocol Implementation

        public int[] ConnectionRates
        {
            get;
            set;
        }

        public int LoadRateAuto
        {
            get;
            set;
        }

        public int LoadRateFast
        {
            get;
            set;
        }


        /// <summary>
        /// Defaults to a two-rate connection cycle, 9600 then UPLOAD_RATE_LS; callers may replace
        /// ConnectionRates before Initialise.
        /// </summary>
        public LegacyDSPProtocol()
        {
            sm = new StateMachine(DspLoaderStateMachine);

            ConnectionRates = new int[2] { 9600, UPLOAD_RATE_LS };
            LoadRateAuto = UPLOAD_RATE_LS;
            LoadRateFast = UPLOAD_RATE_LS;
        }

        /// <summary>
        /// Binds the collaborators and resets counters so the same instance can run another upload.
        /// Always returns true; a stream of the wrong type fails through the cast instead.
        /// </summary>
        public bool Initialise(Loader loader, IProvider src, IIOStream device)
        {
            this.loader = loader;
            this.src = src;
            this.device = device;
            this.reader = new IOStreamReader(device);
            this.readBuffer = new List<byte>();

            // The cast throws if the stream is not a EltalorSerialPort; this protocol only works
            // over that port type.
            EltalorSerialPort bsp = (EltalorSerialPort)device;
            bsp.doSerialPortServicing = true;
            // On System.IO.Ports.SerialPort, -1 means reads wait without a time limit.
            bsp.sp.ReadTimeout = -1;

            // Only section 0 is used: the chunk count comes from its Length and Send writes from
            // Sections[0].Data.
            src.SetActiveSection(0);
            sendCnt = 0;
            // Float ceiling of the division; for Length 2500 it gives 3, for Length 2000 exactly
            // 2.
            total = (int)Math.Ceiling((float)src.Length / (float)partWidth);
            rateCount = 0;

            // Sets the starting phase; the first Execute then runs Connect's Begin substate.
            sm.Reset((int)State.Connect);

            return true;
        }

        /// <summary>
        /// Each call runs the state machine once through StateMachineLoop; the signal is stored
        /// first because the handlers report through it.
        /// </summary>
        public void Execute(MonitoredWorker.Signal signal)
        {
            this.signal = signal;

            if (sm.StateMachineLoop())
            {
                signal.QueueError("Timeout waiting for response...");
                signal.Cancel();
            }
        }

        #endregion

        /// <summary>
        /// Begin sets up a phase, Execute polls it, and End, used only in Erase, runs on the way
        /// out. Returning a different state than the one passed in switches phase.
        /// </summary>
        public int DspLoaderStateMachine(StateMachine sm, int si, SubState ss)
        {

            State state = (State)si;

            switch (state)
            {
                case State.Connect:
                    switch (ss)
                    {
                        case SubState.Begin:
                            signal.QueueMessage("Starting connection at " + ConnectionRates[0] + "...");
                            
                            // Connection always starts at the first configured rate, regardless of
                            // where rateCount stands.
                            SetDataRate(ConnectionRates[0]);

                            device.WriteByte(ASCII.CR);

                            // Starting at 1 means the first rate gets one resend before flipping;
                            // from then on each rate gets two CRs per cycle. Trace with rates 9600
                            // and 115200: the CR is sent at 9600; the first tick resends,
                            // lastRateCnt becomes 2; the second tick switches to 115200, resets to
                            // 0 and resends, giving 1; the third tick resends, giving 2; the
                            // fourth goes back to 9600.
                            lastRateCnt = 1;
                            cTimeout.Reset(CONNECT_RATE);

                            sm.Timeout = CONNECT_TIMEOUT;

                            break;
                        case SubState.Execute:
                            #region Anomaly correction

                            // Retry path: runs once per CONNECT_RATE interval until TestForOk
                            // succeeds or the machine's CONNECT_TIMEOUT expires.
                            if(cTimeout.IsTimeout())
                            {

                                if (lastRateCnt == BAUDRATE_FLIP)
                                {
                                    if(++rateCount == ConnectionRates.Length)
                                    {
                                        rateCount = 0;
                                    }
                                    SetDataRate(ConnectionRates[rateCount]);
                                    lastRateCnt = 0;
                                }

                                //Anomaly correction
                                IOCtrl((int)IOControl.DiscardOutBuffer, null);
                                device.WriteByte(ASCII.CR);
                                
                                cTimeout.Reset();

                                lastRateCnt++;
                            }
                            #endregion

                        
                            // TestForOk is polled on every Execute pass, not just after a resend,
                            // so a reply is seen as soon as it arrives.
                            if (LoaderTools.TestForOk(true, readBuffer, signal, reader))
                            {
                                state = State.Erase;
                            }

                            break;
                    }
                    
                    break;
                case State.Erase:
                    switch (ss)
                    {
                        case SubState.Begin:
                            signal.QueueMessage("Erasing DSP code...");

                            // Erase command is "SD", the byte count as at least five zero-padded
                            // digits, and a carriage return; a 2500-byte image gives "SD02500\r".
                            byte[] cmd = new ASCIIEncoding().GetBytes("SD" + src.Length.ToString("D5") + "\r");
                            sm.Timeout = ERASE_TIMEOUT;
                            device.Write(cmd, 0, cmd.Length);

                            break;
                        case SubState.Execute:
                            if (LoaderTools.TestForOk(true, readBuffer, signal, reader))
                            {
                                state = State.Send;
                            }
                            break;
                        // Switches to the upload rate while leaving Erase, so Send starts at
                        // LoadRateAuto.
                        case SubState.End:
                            SetDataRate(LoadRateAuto);
                            break;
                    }

                    break;
                case State.Send:
                    switch (ss)
                    {
                        case SubState.Begin:
                            signal.QueueMessage("Sending DSP code at " + LoadRateAuto + "...");
                            break;
                        case SubState.Execute:
                            // The send timeout is restarted for each chunk, since Execute runs
                            // once per chunk.
                            sm.Timeout = SEND_TIMEOUT;

                            // Chunk length is partWidth or whatever remains; for Length 2500 the
                            // third pass sends 2500 - 2000 = 500 bytes.
                            int count = (src.Length - (sendCnt * partWidth) > partWidth) ? partWidth : (int)src.Length - (sendCnt * partWidth);
                                device.Write(src.Sections[0].Data, (sendCnt * partWidth), count);

                            // Fixed pause after every chunk; with 1000-byte chunks, each chunk
                            // costs at least 150 ms plus line time.
                            Thread.Sleep(150);

                            // The increment also drives progress: after the third of three chunks,
                            // completion is 3/3 and the phase becomes Finish.
                            if((++sendCnt) == total)
                                state = State.Finish;

                            signal.SetCompletion((float)sendCnt / (float)total);

                            break;
                    }

                    break;
                case State.Finish:
                    switch (ss)
                    {
                        // Synchronising repeats the Connect retry loop at the first configured
                        // rate, with a longer END_TIMEOUT and a one-second pause before polling.
                        case SubState.Begin:
                            signal.QueueMessage("Synchronising...");

                            SetDataRate(ConnectionRates[0]);

                            device.WriteByte(ASCII.CR);

                            lastRateCnt = 1;
                            // A fixed 1000 is used here instead of CONNECT_RATE, so resends are
                            // spaced farther apart than during Connect.
                            cTimeout.Reset(1000);

                            sm.Timeout = END_TIMEOUT;
                            Thread.Sleep(1000);

                            break;
                        case SubState.Execute:

                            #region Anomaly correction

                            if (cTimeout.IsTimeout())
                            {

                                if (lastRateCnt == BAUDRATE_FLIP)
                                {
                                    
                                    // rateCount is not reset on entering Finish, so the rotation
                                    // continues from the index Connect last used.
                                    if (++rateCount == ConnectionRates.Length)
                                    {
                                        rateCount = 0;
                                    }
                                    SetDataRate(ConnectionRates[rateCount]);
                                    lastRateCnt = 0;
                                }

                                //Anomaly correction
                                IOCtrl((int)IOControl.DiscardOutBuffer, null);
                                device.WriteByte(ASCII.CR);

                                cTimeout.Reset();

                                lastRateCnt++;
                            }
                            #endregion

                            // The first OK after upload completes the signal; the state stays
                            // Finish.
                            if (LoaderTools.TestForOk(true, readBuffer, signal, reader))
                            {
                                signal.QueueMessage("Completed (" + DateTime.Now.ToLongTimeString() + ").");
                                signal.Complete();
                            }
                            break;
                    }
                    

                    break;
            }

            return (int)state;
        }

        /// <summary>
        /// Does nothing without a device; after changing rate it pauses 200 ms, which adds to every
        /// rate flip in the retry loops.
        /// </summary>
        protected void SetDataRate(int rate)
        {
            if (device != null)
            {
                device.IOCtrl((int)IOControl.SetBaudRate, rate);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Forwards a control message to the stream, skipped when no device is bound.
        /// </summary>
        protected void IOCtrl(int message, object data)
        {
            if (device != null)
            {
                device.IOCtrl(message, data);
            }
        }
    }
}
