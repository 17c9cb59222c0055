/*
 * Keeps imported events and raw rows in shared static lists and checks a row against the stored
 * events.
 */
using System.Collections.Generic;

namespace PelviRel
{
    public class ImportEvent
    {
        public static List<ImportEvent> mBase = new List<ImportEvent>();
        public static List<string[]> mList = new List<string[]>();

        public string mDateTime;
        public string mCardNumber;
        public string mType;

        // public methods ----------------------------------------------------

        public ImportEvent()
        {
        }

        /// <summary>
        /// Matches data[1], data[2] and data[3] against date-time, card number and type; with an
        /// empty mBase it returns false without reading data.
        /// </summary>
        public static bool Exist(string[] data)
        {
            foreach (ImportEvent evt in mBase)
                if (evt.mDateTime == data[1] && evt.mCardNumber == data[2] && evt.mType == data[3])
                    return true;
            return false;
        }
    }
}
