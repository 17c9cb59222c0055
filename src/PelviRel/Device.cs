using System;
using System.Net.Mail;
using System.Windows.Forms;

namespace PelviRel
{
    /// <summary>
    /// Typ urządzenia
    /// </summary>
    public enum Device
    {
        Single = 0,
        Double = 1
    }

    /// <summary>
    /// Rodzaj skanera
    /// Czytnik lub Układ sterowania
    /// </summary>
    public enum ScannerState
    {
        /// <summary>
        /// Values are explicit, so renumbering changes any stored or compared integer form.
        /// </summary>
        Control = 10,
        Reader = 11,
        Unknown = 12
    }
}
