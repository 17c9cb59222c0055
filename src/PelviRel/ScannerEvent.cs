/*
 * Parses one comma-separated controller record into a card, door, controller or barcode event and
 * turns it into the codes and Polish labels the rest of the program stores and shows. Parse fills
 * the fields, resolving the card through Card and the configured item through the owning Scanner's
 * reader port. IsKd, IsRcp and IsOrderControl then decide which tables Scanner.AddEvent writes.
 * GetEventKd and GetEventRcp derive the direction code from the item's mode and the card's bit
 * length, while the label methods map state and authorization codes to text.
 */
using System;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Text;
using System.Net.NetworkInformation;
using System.Globalization;

namespace PelviRel
{
    // ========================================================================
    // SCANNER EVENT
    // ========================================================================

    public class ScannerEvent
    {
        public enum TypeState
        {
            Card,
            Door,
            Controller,
            Barcode
        }

        /// <summary>
        /// 26-bit reads are looked up with Card.GetNumberShort, get state 0, and select mModeRCP1
        /// or the first direction in the mode methods.
        /// </summary>
        public const int bits26 = 26;

        public Scanner mScanner = null;                 // scanner item
        public ScannerItem mScannerItem = null;         // scanner item
        public Card mCard = null;                       // card

        public TypeState mType = TypeState.Card;
        public DateTime mDateTime = new DateTime(0);    // date and time
        public int mCardBits = 0;                       // card bits
        public long mCardNumber = 0;                    // card number
        public string mData = null;                     // barcode
        /// <summary>
        /// One code space shared by all types: 0..2 for card direction, 10 plus the door number for
        /// door events, and 100 plus a code for controller events, as GetState maps.
        /// </summary>
        public int mState = 0;                          // state
        public int mDoor = 0;                           // door
        public int mReader = 0;                         // reader port
        public int mEvent = 0;                          // door or reader
        public int mAuthorize = 0;                      // authorize

        /// <summary>
        /// Reused by GetAction and cleared on each call.
        /// </summary>
        private StringBuilder mAction = new StringBuilder();

        // get ---------------------------------------------------------------

        public int Type
        {
            get { return (int)mType; }
        }

        public int Scanner
        {
            get { return mScanner != null ? mScanner.mId : 0; }
        }

        public string ScannerInfo
        {
            get { return mScanner != null ? mScanner.Description : ""; }
        }

        public int ScannerItem
        {
            // Falls back to the raw reader port when no item is configured for it, so stored rows
            // then carry the port number.
            get { return mScannerItem != null ? mScannerItem.mId : mReader; }
        }

        public string ScannerItemInfo
        {
            get { return mScannerItem != null ? mScannerItem.mDescription : (mReader != 0 ? "Port " + mReader : ""); }
        }

