/*
 * Keeps the access cards both in memory and in the Cards table, each with its number, a virtual
 * number, an optional employee and details of its last use. Select loads all rows into two static
 * lists: mList, sorted by full number, and mListShort, sorted by the short number from
 * Helper.GetNumber26Bits. Both must stay sorted for the binary searches in GetNumber and
 * GetNumberShort. Most list access goes through mLock, and the methods that change cards call
 * Helper.SetUpdated on mUpdated. Cards and employees are linked both ways, so assigning or freeing
 * a card also updates the employee's mCards, and deleting a card also deletes its AccessControl
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;

namespace PelviRel
{
    public class Card : SqlBase
    {
        private static string mTable = "Cards";
        /// <summary>
        /// The column order here must match Base, which indexes mData and mBase.
        /// </summary>
        private static string[] mFields = new string[] 
        {
            "Number", "VirtualNumber", "Code", "Employee", "LastDateTime", "LastEvent", "LastScanner", "LastScannerItem", "UseCount", "UseAccessControlCount", "Type"
        };

        public enum Base
        {
            Number,
            VirtualNumber,
            Code,
            Employee,
            LastDateTime,
            LastEvent,
            LastScanner,
            LastScannerItem,
            UseCount,
            UseAccessControlCount,
            Type
        }
        public long mNumber = 0;
        /// <summary>
        /// Short form of mNumber, filled by Helper.GetNumber26Bits in Select.
        /// </summary>
        public long mNumberShort = 0;
        public string mVirtualNumber;
        public string VirtualNumber { get { return mVirtualNumber; } }
        public string mCode = "";
        public string Code { get { return mCode; } }
        public Employee mEmployee = null;
        public string EmployeeFullName { get { return mEmployee != null ? mEmployee.FullName : ""; } }
        /// <summary>
        /// Year 1900 means "never used", and the display properties return empty strings for that
        /// value.
        /// </summary>
        public DateTime mLastDateTime = new DateTime(1900, 1, 1);
        public string LastDateTime { get { return mLastDateTime.Year > 1900 ? Helper.ToDateTime(mLastDateTime) : ""; } }
        public int mLastEvent = 0;
        /// <summary>
        /// Calls ScannerEvent.GetState with zero for its other two arguments.
        /// </summary>
        public string LastEvent { get { return mLastDateTime.Year > 1900 ? ScannerEvent.GetState(mLastEvent, 0, 0) : ""; } }
        public Scanner mLastScanner = null;
        public string LastScanner { get { return mLastScanner != null ? mLastScanner.Description : ""; } }
        public ScannerItem mLastScannerItem = null;
        public string LastScannerItem { get { return mLastScannerItem != null ? mLastScannerItem.Description : ""; } }
        public int mUseCount = 0;
        /// <summary>
        /// Zero is shown as an empty string.
        /// </summary>
        public string UseCount { get { return mUseCount != 0 ? mUseCount.ToString() : ""; } }
        public int mUseAccessControlCount = 0;
        public string UseAccessControlCount { get { return mUseAccessControlCount != 0 ? mUseAccessControlCount.ToString() : ""; } }
        public int mType;


        public static List<Card> mList = new List<Card>();
        public static List<Card> mListShort = new List<Card>();
        /// <summary>
        /// Guards mList and mListShort for lookups that may run at the same time.
        /// </summary>
        public static object mLock = new object();
        /// <summary>
        /// Passed to Helper.SetUpdated whenever card data changes.
        /// </summary>
        public static long mUpdated = 0;

        public Card()
        {
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];
        }

        protected override void SetData(int index)
        {
            switch ((Base)index)
            {
                case Base.Number: mData[index] = mNumber.ToString(); break;
                case Base.VirtualNumber: mData[index] = mVirtualNumber; break;
                case Base.Code: mData[index] = mCode; break;
                // A missing employee is stored as an empty string, unlike the scanner fields
                // below, which use "0".
                case Base.Employee: mData[index] = mEmployee != null ? mEmployee.mId.ToString() : ""; break;
                case Base.LastDateTime: mData[index] = Helper.ToDateTimeSQL(mLastDateTime); break;
                case Base.LastEvent: mData[index] = mLastEvent.ToString(); break;
                case Base.LastScanner: mData[index] = mLastScanner != null ? mLastScanner.mId.ToString() : "0"; break;
                case Base.LastScannerItem: mData[index] = mLastScannerItem != null ? mLastScannerItem.mId.ToString() : "0"; break;
                case Base.UseCount: mData[index] = mUseCount.ToString(); break;
                case Base.UseAccessControlCount: mData[index] = mUseAccessControlCount.ToString(); break;
                case Base.Type: mData[index] = mType.ToString(); break;
            }
        }
        public void Set(Employee employee)
        {
            // The order matters: the card leaves the old employee's mCards before Clear drops
            // mEmployee, and then joins the new employee. employee must not be null. Only the
            // Employee column is written, although Clear also reset the last-use fields in memory.
            RemoveFromEmployee();
            Clear();
            mEmployee = employee;
            mEmployee.mCards.Add(this);
            Update(Base.Employee);
        }
        /// <summary>
        /// Records an access-control event, including the scanner item, and increments
        /// mUseAccessControlCount. Nothing is written to the table here.
        /// </summary>
        public void SetLastUse(ScannerEvent evt)
        {
            mLastDateTime = evt.mDateTime;
            mLastEvent = evt.mState;
            mLastScanner = evt.mScanner;
            mLastScannerItem = evt.mScannerItem;
            mUseAccessControlCount++;
            Helper.SetUpdated(ref mUpdated);
        }
        /// <summary>
        /// Records the same details as SetLastUse except mLastScannerItem, and increments mUseCount
        /// instead.
        /// </summary>
        public void SetLastUseRcp(ScannerEvent evt)
        {
            mLastDateTime = evt.mDateTime;
            mLastEvent = evt.mState;
            mLastScanner = evt.mScanner;
            mUseCount++;
            Helper.SetUpdated(ref mUpdated);
        }
        public void Free()
        {
            // Unlinks the card from its employee first and then writes all fields. FreeEmployee
            // below skips the unlink, so the card stays in the employee's mCards.
            RemoveFromEmployee();
            Clear();
            Update();
        }
        public void FreeEmployee()
        {
            Clear();
            Update();
        }
        public void Clear()
        {
            // Resets only in memory. mLastScanner, mLastScannerItem and mUseAccessControlCount are
            // kept.
            mEmployee = null;
            mLastDateTime = new DateTime(1900, 1, 1);
            mLastEvent = 0;
            mUseCount = 0;
            Helper.SetUpdated(ref mUpdated);
        }
        public void RemoveFromEmployee()
        {
            if (mEmployee != null)
                mEmployee.mCards.Remove(this);
        }
        public void Insert()
        {
            Insert(mTable, mFields, SetData());
            // The table insert happens before the lock is taken. The new card is appended to the
            // end of both lists, not placed in sort order.
            lock (mLock)
            {
                mList.Add(this);
                mListShort.Add(this);
            }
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
            Update(mTable, mFields, (int)index);
            Helper.SetUpdated(ref mUpdated);
        }
        public void Delete()
        {
            RemoveFromEmployee();
            Clear();
            Delete(mTable);
            lock (mLock)
            {
                mList.Remove(this);
                mListShort.Remove(this);
            }
            // Deletes this card's AccessControl rows by id; AccessControl.mList itself is not
            // changed.
            AccessControl.DeleteCard(mId);
            Helper.SetUpdated(ref mUpdated);
        }

        public static void Select()
        {
            if (!SqlBase.Select(mTable, mFields))
                return;

            // Both lists are cleared and refilled without taking mLock.
            mList.Clear();
            mListShort.Clear();
            while (SqlBase.Read())
            {
                Card c = new Card();
                c.mId = SqlBase.GetInt(00);
                c.mNumber = SqlBase.GetLong(01);
                c.mNumberShort = Helper.GetNumber26Bits(c.mNumber);
                c.mVirtualNumber = SqlBase.GetString(02);
                c.mCode = SqlBase.GetString(03);
                // The employee id resolves only if Employee.Select has already run. The card is
                // then added to that employee's mCards.
                c.mEmployee = Employee.Get(SqlBase.GetInt(04));
                c.mLastDateTime = SqlBase.GetDateTime(05);
                c.mLastEvent = SqlBase.GetByte(06);
                c.mLastScanner = Scanner.Get(SqlBase.GetInt(07));
                c.mLastScannerItem = Scanner.GetItem(c.mLastScanner, SqlBase.GetInt(08));
                c.mUseCount = SqlBase.GetInt(09);
                c.mUseAccessControlCount = SqlBase.GetInt(10);
                c.mType = SqlBase.GetByte(11);
                if (c.mEmployee != null)
                    c.mEmployee.mCards.Add(c);
                c.SetBase(c.SetData());
                mList.Add(c);
                mListShort.Add(c);
            }
            // Sorts both lists so that the binary searches work.
            Sort();
            SqlBase.CloseSelect();
        }
        public static Card Get(int id)
        {
            Card cResult = null;
            lock (mLock)
            {
                foreach (Card card in mList)
                    if (card.mId == id)
                    {
                        cResult = card;
                        break;
                    }
            }
            return cResult;
        }
        /// <summary>
        /// Linear search that matches either the full number or the short number.
        /// </summary>
        public static Card Get(long number)
        {
            Card cResult = null;
            lock (mLock)
            {
                foreach (Card card in mList)
                    if (card.mNumber == number || card.mNumberShort == number)
                    {
                        cResult = card;
                        break;
                    }
            }
            return cResult;
        }
        public static Card GetNumber(long number)
        {
            // Binary search over mList by mNumber, so mList must be sorted as Sort leaves it.
            // Example with numbers 10, 20, 30 and target 30: mid 1 holds 20, so low becomes 2; mid
            // 2 holds 30, which is returned.
            int iLow = 0;
            int iHigh = mList.Count - 1;
            int iMid = 0;
            Card cResult = null;

            lock (mLock)
            {
                while (iLow <= iHigh)
                {
                    iMid = iLow + ((iHigh - iLow) / 2);
                    if (mList[iMid].mNumber == number)
                    {
                        cResult = mList[iMid];
                        break;
                    }
                    else if (mList[iMid].mNumber > number)
                        iHigh = iMid - 1;
                    else
                        iLow = iMid + 1;
                }
            }
            return cResult;
        }
        public static Card GetNumberShort(long number)
        {
            // The same binary search over mListShort by mNumberShort. The upper bound is taken
            // from mList.Count, because both lists hold the same cards.
            int iLow = 0;
            int iHigh = mList.Count - 1;
            int iMid = 0;
            Card cResult = null;

            lock (mLock)
            {
                while (iLow <= iHigh)
                {
                    iMid = iLow + ((iHigh - iLow) / 2);
                    if (mListShort[iMid].mNumberShort == number)
                    {
                        cResult = mListShort[iMid];
                        break;
                    }
                    else if (mListShort[iMid].mNumberShort > number)
                        iHigh = iMid - 1;
                    else
                        iLow = iMid + 1;
                }
            }
            return cResult;
        }
        public static string GetEmployeeFullName(long number)
        {
            Card card = Get(number);
            return card != null ? (card.mEmployee != null ? card.mEmployee.FullName : "") : "";
        }
        /// <summary>
        /// Возвращает список всех виртуальных номеров карт
        /// </summary>
        public static List<int> GetNumbers()
        {
            List<int> nResult = new List<int>();
            lock (mLock)
            {
                // Every virtual number must parse as an int, otherwise int.Parse throws.
                foreach (Card card in mList)
                    nResult.Add(int.Parse(card.mVirtualNumber));
            }
            nResult.Sort();
            return nResult;
        }
        /// <summary>
        /// Возвращает первый свободный номер карты из списка
        /// </summary>
        public static int GetFirstFreeCardNumber(List<int> cardNumbers)
        {
            // Takes a list sorted in ascending order, returns the smallest missing positive number
            // and inserts it into the list, so repeated calls give distinct numbers. Examples:
            // [1,2,4] gives 3 and becomes [1,2,3,4]; [2,3] gives 1; [1,2] gives 3.
            if (cardNumbers.Count == 0)
            {
                cardNumbers.Add(1);
                return 1;
            }
            if (cardNumbers[0] > 1)
            {
                cardNumbers.Insert(0, 1);
                return 1;
            }
            // Finds the first gap between neighbouring numbers.
            for (int i = 0; i < cardNumbers.Count - 1; i++)
                if (cardNumbers[i] < cardNumbers[i + 1] - 1)
                {
                    cardNumbers.Insert(i + 1, cardNumbers[i] + 1);
                    return cardNumbers[i + 1];
                }

            // If there is no gap, one past the largest number is appended.
            cardNumbers.Add(cardNumbers[cardNumbers.Count - 1] + 1);
            return cardNumbers[cardNumbers.Count - 1];
        }
        /// <summary>
        /// Возвращает список не зарегистрированых карт
        /// </summary>
        public static List<Card> GetFree()
        {
            List<Card> cResult = new List<Card>();
            lock (mLock)
            {
                foreach (Card card in mList)
                    if (card.mEmployee == null)
                        cResult.Add(card);
            }
            return cResult;
        }
        /// <summary>
        /// Возвращает максимальный виртуальный номер +1
        /// </summary>
        public static int GetNextFreeVirtualNumber()
        {
            int nResult = 0;
            int n = 0;
            lock (mLock)
            {
                foreach (Card card in mList)
                {
                    // A virtual number that does not parse counts as 0, so if none parse the
                    // result is 1.
                    int.TryParse(card.mVirtualNumber, out n);
                    if (n > nResult)
                        nResult = n;
                }
            }
            return nResult + 1;
        }
        public static bool Exist(long number)
        {
            bool blResult = false;
            lock (mLock)
            {
                foreach (Card card in mList)
                    if (card.mNumber == number)
                    {
                        blResult = true;
                        break;
                    }
            }
            return blResult;
        }
        public static void Sort()
        {
            lock (mLock)
            {
                // Each list uses its own comparer (see CardSort).
                mList.Sort(new CardSort(CardSort.SortState.Long));
                mListShort.Sort(new CardSort(CardSort.SortState.Short));
            }
        }
    }


    /// <summary>
    /// Orders cards by full number or by short number, as chosen in the constructor.
    /// </summary>
    public class CardSort : IComparer<Card>
    {
        public enum SortState
        {
            Long,
            Short,
        }
        SortState mSort = SortState.Long;
        public CardSort(SortState sort)
        {
            mSort = sort;
        }
        public int Compare(Card x, Card y)
        {
            switch (mSort)
            {
                case SortState.Long: return x.mNumber.CompareTo(y.mNumber);
                case SortState.Short: return x.mNumberShort.CompareTo(y.mNumberShort);
            }
            return 0;
        }
    }
    /// <summary>
    /// Orders cards by virtual number parsed as an int; a non-numeric value throws.
    /// </summary>
    public class CardSortVirtual : IComparer<Card>
    {
        public CardSortVirtual()
        {
        }
        public int Compare(Card x, Card y)
        {
            return int.Parse(x.mVirtualNumber).CompareTo(int.Parse(y.mVirtualNumber));
        }
    }
}
