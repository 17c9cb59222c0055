/*
 * Represents one row of the ScannerItems table, holding each column as a typed field and turning
 * it into a string through SetData for the SqlBase insert, update and delete helpers. The static
 * Select loads every row and resolves the owning Scanner and Camera by id. It then stores each
 * item's serialised values as its base snapshot and registers the item with its scanner. Each
 * write or load passes this class's static mUpdated, and each write also passes Scanner's, to
 * Helper.SetUpdated. The remaining methods build display text from the modes, modules and the
 * comma-separated parameter string.
 */
using System;

namespace PelviRel
{
    public class ScannerItem : SqlBase
    {
        /// <summary>
        /// Each member's ordinal is the index of the same column in mFields and in the mBase/mData
        /// arrays, so the enum and the field list must keep the same order; SetData casts an index
        /// back to this enum to pick the field.
        /// </summary>
        public enum Base
        {
            Scanner,
            Device,
            Reader,
            ModeKD,
            ModeRCP1,
            ModeRCP2,
            TimeZone1,
            TimeZone2,
            TimeZone3,
            TimeZone4,
            TimeZone5,
            TimeZone6,
            TimeZone7,
            Camera,
            CameraSync,
            DoorExpert,
            Description,
            Parameters,
        }

        private static string mTable = "ScannerItems";
        /// <summary>
        /// Column names passed to the SqlBase helpers, in Base order; Select reads mId from reader
        /// ordinal 0 and these columns from ordinal 1 on, so each reader ordinal is one more than
        /// the matching Base value.
        /// </summary>
        private static string[] mFields = new string[]
        { 
            "Scanner", 
            "Device",
            "Reader", 
            "ModeKD",
            "ModeRCP1",
            "ModeRCP2",
            "TimeZone1",
            "TimeZone2",
            "TimeZone3",
            "TimeZone4",
            "TimeZone5",
            "TimeZone6",
            "TimeZone7",
            "Camera",
            "CameraSync",
            "DoorExpert",
            "Description",
            "Parameters",
        };

        /// <summary>
        /// Shared by all items and passed by ref to Helper.SetUpdated after every load, insert,
        /// update and delete.
        /// </summary>
        public static long mUpdated = 0;

        public Scanner mScanner = null;
        public Device mDevice = Device.Single;
        public int mReader = 0;
        public ModeKD mModeKD = ModeKD.EntryExit;
        public ModeRCP mModeRCP1 = ModeRCP.None;
        public ModeRCP mModeRCP2 = ModeRCP.None;
        /// <summary>
        /// One slot per weekday, indexed 0 to 6 and stored in columns TimeZone1 to TimeZone7;
        /// mTimeZoneInfo holds the text TimeZone.Get returns for the same slot, and SetTimeZone
        /// keeps the two arrays in step.
        /// </summary>
        public string[] mTimeZone = new string[] { "", "", "", "", "", "", "" };
        public string[] mTimeZoneInfo = new string[] { "", "", "", "", "", "", "" };
        public static int[] mTimeZoneDay = new int[] { 1, 2, 3, 4, 5, 6, 7 };
        public Camera mCamera = null;
        public int mCameraSync = 0;
        public bool mDoorExpert = false;
        public string mDescription = "";
        public string mParameters = "";

        public string Description
        {
            get
            {
                return mDescription;
            }
        }

        public string DescriptionFull
        {
            get
            {
                // Requires mScanner to be set; the scanner's description and this item's
                // description go on separate lines.
                return mScanner.Description + "\n" + mDescription;
            }
        }

        /// <summary>
        /// Both arrays are sized to the column count so every Base index used by SetData and
        /// UpdateTimeZone is valid.
        /// </summary>
        public ScannerItem()
        {
            mBase = new String[mFields.Length];
            mData = new String[mFields.Length];
        }

        /// <summary>
        /// Enums are stored as their integer value in text form, and a null scanner becomes an
        /// empty string. An index outside Base matches no case and leaves mData unchanged.
        /// </summary>
        protected override void SetData(int index)
        {
            switch ((Base)index)
            {
                case Base.Scanner: mData[index] = mScanner != null ? mScanner.mId.ToString() : ""; break;
                case Base.Device: mData[index] = ((int)mDevice).ToString(); break;
                case Base.Reader: mData[index] = mReader.ToString(); break;
                case Base.ModeKD: mData[index] = ((int)mModeKD).ToString(); break;
                case Base.ModeRCP1: mData[index] = ((int)mModeRCP1).ToString(); break;
                case Base.ModeRCP2: mData[index] = ((int)mModeRCP2).ToString(); break;
                case Base.TimeZone1: mData[index] = mTimeZone[0]; break;
                case Base.TimeZone2: mData[index] = mTimeZone[1]; break;
                case Base.TimeZone3: mData[index] = mTimeZone[2]; break;
                case Base.TimeZone4: mData[index] = mTimeZone[3]; break;
                case Base.TimeZone5: mData[index] = mTimeZone[4]; break;
                case Base.TimeZone6: mData[index] = mTimeZone[5]; break;
                case Base.TimeZone7: mData[index] = mTimeZone[6]; break;
                case Base.Camera: mData[index] = Helper.ToId(mCamera); break;
                case Base.CameraSync: mData[index] = mCameraSync.ToString(); break;
                case Base.DoorExpert: mData[index] = Helper.ToBool(mDoorExpert); break;
                case Base.Description: mData[index] = mDescription; break;
                case Base.Parameters: mData[index] = mParameters; break;
            }
        }

