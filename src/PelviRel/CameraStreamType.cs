using System.Drawing;
using System.Timers;

namespace PelviRel
{
    /// <summary>
    /// Rodzaj strumienia
    /// </summary>
    public enum CameraStreamType
    {
        Jpeg,
        MJpeg
    }

    /// <summary>
    /// Ustawienie callback'a dla obrazu
    /// </summary>
    /// <param name="bitmap">Obraz</param>
    internal delegate void EventCallbackBitmap(Bitmap bitmap);


    /// <summary>
    /// Tryb KD
    /// </summary>
    public enum ModeKD
    {
        EntryExit,
        ExitEntry,
        Entry,
        Exit,
        /// <summary>
        /// Listed last, so default(ModeKD) and an unset field are EntryExit, not None.
        /// </summary>
        None
    }

    /// <summary>
    /// Tryb RCP
    /// </summary>
    public enum ModeRCP
    {
        /// <summary>
        /// Listed first, so default(ModeRCP) is None.
        /// </summary>
        None,
        Entry,
        Exit,
        ExitBussines,
        EntryExit,
        OrderControl
    }
}
