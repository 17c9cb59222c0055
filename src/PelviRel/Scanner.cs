/*
 * Manages networked card controllers: their database rows, one background polling thread per
 * active controller, and one-off management commands. Start launches Working on a thread for each
 * active controller. Working keeps the events socket connected, pulls events one by one and hands
 * each to AddEvent, which parses it through ScannerEvent and writes it to the access-control,
 * time-recording or barcode tables. A second socket carries commands such as cards, time zones and
 * firmware uploads; it is opened per call or kept open between ConnectManager and
 * DisconnectManager. The static mList holds every loaded controller and is shared by all lookups
 * and by Start and Stop.
 */
using System;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Text;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

using Renci.SshNet;

namespace PelviRel
{
    // ========================================================================
    // SCANNER
    // ========================================================================

    public class Scanner : SqlBase
    {
        /// <summary>
        /// Member order matches mFields and the column index used by SetData and Update(Base), so
        /// IP is 0 and Description is 3.
        /// </summary>
        public enum Base
        {
            IP,
            Active,
            Type,
            Description
        }

        public delegate void EventHandler();                    // scanner event handler, setting connection state
        public delegate void ScannerEventHandler(ScannerEvent evt);
        public delegate void ScannerHandler(Scanner scanner);

        public static event EventHandler OnSetEvent;            // scanner event handler, setting acceptance state
        public static event ScannerEventHandler OnAddEvent;     // scanner item event handler
        public static event ScannerHandler OnAddScanner;        // scanner communication running
        public static event ScannerHandler OnFoundScanner;      // scanner found

        public bool mActive = true;                             // catch scanner [true/false]
        public string mIp = "";                                 // IP
        public string mDescription = "";                        // description
        public ScannerState mType = ScannerState.Control;       // type
        public string mVersion = "";                            // version
        public List<ScannerItem> mItems = new List<ScannerItem>();  // scanner items

        public ScannerSocket mEvents = null;                    // events connection
        public Thread mEventsProcess = null;                    // events process
        public bool mEventsWorking = false;                     // events work
        public string mEventsDateTime = "";                     // last event date and time
        public int mEventsCount = 0;                            // events count

        /// <summary>
        /// Last stored time-recording event; AddEvent compares a new one against these four values
        /// to skip repeats within 60 seconds.
        /// </summary>
        public DateTime mLastDateTime = new DateTime(1);
        public long mLastCardNumber = 0;
        public int mLastState = 0;
        public int mLastScannerItem = 0;

        /// <summary>
        /// Static, so AddEvent runs for only one controller at a time across all polling threads,
        /// keeping each event's inserts and the mLast values together.
        /// </summary>
        private static object mEventLock = new object();

        public ScannerSocket mManager = null;                   // manager connection
        public static object mManagerLock = new object();       // lock manager io

        /// <summary>
        /// Held only while the firmware file is read into memory in Update(string).
        /// </summary>
        public object mUpdateLock = new object();
        public bool mConnectionPing = false;
        public bool mConnectionReboot = false;
        /// <summary>
        /// Failed connect attempts since the last reset; each failure sleeps one second, so the
        /// count roughly tracks seconds of outage.
        /// </summary>
        public int mConnectionAttempt = 0;

        public static List<Thread> mThreads = new List<Thread>();        // thread pool
        /// <summary>
        /// Controllers that reported a failure during a batch of operations; SetError adds each at
        /// most once and InitThreads clears it.
        /// </summary>
        public static List<Scanner> mErrors = new List<Scanner>();

        private static string mTable = "Scanners";
        private static string[] mFields = { "Ip", "Active", "Type", "Description" };

        public static List<Scanner> mList = new List<Scanner>();        // scanner list
        public static char[] mTrimEnd = { '|' };

        /// <summary>
        /// Passed by reference to Helper.SetUpdated after every insert, update, delete and Select.
        /// </summary>
        public static long mUpdated = 0;
        /// <summary>
        /// Ticks of the last periodic time sync; starting at zero makes the first check in Working
        /// fire at once, and it is not reset on reconnect. Six hours is 216,000,000,000 ticks.
        /// </summary>
        private long mDateTimeEvents = 0;
        private static TimeSpan mSetDateTimeEvents = new TimeSpan(6, 0, 0); // 6 hours