        /// <summary>
        /// The item is registered with its scanner only after the row has been inserted.
        /// </summary>
        public void Insert()
        {
            Insert(mTable, mFields, SetData());
            AddToScanner();
            Helper.SetUpdated(ref mUpdated);
            Helper.SetUpdated(ref Scanner.mUpdated);
        }

        public void Update()
        {
            Update(mTable, mFields, SetData());
            Helper.SetUpdated(ref mUpdated);
            Helper.SetUpdated(ref Scanner.mUpdated);
        }

        /// <summary>
        /// Refreshes and writes only the one column given, leaving the other mData entries as they
        /// were.
        /// </summary>
        public void Update(Base index)
        {
            SetData((int)index);
            Update(mTable, mFields, (int)index);
            Helper.SetUpdated(ref mUpdated);
            Helper.SetUpdated(ref Scanner.mUpdated);
        }

        /// <summary>
        /// day is 0-based: day 2 gives index 6 + 2 = 8, which is TimeZone3. When the new string
        /// equals the mBase snapshot, nothing is written and false is returned.
        /// </summary>
        public bool UpdateTimeZone(int day)
        {
            int i = ((int)Base.TimeZone1) + day;
            SetData(i);
            if (mBase[i] == mData[i]) return false;
            else
            {
                Update(mTable, mFields, i);
                Helper.SetUpdated(ref mUpdated);
                Helper.SetUpdated(ref Scanner.mUpdated);
                return true;
            }
        }

        public void Delete()
        {
            Delete(mTable);
            Helper.SetUpdated(ref mUpdated);
            Helper.SetUpdated(ref Scanner.mUpdated);
        }

        public void AddToScanner()
        {
            if (mScanner != null) mScanner.AddItem(this);
        }

        public void RemoveFromScanner()
        {
            if (mScanner != null) mScanner.RemoveItem(this);
        }

        /// <summary>
        /// The second RCP mode appears only for Double devices, and "brak" stands in for whichever
        /// of the two modes is None. Any other device type returns an empty string and drops the
        /// port text.
        /// </summary>
        public string GetDevice()
        {
            string text = "Port: " + mReader + ", ";

            switch (mDevice)
            {
                case Device.Single:
                    text += "Typ: Pojedynczy";
                    if (mModeKD != ModeKD.None) text += "\nKD: " + GetModeKD(mModeKD);
                    if (mModeRCP1 != ModeRCP.None) text += "\nRCP: " + GetModeRCP(mModeRCP1);
                    break;
                case Device.Double:
                    text += "Typ: Podwójny";
                    if (mModeKD != ModeKD.None) text += "\nKD: " + GetModeKD(mModeKD);
                    if (mModeRCP1 != ModeRCP.None || mModeRCP2 != ModeRCP.None) text += "\nRCP: " + (mModeRCP1 != ModeRCP.None ? GetModeRCP(mModeRCP1) : "brak") + ", " + (mModeRCP2 != ModeRCP.None ? GetModeRCP(mModeRCP2) : "brak");
                    break;
                default: return "";
            }
            return text;
        }

        public string GetModeKD(ModeKD mode)
        {
            switch (mode)
            {
                case ModeKD.Entry: return "Wejście";
                case ModeKD.Exit: return "Wyjście";
                case ModeKD.EntryExit: return "Wejście / Wyjście";
                case ModeKD.ExitEntry: return "Wyjście / Wejście";
            }
            return "";
        }

        /// <summary>
        /// Inverse of the overload above; any unmatched text, including an empty string, maps to
        /// ModeKD.None.
        /// </summary>
        public ModeKD GetModeKD(string mode)
        {
            switch (mode)
            {
                case "Wejście": return ModeKD.Entry;
                case "Wyjście": return ModeKD.Exit;
                case "Wejście / Wyjście": return ModeKD.EntryExit;
                case "Wyjście / Wejście": return ModeKD.ExitEntry;
            }
            return ModeKD.None;
        }

