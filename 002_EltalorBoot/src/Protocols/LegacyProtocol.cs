/*
 * Uploads each section of a provider to a legacy target over a raw serial port, as a polled state
 * machine. Initialise grabs the port from the serial wrapper, disables its servicing, sets a 2 ms
 * read timeout and resets the counters. Execute runs one step: Initialise counts 256-byte blocks
 * across all sections, then for each section the machine connects by probing with byte 42 at
 * alternating rates until it sees 0x21 then CR, sends a six-byte header, waits for erase, streams
 * blocks one CR-acknowledged reply at a time and disconnects. Core (address 0) and application
 * (0x20000) sections follow different paths, and the core path locks the user's cancel between
 * connection and reset. Cancels raised by timeouts or error replies are examined after each step;
 * some return the machine to Connect.
 */
using System;
using System.Linq;
using System.IO;
using Eltalor.IO;
using Eltalor.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

#region SuppressMessages

[assembly: SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Scope = "member", Target = "Eltalor.Loader.Protocols.Protocol.#ConnectionRates()")]
#endregion

namespace Eltalor.Boot.Protocols
{
    /// <summary>
    /// A protocol loader for legacy targets.
    /// </summary>
    public class LegacyProtocol : IProtocol
    {
        #region Declarations

        #region Enums

        /// <summary>
        /// Sub-steps of block sending: Header and Footer are only for application sections, Send
        /// covers middle blocks and core blocks, and Wait waits for the CR after each block.
        /// </summary>
        protected enum SendState { Header, Send, Footer, Wait }
        protected enum State { Initialise, Section, Connect, SendHeader, WaitErase, SendData, WaitCore, Disconnect }
        protected enum LoadType { Core, Source }

        #endregion

        /// <summary>
        /// Sections other than core and application must start on a multiple of this; the start
        /// divided by it gives the header's sector number.
        /// </summary>
        protected const int SECTION_SIZE = 64 * 1024;
        protected const int UPLOAD_RATE_LS = 115200;
        /// <summary>
        /// Start address that marks an application section, which gets the 4-byte length word and
        /// 4-byte footer.
        /// </summary>
        public const int LEGACY_APP_ADDR = 0x20000;//131072;
        /// <summary>
        /// Start address that marks the core section, which must match CORE_SIZE exactly.
        /// </summary>
        public const int LEGACY_CORE_ADDR = 0x00000;
        /// <summary>
        /// Unit of transfer and acknowledgement; codeSize counts blocks of this size.
        /// </summary>
        protected const int BLOCK_SIZE = 256;
        
        /// <summary>
        /// Probes sent at one rate before Connect moves on to the next entry of connectRates.
        /// </summary>
        protected const int BAUDRATE_FLIP = 10;
        /// <summary>
        /// CONNECT_TIMER_INITIAL is the first probe interval, and CONNECT_TIMER_INCREMENT is added
        /// on every rate flip, so the spacing is 20, 24, 28 and so on.
        /// </summary>
        protected const int CONNECT_RETRY_TIMEOUT = 40;
        protected const int CONNECT_TIMER_INITIAL = 20;
        protected const int CONNECT_TIMER_INCREMENT = 4;

        /// <summary>
        /// Values for sm.Timeout per phase; when StateMachineLoop reports true, Execute raises a
        /// cancel.
        /// </summary>
        protected const int CONNECT_TIMEOUT = 20000;
        protected const int HEADER_TIMEOUT = 5000;
        protected const int ERASE_TIMEOUT = 20000;
        protected const int SEND_TIMEOUT = 5000;
        protected const int END_TIMEOUT = 10000;
        private const int DEVICE_TIMEOUT = 0;
        private const int DEVICE_ERROR = 1;
        private const int DEVICE_UNKNOWN = 2;
        /// <summary>
        /// How CheckResponse judges a reply byte: CR accepts CR and ignores others, CROnly cancels
        /// on anything else, and Any accepts every byte except 0x21.
        /// </summary>
        private enum ResponseType { CR, CROnly, Any };

        #endregion

        private Loader loader;
        private StateMachine sm;
        private IProvider src;
        private IIOStream device;
        /// <summary>
        /// The raw port behind the stream; all reads and writes in this class go through it
        /// directly.
        /// </summary>
        private SerialPort sp;
        private MonitoredWorker.Signal signal;