        // get ---------------------------------------------------------------

        public string Description
        {
            // Falls back to the IP when no description is set.
            get { return mDescription != "" ? mDescription : mIp; }
        }

        public string Info
        {
            get { return mType.ToString() + " v." + mVersion; }
        }

        public string Version
        {
            get { return mVersion; }
        }

        // construcotr -------------------------------------------------------

        public Scanner()
        {
            // Both arrays have one slot per entry in mFields, four in all.
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];

            // Each controller owns two sockets: port 15001 for the event stream read by Working
            // and port 15002 for management commands.
            mEvents = new ScannerSocket(this, 15001);
            mManager = new ScannerSocket(this, 15002);
        }

        // set ---------------------------------------------------------------

        protected override void SetData(int index)
        {
            // The cast relies on Base matching the order of mFields; an index outside 0..3 matches
            // no case and leaves mData unchanged.
            Base field = (Base)index;

            switch (field)
            {
                case Base.IP: mData[index] = mIp; break;
                case Base.Active: mData[index] = Helper.ToBool(mActive); break;
                // Stored as the numeric enum value, which Select reads back with GetByte.
                case Base.Type: mData[index] = ((int)mType).ToString(); break;
                case Base.Description: mData[index] = mDescription; break;
            }
        }

        // sql ---------------------------------------------------------------

        public void Insert()
        {
            Insert(mTable, mFields, SetData());
            // Added to mList only after the database insert call, so Start and the lookups see it
            // from then on.
            mList.Add(this);

            Helper.SetUpdated(ref mUpdated);
        }

        public void Update()
        {
            Update(mTable, mFields, SetData());
            Helper.SetUpdated(ref mUpdated);
        }

        public void Update(Base index)
        {
            SetData((int)index);
            // Refreshes just this slot in mData and writes only that one column.
            Update(mTable, mFields, (int)index);
            Helper.SetUpdated(ref mUpdated);
        }

        public void Delete()
        {
            Delete(mTable);
            mList.Remove(this);
            // Each item is deleted as well, then the controller's access-control assignments
            // through AccessControl.DeleteScanner.
            foreach (ScannerItem item in mItems)
                item.Delete();
            AccessControl.DeleteScanner(mId);
            Helper.SetUpdated(ref mUpdated);
        }

        // methods -----------------------------------------------------------

        public static void Start()
        {
            // Skips inactive controllers and those whose loop is still running, so repeated calls
            // never start a second thread for one controller.
            foreach (Scanner scanner in mList)
                if (scanner.mActive && !scanner.mEventsWorking)
                {
                    // The flag is set before the thread starts, so Working's loop condition is
                    // already true when it runs.
                    scanner.mEventsWorking = true;
                    scanner.mEventsProcess = new Thread(scanner.Working);
                    scanner.mEventsProcess.Start();
                    OnAddScanner?.Invoke(scanner);

                    if (Log.mDebug) Log.Debug(scanner, "start communication");
                }
        }

        /// <summary>
        /// Only clears the flags; each thread leaves its loop after its current step or sleep, and
        /// StillWorking tells when all have finished.
        /// </summary>
        public static void Stop()
        {
            foreach (Scanner scanner in mList)
            {
                scanner.mEventsWorking = false;
                if (Log.mDebug) Log.Debug(scanner, "stop communication");
            }
        }

        public static bool StillWorking()
        {
            foreach (Scanner scanner in mList)
                if (scanner.mEventsProcess != null)
                    return true;
            return false;
        }

