/*
 * Runs Scanner and Door against controller.py, a script that plays the controller at the given
 * address. The tests check that events are read into the tables, that the door program gets an
 * event over a local TCP port, that a failed insert is tried again and Stop still ends the work,
 * that a hanging controller is rebooted over ssh, and that each controller command reaches the
 * script. Tests that start the scanners stop them and wait for StillWorking to turn false.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using PelviRel;
using Xunit;

namespace ControlExpertService.Tests
{
    public class ControllerTests
    {
        private static ScannerItem Reader(int reader, bool doorExpert = false)
        {
            // Every reader built here has the same modes and description; only the reader number
            // and the door flag change.
            return new ScannerItem { mReader = reader, mModeKD = ModeKD.EntryExit, mModeRCP1 = ModeRCP.Entry, mDoorExpert = doorExpert, mDescription = "Wejście" };
        }

        [Fact]
        public void EventsAreCollectedIntoTheBase()
        {
            Base.Open();
            Card card = Base.AddCard(0x1A2B3C);
            Scanner scanner = Base.AddScanner("127.0.0.2", Reader(1));
            using (Stub controller = new Stub("controller.py", "127.0.0.2"))
            {
                // Two lines are typed into the script before Scanner.Start: a card read and a
                // barcode read with the l: prefix.
                controller.Type("20261211081500,c:1A2B3C,b:26,r:1");
                controller.Type("20261211081600,l:5901234123457,r:1");
                Scanner.Start();
                Assert.True(Base.WaitFor(() => Base.Query("Expert", "SELECT count(*) FROM OrderBarcodeEvents") == "1"));
                Scanner.Stop();
                Assert.True(controller.Printed("setdatetime "));
            }
            // 1715004 is 0x1A2B3C in decimal. The card row has Type 0, and the barcode row has
            // Type 3 and card number 0.
            Assert.Equal("2026-12-11 08:15:00|0|1715004|1|1|0|0|20261211081500,c:1A2B3C,b:26,r:1\n2026-12-11 08:16:00|3|0|1|1|1|0|20261211081600,l:5901234123457,r:1",
                Base.Query("Expert", "SELECT DateTime, Type, CardNumber, Scanner, ScannerItem, State, Authorize, Data FROM AccessControlEvents ORDER BY Id"));
            Assert.Equal("2026-12-11 08:15:00|1715004|0|1", Base.Query("Expert", "SELECT DateTime, CardNumber, Type, Scanner FROM Events"));
            // Only the first ten digits of the barcode 5901234123457 are expected in the Barcode
            // column.
            Assert.Equal("2026-12-11 08:16:00|0|5901234123|1", Base.Query("Expert", "SELECT DateTime, CardNumber, Barcode, Scanner FROM OrderBarcodeEvents"));
            Assert.Equal(1, card.mUseCount);
            Assert.Equal(scanner.mItems[0], card.mLastScannerItem);
            Assert.True(Base.WaitFor(() => !Scanner.StillWorking()));
        }

        [Fact]
        public void DoorProgramGetsTheRcpEvent()
        {
            Base.Open();
            Base.AddCard(0x1A2B3C);
            Base.AddScanner("127.0.0.2", Reader(1, true));
            Door.Start();
            // Connecting through every non-loopback IPv4 address must fail, so the door port 13579
            // must listen on loopback only.
            foreach (IPAddress address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address))
                if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    Assert.Throws<SocketException>(() => new TcpClient(address.ToString(), 13579));
            using (TcpClient door = new TcpClient("127.0.0.1", 13579))
            using (Stub controller = new Stub("controller.py", "127.0.0.2"))
            {
                // Waits until Door holds the connection's stream before any event is sent.
                Assert.True(Base.WaitFor(() => Door.mNetworkStream != null));
                controller.Type("20261211081500,c:1A2B3C,b:26,r:1");
                Scanner.Start();
                // A 15 second timeout makes ReadLine fail instead of blocking if nothing arrives.
                door.ReceiveTimeout = 15000;
                Assert.Equal("2026-12-11 08:15:00|1715004", new StreamReader(door.GetStream()).ReadLine());
                Scanner.Stop();
            }
            Door.Stop();
            Assert.True(Base.WaitFor(() => !Scanner.StillWorking()));
        }

        [Fact]
        public void FailedInsertIsTriedAgainAndStopIsHeard()
        {
            Base.Open();
            Base.AddScanner("127.0.0.2", Reader(1));
            // While the table is renamed, inserting the event fails.
            Base.Query("Expert", "ALTER TABLE AccessControlEvents RENAME TO Waiting");
            using (Stub controller = new Stub("controller.py", "127.0.0.2"))
            {
                controller.Type("20261211081500,c:1A2B3C,b:26,r:1");
                Scanner.Start();
                Assert.True(controller.Printed("getevent"));
                System.Threading.Thread.Sleep(2000);
                Scanner.Stop();
                // The result is kept and the table renamed back before the assert, so a failed
                // assert does not leave the table renamed.
                bool stopped = Base.WaitFor(() => !Scanner.StillWorking());
                Base.Query("Expert", "ALTER TABLE Waiting RENAME TO AccessControlEvents");
                Assert.True(stopped);
                Scanner.Start();
                // Exactly one row is expected after the restart, so the event whose insert failed
                // is written once the table is back.
                Assert.True(Base.WaitFor(() => Base.Query("Expert", "SELECT count(*) FROM AccessControlEvents") == "1"));
                Scanner.Stop();
            }
            Assert.True(Base.WaitFor(() => !Scanner.StillWorking()));
        }

        [Fact]
        public void HangingControllerIsRebootedOverSsh()
        {
            // The scanner password is stored Base64-coded with Helper.Code before Settings.Load is
            // called.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Teltalix\ControlService"))
                key.SetValue("ScannerPassword", Helper.Code("grx-2026"));
            Settings.Load();
            Base.Open();
            Scanner scanner = Base.AddScanner("127.0.0.3");
            using (Stub controller = new Stub("controller.py", "127.0.0.3 --hang --password grx-2026"))
            {
                Scanner.Start();
                // Up to 60 seconds are allowed for the hang to be noticed and the ssh reboot to be
                // sent.
                Assert.True(controller.Printed("ssh: sudo shutdown -r +1", 60));
                Assert.True(Base.WaitFor(() => scanner.mConnectionReboot));
                Scanner.Stop();
            }
            // The registry value is removed again so that later tests do not see it.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Teltalix\ControlService"))
                key.DeleteValue("ScannerPassword");
            Assert.True(Base.WaitFor(() => !Scanner.StillWorking()));
        }

        [Fact]
        public void ControllerCommandsReachTheController()
        {
            Base.Open();
            Scanner scanner = Base.AddScanner("127.0.0.4", Reader(2));
            Scanner found = null;
            Scanner.OnFoundScanner += s => found = s;
            string file = Path.Combine(Path.GetTempPath(), "grx v.1.2.3.bin");
            // The file holds 1300 zero bytes, and the 1.2.3 in its name is the Version expected
            // after the update.
            File.WriteAllBytes(file, new byte[1300]);
            using (Stub controller = new Stub("controller.py", "127.0.0.4"))
            {
                Assert.True(scanner.TestConnection());
                Assert.Equal("Control v.1.0.0", scanner.Info);
                scanner.TestConnectionFind();
                Assert.Same(scanner, found);

                Assert.True(scanner.ConnectManager());
                scanner.ReadCardsOn(scanner.mItems[0]);
                scanner.ReadCardsOff();
                Assert.True(scanner.SetCard(0x1A2B3C, 2, "1"));
                Assert.True(scanner.SetDateTime());
                Assert.True(scanner.SetTimeZone(2, 1, "480:960"));
                // An empty time zone argument is expected to reach the controller as the word
                // empty.
                Assert.True(scanner.SetTimeZoneCard("S1", 1, ""));
                Assert.True(scanner.RemoveTimeZoneCard("S1"));
                Assert.True(scanner.SendCommand("getevent"));
                Assert.Equal("empty", scanner.mManager.mReceived);
                scanner.DisconnectManager();
                Assert.True(scanner.SendOneCommand("readcards off"));
                Assert.True(scanner.SendOneCommandNoWait("setdatetime 2026-12-11 08:00:00"));

                Assert.True(scanner.Update(file));
                Assert.True(controller.Printed("update received 1300 bytes"));
                Assert.True(scanner.TestConnection());
                Assert.Equal("1.2.3", scanner.Version);
                // Each call above must show up as this exact command text, for example
                // SetCard(0x1A2B3C, 2, "1") as setcard 1A2B3C r2:1.
                foreach (string line in new[] { "readcards on 2", "readcards off", "setcard 1A2B3C r2:1", "settimezone 2 1 480:960", "settimezonecard S1 1 empty", "removetimezonecard S1", "setdatetime 2026-12-11 08:00:00" })
                    Assert.True(controller.Printed(line), line);
            }
        }
    }
}
