/*
 * Small static conversions used when building SQL text and log lines: Base64 coding of text, 0/1
 * flags, ids, date strings, minute counts and card number masking.
 */
using System;
using System.Text;

namespace PelviRel
{
    public class Helper
    {
        public static string Code(string text)
        {
            // A null text codes to an empty string, and Decode also turns null into an empty
            // string.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? ""));
        }

        public static string ToBool(bool value)
        {
            return value ? "1" : "0";
        }

        public static string ToId(SqlBase item)
        {
            // A null item is written as id 0.
            return item != null ? item.mId.ToString() : "0";
        }

        public static string ToDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToDateTimeSQL(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToTime(int minutes)
        {
            // For example, 125 minutes gives "02:05" and 840 gives "14:00".
            return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
        }

        public static void SetUpdated(ref long updated)
        {
            updated = DateTime.Now.Ticks;
        }

        public static long GetNumber26Bits(long number)
        {
            return number & 0xFFFFFF;
        }
    }
}
