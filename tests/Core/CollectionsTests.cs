/*
 * Tests the library's collection types: a ring queue that grows, a byte buffer read from both
 * ends, list and dictionary variants that raise events, keep keys or keep sort order, and queues
 * that keep items by tag. Each test builds a collection, runs it through a short sequence of calls
 * and compares the contents or order it sees with a literal expectation. The static Fill and Drain
 * helpers return their results so they can be nested, which lets one queue be filled, emptied and
 * refilled inside a single assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltalor;
using Eltalor.Collections;
using Xunit;

namespace Tests.Core
{
    public class CollectionsTests
    {
        [Fact]
        public void RingQueueKeepsEveryItemWhenItGrows()
        {
            // Seven items in a capacity of four forces the queue to grow. Removing 1 and 2 and
            // then adding 8 to 12 leaves ten items, which must come out as 3 through 12 in that
            // order.
            RingQueue<int> q = new RingQueue<int>(4);
            for (int i = 1; i <= 7; i++)
                q.Enqueue(i);
            q.Dequeue();
            q.Dequeue();
            for (int i = 8; i <= 12; i++)
                q.Enqueue(i);
            Assert.Equal(Enumerable.Range(3, 10), Drain(q));
        }

        /// <summary>
        /// Enqueues from..to inclusive and returns the same queue, so calls can be nested, as in
        /// Drain(Fill(q, 6, 10)).
        /// </summary>
        static RingQueue<int> Fill(RingQueue<int> q, int from, int to)
        {
            for (int i = from; i <= to; i++)
                q.Enqueue(i);
            return q;
        }

        /// <summary>
        /// Dequeues until Count reports zero. The cap of 20 ends the loop even if Count never
        /// reaches zero, so a wrong count fails the comparison instead of hanging the test.
        /// </summary>
        static List<int> Drain(RingQueue<int> q)
        {
            List<int> back = new List<int>();
            while (q.Count > 0 && back.Count < 20)
                back.Add(q.Dequeue());
            return back;
        }

        [Fact]
        public void RingQueueDrainsToEmptyAfterAWrapOrATrimAtAnyCapacity()
        {
            // Draining 1..5 and then adding 6..10 uses the queue after its front has moved. The
            // second drain must give exactly 6..10, with nothing left over from the first batch.
            RingQueue<int> q = Fill(new RingQueue<int>(10), 1, 5);
            Drain(q);
            Assert.Equal(Enumerable.Range(6, 5), Drain(Fill(q, 6, 10)));
            q = Fill(new RingQueue<int>(10), 1, 3);
            // Trim is called with three items in a capacity of ten, and all three must still come
            // out in order.
            q.Trim();
            Assert.Equal(Enumerable.Range(1, 3), Drain(q));
            // Capacity 1 with three items checks growth starting from the smallest capacity.
            Assert.Equal(Enumerable.Range(1, 3), Drain(Fill(new RingQueue<int>(1), 1, 3)));
        }

        [Fact]
        public void ByteCollectionPushesAndPullsValues()
        {
            // Push and Pop work at one end and Pull works at the other. The short pushed last is
            // popped first, while Pull returns the int pushed first and then the two ASCII bytes.
            ByteCollection bc = new ByteCollection(4);
            bc.Push(0x12345678);
            bc.Push("AB");
            bc.Push((short)-2);
            Assert.Equal(-2, bc.PopInt16());
            Assert.Equal(0x12345678, bc.PullInt32());
            Assert.Equal("AB", bc.PullAscii(2));
            // After taking values from both ends nothing may remain, so each value used exactly
            // its own bytes: 4 for the int, 2 for "AB" and 2 for the short.
            Assert.Empty(bc);
        }

        [Fact]
        public void ByteCollectionPullUntilStopsAtTheDelimiter()
        {
            // Pull drops the leading 'x'. PullUntil then returns the bytes before ';' and leaves
            // the delimiter itself in the buffer.
            ByteCollection bc = new ByteCollection("xab;".ToByteArray());
            bc.Pull();
            Assert.Equal("ab", bc.PullUntil((byte)';').ToAscii());
            Assert.Equal(";", bc.ToArray().ToAscii());
            // When '#' does not occur, PullUntil returns an empty result.
            Assert.Empty(bc.PullUntil((byte)'#'));
        }

        [Fact]
        public void ByteCollectionFindsASequenceAfterAPartialMatch()
        {
            // The data holds 1,1,1,2. A search for 1,1,2 first matches 1,1 at index 1 and fails on
            // the third 1, so it must still find the match that starts at index 2.
            ByteCollection bc = new ByteCollection(new byte[] { 9, 1, 1, 1, 2, 7 });
            Assert.True(bc.Contains(new byte[] { 1, 1, 2 }));
            // The sequence 1,2,2 does not occur, although 1,2 does.
            Assert.False(bc.Contains(new byte[] { 1, 2, 2 }));
        }

        [Fact]
        public void ArrayExtenderScalesOtherNumberTypes()
        {
            // Scaling the int values 2 and 4 by 1.5 gives the int values 3 and 6.
            Assert.Equal(new[] { 3, 6 }, new[] { 2, 4 }.Scale(1.5));
        }

        [Fact]
        public void EventedListRaisesEventsAroundChanges()
        {
            EventedList<string> list = new EventedList<string>();
            List<string> seen = new List<string>();
            // Each handler writes a short record, so the list shows the order of events:
            // BeforeInsert receives the index and the item, AfterRemove the item, and AfterClear
            // only the list.
            list.BeforeInsert += (l, i, item) => seen.Add("+" + i + item);
            list.AfterRemove += (l, item) => seen.Add("-" + item);
            list.AfterClear += l => seen.Add("clear");
            list.Add("a");
            list.Insert(0, "b");
            list.Remove("a");
            list.Clear();
            // Add("a") reports index 0 because the list was empty, and Insert(0, "b") reports 0 as
            // well. Clearing a list that still holds "b" raises only AfterClear, with no
            // AfterRemove for "b".
            Assert.Equal(new[] { "+0a", "+0b", "-a", "clear" }, seen);
        }

        [Fact]
        public void HashedListKeepsOrderAndKeys()
        {
            // Values keep insertion order (b, then a) while keys give lookup. SetKeyValue replaces
            // the value under "a" in place, so index 1 now holds 10.
            HashedList<string, int> hl = new HashedList<string, int>();
            hl.Add("b", 2);
            hl.Add("a", 1);
            hl.SetKeyValue("a", 10);
            Assert.Equal(new[] { 2, 10 }, hl.ToArray());
            Assert.Equal(1, hl.IndexOfKey("a"));
            // Removing "b" moves "a" to index 0.
            Assert.True(hl.RemoveKey("b"));
            Assert.Equal(10, hl[0]);
            // A repeated key is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => hl.Add("a", 3));
            HashedList<string, string> hs = new HashedList<string, string>();
            // A null value is accepted, and IndexOf and LastIndexOf search the values, including
            // null.
            hs.Add("x", null);
            hs.Add("y", "v");
            Assert.Equal(1, hs.IndexOf("v"));
            Assert.Equal(0, hs.LastIndexOf(null));
        }

        [Fact]
        public void BiDictionaryLooksUpBothWays()
        {
            BiDictionary<string, int> bd = new BiDictionary<string, int>();
            // Add takes the pair in either order, and each indexer looks up in the opposite
            // direction.
            bd.Add("one", 1);
            bd.Add(2, "two");
            Assert.Equal(2, bd["two"]);
            Assert.Equal("one", bd[1]);
            // Adding the value 1 again under a new key throws, so no value can appear twice.
            Assert.Throws<Exception>(() => bd.Add("uno", 1));
        }

        [Fact]
        public void HashtableGivesTypedPairs()
        {
            Eltalor.Collections.Hashtable<string, int> ht = new Eltalor.Collections.Hashtable<string, int>();
            ht.Add("a", 1);
            ht["b"] = 2;
            // Through IDictionary the enumeration yields typed pairs. The results are sorted so
            // the check does not depend on enumeration order.
            IDictionary<string, int> d = ht;
            Assert.Equal(new[] { "a1", "b2" }, d.Select(p => p.Key + p.Value).OrderBy(s => s));
            // Removing the exact pair ("a", 1) must succeed and delete the key.
            Assert.True(d.Remove(new KeyValuePair<string, int>("a", 1)));
            Assert.False(ht.ContainsKey("a"));
        }

        [Fact]
        public void SortedListKeepsItemsSorted()
        {
            // The collection initialiser adds 5, 1, 3, and the list holds them in ascending order,
            // so indexing and removal work on the sorted positions.
            Eltalor.Collections.SortedList<int> sl = new Eltalor.Collections.SortedList<int> { 5, 1, 3 };
            Assert.Equal(new[] { 1, 3, 5 }, sl.ToArray());
            Assert.Equal(3, sl[1]);
            Assert.True(sl.Remove(3));
            Assert.Equal(new[] { 1, 5 }, sl.ToList());
            // OfType reads through the non-generic enumerator, which must give the same items.
            Assert.Equal(new[] { 1, 5 }, sl.OfType<int>());
        }

        [Fact]
        public void LinkedListQueueIsFirstInFirstOut()
        {
            LinkedListQueue<int> q = new LinkedListQueue<int>();
            q.Enqueue(1);
            q.Enqueue(2);
            q.Enqueue(3);
            // Removing 2 from the middle must leave 1 and 3 in their order.
            Assert.True(q.Remove(2));
            Assert.Equal(1, q.Dequeue());
            Assert.Equal(3, q.Peek());
            Assert.Equal(1, q.Count);
        }

        [Fact]
        public void QueueCollectionKeepsTagsAndArrivalOrder()
        {
            QueueCollection<string> qc = new QueueCollection<string>();
            // Tagged and untagged items are interleaved. Dequeue(tag) takes from the tagged queue,
            // and plain Dequeue then returns B and C in arrival order, across the default and the
            // tagged queue.
            Guid tag = Guid.NewGuid();
            qc.Enqueue(tag, "A");
            qc.Enqueue("B");
            qc.Enqueue(tag, "C");
            Assert.Equal("A", qc.Dequeue(tag));
            Assert.Equal("B", qc.Dequeue());
            Assert.Equal("C", qc.Dequeue());
        }
    }
}
