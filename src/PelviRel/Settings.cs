/*
 * Holds process-wide static settings: database source and names, database credentials, SSH
 * credentials for the controllers, and a closing flag. Load overwrites them from the local machine
 * registry and passes the user and password values through Helper.Decode.
 */
using System;

namespace PelviRel
{
    public class Settings
    {
        public static string mName = "ControlExpert";
        public static string mDataPath = "";

        // baza danych
        public static string mBaseSource = "";
        public static string mBaseUser = "";
        public static string mBasePassword = "";
        public static string mBaseExpert = "Expert";
        public static string mBaseExpertPhoto = "ExpertPhoto";

        // kontrolery (SSH)
        public static string mScannerUser = "pi";
        public static string mScannerPassword = "<ssh-password>";

        public const string mVersion = "3.0.44"; // x.x.x

        public static bool mClosing = false;

        public static void Load()
        {
            // baza danych
            mBaseSource = RegistryRead("ControlService", "BaseSource");
            // These reads pass no default, so a missing value sets the field to null rather than
            // keeping its initial name.
            mBaseExpert = RegistryRead("ControlService", "BaseExpert");
            mBaseExpertPhoto = RegistryRead("ControlService", "BaseExpertPhoto");
            mBaseUser = Helper.Decode(RegistryRead("ControlService", "BaseUser"));
            mBasePassword = Helper.Decode(RegistryRead("ControlService", "BasePassword"));

            // kontrolery (SSH)
            mScannerUser = RegistryRead("ControlService", "ScannerUser", mScannerUser);
            // When ScannerPassword is absent, the field's current value, passed through
            // Helper.Code, is what gets decoded.
            mScannerPassword = Helper.Decode(RegistryRead("ControlService", "ScannerPassword", Helper.Code(mScannerPassword)));
        }

        /// <summary>
        /// Opens Software under HKEY_LOCAL_MACHINE with write access and creates the vendor and
        /// program subkeys when they are absent. It then returns the named value, or the given
        /// default when that value is missing.
        /// </summary>
        public static string RegistryRead(string program, string key, string value = null)
        {
            // "HKEY_LOCAL_MACHINE\SOFTWARE\Teltalix\" + program
            Microsoft.Win32.RegistryKey software = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
            Microsoft.Win32.RegistryKey teltalix = software.CreateSubKey("Teltalix");
            Microsoft.Win32.RegistryKey mainKey = teltalix.CreateSubKey(program);
            return (String)mainKey.GetValue(key, value);
        }
    }
}
