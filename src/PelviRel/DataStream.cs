using System.Globalization;

namespace PelviRel
{
    /// <summary>
    /// Dane z systemu
    /// </summary>
    public class DataStream
    {
        /// <summary>
        /// Separator dziesiętny
        /// </summary>
        public static string mDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }
}