        /// <summary>
        /// The outer loop reconnects until Stop clears mEventsWorking; the inner loop polls events
        /// once a second while connected.
        /// </summary>
        public void Working()
        {
            while (mEventsWorking)
            {
                if (!mEvents.Connect())
                {
                    // connetion communication error
                    if (Ping() != mConnectionPing)
                    {
                        mConnectionPing = !mConnectionPing;
                        OnSetEvent?.Invoke();
                    }

                    mConnectionAttempt++;
                    // Above 20 failures, a pending reboot and the counter are cleared together
                    // only once the count passes 120; otherwise, if the host answers ping, Reboot
                    // is tried and the counter reset. Example: attempt 21 with a reachable host
                    // runs Reboot, a zero exit status sets mConnectionReboot, and counting starts
                    // again from 1.
                    if (mConnectionAttempt > 20)
                    {
                        // restart after 2 minutes
                        if (mConnectionReboot && mConnectionAttempt > 120)
                        {
                            mConnectionAttempt = 0;
                            mConnectionReboot = false;
                        }

                        // first restart 20s after connection error
                        else if (mConnectionPing)
                        {
                            mConnectionAttempt = 0;
                            // A failed reboot leaves the flag false, so the next try comes after
                            // another 21 failures.
                            mConnectionReboot = Reboot();
                        }
                    }

                    Thread.Sleep(1000);
                }

                // connected
                else
                {
                    // A successful connect proves reachability and ends any outage handling.
                    mConnectionPing = true;
                    mConnectionReboot = false;
                    mConnectionAttempt = 0;

                    // get type and version
                    mEvents.GetInfo(ref mType, ref mVersion);

                    // set date
                    mEvents.SendAndWaitForData("setdatetime " + DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss"));
                    // Raised after type, version and clock are set, so listeners see the connected
                    // state with fresh info.
                    OnSetEvent?.Invoke();

                    // Each pass sends getevent, then getnextevent after every event AddEvent
                    // accepts, until the controller answers "empty".
                    while (mEventsWorking && mEvents.mState == ScannerSocket.State.Connected)
                    {
                        if (!mEvents.SendAndWaitForData("getevent"))
                            break;

                        // If AddEvent fails, this loop stops without getnextevent, so the next
                        // pass starts again with getevent; a failed getnextevent likewise only
                        // leaves this inner loop.
                        while (mEvents.mReceived != "empty")
                        {
                            if (AddEvent(mEvents.mReceived))
                            {
                                if (!mEvents.SendAndWaitForData("getnextevent"))
                                    break;
                            }
                            else
                                break;
                        }

                        // is it time to set date
                        if (DateTime.Now.Ticks - mDateTimeEvents >= mSetDateTimeEvents.Ticks)
                        {
                            // Resyncs the controller clock every six hours, one second ahead like
                            // the sync after connecting; a failed send ends the connection.
                            mDateTimeEvents = DateTime.Now.Ticks;
                            if (!mEvents.SendAndWaitForData("setdatetime " + DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss")))
                                break;
                        }

                        Thread.Sleep(1000);
                    }

                    // Leaving the inner loop, by send failure, lost connection or Stop, closes the
                    // socket and re-pings, so reachability is current before the next connect
                    // attempt.
                    mEvents.Disconnect();
                    mConnectionPing = Ping();
                    OnSetEvent?.Invoke();
                }
            }

            // Cleared here so StillWorking reports this thread as finished.
            mEventsProcess = null;
            mEvents.Disconnect();
            OnSetEvent?.Invoke();
        }

        /// <summary>
        /// Returns false only when a database insert fails, which makes Working ask again; an
        /// unparsable record returns true, so it is skipped and polling moves on.
        /// </summary>
        public bool AddEvent(string data)
        {
            ScannerEvent evt = new ScannerEvent(this);
            if (!evt.Parse(data))
            {
                // event invalid
                if (Log.mDebug) Log.Debug(this, "błędna rejestracja: " + data);
                return true;
            }

            // Everything below, including the inserts, the mLast checks, the counters and the
            // events, runs under the static lock.
            lock (mEventLock)
            {

                // KD event

                if (evt.mScannerItem == null)
                {
                    // No item is configured for the reader port, so the raw state is stored and
                    // the ScannerItem column gets the port number from the ScannerItem property.
                    if (!InsertEvent("insert into AccessControlEvents (DateTime, Type, CardNumber, Scanner, ScannerItem, State, Authorize, Data) values ('" + evt.DateTimeSQL + "', '" + evt.Type + "', '" + evt.CardNumber + "', '" + evt.Scanner + "', '" + evt.ScannerItem + "', '" + evt.mState + "', '" + evt.mAuthorize + "', '" + data.Replace("'", "''") + "')"))
                        return false;
                }

                else
                {
                    // With a known item, an access-control row is written only when the item has a
                    // KD mode, and the state is the direction from GetEventKd.
                    if (evt.IsKd())
                    {
                        if (!InsertEvent("insert into AccessControlEvents (DateTime, Type, CardNumber, Scanner, ScannerItem, State, Authorize, Data) values ('" + evt.DateTimeSQL + "', '" + evt.Type + "', '" + evt.CardNumber + "', '" + evt.Scanner + "', '" + evt.ScannerItem + "', '" + evt.GetEventKd() + "', '" + evt.mAuthorize + "', '" + data.Replace("'", "''") + "')"))
                            return false;
                    }
                }

                // barcode event

                if (evt.mType == ScannerEvent.TypeState.Barcode)
                {
                    // Barcode scans are stored with card number 0 and the barcode, which Parse cut
                    // to at most ten characters; quotes are doubled inside the literal.
                    if (!InsertEvent("insert into OrderBarcodeEvents (DateTime, CardNumber, Barcode, Scanner) values ('" + evt.DateTimeSQL + "', '0', '" + evt.mData.Replace("'", "''") + "', '" + mId.ToString() + "')"))
                        return false;
                }

                else
                {
                    // display

                    if (evt.IsOrderControl())
                    {
                        // A card read on an order-control item goes to the same table, with the
                        // card number and no barcode.
                        if (!InsertEvent("insert into OrderBarcodeEvents (DateTime, CardNumber, Scanner) values ('" + evt.DateTimeSQL + "', '" + evt.CardNumber + "', '" + mId.ToString() + "')"))
                            return false;
                    }

                    // rcp events

                    if (evt.IsRcp())
                    {
                        // Items flagged mDoorExpert forward time and card number through Door.Send
                        // before the repeat check, so repeats are forwarded too.
                        if (evt.mScannerItem.mDoorExpert)
                            Door.Send(evt.mDateTime.ToString("yyyy-MM-dd HH:mm:ss"), evt.CardNumber.ToString());

                        // check last event repeat

                        TimeSpan diff = evt.mDateTime - mLastDateTime;
                        // Same card, raw state and item within 60 seconds only moves mLastDateTime
                        // forward, so the window keeps sliding. Example: reads at 0 s and 45 s
                        // store one row; a read at 100 s is 55 s after the last one and is skipped
                        // too.
                        if (mLastCardNumber == evt.CardNumber && mLastState == evt.mState && mLastScannerItem == evt.ScannerItem && diff.TotalSeconds <= 60)
                            mLastDateTime = evt.mDateTime;

                        else
                        {
                            // A new event updates the card's last RCP use and writes a row whose
                            // type comes from the item's mode; the mLast values are saved only
                            // after the insert succeeds.
                            evt.SetCardLastUseRcp();
                            if (!InsertEvent("insert into Events (DateTime, CardNumber, Type, Scanner) values ('" + evt.DateTimeSQL + "', '" + evt.CardNumber + "', '" + evt.GetEventRcp() + "', '" + evt.Scanner + "')"))
                                return false;

                            mLastDateTime = evt.mDateTime;
                            mLastCardNumber = evt.mCardNumber;
                            mLastState = evt.mState;
                            mLastScannerItem = evt.ScannerItem;
                        }
                    }
                }

                // end -----------------------

                // Photo
                if (evt.mScannerItem != null && evt.mScannerItem.mCamera != null)
                    evt.mScannerItem.mCamera.SaveFrame(evt.mDateTime, evt.mCard, evt.Scanner, evt.ScannerItem, evt.IsRcp() ? evt.GetEventRcp().ToString() : evt.GetEventKd().ToString());

                // Reached only after every needed insert succeeded and any camera frame was saved;
                // counters and card last-use update, then listeners get the state change and the
                // event itself.
                mEventsDateTime = evt.DateTimeInfo;
                mEventsCount++;
                evt.SetCardLastUse();

                OnSetEvent?.Invoke();
                OnAddEvent?.Invoke(evt);
            }

            return true;
        }

        public bool ConnectManager()
        {
            // Reuses an open manager connection and connects only when it is not already
            // connected.
            return mManager.mState == ScannerSocket.State.Connected || mManager.Connect();
        }

        public void DisconnectManager()
        {
            // Does nothing unless connected.
            if (mManager.mState != ScannerSocket.State.Connected)
                return;

            mManager.Disconnect();
        }

        public bool TestConnection()
        {
            try
            {
                Ping ping = new Ping();
                // Ping with a 3-second timeout and a three-byte payload; a malformed IP throws
                // inside the try and yields false, as does any other exception.
                PingReply reply = ping.Send(IPAddress.Parse(mIp), 3000, Encoding.ASCII.GetBytes("grx"));
                if (reply.Status == IPStatus.Success)
                {
                    // Refreshes mType and mVersion from the controller, then closes the manager
                    // connection.
                    if (ConnectManager())
                    {
                        mManager.GetInfo(ref mType, ref mVersion);
                        DisconnectManager();

                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public void TestConnectionFind()
        {
            try
            {
                Ping ping = new Ping();
                // Same probe with a 4-second timeout; a controller reporting a known type is
                // passed to OnFoundScanner when a handler is attached, and nothing is returned.
                PingReply reply = ping.Send(IPAddress.Parse(mIp), 4000, Encoding.ASCII.GetBytes("grx"));
                if (reply.Status == IPStatus.Success)
                {
                    if (ConnectManager())
                    {
                        DisconnectManager();
                        mManager.GetInfo(ref mType, ref mVersion);

                        // add searched controller scanner to database
                        if (mType != ScannerState.Unknown && OnFoundScanner != null)
                            OnFoundScanner(this);
                    }
                }
            }
            catch { }
        }

        public bool Reboot()
        {
            // Credentials come from Settings; any exception during connect or command gives false.
            SshClient client = new SshClient(mIp, Settings.mScannerUser, Settings.mScannerPassword);
            try
            {
                client.Connect();
                if (client.IsConnected)
                {
                    // shutdown -r +1 schedules a restart one minute ahead; true is returned only
                    // for exit status 0.
                    SshCommand command = client.RunCommand("sudo shutdown -r +1");
                    client.Disconnect();
                    client.Dispose();

                    // successful restarting
                    if (command.ExitStatus == 0)
                        return true;
                }
            }
            catch { }

            return false;
        }

        public bool Ping()
        {
            // test connection
            try
            {
                Ping ping = new Ping();
                // Checks reachability only, with a 4-second timeout; exceptions, including a
                // malformed IP, count as unreachable.
                PingReply reply = ping.Send(IPAddress.Parse(mIp), 4000, Encoding.ASCII.GetBytes("grx"));
                if (reply.Status == IPStatus.Success)
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// These helpers send on the manager socket as it is and call no Connect themselves, unlike
        /// SendOneCommand and SendOneCommandNoWait, which open and close around one command.
        /// </summary>
        public void ReadCardsOn(ScannerItem item)
        {
            mManager.SendAndWaitForData("readcards on " + item.mReader);
        }

        public void ReadCardsOff()
        {
            mManager.SendAndWaitForData("readcards off");
        }

        public bool SendCommand(string command)
        {
            return mManager.SendAndWaitForData(command);
        }

        public bool SendOneCommand(string command)
        {
            bool result = false;
            // Opens the manager connection, sends, waits for the reply and disconnects; false when
            // the connection fails.
            if (mManager.Connect())
            {
                result = mManager.SendAndWaitForData(command);
                mManager.Disconnect();
            }

            return result;
        }

        public bool SendOneCommandNoWait(string command)
        {
            bool result = false;
            if (mManager.Connect())
            {
                // Sends without waiting for a reply before disconnecting.
                result = mManager.Send(command);
                mManager.Disconnect();
            }

            return result;
        }

        public bool SetCard(long cardNumber, int reader, string authorize)
        {
            // The card number goes in hex: card 1234 with reader 2 sends "setcard 4D2 r2:"
            // followed by authorize.
            return mManager.SendAndWaitForData("setcard " + cardNumber.ToString("X") + " r" + reader + ":" + authorize);
        }

        public bool SetDateTime()
        {
            return mManager.SendAndWaitForData("setdatetime " + DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public bool SetTimeZone(int reader, int day, string data)
        {
            // An empty data string is sent as the word "empty", so the command always carries four
            // tokens.
            return mManager.SendAndWaitForData("settimezone " + reader + " " + day + " " + (data != "" ? data : "empty"));
        }

        public bool SetTimeZoneCard(string name, int day, string data)
        {
            return mManager.SendAndWaitForData("settimezonecard " + name + " " + day + " " + (data != "" ? data : "empty"));
        }

        public bool RemoveTimeZoneCard(string name)
        {
            return mManager.SendAndWaitForData("removetimezonecard " + name);
        }

        /// <summary>
        /// Uploads a firmware file by sending "update &lt;version&gt; &lt;length&gt;"; each time
        /// the controller answers "update", it streams the whole file in 512-byte chunks, then
        /// waits again. Returns true only when "done" arrives; "valid", "error", any other reply or
        /// a failed send ends the exchange with false.
        /// </summary>
        public bool Update(string filename)
        {
            if (!mManager.Connect())
                return false;

            int offset = 0;
            int chunk = 512;
            int size;
            byte[] buffer = new byte[chunk];
            byte[] data = null;

            string tmp = Path.GetFileNameWithoutExtension(Path.GetFileName(filename));
            // The version is the text after "v." in the name without extension, e.g.
            // "fw_v.2.1.bin" gives "2.1"; without "v." IndexOf returns -1 and the substring starts
            // at index 1.
            string ver = tmp.Substring(tmp.IndexOf("v.")+2);
            bool success = false;
            // success marks the end of the exchange, not a good result; done is the result.
            bool done = false;

            lock (mUpdateLock)
            {
                // copy from file to memory
                BinaryReader binaryReader = new BinaryReader(File.OpenRead(filename));
                // The whole file is held in memory, and its length goes into the request.
                data = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
                binaryReader.Close();
                binaryReader.Dispose();
            }

            // send request
            mManager.Send("update " + ver + " " + data.Length);

            while (true)
            {
                // A failed wait ends the exchange with false.
                if (!mManager.WaitForData())
                    break;

                switch (mManager.mReceived)
                {
                    case "valid":
                        success = true;
                        break;

                    case "error":
                        success = true;
                        break;

                    case "update":
                        break;

                    case "done":
                        success = true;
                        done = true;
                        break;

                    default:
                        success = true;
                        break;
                }

                if (success)
                    break;

                // Stops sending if the manager socket drops mid-file.
                while (mManager.mState == ScannerSocket.State.Connected)
                {
                    // The last chunk may be short: a 1300-byte file goes as 512, 512 and 276
                    // bytes.
                    size = data.Length - offset >= chunk ? chunk : data.Length - offset;

                    Buffer.BlockCopy(data, offset, buffer, 0, size);
                    offset += size;

                    // A failed chunk send ends the exchange.
                    if (!mManager.Send(buffer, size))
                    {
                        success = true;
                        break;
                    }

                    // After the last chunk, the outer loop waits for the controller's next answer.
                    if (offset == data.Length)
                        break;
                }
            }

            mManager.Disconnect();
            return done;
        }

        // members -----------------------------------------------------------

        public void AddItem(ScannerItem item)
        {
            mItems.Add(item);
        }

        public void RemoveItem(ScannerItem item)
        {
            mItems.Remove(item);
        }

        public string GetItems()
        {
            // Joins item descriptions with ", " and gives an empty string when there are none.
            if (mItems.Count == 0)
                return "";
            else if (mItems.Count == 1)
                return mItems[0].mDescription;
            else
            {
                string result = mItems[0].mDescription;

                for (int i = 1; i < mItems.Count; i++)
                    result += ", " + mItems[i].mDescription;

                return result;
            }
        }

        public ScannerItem GetItem(int id)
        {
            foreach (ScannerItem item in mItems)
                if (item.mId == id)
                    return item;
            return null;
        }

        /// <summary>
        /// First item on the reader port, or null; Parse uses it to attach events to items.
        /// </summary>
        public ScannerItem GetItemByReader(int reader)
        {
            foreach (ScannerItem item in mItems)
                if (item.mReader == reader)
                    return item;
            return null;
        }

        public int GetReader()
        {
            // Returns the lowest reader port 1..6 with no item, e.g. 3 when items use 1, 2 and 4;
            // when all six are taken it still returns 1.
            for (int reader = 1; reader <= 6; reader++)
                if (!IsReader(reader))
                    return reader;
            return 1;
        }

        public bool IsReader(int reader)
        {
            foreach (ScannerItem item in mItems)
                if (item.mReader == reader)
                    return true;
            return false;
        }

        // static ------------------------------------------------------------

        public static void Select()
        {
            // Rows come back as Id followed by mFields, so column 3 is Type and column 4 is
            // Description.
            if (!Select(mTable, mFields))
                return;

            ScannerState type = ScannerState.Unknown;

            while (Read())
            {
                type = (ScannerState)GetByte(3);
                // Rows whose type is neither Control nor Reader are skipped and never enter mList.
                if (type != ScannerState.Control && type != ScannerState.Reader)
                    continue;

                Scanner scanner = new Scanner();

                scanner.mId = GetInt(0);
                scanner.mIp = GetString(1);
                scanner.mActive = GetBool(2);
                scanner.mType = type;
                scanner.mDescription = GetString(4);
                // Passes the freshly built field values to SetBase once the object is filled.
                scanner.SetBase(scanner.SetData());

                mList.Add(scanner);
            }
            CloseSelect();

            Helper.SetUpdated(ref mUpdated);
        }

        public static bool Exist(string ip)
        {
            foreach (Scanner scanner in mList)
                if (scanner.mIp == ip)
                    return true;
            return false;
        }

        public static Scanner Get(int id)
        {
            foreach (Scanner scanner in mList)
                if (scanner.mId == id)
                    return scanner;
            return null;
        }

        public static ScannerItem GetItem(Scanner scanner, int id)
        {
            if (scanner == null)
                return null;

            foreach (ScannerItem item in scanner.mItems)
                if (item.mId == id)
                    return item;
            return null;
        }

        public static string GetDescription(int id)
        {
            Scanner scanner = Get(id);
            // Gives an empty string for an unknown id; an empty description is returned as is,
            // without the IP fallback of Description.
            return scanner != null ? scanner.mDescription : "";
        }

        public static int GetActives()
        {
            int result = 0;
            foreach (Scanner scanner in mList)
                if (scanner.mActive)
                    result++;
            return result;
        }

        /// <summary>
        /// Counts active controllers, the same as GetActives.
        /// </summary>
        public static int GetCount()
        {
            int result = 0;
            foreach (Scanner scanner in mList)
                if (scanner.mActive)
                    result++;
            return result;
        }

        public static int GetCount(ScannerState type)
        {
            int result = 0;
            foreach (Scanner scanner in mList)
                if (scanner.mActive && scanner.mType == type)
                    result++;
            return result;
        }

        /// <summary>
        /// Counts active controllers to which AccessControl.IsAssigned says the card is assigned.
        /// </summary>
        public static int GetCount(Card card)
        {
            int result = 0;
            foreach (Scanner scanner in mList)
                if (scanner.mActive && AccessControl.IsAssigned(scanner, card))
                    result++;
            return result;
        }

        public static void InitThreads()
        {
            mThreads.Clear();
            mErrors.Clear();
        }

        public static void SetError(Scanner scanner)
        {
            // A controller is listed once, however many failures it reports.
            if (mErrors.IndexOf(scanner) == -1)
                mErrors.Add(scanner);
        }

        public static bool IsSuccess()
        {
            return mErrors.Count == 0;
        }

        public static bool IsError()
        {
            return mErrors.Count != 0;
        }

        public static bool IsErrorOne()
        {
            return mErrors.Count == 1;
        }

        public static string GetErrors()
        {
            // Starts with a blank line, adds one description per line and trims the trailing
            // newline.
            string result = "\n\nBłedy wystąpiły na kontrolerach:\n";
            foreach (Scanner scanner in mErrors)
                result += scanner.Description + "\n";
            return result.TrimEnd('\n');
        }
    }
}
