/*
 * Writes timestamped lines to the console and to the LogServer file, with the scanner's
 * description in front when a scanner is given; Error also adds "Error: ".
 */
using System;

namespace PelviRel
{
    public class Log
    {
        public static bool mDebug = false;

        public static void Info(string text)
        {
            Write(null, text);
        }

        public static void Error(Scanner scanner, string text)
        {
            Write(scanner, "Error: " + text);
        }

        public static void Debug(Scanner scanner, string text)
        {
            Write(scanner, text);
        }

        private static void Write(Scanner scanner, string text)
        {
            // LogServer drops the line if it has not been started.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (scanner != null ? scanner.Description + ": " : "") + text;
            Console.WriteLine(line);
            LogServer.Write(line);
        }
    }
}
