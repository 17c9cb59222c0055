/*
 * Feeds raw controller lines through ScannerEvent.Parse and Scanner.AddEvent and checks what comes
 * out. It covers the fields read from each key, the KD and RCP direction picked from the item's
 * modes and the bit count, the refusal of malformed lines, and what reaches the Events and
 * AccessControlEvents tables. Each test builds its own one-item scanner with NewScanner or
 * Base.AddScanner, and first resets the static card lists through LoadCard or Base.AddCard.
 */
using System;
using PelviRel;
using Xunit;

namespace ControlExpertService.Tests
{
    public class ScannerEventTests
    {
        /// <summary>
        /// Builds a scanner with one item on reader 1, so r:1 in a line resolves to that item and
        /// any other reader number does not.
        /// </summary>
        private static Scanner NewScanner(Device device, ModeKD kd, ModeRCP rcp1, ModeRCP rcp2)
        {
            Scanner scanner = new Scanner { mIp = "127.0.0.2" };
            scanner.AddItem(new ScannerItem { mScanner = scanner, mReader = 1, mDevice = device, mModeKD = kd, mModeRCP1 = rcp1, mModeRCP2 = rcp2 });
            return scanner;
        }

        private static ScannerEvent Parse(Scanner scanner, string data)
        {
            ScannerEvent evt = new ScannerEvent(scanner);
            // Fails with the raw line as the message when Parse refuses it.
            Assert.True(evt.Parse(data), data);
            return evt;
        }

        /// <summary>
        /// Empties both static card lists and registers one card in each, with its short number
        /// from Helper.GetNumber26Bits, so hex card fields of either length can be found.
        /// </summary>
        private static Card LoadCard(long number)
        {
            Card.mList.Clear();
            Card.mListShort.Clear();
            Card card = new Card { mNumber = number, mNumberShort = Helper.GetNumber26Bits(number) };
            Card.mList.Add(card);
            Card.mListShort.Add(card);
            return card;
        }

        [Fact]
        public void ParseReadsEachFieldKindAndRefusesBrokenLines()
        {
            Card card = LoadCard(0x51A2B3C);
            Scanner scanner = NewScanner(Device.Single, ModeKD.Entry, ModeRCP.None, ModeRCP.None);

            // After the timestamp, c is the card number in hex, b the bit count and r the reader;
            // b:26 gives state 0 and r:1 picks the only item.
            ScannerEvent evt = Parse(scanner, "20261211081500,c:1A2B3C,b:26,r:1,f:0");
            Assert.Equal(new DateTime(2026, 12, 11, 8, 15, 0), evt.mDateTime);
            Assert.Same(card, evt.mCard);
            Assert.Equal(0, evt.mState);
            Assert.Same(scanner.mItems[0], evt.mScannerItem);
            // The full number also finds the card, and b:34 gives state 1; reader 2 has no item,
            // so only its number is kept, for ScannerItemInfo.
            evt = Parse(scanner, "20261211081500,c:51A2B3C,b:34,r:2");
            Assert.Same(card, evt.mCard);
            Assert.Equal(1, evt.mState);
            Assert.Null(evt.mScannerItem);
            Assert.Equal("Port 2", evt.ScannerItemInfo);
            Assert.Equal("1234", Parse(scanner, "20261211081500,c:51A2B3C,k:1234").mData);
            Assert.Equal(12, Parse(scanner, "20261211081500,d:2").mState);
            // An x key marks the reader named by r as failed.
            Assert.Equal("Port 3 uszkodzony", Parse(scanner, "20261211081500,x:1,r:3").GetState());
            // An e event also sets mAuthorize to 1.
            evt = Parse(scanner, "20261211081500,e:14");
            Assert.Equal(14, evt.mState);
            Assert.Equal(1, evt.mAuthorize);
            Assert.Equal(2, Parse(scanner, "20261211081500,a:2").mAuthorize);
            evt = Parse(scanner, "20261211081500,l:5901234123457");
            Assert.Equal(ScannerEvent.TypeState.Barcode, evt.mType);
            // GetBarcode keeps the first 10 of the 13 digits.
            Assert.Equal("5901234123", evt.GetBarcode());

            // Refused lines: no fields, a date not in yyyyMMddHHmmss form, a non-hex card, a key
            // with no value, and a non-numeric b or r.
            foreach (string data in new[] { "20261211081500", "2026-12-11,c:1A", "20261211081500,c:XYZ", "20261211081500,c", "20261211081500,b:xx", "20261211081500,r:x" })
                Assert.False(new ScannerEvent(scanner).Parse(data), data);
        }

