using System;
using System.Globalization;
using Microsoft.Win32;

namespace Obrevik
{
    /// <summary>
    /// The licence as the installer leaves it under an HKLM key of the product. Nothing here writes it.
    /// </summary>
    public class License
    {
        const string LICENSE_KEY = "SOFTWARE\\Obrevik\\License";

        public string license_machine_guid = "";
        public string license_username = "";
        public string license_expiration_date = "";
        public string license_expired = "";
        public string license_type = "";
        public string license_pid = "";
        public string license_pid_revision = "";

        /// <summary>
        /// What the licence type enables.
        /// </summary>
        public class licEnable
        {
            public bool enWatchHostFile;
            public bool enWatchUDBDrive;
            public bool enWatchWEBcam;
            public bool enPrivacy;
            public bool enShredder;
            public bool enAntiSpam;
        }

        /// <summary>
        /// Reads the MachineGuid; on failure the error text is left in license_machine_guid.
        /// </summary>
        public static bool getMicrosoftCryptography(License lic)
        {
            try
            {
                lic.license_machine_guid = RegistryManagement.GetRegistryValue("SOFTWARE\\Microsoft\\Cryptography", "MachineGuid", null);
                if (lic.license_machine_guid != null)
                {
                    return true;
                }
                lic.license_machine_guid = "MachineGuid not found";
            }
            catch (Exception ex)
            {
                lic.license_machine_guid = "MachineGuid error: " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// False when there is no licence. license_expired says whether the expiration date is past.
        /// </summary>
        public static bool getLicenseData(License lic)
        {
            try
            {
                using (RegistryKey key = RegistryManagement.GetRegistryKey(LICENSE_KEY, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    lic.license_username = (string)key.GetValue("Username", "");
                    lic.license_expiration_date = (string)key.GetValue("ExpirationDate", "");
                    lic.license_type = (string)key.GetValue("Type", "");
                    lic.license_pid = (string)key.GetValue("PID", "");
                    lic.license_pid_revision = (string)key.GetValue("PIDRevision", "");
                }
                DateTime expiration = DateTime.Parse(lic.license_expiration_date, CultureInfo.InvariantCulture);
                lic.license_expired = expiration.Date < DateTime.Today ? "true" : "false";
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("getLicenseData: " + ex.Message, Utility.logType.error);
                return false;
            }
        }

        /// <summary>
        /// The accepted types, 12 and 13, enable every feature; any other type none.
        /// </summary>
        public static void setLicense(string type, licEnable le)
        {
            bool accepted = type == "12" || type == "13";
            le.enWatchHostFile = accepted;
            le.enWatchUDBDrive = accepted;
            le.enWatchWEBcam = accepted;
            le.enPrivacy = accepted;
            le.enShredder = accepted;
            le.enAntiSpam = accepted;
        }
    }
}