        /// <summary>
        /// -1 so the first Section step increments it to 0.
        /// </summary>
        private int sectionIdx = -1;

        /// <summary>
        /// Blocks in the current section, including the 8 extra bytes for an application section.
        /// </summary>
        private int codeSize;
        /// <summary>
        /// Blocks acknowledged in the current section; reset at each section and at SendData's
        /// start.
        /// </summary>
        private int dataCnt;
        /// <summary>
        /// Blocks over all sections, used as the progress denominator.
        /// </summary>
        private int totalSize;
        /// <summary>
        /// Rate switched to after the header; compared with LoadRateAuto to set the header's 0x10
        /// flag.
        /// </summary>
        private int uploadRate;

        /// <summary>
        /// Copy taken in Initialise, so changing ConnectionRates during a run does not affect the
        /// rotation.
        /// </summary>
        private int[] connectRates;
        private int rateCount;
        
        private int lastRateCnt;

        private Timeout cTimeout = new Timeout();
        private long now;

        /// <summary>
        /// Read buffer for section data; at most 256 bytes are used per read.
        /// </summary>
        private byte[] data = new byte[512];
        /// <summary>
        /// Four bytes appended after application data; Header, Send and Footer split them across
        /// block boundaries as needed.
        /// </summary>
        private byte[] footer = new byte[] { (byte)'G', (byte)'M', (byte)'H', (byte)'!' };

        #region IProtocol Implementation

        public int[] ConnectionRates { get; set; }
        public int LoadRateAuto { get; set; }

        /// <summary>
        /// Defaults to a two-rate probe cycle, 9600 then UPLOAD_RATE_LS, and uploads at
        /// UPLOAD_RATE_LS.
        /// </summary>
        public LegacyProtocol()
        {
            sm = new StateMachine(ProtocolStateMachine);
            ConnectionRates = new int[2] { 9600, UPLOAD_RATE_LS };
            LoadRateAuto = UPLOAD_RATE_LS;
        }

        /// <summary>
        /// Must run before Execute; it resets totalSize to 0, and StateInitialise adds to it, so
        /// skipping this step would make totals accumulate across runs. Always returns true; a
        /// stream of the wrong type fails through the cast.
        /// </summary>
        bool IProtocol.Initialise(Loader loader, IProvider src, IIOStream device)
        {
            this.loader = loader;
            this.src = src;
            this.device = device;

            // The cast throws if the stream is not a EltalorSerialPort. The raw SerialPort is
            // driven here directly.
            Eltalor.IO.Ports.EltalorSerialPort bsp = (Eltalor.IO.Ports.EltalorSerialPort)device;
            this.sp = bsp.sp;
            
            // Servicing is turned off so that this class alone reads the port; the 2 ms timeout
            // makes each MyReadByte a short poll that returns -1 when no byte waits.
            bsp.doSerialPortServicing = false;
            sp.ReadTimeout = 2;

            codeSize = 0;
            dataCnt = 0;
            totalSize = 0;

            sm.Reset((int)State.Initialise);
            sectionIdx = -1;
            
            uploadRate = LoadRateAuto;
            connectRates = (int[])ConnectionRates.Clone();
            rateCount = 0;

            return true;
        }
        #endregion

        #region Special Functions

        /// <summary>
        /// Acts on the raw port directly instead of through the stream. Changing the port name
        /// requires a closed port, so it is closed and reopened only if it was open. Setting the
        /// same baud rate again is skipped. Other messages are ignored.
        /// </summary>
        private void IOCtrl(int message, object data)
        {
            switch (message)
            {
                case (int)IOControl.SetPortDevice:
                    if ((string)data != sp.PortName)
                    {
                        bool wasOpen = sp.IsOpen;
                        sp.Close();
                        sp.PortName = (string)data;
                        if (wasOpen) sp.Open();
                    }
                    break;
                case (int)IOControl.SetBaudRate:
                    if((int)data != sp.BaudRate)
                        sp.BaudRate = (int)data;
                    break;
                case (int)IOControl.DiscardOutBuffer:
                    sp.DiscardOutBuffer();
                    break;
                case (int)IOControl.DiscardInBuffer:
                    sp.DiscardInBuffer();
                    break;
            }
        }

