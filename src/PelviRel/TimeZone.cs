/*
 * Keeps weekly time zones, each with a name, a code and a range string for each of seven days, in
 * a static in-memory list that mirrors the "TimeZones" table through the inherited SqlBase
 * helpers. Select rebuilds the list from the table. Insert, Update, UpdateDay and Delete each
 * write to one row, then adjust the list, re-sort it by name with TimeZoneSort and bump the shared
 * mUpdated stamp through Helper.SetUpdated. SetData builds the values to write into mData. Select
 * also hands them to SetBase, and UpdateDay compares mBase with mData to skip days that did not
 * change.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PelviRel
{
    /// <summary>
    /// Each instance stands for one row; mId, mBase, mData and the Insert, Update, Delete, Select,
    /// Read, GetInt and GetString helpers used below are inherited from SqlBase.
    /// </summary>
    public class TimeZone : SqlBase
    {
        /// <summary>
        /// Indeks reader
        /// 1 - nazwa
        /// 2 - kod
        /// od 3 do 9 - dzień niedziela - sobota
        /// </summary>
        public enum Base
        {
            /// <summary>
            /// These values index mData and mBase, so they must stay within the nine slots the
            /// constructor allocates; the seven day values are contiguous, which lets UpdateDay
            /// compute Sunday plus a day number.
            /// </summary>
            Name = 0,
            Code = 1,
            Sunday = 2,
            Monday = 3,
            Tuesday = 4,
            Wednesday = 5,
            Thursday = 6,
            Friday = 7,
            Saturday = 8
        }

        /// <summary>
        /// Opis
        /// </summary>
        public string Description { get { return mName + "\n" + mCode; } }

        /// <summary>
        /// Opis w menu
        /// </summary>
        public string DescriptionMenu { get { return mName + " [" + mCode + "]"; } }

        /// <summary>
        /// Tabela
        /// </summary>
        private static string mTable = "TimeZones";

        /// <summary>
        /// Pola tabeli
        /// </summary>
        private static string[] mFields = new string[]
        {
            "Name",
            "Code",
            "Monday",
            "Tuesday",
            "Wednesday",
            "Thursday",
            "Friday",
            "Saturday",
            "Sunday"
        };

        /// <summary>
        /// Nazwa
        /// </summary>
        public string mName = "";

        /// <summary>
        /// Kod
        /// </summary>
        public string mCode = "";

        /// <summary>
        /// Dni
        /// Indeksy od 0 do 6 - niedziela - sobota
        /// </summary>
        public string[] mZone =  new string[7] { "", "", "", "", "", "", "" };

        /// <summary>
        /// Dni
        /// Indeksy od 0 do 6 - niedziela - sobota
        /// </summary>
        public string[] mInfo = new string[7] { "", "", "", "", "", "", "" };

        /// <summary>
        /// Lista
        /// </summary>
        public static System.Collections.Generic.List<TimeZone> mList = new System.Collections.Generic.List<TimeZone>();

        /// <summary>
        /// Data aktualizacji
        /// </summary>
        public static long mUpdated = 0;

        /// <summary>
        /// Data aktualizacji dla urządzeń
        /// </summary>
        public static long mUpdatedCode = 0;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public TimeZone()
        {
            // Both arrays get one slot per table field, indexed by Base values: mData holds the
            // values about to be written, mBase the snapshot that UpdateDay compares against.
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];
        }

        /// <summary>
        /// Ustaw dane
        /// </summary>
        protected override void SetData(int index)
        {
            // Day slots read mZone at index minus Base.Sunday, so index 5 (Wednesday) reads
            // mZone[3]; an index outside 0 to 8 matches no case and leaves mData untouched.
            switch ((Base)index)
            {
                case Base.Name:
                    mData[index] = mName;
                    break;
                case Base.Code:
                    mData[index] = mCode;
                    break;
                case Base.Sunday:
                    mData[index] = mZone[0];
                    break;
                case Base.Monday:
                    mData[index] = mZone[1];
                    break;
                case Base.Tuesday:
                    mData[index] = mZone[2];
                    break;
                case Base.Wednesday:
                    mData[index] = mZone[3];
                    break;
                case Base.Thursday:
                    mData[index] = mZone[4];
                    break;
                case Base.Friday:
                    mData[index] = mZone[5];
                    break;
                case Base.Saturday:
                    mData[index] = mZone[6];
                    break;
            }
        }

        /// <summary>
        /// Wstaw dane
        /// </summary>
        public void Insert()
        {
            // The row is written before the object joins mList, so if the insert throws, the list
            // is left unchanged.
            Insert(mTable, mFields, SetData());

            mList.Add(this);
            // The list is re-sorted by mName after each add rather than having the item placed in
            // position.
            mList.Sort(new TimeZoneSort());
            // mUpdated is passed by reference so Helper.SetUpdated can change the shared static
            // stamp after each change to the list.
            Helper.SetUpdated(ref mUpdated);
        }

        /// <summary>
        /// Modyfikuj
        /// </summary>
        public void Update()
        {
            // Writes every field from a fresh SetData() result; the re-sort is needed because
            // mName may have changed.
            Update(mTable, mFields, SetData());

            mList.Sort(new TimeZoneSort());
            Helper.SetUpdated(ref mUpdated);
        }

        /// <summary>
        /// Modyfikuj
        /// </summary>
        public void Update(Base index)
        {
            // Only this one slot is refreshed and only its column is written; SetData must run
            // first, or the stale mData value would be saved.
            SetData((int)index);
            Update(mTable, mFields, (int)index);

            mList.Sort(new TimeZoneSort());
            Helper.SetUpdated(ref mUpdated);
        }

        /// <summary>
        /// Modyfikuj dzień
        /// </summary>
        public bool UpdateDay(int day)
        {
            // day must be 0 (Sunday) to 6 (Saturday) so index stays in the day range 2 to 8; for
            // example day 3 gives index 5, the Wednesday slot.
            int index = (int)Base.Sunday + day;
            SetData(index);

            // Returns false without touching the database when the new value equals the snapshot
            // in mBase; no re-sort follows because a day change cannot alter the name order.
            if (mBase[index] == mData[index]) return false;
            Update(mTable, mFields, index);
            Helper.SetUpdated(ref mUpdated);
            return true;
        }

        /// <summary>
        /// Usuń
        /// </summary>
        public void Delete()
        {
            // The row is deleted first, then the object is dropped from mList.
            Delete(mTable);

            mList.Remove(this);
            Helper.SetUpdated(ref mUpdated);
        }

        /// <summary>
        /// Ustaw dane
        /// </summary>
        public void Set(int day, string data)
        {
            // mZone keeps the raw range text that is written to the table, while mInfo gets the
            // readable form built by Get; the two stay in step only when changed through Set.
            mZone[day] = data;
            mInfo[day] = Get(data);
        }

        /// <summary>
        /// Przeczytaj
        /// </summary>
        public static void Select()
        {
            // The list is cleared and rebuilt only when the inherited Select reports success;
            // otherwise the existing entries are kept.
            if (Select(mTable, mFields))
            {
                mList.Clear();

                while (Read())
                {
                    TimeZone zone = new TimeZone();

                    // Reader columns are 0 id, 1 name, 2 code and 3 to 9 the seven day values,
                    // loaded into mZone[0] to mZone[6] in that order.
                    zone.mId = GetInt(0);
                    zone.mName = GetString(1);
                    zone.mCode = GetString(2);
                    zone.Set(0, GetString(3));
                    zone.Set(1, GetString(4));
                    zone.Set(2, GetString(5));
                    zone.Set(3, GetString(6));
                    zone.Set(4, GetString(7));
                    zone.Set(5, GetString(8));
                    zone.Set(6, GetString(9));
                    // Passes the freshly built mData to SetBase, giving UpdateDay the loaded
                    // values to compare against.
                    zone.SetBase(zone.SetData());

                    mList.Add(zone);
                }
                // The reader is closed only after it is fully drained, and before the list is
                // sorted.
                CloseSelect();

                mList.Sort(new TimeZoneSort());
                Helper.SetUpdated(ref mUpdated);
            }
        }

        /// <summary>
        /// Pobierz
        /// </summary>
        public static string Get(string data)
        {
            // data is a comma-separated list of start:end pairs, and empty entries from doubled
            // commas are dropped; data must not be null, since Split is called on it.
            string[] ranges = data.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder(32);

            foreach (string range in ranges)
            {
                string[] parts = range.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries that do not have exactly two parts, or that have a part which is not an
                // integer, are skipped without error.
                if (parts.Length != 2) continue;
                int start = 0;
                int end = 0;
                if (int.TryParse(parts[0], out start) == false) continue;
                if (int.TryParse(parts[1], out end) == false) continue;
                // For example, "480:960,x,1000:1100" skips "x" and yields ToTime(480) -
                // ToTime(960) and ToTime(1000) - ToTime(1100) joined by CRLF; an empty string
                // yields an empty result.
                if (builder.Length > 0) builder.Append("\r\n");
                builder.Append(Helper.ToTime(start) + " - " + Helper.ToTime(end));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Pobierz grupę
        /// </summary>
        public static TimeZone GetByCode(string code) { foreach (TimeZone zone in mList) if (zone.mCode == code) return zone; return null; }

        /// <summary>
        /// Pobierz grupę
        /// </summary>
        public static TimeZone GetByName(string name) { foreach (TimeZone zone in mList) if (zone.mName == name) return zone; return null; }
    }

    /// <summary>
    /// Sortowanie
    /// </summary>
    public class TimeZoneSort : IComparer<TimeZone>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public TimeZoneSort() { }

        /// <summary>
        /// Porównaj
        /// </summary>
        public int Compare(TimeZone x, TimeZone y) { return x.mName.CompareTo(y.mName); }
    }
}