        public string GetModeRCP(ModeRCP mode)
        {
            switch (mode)
            {
                case ModeRCP.Entry: return "Wejście";
                case ModeRCP.Exit: return "Wyjście";
                case ModeRCP.ExitBussines: return "Wyjście służbowe";
                case ModeRCP.EntryExit: return "Wejście / Wyjście";
                case ModeRCP.OrderControl: return "Kontrola produkcji";
            }
            return "";
        }

        /// <summary>
        /// Inverse of the overload above; any unmatched text maps to ModeRCP.None.
        /// </summary>
        public ModeRCP GetModeRCP(string mode)
        {
            switch (mode)
            {
                case "Wejście": return ModeRCP.Entry;
                case "Wyjście": return ModeRCP.Exit;
                case "Wyjście służbowe": return ModeRCP.ExitBussines;
                case "Wejście / Wyjście": return ModeRCP.EntryExit;
                case "Kontrola produkcji": return ModeRCP.OrderControl;
            }
            return ModeRCP.None;
        }

        /// <summary>
        /// EntryExit, OrderControl and None all fall back to "0", the same code as Entry.
        /// </summary>
        public string GetModeRCPEvent(ModeRCP mode)
        {
            switch (mode)
            {
                case ModeRCP.Entry: return "0";
                case ModeRCP.Exit: return "1";
                case ModeRCP.ExitBussines: return "2";
            }
            return "0";
        }

        /// <summary>
        /// A newline separates the camera text and the door label only when both are present.
        /// </summary>
        public string GetModules()
        {
            string text = mCamera != null ? "Kamera: " + mCamera.Description : "";
            if (mCamera != null && mDoorExpert) text += "\n";
            if (mDoorExpert) text += "Portier";
            return text;
        }

        /// <summary>
        /// Parses key:value pairs separated by commas and skips any pair that doesn't split into
        /// exactly two parts. Example: "t:5,a:1,o:1" gives "CZOR: 5", a newline, then "KD, OD".
        /// Flags count only when their value is "1", and the newline is added only if at least one
        /// flag was set.
        /// </summary>
        public string GetParameters()
        {
            string text1 = "";
            string text2 = "";
            string[] parameters = mParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pl in parameters)
            {
                string[] value = pl.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (value.Length != 2) continue;
                switch (value[0])
                {
                    case "t": text1 += "CZOR: " + value[1]; break;
                    case "a": if (value[1] == "1") text2 += (text2 != "" ? ", " : "") + "KD"; break;
                    case "c": if (value[1] == "1") text2 += (text2 != "" ? ", " : "") + "KZD"; break;
                    case "o": if (value[1] == "1") text2 += (text2 != "" ? ", " : "") + "OD"; break;
                }
            }
            return text2 != "" ? text1 + "\n" + text2 : text1;
        }

        /// <summary>
        /// day is the 0-based slot index; the raw value and its TimeZone.Get text are written
        /// together so the two arrays stay aligned.
        /// </summary>
        public void SetTimeZone(int day, string data)
        {
            mTimeZone[day] = data;
            mTimeZoneInfo[day] = TimeZone.Get(data);
        }

        /// <summary>
        /// Values are read by column ordinal, so reordering mFields requires changing these reads
        /// as well. If the query fails, the method returns before anything is loaded and mUpdated
        /// is left unchanged.
        /// </summary>
        public static void Select()
        {
            if (!Select(mTable, mFields)) return;
            while (Read())
            {
                ScannerItem item = new ScannerItem();
                item.mId = GetInt(0);
                item.mScanner = Scanner.Get(GetInt(1));
                item.mDevice = (Device)GetByte(2);
                item.mReader = GetByte(3);
                item.mModeKD = (ModeKD)GetByte(4);
                item.mModeRCP1 = (ModeRCP)GetByte(5);
                item.mModeRCP2 = (ModeRCP)GetByte(6);
                item.SetTimeZone(0, GetString(7));
                item.SetTimeZone(1, GetString(8));
                item.SetTimeZone(2, GetString(9));
                item.SetTimeZone(3, GetString(10));
                item.SetTimeZone(4, GetString(11));
                item.SetTimeZone(5, GetString(12));
                item.SetTimeZone(6, GetString(13));
                item.mCamera = Camera.Get(GetInt(14));
                item.mCameraSync = GetInt(15);
                item.mDoorExpert = GetBool(16);
                item.mDescription = GetString(17);
                item.mParameters = GetString(18);
                // The serialised row becomes the mBase snapshot that UpdateTimeZone compares
                // against.
                item.SetBase(item.SetData());
                // If Scanner.Get did not resolve the id, mScanner is null and the item is not
                // registered.
                item.AddToScanner();
            }
            CloseSelect();
            Helper.SetUpdated(ref mUpdated);
        }
    }
}
