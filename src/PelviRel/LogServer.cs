/*
 * Appends log lines to a file named after Settings.mName in the program's base directory. Start
 * opens the file, Write appends under a shared lock and Stop closes it.
 */
using System;
using System.IO;

namespace PelviRel
{
    public class LogServer
    {
        private static StreamWriter mWriter = null;
        private static object mLock = new object();

        public static void Start()
        {
            lock (mLock)
                mWriter = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.mName + ".log"), true) { AutoFlush = true };
        }

        public static void Stop()
        {
            lock (mLock)
            {
                if (mWriter != null)
                    mWriter.Close();
                mWriter = null;
            }
        }

        public static void Write(string line)
        {
            // Lines written before Start or after Stop are dropped without an error.
            lock (mLock)
                if (mWriter != null)
                    mWriter.WriteLine(line);
        }
    }
}
