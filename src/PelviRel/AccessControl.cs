/*
 * Links one card to one scanner and stores a permission string for each of six readers, kept as
 * rows of the AccessControl table through SqlBase. Select rebuilds the static mList from the table
 * and collects the cards and scanners it meets into mCards and mScanners. The instance methods
 * Insert, Update and Delete write a row and keep mList in step. Each reader slot holds "0", "1" or
 * a time zone name, and GetAuthorize turns that value into a code. Select resolves ids through
 * Card.Get and Scanner.Get, so links are found only if those lists are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PelviRel
{
    public class AccessControl : SqlBase
    {
        public Card mCard = null;
        public Scanner mScanner = null;
        /// <summary>
        /// Six reader permission strings, indexed 0 to 5, in the same order as Reader1 to Reader6
        /// in Base and mFields.
        /// </summary>
        public string[] mReaders = new string[] { "", "", "", "", "", "" };

        /// <summary>
        /// The enum values double as column indexes into mFields and mData, so their order must
        /// match mFields exactly.
        /// </summary>
        public enum Base
        {
            Card,
            Scanner,
            Reader1,
            Reader2,
            Reader3,
            Reader4,
            Reader5,
            Reader6
        }

        private static string mTable = "AccessControl";
        private static string[] mFields = new string[] 
        {
            "Card",
            "Scanner",
            "Reader1","Reader2","Reader3","Reader4","Reader5","Reader6"
        };

        public static List<AccessControl> mList = new List<AccessControl>();
        public static List<Card> mCards = new List<Card>();
        public static List<Scanner> mScanners = new List<Scanner>();

        public AccessControl()
        {
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];
        }

        protected override void SetData(int index)
        {
            switch ((Base)index)
            {
                // A missing card or scanner is stored as id "0".
                case Base.Card: mData[index] = mCard != null ? mCard.mId.ToString() : "0"; break;
                case Base.Scanner: mData[index] = mScanner != null ? mScanner.mId.ToString() : "0"; break;
                case Base.Reader1: mData[index] = mReaders[0].ToString(); break;
                case Base.Reader2: mData[index] = mReaders[1].ToString(); break;
                case Base.Reader3: mData[index] = mReaders[2].ToString(); break;
                case Base.Reader4: mData[index] = mReaders[3].ToString(); break;
                case Base.Reader5: mData[index] = mReaders[4].ToString(); break;
                case Base.Reader6: mData[index] = mReaders[5].ToString(); break;
            }
        }
        public void Insert()
        {
            Insert(mTable, mFields, SetData());
            mList.Add(this);
        }
        public void Update()
        {
            Update(mTable, mFields, SetData());
        }
        public void Update(Base index)
        {
            SetData((int)index);
            Update(mTable, mFields, (int)index);
        }
        public void Update(int reader)
        {
            // reader is zero-based: reader 0 maps to Base.Reader1 (index 2) and reader 5 maps to
            // Base.Reader6 (index 7).
            int index = (int)Base.Reader1 + reader;
            SetData(index);
            Update(mTable, mFields, index);
        }
        public void Delete()
        {
            Delete(mTable);
            mList.Remove(this);
        }
        public string GetAuthorize(int reader)
        {
            // Any value other than "0" or "1" is looked up as a time zone name, and an unknown
            // name gives an empty string.
            string state = mReaders[reader];
            if (state == "0") return "0";
            else if (state == "1") return "1";
            else
            {
                TimeZone zone = TimeZone.GetByName(state);
                if (zone != null)
                    return zone.mCode;
                return "";
            }
        }
        /// <summary>
        /// Проверка, что привязано устройство
        /// </summary>
        public bool IsAssigned()
        {
            // ScannerItem.mReader is one-based, so reader 1 reads mReaders[0]. Only the value "1"
            // counts, not "0" or a time zone name. mScanner must be set when this is called.
            foreach (ScannerItem item in mScanner.mItems)
                if (mReaders[item.mReader - 1] == "1")
                    return true;
            return false;
        }


        public static void Select()
        {
            if (SqlBase.Select(mTable, mFields))
            {
                mList.Clear();
                while (SqlBase.Read())
                {
                    AccessControl a = new AccessControl();
                    // Column 0 is the row id and the mFields columns follow from 1, so the six
                    // reader columns are 3 to 8.
                    a.mId = SqlBase.GetInt(0);
                    a.mCard = Card.Get(SqlBase.GetInt(1));
                    a.mScanner = Scanner.Get(SqlBase.GetInt(2));
                    a.mReaders[0] = SqlBase.GetString(3);
                    a.mReaders[1] = SqlBase.GetString(4);
                    a.mReaders[2] = SqlBase.GetString(5);
                    a.mReaders[3] = SqlBase.GetString(6);
                    a.mReaders[4] = SqlBase.GetString(7);
                    a.mReaders[5] = SqlBase.GetString(8);

                    // A row whose card id does not resolve is skipped entirely: it is added to
                    // neither mList nor the lookup lists. A kept row may still have a null
                    // scanner.
                    if (a.mCard == null)
                        continue;

                    if (mCards.IndexOf(a.mCard) == -1)
                        mCards.Add(a.mCard);
                    if (mScanners.IndexOf(a.mScanner) == -1)
                        mScanners.Add(a.mScanner);

                    // Stores the loaded field values through SetBase before the object joins
                    // mList.
                    a.SetBase(a.SetData());
                    mList.Add(a);
                }
                SqlBase.CloseSelect();
            }
        }
        public static AccessControl Get(Card card, Scanner scanner)
        {
            foreach (AccessControl a in mList)
            {
                if (a.mCard == card && a.mScanner == scanner)
                {
                    return a;
                }
            }
            // With no matching link, a new unsaved object is returned, and the caller must call
            // Insert to store it and add it to mList.
            AccessControl acc = new AccessControl();
            acc.mCard = card;
            acc.mScanner = scanner;
            return acc;
        }
        public static bool IsAssigned(Card card)
        {
            foreach (AccessControl item in mList)
                if (item.mCard == card)
                    if (item.IsAssigned())
                        return true;
            return false;
        }
        /// <summary>
        /// Unlike IsAssigned(Card), this only checks that a link exists, whatever its reader states
        /// are.
        /// </summary>
        public static bool IsAssigned(Scanner scanner, Card card)
        {
            foreach (AccessControl item in mList)
            {
                if (item.mScanner == scanner)
                {
                    if (item.mCard == card)
                    {
                        return true; 
                    }                
                }
            }
            return false;
        }
        public static void DeleteScanner(int id)
        {
            // Deletes rows directly in the table by scanner id. mList is not changed, so in-memory
            // entries stay until the next Select.
            SqlBase.Execute("DELETE FROM " + mTable + " WHERE (" + mFields[(int)Base.Scanner] + "=" + id.ToString() + ")");
        }
        public static void DeleteCard(int id)
        {
            SqlBase.Execute("DELETE FROM " + mTable + " WHERE (" + mFields[(int)Base.Card] + "=" + id.ToString() + ")");
        }
    }
}