        [Fact]
        public void KdStateFollowsModeAndCardBits()
        {
            LoadCard(0x1A2B3C);
            // Each tuple is the mode, then the expected value for b:26 and for b:34: Entry gives 0
            // both times, Exit 1 both times, EntryExit 0 then 1, and ExitEntry 1 then 0.
            foreach (var mode in new[] { Tuple.Create(ModeKD.Entry, 0, 0), Tuple.Create(ModeKD.Exit, 1, 1), Tuple.Create(ModeKD.EntryExit, 0, 1), Tuple.Create(ModeKD.ExitEntry, 1, 0) })
            {
                Scanner scanner = NewScanner(Device.Single, mode.Item1, ModeRCP.None, ModeRCP.None);
                Assert.Equal(mode.Item2, Parse(scanner, "20261211081500,c:1A2B3C,b:26,r:1").GetEventKd());
                Assert.Equal(mode.Item3, Parse(scanner, "20261211081500,c:1A2B3C,b:34,r:1").GetEventKd());
            }
            // ModeKD.None means the event is not a KD event at all.
            Assert.False(Parse(NewScanner(Device.Single, ModeKD.None, ModeRCP.None, ModeRCP.None), "20261211081500,c:1A2B3C,b:26,r:1").IsKd());
        }

        [Fact]
        public void RcpAndOrderControlFollowTheDevice()
        {
            LoadCard(0x1A2B3C);
            // A single device reads mModeRCP1 whatever the bit count, so mModeRCP2 plays no part
            // here.
            ScannerEvent evt = Parse(NewScanner(Device.Single, ModeKD.None, ModeRCP.Exit, ModeRCP.OrderControl), "20261211081500,c:1A2B3C,b:34,r:1");
            Assert.True(evt.IsRcp());
            Assert.False(evt.IsOrderControl());
            Assert.Equal(1, evt.GetEventRcp());
            evt = Parse(NewScanner(Device.Single, ModeKD.None, ModeRCP.OrderControl, ModeRCP.Exit), "20261211081500,c:1A2B3C,b:34,r:1");
            Assert.False(evt.IsRcp());
            Assert.True(evt.IsOrderControl());

            // A double device reads mModeRCP1 for b:26 and mModeRCP2 for b:34.
            Scanner twin = NewScanner(Device.Double, ModeKD.None, ModeRCP.OrderControl, ModeRCP.ExitBussines);
            evt = Parse(twin, "20261211081500,c:1A2B3C,b:26,r:1");
            Assert.False(evt.IsRcp());
            Assert.True(evt.IsOrderControl());
            evt = Parse(twin, "20261211081500,c:1A2B3C,b:34,r:1");
            Assert.True(evt.IsRcp());
            Assert.False(evt.IsOrderControl());
            // ExitBussines is reported as RCP event 2.
            Assert.Equal(2, evt.GetEventRcp());
            // Card 999 is not loaded, so the event is not an RCP event.
            Assert.False(Parse(twin, "20261211081500,c:999,b:34,r:1").IsRcp());
        }

        [Fact]
        public void RepeatWithinSixtySecondsIsNotStoredAgain()
        {
            Base.Open();
            Base.AddCard(0x1A2B3C);
            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1, mModeKD = ModeKD.None, mModeRCP1 = ModeRCP.EntryExit });
            // 08:15:30 and 08:16:10 repeat type 0 and are dropped. 08:16:10 is 70 seconds after
            // the stored read but only 40 after the dropped one, so the window runs from the
            // latest read. 08:16:20 differs in type and is kept, and 08:18:00 follows 100 seconds
            // later. AddEvent returns true even for dropped reads.
            foreach (string data in new[] { "20261211081500,c:1A2B3C,b:26,r:1", "20261211081530,c:1A2B3C,b:26,r:1", "20261211081610,c:1A2B3C,b:26,r:1", "20261211081620,c:1A2B3C,b:34,r:1", "20261211081800,c:1A2B3C,b:34,r:1" })
                Assert.True(scanner.AddEvent(data));
            Assert.Equal("2026-12-11 08:15:00|0\n2026-12-11 08:16:20|1\n2026-12-11 08:18:00|1", Base.Query("Expert", "SELECT DateTime, Type FROM Events ORDER BY Id"));
        }

        [Fact]
        public void EventFromAnUnknownReaderKeepsItsOwnState()
        {
            Base.Open();
            Base.AddCard(0x1A2B3C);
            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1, mModeKD = ModeKD.Entry, mModeRCP1 = ModeRCP.Entry });
            // Reader 5 has no item, so the read is stored in AccessControlEvents with the reader
            // number and state 1; the CardNumber 1715004 is 0x1A2B3C in decimal.
            Assert.True(scanner.AddEvent("20261211081500,c:1A2B3C,b:34,r:5"));
            // A line that cannot be parsed still returns true and adds no row.
            Assert.True(scanner.AddEvent("not an event"));
            Assert.Equal("1715004|5|1", Base.Query("Expert", "SELECT CardNumber, ScannerItem, State FROM AccessControlEvents"));
            // Without an item there is no RCP mode, so nothing reaches Events.
            Assert.Equal("", Base.Query("Expert", "SELECT * FROM Events"));
        }
    }
}