        #endregion
        
        /// <summary>
        /// After a timeout, a Connect timeout cancels with no reason, while any other state cancels
        /// with Others, which the check below can recover from.
        /// </summary>
        void IProtocol.Execute(MonitoredWorker.Signal signal)
        {
            this.signal = signal;

            if (sm.StateMachineLoop())
            {
                signal.QueueError("Timeout waiting for response...");
                if (sm.CurrentState == (int)State.Connect)
                {
                    signal.Cancel();
                }
                else
                {
                    signal.Cancel(MonitoredWorker.WorkerCancelReasons.Others);
                }
            }

            //if something happened at core loading, loader should cancel; the user's own cancel
            //(Owner) always stops.
            if (signal.CancelReason != MonitoredWorker.WorkerCancelReasons.NoCancel && signal.CancelReason != MonitoredWorker.WorkerCancelReasons.Owner)
                switch ((State)sm.CurrentState)
                {
                    case State.SendHeader:
                    case State.WaitErase:
                        sm.Reset((int)State.Connect);
                        signal.Revert();
                        break;
                    case State.Connect:
                        if (signal.CancelReason == MonitoredWorker.WorkerCancelReasons.Critical)
                            signal.Revert();
                        break;
                }
        }

        /// <summary>
        /// Dispatches to one handler per state. Each handler returns the state to run next, and
        /// returning a different value switches state.
        /// </summary>
        private int ProtocolStateMachine(StateMachine sm, int si, SubState ss)
        {

            State state = (State)si;

            switch (state)
            {
                case State.Initialise:
                    state = StateInitialise(sm, state, ss);
                    break;
                case State.Section:
                    state = StateSection(sm, state, ss);
                    break;
                case State.Connect:
                    state = StateConnect(sm, state, ss);
                    break;
                case State.SendHeader:
                    state = StateSendHeader(sm, state, ss);
                    break;
                case State.WaitErase:
                    state = StateWaitErase(sm, state, ss);
                    break;
                case State.SendData:
                    state = StateSendData(sm, state, ss);
                    break;
                // Final wait for the device's CR after the last erase phase; a non-CR byte cancels
                // with Retry.
                case State.WaitCore:
                    switch (ss)
                    {
                        case SubState.Begin:
                            sm.Timeout = ERASE_TIMEOUT;
                            signal.QueueMessage("Writing to memory...");
                            break;
                        case SubState.Execute:
                            if (CheckResponse(signal, MyReadByte(), ResponseType.CROnly))
                                state = State.Disconnect;
                            break;
                    }
                    break;

                case State.Disconnect:
                    switch (ss)
                    {
                        case SubState.Begin:
                            sm.Timeout = END_TIMEOUT;
                            signal.QueueMessage("Device resetting.");
                            // Core sections locked the user's cancel when Connect succeeded; it is
                            // released here once the core has been written.
                            if (realstart == LEGACY_CORE_ADDR) signal.ReleaseCancel();
                            break;
                        case SubState.Execute:
                            // More sections remain, so Section runs again and increments
                            // sectionIdx; after the last one the upload completes.
                            if (sectionIdx != src.Sections.Length-1)
                                state = State.Section;
                            else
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
#pragma warning disable S3776
        /// <summary>
        /// Counts blocks over every section with the same rounding as StateSection. A 1000-byte
        /// application section counts (1000 + 8 + 255) / 256 = 4; a 120832-byte core counts exactly
        /// 472.
        /// </summary>
        private State StateInitialise(StateMachine sm, State state, SubState ss)
        {
            switch (ss)
            {
                case SubState.Begin:
                    for (int i = 0; i < src.Sections.Length; i++)
                        totalSize += (src.Sections[i].Data.Length + (src.Sections[i].Start + src.Sections[i].Offset == LEGACY_APP_ADDR ? 8 : 0) + BLOCK_SIZE - 1) / BLOCK_SIZE;
                    state = State.Section;
                    break;
            }
            return state;
        }

        private int realstart;
        /// <summary>
        /// Selects the next section, checks its start address and size, and computes codeSize. A
        /// failed check queues an error and cancels, and Connect is still returned.
        /// </summary>
        private State StateSection(StateMachine sm, State state, SubState ss)
        {
            switch (ss)
            {
                case SubState.Begin:
                    sectionIdx++;
                    src.SetActiveSection(sectionIdx);
                    src.Seek(0, SeekOrigin.Begin);

                    if (sectionIdx < src.Sections.Length)
                    {
                        // Block count rounds up: an application section of 1000 bytes gives pad
                        // 1008, which is 240 over a whole block, so (1008 + 16) / 256 = 4 blocks.
                        int pad = (int)this.src.Length;


                        // Rate rotation restarts for each section, so every connection begins at
                        // the first rate.
                        rateCount = 0;
                        lastRateCnt = 0;

                        // The effective address decides the path: core at 0, application at
                        // 0x20000, or any other 64 KiB-aligned sector.
                        realstart = src.Sections[sectionIdx].Start + src.Sections[sectionIdx].Offset;

                        if (realstart == LEGACY_APP_ADDR)
                            pad += 8;

                        if (pad % BLOCK_SIZE == 0)
                            codeSize = pad / BLOCK_SIZE;
                        else
                            codeSize = (pad + (BLOCK_SIZE - pad % BLOCK_SIZE)) / BLOCK_SIZE;

                        if (realstart == LEGACY_CORE_ADDR)
                        {
                            // Core upload always uses LoadRateAuto, which leaves the header's 0x10
                            // flag clear.
                            uploadRate = LoadRateAuto;

                            //Match core file size. (Exact 118kb = 120832 bytes)
                            if (this.src.Length != Providers.LegacyBinaryProvider.CORE_SIZE) 
                            {
                                signal.QueueError("Core code size does not match. Must be 118kb.");
                                signal.Cancel();
                            }
                        }
                        else if(realstart % SECTION_SIZE != 0)
                        {
                            signal.QueueError("Section start address must be a boundary of 64kb.");
                            signal.Cancel();
                        }

                        dataCnt = 0;
                        state = State.Connect;
                    }
                    else
                    {
                        //n == sectionCount == overflow
                        signal.QueueError("Section out of bounds or no sections defined.");
                        signal.Cancel();
                    }
                    break;
            }
            return state;
        }

        /// <summary>
        /// Connect-phase state kept across Execute calls: the stopwatch for the elapsed-time
        /// message, the poll clock, the current probe interval, and 0x21 detection.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        private int count;
        private int connectTimeout;
        private State oldState = (State)(-1);
        private SubState oldSubState = unchecked((SubState)(-1));

        private int postShriek;

        /// <summary>
        /// Begin sends a burst of byte 42 at alternating 9600 and UPLOAD_RATE_LS with 1 to 2 ms
        /// gaps. Execute resends byte 42 every connectTimeout and polls a byte roughly every 2 ms.
        /// The device is taken as connected when 0x21 is followed by CR.
        /// </summary>
        private State StateConnect(StateMachine sm, State state, SubState ss)
        {
            switch (ss)
            {
                case SubState.Begin:
                    stopwatch.Reset();
                    stopwatch.Start();
                    count = 0;

                    sm.Timeout = CONNECT_TIMEOUT;
                    signal.QueueMessage("Starting connection at " + connectRates[0] + "...");

                    // Both buffers are cleared so stale bytes are neither sent nor mistaken for a
                    // reply.
                    IOCtrl((int)IOControl.DiscardOutBuffer,null);
                    IOCtrl((int)IOControl.DiscardInBuffer,null);

                    SetDataRate((int)BaudRate.Baud009600);
                    MyWriteByte(42);
                    System.Threading.Thread.Sleep(2);

                    MyWriteByte(42);
                    // The burst ends at UPLOAD_RATE_LS, while rateCount is still 0; the first rate
                    // flip in Execute then switches to connectRates[1].
                    SetDataRate(UPLOAD_RATE_LS);
                    MyWriteByte(42);
                    System.Threading.Thread.Sleep(1);

                    SetDataRate((int)BaudRate.Baud009600);
                    MyWriteByte(42);
                    System.Threading.Thread.Sleep(1);

                    SetDataRate(UPLOAD_RATE_LS);
                    MyWriteByte(42);
                    System.Threading.Thread.Sleep(2);

                    MyWriteByte(42);

                    now = stopwatch.ElapsedMilliseconds;

                    connectTimeout = CONNECT_TIMER_INITIAL;
                    cTimeout.Reset(CONNECT_TIMER_INITIAL);
                    foundExclamation = false;
                    
                    break;
                case SubState.Execute:
                    
                    // Every probe interval one byte 42 is sent. After BAUDRATE_FLIP probes at one
                    // rate, the rate moves on and the interval grows by 4: with two rates, ten
                    // probes at 20, then ten at 24 on the next rate, then 28 back on the first.
                    if (cTimeout.IsTimeout())
                    {

                        if (lastRateCnt >= BAUDRATE_FLIP)
                        {
                            if (++rateCount == connectRates.Length) rateCount = 0;
                            
                            connectTimeout += CONNECT_TIMER_INCREMENT;

                            SetDataRate(connectRates[rateCount]);

                            lastRateCnt = 0;

                            // A half-seen 0x21 is dropped on a rate change, since a following CR
                            // would arrive at a different rate.
                            if (foundExclamation)
                            {
                                foundExclamation = false;
                            }

                        }

                        if (foundExclamation)
                            postShriek++;

                        // Writes byte 42 straight to the port, as MyWriteByte does.
                        sp.Write(new byte[] { 42 },0,1);

                        cTimeout.Reset(connectTimeout);

                        lastRateCnt++;
                        now = stopwatch.ElapsedMilliseconds;
                    }

                    // Polls at most about every 2 ms so that the 2 ms read timeout does not stall
                    // each Execute pass.
                    if (stopwatch.ElapsedMilliseconds > now + 2)
                    {
                        count++;
                        now = stopwatch.ElapsedMilliseconds;
                        
                        if (!foundExclamation)
                        {
                            // A 0x21 takes back one probe from the flip count so the rate is not
                            // changed while the CR is awaited, and it shortens the next probe to
                            // 2.
                            foundExclamation = 0x21 == MyReadByte();

                            if (foundExclamation)
                            {
                                lastRateCnt--;
                                postShriek = 0;
                                cTimeout.Reset(2);
                            }
                        }
                        else
                        {
                            int ch = MyReadByte();
                            // 0x21 followed by CR means connected. For the core section the user's
                            // cancel is locked here, so a core write is not stopped midway.
                            if (ch == ASCII.CR)
                            {
                                if (realstart == LEGACY_CORE_ADDR) signal.LockCancel();
                                state = State.SendHeader;
                            }
                            else if (ch != -1)
                            {
                                foundExclamation = false;
                            }
                        }
                    }
                    break;
                case SubState.End:
                    signal.QueueMessage("Connection established after " + stopwatch.ElapsedMilliseconds.ToString("N0") + " ms");
                    stopwatch.Stop();
                    break;
            }

            return state;
        }

        private void MyWriteByte(byte data)
        {
            sp.Write(new byte[] { data }, 0, 1);
        }

        /// <summary>
        /// Returns the byte, or -1 when none arrives within the read timeout. Any other exception
        /// also returns -1 after queuing an error and cancelling with Others.
        /// </summary>
        private int MyReadByte()
        {
            int data = -1;
            try
            {
                data = sp.ReadByte();
            }
            catch(TimeoutException)
            {
                data = -1;
            }
            catch(Exception e)
            {
                signal.QueueError("Unexpected exception: " + e.Message);
                signal.Cancel(MonitoredWorker.WorkerCancelReasons.Others);
            }
            return data;
        }

        /// <summary>
        /// Sends six bytes: sector, codeSize high, codeSize low, then the bitwise complement of
        /// each. For an application section of 4 blocks at LoadRateAuto, the sector is 0x20000 /
        /// 0x10000 = 2 and the bytes are 02 00 04 FD FF FB.
        /// </summary>
        private State StateSendHeader(StateMachine sm, State state, SubState ss)
        {
            switch (ss)
            {
                case SubState.Begin:
                    byte sector = (byte)(((uploadRate != LoadRateAuto?0x10:0)) + (realstart / SECTION_SIZE));
                    signal.QueueMessage("Sending header [Sector: " + sector + ", Blocks(" + BLOCK_SIZE + " bytes): " + codeSize + "]...");

                    IOCtrl((int)IOControl.DiscardOutBuffer, null);
                    IOCtrl((int)IOControl.DiscardInBuffer, null);

                    MyWriteByte(sector);
                    MyWriteByte((byte)(codeSize >> 8));
                    MyWriteByte((byte)(codeSize & 0xff));
                    MyWriteByte((byte)~sector);
                    MyWriteByte((byte)(~((byte)(codeSize >> 8))));
                    MyWriteByte((byte)(~((byte)(codeSize & 0xff))));
                    sm.Timeout = HEADER_TIMEOUT;

                    break;
                case SubState.Execute:
                    int read = MyReadByte();

                    // Any reply other than 0x21 is accepted. The core goes straight to data; every
                    // other section waits for erase first. The upload rate is set only after the
                    // header is accepted.
                    if (CheckResponse(signal, read, ResponseType.Any))
                    {
                        if (realstart == LEGACY_CORE_ADDR)
                            state = State.SendData;
                        else
                            state = State.WaitErase;

                        SetDataRate(uploadRate);
                    }
                    break;
            }
            return state;
        }

        /// <summary>
        /// Waits for a CR that ends erasing. Application sections go on to send data. All others go
        /// to WaitCore, which includes the core coming back here after its data.
        /// </summary>
        private State StateWaitErase(StateMachine sm, State state, SubState ss)
        {
            switch (ss)
            {
                case SubState.Begin:
                    sm.Timeout = ERASE_TIMEOUT;
                    
                    if(realstart == LEGACY_APP_ADDR)
                        signal.QueueMessage("Erasing target's application...");
                    else
                        signal.QueueMessage("Erasing target's core (Do NOT power off!)...");
                    break;
                case SubState.Execute:
                    if (CheckResponse(signal, MyReadByte(), ResponseType.CROnly))
                    {
                        if (realstart == LEGACY_APP_ADDR)
                            state = State.SendData;
                        else
                            state = State.WaitCore;
                    }
                    break;
            }
            return state;
        }

        private SendState sendstate;

        private bool foundExclamation;
        /// <summary>
        /// Sends one 256-byte block per Send, Header or Footer step, then waits in Wait for a CR
        /// before the next. Any exception, from a read or from a write given a bad count, queues an
        /// error and cancels with Others.
        /// </summary>
        private State StateSendData(StateMachine sm, State state, SubState ss)
        {
            try
            {
                switch (ss)
                {
                    case SubState.Begin:
                        if (realstart == LEGACY_APP_ADDR)
                        {
                            signal.QueueMessage("Sending target's application at " + uploadRate + "...");
                            sendstate = SendState.Header;
                        }
                        else
                        {
                            signal.QueueMessage("Sending target's core at " + uploadRate + "...");
                            //wait at least 0.5 s
                            System.Threading.Thread.Sleep(500);
                            sendstate = SendState.Send;
                        }
                        dataCnt = 0;

                        sm.Timeout = SEND_TIMEOUT;
                        break;
                    
                    case SubState.Execute:
                        {
                            int length;
                            switch (sendstate)
                            {
                                case SendState.Header:
                                    // First application block: a 4-byte length (Length - 1, byte
                                    // order flipped) plus 252 data bytes fills one 256-byte block;
                                    // shorter data fills it with the footer and zero bytes, and
                                    // Footer sends what the block does not hold.
                                    length = this.src.Read(data, 0, 252);
                                    sp.Write(IntExtender.ToByteArray(IntExtender.Flip((int)this.src.Length - 1)), 0, 4);
                                    sp.Write(data, 0, length);
                                    sp.Write(footer, 0, Math.Min(4, 252 - length));
                                    sp.Write(new byte[BLOCK_SIZE], 0, Math.Max(0, 248 - length));

                                    sendstate = SendState.Wait;
                                    break;
                                case SendState.Send:
                                    length = this.src.Read(data, 0, BLOCK_SIZE);
                                    sp.Write(data, 0, length);
                                    // Application data ending 1 to 3 bytes short of a whole block
                                    // fills it with the first footer bytes; Footer sends the rest.
                                    sp.Write(footer, 0, BLOCK_SIZE - length);

                                    sendstate = SendState.Wait;
                                    break;
                                case SendState.Footer:
                                    // Number of footer bytes already written at the end of the
                                    // previous block. For a 1000-byte application section,
                                    // codeSize is 4 and the position is 764 after the header and
                                    // two full blocks, so sent = 3*256 - 4 - 764 = 0. The last 236
                                    // data bytes, 4 footer bytes and 1024 - 1000 - 8 = 16 zero
                                    // bytes then fill 256.
                                    int sent = (codeSize - 1) * BLOCK_SIZE - 4 - (int)this.src.Seek(0, SeekOrigin.Current);
                                    // Zero bytes fill the last block up to codeSize * BLOCK_SIZE,
                                    // less the 4 length and 4 footer bytes codeSize also counts.
                                    byte[] pad = new byte[codeSize * BLOCK_SIZE - this.src.Length - 8];
                                    length = this.src.Read(data, 0, BLOCK_SIZE);
                                    sp.Write(data, 0, length);
                                    sp.Write(footer, sent, 4 - sent);
                                    sp.Write(pad, 0, pad.Length);
                                    sendstate = SendState.Wait;
                                    break;
                                case SendState.Wait:

                                    if (CheckResponse(signal, MyReadByte(), ResponseType.CROnly))
                                    {
                                        // Each CR counts one block. The application's last block
                                        // goes through Footer. After codeSize blocks, an
                                        // application section disconnects and the core returns to
                                        // WaitErase.
                                        dataCnt++;
                                        signal.SetCompletion((float)dataCnt / (float)totalSize);

                                        if (dataCnt == codeSize - 1 && realstart == LEGACY_APP_ADDR)
                                            sendstate = SendState.Footer;
                                        else if (dataCnt == codeSize)
                                        {
                                            if (realstart == LEGACY_APP_ADDR)
                                                state = State.Disconnect;
                                            else
                                                state = State.WaitErase;
                                        }
                                        else
                                        {
                                            sendstate = SendState.Send;
                                            // Fixed 20 ms pause between blocks; it reuses the
                                            // connect interval constant.
                                            System.Threading.Thread.Sleep(CONNECT_TIMER_INITIAL);
                                        }
                                        // The send timeout restarts after each acknowledged block,
                                        // so it limits one block, not the whole section.
                                        sm.Timeout = SEND_TIMEOUT;
                                    }
                                    break;
                            }
                            
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                signal.QueueError("Sending data have exception " + e.Message);
                signal.Cancel(MonitoredWorker.WorkerCancelReasons.Others);
            }
            return state;
        }
#pragma warning restore S3776
        #region Serial Port Handling

        /// <summary>
        /// Unlike the DSP protocol, there is no settling pause after a rate change.
        /// </summary>
        protected void SetDataRate(int rate)
        {
            IOCtrl((int)IOControl.SetBaudRate, rate);
        }

        /// <summary>
        /// -1 (no byte yet) returns false and has no other effect. 0x21 always means an error: it
        /// queues a message and cancels with Critical, which Execute may turn into a reconnect.
        /// </summary>
        private bool CheckResponse(MonitoredWorker.Signal signal, int ch, ResponseType rt)
        {
            bool ret = false;

            if (ch == -1) return ret;

            if (ch == 0x21)
            {
                signal.QueueError("Device responded with error.");
                signal.Cancel(MonitoredWorker.WorkerCancelReasons.Critical);
            }
            else
                switch (rt)
                {
                    case ResponseType.CR://0x0D - \r
                        if (ch == ASCII.CR)
                            ret = true;
                        break;
                    case ResponseType.CROnly:
                        if (ch == ASCII.CR)
                            ret = true;
                        else
                        {
                            signal.QueueError("Unexpected response from device: " + StringExtender.ToAsciiAN(new byte[] { (byte)ch }));
                            // A wrong byte where only CR is allowed cancels with Retry, shown as
                            // an alphanumeric rendering of the byte.
                            signal.Cancel(MonitoredWorker.WorkerCancelReasons.Retry);
                        }
                        break;
                    case ResponseType.Any:
                        ret = true;
                        break;
                }
            return ret;
        }

        #endregion
    }

}
