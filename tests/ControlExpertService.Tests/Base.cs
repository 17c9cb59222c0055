/*
 * Shared test helpers for a local PostgreSQL test database and for Python scripts that act as
 * devices. Open points Settings at the local databases, opens all three SqlBase connections,
 * empties the tables and resets their identities, and clears the static lists. Query reads results
 * over its own connection, WaitFor polls a condition, and Stub runs a script from the stubs
 * directory that FindRoot locates and collects its output. Tests run one at a time because they
 * share the database and the static lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Npgsql;
using PelviRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ControlExpertService.Tests
{
    // the test database of tests/run.sh, emptied, with the model lists
    public static class Base
    {
        public static string mRoot = FindRoot();

        public static void Open()
        {
            Settings.mBaseSource = "127.0.0.1";
            Settings.mBaseExpert = "Expert";
            Settings.mBaseExpertPhoto = "ExpertPhoto";
            Settings.mBaseUser = "expert";
            Settings.mBasePassword = "expert";
            Assert.True(SqlBase.Init() && SqlBase.InitEvent() && SqlBase.InitPhoto());
            // RESTART IDENTITY gives the first inserted row of each table Id 1, which tests rely
            // on, for example Employee.Get(1).
            Query("Expert", "TRUNCATE Employees, Cards, Scanners, ScannerItems, Cameras, AccessControl, TimeZones, AccessControlEvents, Events, OrderBarcodeEvents RESTART IDENTITY");
            Query("ExpertPhoto", "TRUNCATE Photos RESTART IDENTITY");
            Employee.mList.Clear();
            Card.mList.Clear();
            Card.mListShort.Clear();
            Scanner.mList.Clear();
            Camera.mList.Clear();
            AccessControl.mList.Clear();
            PelviRel.TimeZone.mList.Clear();
        }

        // rows as "a|b|c", one a line
        public static string Query(string database, string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Username=expert;Password=expert;Database=" + database))
            {
                connection.Open();
                using (NpgsqlDataReader reader = new NpgsqlCommand(sql, connection).ExecuteReader())
                {
                    List<string> rows = new List<string>();
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.GetValue(i) is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(reader.GetValue(i));
                        rows.Add(string.Join("|", row));
                    }
                    return string.Join("\n", rows);
                }
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            // Checks every 100 ms until the deadline, then once more, so a condition that becomes
            // true right at the end still counts.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }

        public static Scanner AddScanner(string ip, params ScannerItem[] items)
        {
            Scanner scanner = new Scanner { mIp = ip, mDescription = "Brama" };
            scanner.Insert();
            foreach (ScannerItem item in items)
            {
                // Each item gets its scanner set before its own Insert, after the scanner itself
                // has been inserted.
                item.mScanner = scanner;
                item.Insert();
            }
            return scanner;
        }

        public static Card AddCard(long number)
        {
            Card card = new Card { mNumber = number, mNumberShort = Helper.GetNumber26Bits(number), mVirtualNumber = "1" };
            card.Insert();
            Card.Sort();
            return card;
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories from the test binaries until one contains stubs; TrimEnd
            // removes a trailing slash so that GetDirectoryName goes up one level.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    // a stand-in from stubs/, its printout kept
    public class Stub : IDisposable
    {
        private Process mProcess;
        public List<string> mOutput = new List<string>();

        public Stub(string script, string arguments)
        {
            mProcess = Process.Start(new ProcessStartInfo("/usr/bin/python3", Path.Combine(Base.mRoot, "stubs", script) + " " + arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Output lines arrive on another thread, so this handler and Printed share a lock on
            // mOutput.
            mProcess.OutputDataReceived += (sender, e) => { lock (mOutput) if (e.Data != null) mOutput.Add(e.Data); };
            mProcess.BeginOutputReadLine();
            // The constructor waits until the script prints ready, and the test fails otherwise.
            Assert.True(Printed("ready"));
        }

        public void Type(string line)
        {
            mProcess.StandardInput.WriteLine(line);
            mProcess.StandardInput.Flush();
        }

        public bool Printed(string text, int seconds = 15)
        {
            // True once any line printed so far contains the text, checked within the given number
            // of seconds.
            return Base.WaitFor(() => { lock (mOutput) return mOutput.Exists(line => line.Contains(text)); }, seconds);
        }

        public void Dispose()
        {
            mProcess.Kill();
            mProcess.WaitForExit();
        }
    }
}
