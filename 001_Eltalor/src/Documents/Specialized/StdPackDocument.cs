/*
 * Maps a StdChannelPack onto three XML string tables and back, using XmlTableDocument for file
 * access. The constructor registers string converters for four enum types, creates empty Channels,
 * Labels and ScanTables tables in that order, and sets IsAlwaysChanged. Writing copies the pack
 * into the tables before the base class serializes them. Reading lets the base class rebuild the
 * tables from the file and then copies them into the pack by table position.
 */
using System;
using Eltalor.Data.B2050;
using Eltalor.Documents.Standard;
using Eltalor.Data;

namespace Eltalor.Documents.Specialized
{
    public class StdPackDocument : XmlTableDocument
    {
        /// <summary>
        /// In-memory model; the tables mirror it only during reads and writes.
        /// </summary>
        StdChannelPack pack;

        StringTable labels;
        StringTable channels;
        StringTable scanTables;

        /// <summary>
        /// Each converter writes the enum name and parses it back case-insensitively, so a name
        /// that differs only in case still reads; an unknown name makes Enum.Parse throw.
        /// </summary>
        public StdPackDocument(String path)
            : base(path)
        {
            // Configure the serializers 
            StringSerializer.AddConverter(typeof(Antenna), new ConverterPair<Antenna, string>(
                obj => obj.ToString(),
                str => (Antenna)Enum.Parse(typeof(Antenna), str, true)));
            StringSerializer.AddConverter(typeof(Modulation), new ConverterPair<Modulation, String>(
               obj => obj.ToString(),
               str => (Modulation)Enum.Parse(typeof(Modulation), str, true)));
            StringSerializer.AddConverter(typeof(Power), new ConverterPair<Power, String>(
               obj => obj.ToString(),
               str => (Power)Enum.Parse(typeof(Power), str, true)));
            StringSerializer.AddConverter(typeof(SelcallMode), new ConverterPair<SelcallMode, String>(
               obj => obj.ToString(),
               str => (SelcallMode)Enum.Parse(typeof(SelcallMode), str, true)));

            pack = new StdChannelPack();

            // The document is marked changed after every open and save, so Save stays enabled.
            IsAlwaysChanged = true;

            CreatePackTables();
        }

        public StdPackDocument()
            : this("")
        {
        }

        protected override bool ReadFromStream(System.IO.Stream stream)
        {
            // The base read clears these tables and builds new ones from the file, which is why
            // TableToPack rebinds the fields to the loaded tables.
            CreatePackTables();
            if (!base.ReadFromStream(stream))
                return false;
            TableToPack();
            return true;
        }

        protected override bool WriteToStream(System.IO.Stream stream)
        {
            PackToTable();
            return base.WriteToStream(stream);
        }

        public StdChannelPack Pack { get { return pack; } }

        /// <summary>
        /// Creation order here is the order the tables are written, which matches the positions
        /// TableToPack reads.
        /// </summary>
        private void CreatePackTables()
        {
            // Drops every table, including any loaded earlier, before recreating the three.
            Clear();

            channels = CreateTable("Channels");
            channels.Columns.Add("Id", typeof(int));
            channels.Columns.Add("LabelIndex", typeof(int));
            channels.Columns.Add("Tx", typeof(int));
            channels.Columns.Add("Rx", typeof(int));
            channels.Columns.Add("Power", typeof(Power));
            channels.Columns.Add("Antenna", typeof(Antenna));
            channels.Columns.Add("Modulation", typeof(Modulation));
            channels.Columns.Add("SelcallMode", typeof(SelcallMode));
            channels.Columns.Add("ScanTables", typeof(String));

            labels = CreateTable("Labels");
            labels.Columns.Add("Index", typeof(int));
            labels.Columns.Add("Label", typeof(String));

            scanTables = CreateTable("ScanTables");
            scanTables.Columns.Add("Index", typeof(int));
            scanTables.Columns.Add("Name", typeof(string));
        }

        protected void PackToTable()
        {
            int i;

            labels.Clear();
            // The Index column holds the list position; reading ignores it and relies on row
            // order.
            for (i = 0; i < pack.Labels.Count; i++)
                labels.AddRow(new object[] { i, pack.Labels[i] });

            channels.Clear();
            for (i = 0; i < pack.Channels.Count; i++)
            {
                StdChannel c = pack.Channels[i];
                // Values must follow the column order defined above; ScanTables is stored in its
                // string form and restored with Parse.
                channels.AddRow(new object[] { c.ChannelId, c.LabelIndex, c.TxFrequency, c.RxFrequency, c.Power, c.Antenna, c.Modulation, c.SelcallMode, c.ScanTables.ToString() });
            }

            scanTables.Clear();
            // One row per entry of the pack's scan-table array, holding only its name.
            for (i = 0; i < pack.ScanTables.Length; i++)
                scanTables.AddRow(new object[] { i, pack.ScanTables[i].Name });
        }

        protected void TableToPack()
        {
            // Tables are picked by position in the file: 0 channels, 1 labels, 2 scan tables.
            // The pack is emptied first, so a second Open replaces its contents.
            pack.Clear();
            labels = Tables[1];
            for (int i = 0; i < labels.Count; i++)
                pack.Labels.Add((String)labels[i]["Label"]);

            scanTables = Tables[2];
            // Iterates the pack's own array length, so the file must hold at least that many
            // scan-table rows; extra rows are ignored.
            for (int i = 0; i < pack.ScanTables.Length; i++)
                pack.ScanTables[i].Name = (String)scanTables[i]["Name"];

            channels = Tables[0];
            for (int i = 0; i < channels.Count; i++)
            {
                StdChannel c = new StdChannel();
                // The casts rely on the column converters having produced int and enum values for
                // these cells.
                c.ChannelId = (int)channels[i]["Id"];
                c.LabelIndex = (int)channels[i]["LabelIndex"];
                c.TxFrequency = (int)channels[i]["Tx"];
                c.RxFrequency = (int)channels[i]["Rx"];
                c.Power = (Power)channels[i]["Power"];
                c.Antenna = (Antenna)channels[i]["Antenna"];
                c.Modulation = (Modulation)channels[i]["Modulation"];
                c.SelcallMode = (SelcallMode)channels[i]["SelcallMode"];
                c.ScanTables.Parse((string)channels[i]["ScanTables"]);
                pack.Channels.Add(c);
                // Each channel is added to the pack before UpdateScanTables is called with it.
                pack.UpdateScanTables(c);
            }
        }
    }
}
