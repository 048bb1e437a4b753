/*
 * Manages channels with shared labels and eight scan tables, and keeps several views in step.
 * ChannelCollection holds the display-ordered list, a sorted id set and an id lookup, and each
 * ScanTableChannelCollection holds a member list. A channel's own ScanTables flags decide its
 * table membership. A table's Add and Remove set and clear the flag, and ChannelCollection.Add and
 * Insert call UpdateScanTables so the lists follow the flags. Labels are stored once in Labels and
 * referenced by position from each channel, with -1 meaning no label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using Eltalor.Collections;

namespace Eltalor.Data.B2050
{
    public class StdChannelPack
    {
        public StdChannelPack()
        {
            this.Channels = new ChannelCollection(this);
            this.Labels = new List<string>();

            // There are always eight tables, indexed 0 to 7, and UpdateScanTables reads the same
            // eight indexes of each channel's flags.
            this.ScanTables = new ScanTableChannelCollection[8];
            for (int i = 0; i < 8; ++i)
                this.ScanTables[i] = new ScanTableChannelCollection(i, this);
        }

        public ChannelCollection Channels { get; private set; }
        public List<string> Labels { get; private set; }
        public ScanTableChannelCollection[] ScanTables { get; private set; }
        
        public StdChannel AddChannel(string label, int txf, int rxf, params int[] tables)
        {
            StdChannel channel = new StdChannel(Channels.GetNextChannelId(), txf, rxf);

            // Each entry in tables must be 0 to 7. Adding to a table sets the channel's flag for
            // it, and the UpdateScanTables call made by Channels.Add then keeps exactly the
            // flagged tables.
            if (tables != null)
            for (int i = 0; i < tables.Length; ++i)
                    ScanTables[tables[i]].Add(channel);

            this.SetChannelLabel(channel, label);
            this.Channels.Add(channel);
            return channel;
        }

        public StdChannel InsertChannel(int index, string label, int txf, int rxf, params int[] tables)
        {
            StdChannel channel = new StdChannel(Channels.GetNextChannelId(), txf, rxf);

            if (tables != null)
            for (int i = 0; i < tables.Length; ++i)
                    ScanTables[tables[i]].Add(channel);

            this.SetChannelLabel(channel, label);
            // The list position comes from index while the id still comes from the gap search, so
            // position and id are unrelated.
            this.Channels.Insert(index, channel);
            return channel;
        }

        /// <summary>
        /// Brings every table in line with the channel's flags. Add skips a channel already listed
        /// and Remove ignores one not listed, so repeating the call changes nothing.
        /// </summary>
        public void UpdateScanTables(StdChannel channel)
        {
            for (int i = 0; i < ScanTables.Length; ++i)
                if (channel.ScanTables[i])
                    ScanTables[i].Add(channel);
                else ScanTables[i].Remove(channel);
        }

        /// <summary>
        /// Set the label for a channel. If the given label exists it will be reused 
        /// otherwise it will be added to the channel labels.
        /// </summary>
        /// <param name="chan">Channel to set label for.</param>
        /// <param name="label">Label set for channel.</param>
        public void SetChannelLabel(StdChannel chan , string label)
        {
            // Null and empty both give -1. Otherwise the first equal string in Labels is reused,
            // so two channels labelled "A" share one index.
            if (label != null && label != "")
            {
                int labelIndex = Labels.IndexOf(label);

                if (labelIndex == -1)
                {
                    labelIndex = Labels.Count;
                    Labels.Add(label);
                }

                chan.LabelIndex = labelIndex;

            }
            else chan.LabelIndex = -1;
        }

        /// <summary>
        /// Eliminate un-used labels.
        /// </summary>
        public void CleanLabels()
        {
            // Example: Labels [a, b, c] with channels using 0 and 2 counts [1, 0, 1], maps 0 to 0
            // and 2 to 1, and leaves Labels [a, c].
            List<string> tmpLabels = new List<string>();
            int[] indexCount = new int[this.Labels.Count];

            for (int i = 0; i < this.Channels.Count; ++i)
                if (this.Channels[i].LabelIndex > -1)
                    indexCount[this.Channels[i].LabelIndex]++;

            for (int i = 0; i < indexCount.Length; ++i)
                if (indexCount[i] > 0)
                {
                    // indexCount is reused as an old-to-new map: each used slot is overwritten
                    // with its position in tmpLabels.
                    indexCount[i] = tmpLabels.Count;
                    tmpLabels.Add(this.Labels[i]);
                }

            for (int i = 0; i < this.Channels.Count; ++i)
                if (this.Channels[i].LabelIndex > -1)
                    this.Channels[i].LabelIndex = indexCount[this.Channels[i].LabelIndex];
            this.Labels.Clear();
            this.Labels.AddRange(tmpLabels);
        }

        /// <summary>
        /// Clear everyting.
        /// </summary>
        public void Clear()
        {
            // Channels.Clear does not touch scan tables, so each table is cleared too, which also
            // resets the flags of the channels it lists.
            Channels.Clear();
            for (int i = 0; i < this.ScanTables.Length; ++i)
                this.ScanTables[i].Clear();
            this.Labels.Clear();
        }

        /// <summary>
        /// Collection of channels.
        /// </summary>
        public class ChannelCollection : IEnumerable<StdChannel>
        {
            /// <summary>
            /// The collections below hold the same channels: channels in display order, channelIds
            /// as the sorted id set used by the gap search, and channelById for lookup by id. Add,
            /// Insert, Pop, ReassignId and Clear update them together.
            /// </summary>
            private StdChannelPack owner;
            List<StdChannel> channels = new List<StdChannel>();
            SortedList<int> channelIds = new SortedList<int>();
            Dictionary<int, StdChannel> channelById = new Dictionary<int, StdChannel>();
            
            public ChannelCollection(StdChannelPack owner)
            {
                this.owner = owner;
            }

            public StdChannel this[int index] { get { return channels[index]; } }

            public StdChannel GetChannel(int channelId) { return channelById[channelId]; }
            public bool Contains(StdChannel channel) { return channels.Contains(channel); }
            public bool ContainsId(int channelId) { return channelIds.Contains(channelId); }
            public int Count { get { return channels.Count; } }
            /// <summary>
            /// Walks the sorted ids and returns one above the last id before the first gap. Ids 1,
            /// 2, 4 give 3; ids 1, 2, 3 give 4; no ids give 1. Using channels.Count as the bound
            /// relies on channelIds holding the same number of entries.
            /// </summary>
            public int GetNextChannelId()
            {
                int lastId = 0;
                int id = 0;
                for (int i = 0; i < channels.Count; ++i)
                {
                    id = channelIds[i];
                    if (id-lastId > 1)
                        break;
                    lastId = id;
                }

                return lastId + 1;
            }

            public void Add(StdChannel channel)
            {
                // channelIds.Add runs first and throws on a duplicate id before the list or
                // dictionary changes.
                channelIds.Add(channel.ChannelId);
                channels.Add(channel);
                channelById.Add(channel.ChannelId, channel);
                owner.UpdateScanTables(channel);
            }

            public void Insert(int index, StdChannel channel)
            {
                channelIds.Add(channel.ChannelId);
                channels.Insert(index, channel);
                channelById.Add(channel.ChannelId, channel);
                owner.UpdateScanTables(channel);
            }

            /// <summary>
            /// Drops the channel from the list and both id collections but leaves scan tables
            /// alone; Remove adds that step.
            /// </summary>
            private bool Pop(StdChannel channel)
            {
                bool removed = channels.Remove(channel);
                if (removed)
                {
                    channelById.Remove(channel.ChannelId);
                    channelIds.Remove(channel.ChannelId);
                }
                return removed;
            }

            public bool Remove(StdChannel channel)
            {
                if (Pop(channel))
                {
                    // Removing from each table also clears that table's flag on the channel, so a
                    // channel added again joins only the tables flagged again.
                    for (int i = 0; i < owner.ScanTables.Length; ++i)
                        owner.ScanTables[i].Remove(channel);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Out-of-range indexes are ignored. Example: for [A, B, C], Move(0, 2) removes A to
            /// give [B, C], then inserts it at 2 to give [B, C, A]. Ids are unchanged.
            /// </summary>
            public void Move(int from, int to)
            {
                if (from < channels.Count && to < channels.Count &&
                    from >= 0 && to >= 0)
                {
                    StdChannel tmp = channels[from];
                    channels.RemoveAt(from);
                    channels.Insert(to, tmp);
                }
            }

            public void ReassignId(int oldId, int newId)
            {
                // Equal ids return here before the existence check, so ReassignId(x, x) succeeds
                // even for an unknown x.
                if (oldId == newId) return;

                // Both checks run before any change, so a rejected reassignment leaves everything
                // as it was. List position and table membership never change here.
                if (!ContainsId(oldId))
                    throw new Exception("Channel Id does not exist.");
                if (ContainsId(newId))
                    throw new Exception("Channel Id is already in use.");

                StdChannel channel = this.channelById[oldId];
                channel.ChannelId = newId;
                this.channelById.Remove(oldId);
                this.channelById.Add(newId, channel);

                channelIds.Remove(oldId);
                channelIds.Add(newId);
            }

            public void RemoveAt(int index)
            {
                Remove(channels[index]);
            }

            public int IndexOf(StdChannel channel)
            {
                return channels.IndexOf(channel);
            }

            public void Clear()
            {	
                channels.Clear();
                channelIds.Clear();
                channelById.Clear();
            }

            #region IEnumerable<Channel> Members

            public IEnumerator<StdChannel> GetEnumerator()
            {
                return channels.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return channels.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// One scan table: its channels in insertion order plus its index into each channel's
        /// flags.
        /// </summary>
        public class ScanTableChannelCollection : IEnumerable<StdChannel>
        {
            private StdChannelPack owner;
            private int index;
            List<StdChannel> channels = new List<StdChannel>();
            
            public ScanTableChannelCollection(int index, StdChannelPack owner)
            {
                this.Name = "";
                this.index = index;
                this.owner = owner;
            }

            public System.Collections.ICollection GetCollection() {  return channels; }

            public StdChannel this[int index] { get { return channels[index]; } }
            public int Index { get { return index; } }
            public string Name { get; set; }

            public int Count { get { return channels.Count; } }

            public void Add(StdChannel channel) 
            { 
                // The flag is set even when the channel is already listed; the Contains check
                // keeps each channel in the list at most once.
                channel.ScanTables[index] = true;
                if (!channels.Contains(channel))
                    channels.Add(channel); 
            }

            public void Remove(StdChannel channel) 
            { 
                channel.ScanTables[index] = false;
                if (channels.Contains(channel))
                    channels.Remove(channel); 
            }

            public void Clear() 
            {
                // Flags are reset while the list still names the channels, before it is emptied.
                for (int i = 0; i < channels.Count; ++i)
                    channels[i].ScanTables[index] = false;
                channels.Clear();  
            }

            #region IEnumerable<StdChannel> Members

            public IEnumerator<StdChannel> GetEnumerator()
            {
                return channels.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return channels.GetEnumerator();
            }

            #endregion
        }
    }
}