        public string DateTimeInfo
        {
            get { return mDateTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string DateTimeSQL
        {
            // Format used inside the SQL insert literals.
            get { return mDateTime.ToString("yyyyMMdd HH:mm:ss"); }
        }

        public long CardNumber
        {
            // Prefers the matched card's number over the parsed one.
            get { return mCard != null ? mCard.mNumber : mCardNumber; }
        }

        public bool OrderControl
        {
            get { return mScannerItem != null && mScannerItem.mModeRCP1 == ModeRCP.OrderControl; }
        }

        // constructor -------------------------------------------------------

        public ScannerEvent(Scanner scanner)
        {
            mScanner = scanner;
        }

        // methods -----------------------------------------------------------

        public bool Parse(string data)
        {
            // A record is a yyyyMMddHHmmss timestamp, then tokens whose first character is a key
            // and whose value starts at index 2, e.g. "c:1A2B" gives card 0x1A2B = 6699. Empty
            // entries are dropped; fewer than two entries, a bad timestamp, a token under three
            // characters or an unparsable number rejects the whole record.
            string[] split = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2)
                return false;

            if (!DateTime.TryParseExact(split[0], "yyyyMMddHHmmss", null, DateTimeStyles.None, out mDateTime))
                return false;

            for (int i = 1; i < split.Length; i++)
            {
                if (split[i].Length < 3)
                    return false;

                // Tokens are read in order and later ones overwrite earlier fields; 'k' and 'b'
                // look up the card from mCardNumber, so they see it only after 'c'. Unknown keys
                // are ignored, as are f to j.
                switch (split[i][0])
                {
                    case 'c':
                        if (!long.TryParse(split[i].Substring(2), NumberStyles.HexNumber, null, out mCardNumber))
                            return false;

                        mType = TypeState.Card;
                        break;

                    case 'k':
                        mData = split[i].Substring(2);
                        mCard = Card.GetNumber(mCardNumber);
                        break;
					
                    case 'l':
                        // Barcodes are cut to their first ten characters.
                        mData = split[i].Substring(2);

                        // long barcodes
                        if (mData.Length > 10)
                            mData = mData.Substring(0, 10);

                        mType = TypeState.Barcode;
                        break;

                    case 'd':
                        if (!int.TryParse(split[i].Substring(2), out mDoor))
                            return false;
                        mType = TypeState.Door;
                        // Door events: d:1 gives state 11.
                        mState = mDoor + 10;
                        break;

                    case 'x':
                        if (!int.TryParse(split[i].Substring(2), out mState))
                            return false;

                        mType = TypeState.Controller;
                        // Controller events: x:1 gives state 101, which GetState reports as a
                        // damaged port.
                        mState += 100;
                        break;

                    case 'b':
                        if (!int.TryParse(split[i].Substring(2), out mCardBits))
                            return false;

                        mCard = mCardBits == bits26 ? Card.GetNumberShort(mCardNumber) : Card.GetNumber(mCardNumber);
                        // 26-bit reads give state 0 and any other length 1; a later 'e' or 'x'
                        // overwrites it.
                        mState = mCardBits == bits26 ? 0 : 1;
                        break;

                    case 'r':

                        if (!int.TryParse(split[i].Substring(2), out mReader))
                            return false;

                        // Needs mScanner set; an unconfigured port leaves mScannerItem null.
                        mScannerItem = mScanner.GetItemByReader(mReader);
                        break;

                    case 'e':
                        if (!int.TryParse(split[i].Substring(2), out mState))
                            return false;

                        // Sets mAuthorize to 1 unless a later 'a' token replaces it.
                        mAuthorize = 1;
                        break;

                    case 'a':
                        if (!int.TryParse(split[i].Substring(2), out mAuthorize))
                            return false;
                        break;

                    case 'f':
                    case 'g':
                    case 'h':
                    case 'i':
                    case 'j':
                        break;
                }
            }

            return true;
        }

        public string GetState()
        {
            return GetState(mState, mAuthorize, mReader);
        }

        public static string GetState(int status, int authorize = 0, int reader = 0)
        {
            switch (status)
            {
                case 0: return "Wejście";
                case 1: return "Wyjście";
                case 2: return "Wyjście służbowe";
                case 10: return "Zamknięcie drzwi";
                case 11: return (authorize == 1 ? "Otwarcie drzwi" : "Wyłamanie drzwi");
                case 12: return "Niedomknięcie drzwi";
                // 13 and any unmapped code fall through to the unknown label; 11 depends on
                // authorize.
                case 13: break;
                case 14: return "Przycisk drzwi";
                case 15: return "Rozpoczęcie strefy czasowej";
                case 16: return "Zakończenie strefy czasowej";
                case 100: return "Uruchomienie kontrolera";
                case 101: return "Port " + reader + " uszkodzony";
            }
            return "nieznany";
        }

        public string GetAuthorize()
        {
            return GetAuthorize(mAuthorize);
        }

        public static string GetAuthorize(int authorize)
        {
            switch (authorize)
            {
                case 0: return "Uprawniona";
                case 1: return "Nieuprawniona";
                case 2: return "Zablokowana przez strefę czasową";
                default: return "nieznany";
            }
        }

        public string GetAuthorizeInfo()
        {
            // Returns a display suffix; code 1 and any unknown code give an empty string.
            switch (mAuthorize)
            {
                case 0: return " - nieuprawniona";
                case 1: return "";
                case 2: return " - zablokowana przez strefę czasową";
                default: return "";
            }
        }

        public int GetEventRcp()
        {
            // Needs mScannerItem set, as IsRcp checks. A single device always uses mModeRCP1; a
            // double device uses mModeRCP1 for 26-bit reads and mModeRCP2 otherwise.
            if (mScannerItem.mDevice == Device.Single)
                return GetEventRcp(mScannerItem.mModeRCP1);
            else
                return GetEventRcp(mCardBits == bits26 ? mScannerItem.mModeRCP1 : mScannerItem.mModeRCP2);
        }

        public int GetEventRcp(ModeRCP mode)
        {
            switch (mode)
            {
                case ModeRCP.Entry: return 0;
                case ModeRCP.Exit: return 1;
                case ModeRCP.ExitBussines: return 2;
                // EntryExit passes the parsed state through, so the card's bit length picks the
                // direction; unmapped modes give 0.
                case ModeRCP.EntryExit: return mState;
            }
            return 0;
        }

        public int GetEventKd()
        {
            // Needs mScannerItem set. EntryExit makes a 26-bit read entry (0) and other lengths
            // exit (1); ExitEntry swaps them; None and unmapped modes give 0.
            switch (mScannerItem.mModeKD)
            {
                case ModeKD.Entry: return 0;
                case ModeKD.Exit: return 1;
                case ModeKD.EntryExit: return mCardBits == bits26 ? 0 : 1;
                case ModeKD.ExitEntry: return mCardBits == bits26 ? 1 : 0;
            }
            return 0;
        }

        public string GetEmployee()
        {
            return mCard == null ? "Nieznana" : mCard.mEmployee != null ? mCard.EmployeeFullName : "Karta wolna";
        }

        public string GetBarcode()
        {
            return mData;
        }

        public string GetAction()
        {
            // Any mData, from a barcode or a 'k' token, makes the action "Kod".
            if (mData != null)
                return "Kod";

            bool kd = IsKd();
            bool rcp = IsRcp();
            if (!kd && !rcp)
                return "Karta";

            mAction.Clear();
            mAction.Append("Karta - ");

            if (kd)
                mAction.Append("KD: " + GetState(GetEventKd()));

            if (kd && rcp)
                mAction.Append(", ");

            if (rcp)
                mAction.Append("RCP: " + GetState(GetEventRcp()));

            return mAction.ToString();
        }

        public string GetActionOrderControl()
        {
            return "Karta - kontrola zleceń";
        }

        public bool IsKd()
        {
            return mScannerItem != null && mScannerItem.mModeKD != ModeKD.None;
        }

        public bool IsRcp()
        {
            // RCP needs a configured item, a known card and a card-type event, and the mode chosen
            // by device and bit length must be neither None nor OrderControl. A device that is
            // neither Single nor Double never counts.
            if (mScannerItem == null || mCard == null || mType != TypeState.Card)
                return false;

            if (mScannerItem.mDevice == Device.Single)
            {
                if (mScannerItem.mModeRCP1 != ModeRCP.None && mScannerItem.mModeRCP1 != ModeRCP.OrderControl)
                    return true;
            }

            else if (mScannerItem.mDevice == Device.Double)
            {
                if (mCardBits == bits26)
                {
                    if (mScannerItem.mModeRCP1 != ModeRCP.None && mScannerItem.mModeRCP1 != ModeRCP.OrderControl)
                        return true;
                }
                else
                {
                    if (mScannerItem.mModeRCP2 != ModeRCP.None && mScannerItem.mModeRCP2 != ModeRCP.OrderControl)
                        return true;
                }
            }

            return false;
        }

        public bool IsOrderControl()
        {
            // Uses the same mode choice as IsRcp but needs no known card.
            if (mScannerItem == null)
                return false;

            if (mScannerItem.mDevice == Device.Single)
            {
                if (mScannerItem.mModeRCP1 == ModeRCP.OrderControl)
                    return true;
            }

            else if (mScannerItem.mDevice == Device.Double)
            {
                if (mCardBits == bits26)
                {
                    if (mScannerItem.mModeRCP1 == ModeRCP.OrderControl)
                        return true;
                }
                else
                {
                    if (mScannerItem.mModeRCP2 == ModeRCP.OrderControl)
                        return true;
                }
            }

            return false;
        }
        
        public void SetCardLastUse()
        {
            if (mCard != null)
                mCard.SetLastUse(this);
        }

        public void SetCardLastUseRcp()
        {
            if (mCard != null)
                mCard.SetLastUseRcp(this);
        }
    }
}
