/*
 * Holds channel settings with defaults: the base channel keeps the transmit and receive frequency,
 * power, antenna and modulation, and StdChannel adds an id, a label index, a call mode and
 * scan-table membership.
 */
namespace Eltalor.Data.B2050
{
    public class Channel
    {
        public Channel()
        {
            TxFrequency = 8000000;
            RxFrequency = 8000000;
            this.Power = Power.Low;
            this.Antenna = Antenna.Main;
            this.Modulation = Modulation.USB;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so power, antenna and modulation keep
        /// their defaults and only the two frequencies are replaced.
        /// </summary>
        public Channel(int txf, int rxf) : this()
        {
            TxFrequency = txf;
            RxFrequency = rxf;
        }


        public int TxFrequency { get; set; }
        public int RxFrequency { get; set; }
        public Power Power { get; set; }
        public Antenna Antenna { get; set; }
        public Modulation Modulation { get; set; }


    }




    public class StdChannel : Channel
    {
        public StdChannel() : this(0,8000000,8000000) { }

        public StdChannel(int channelId, int tx, int rx) : base(tx, rx)
        {
            ChannelId = channelId;
            this.SelcallMode = SelcallMode.None;
            ScanTables = new ScantableGroup();
            LabelIndex = -1;
        }

        public int ChannelId { get; set; }
        public int LabelIndex { get; set; }
        /// <summary>
        /// The group is created once per channel and cannot be swapped, so membership changes go
        /// through its indexer, Clear or Parse.
        /// </summary>
        public ScantableGroup ScanTables { get; private set; }
        public SelcallMode SelcallMode { get; set; }
    }
}
