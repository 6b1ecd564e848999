using Microsoft.Win32;

namespace Obrevik
{
    /// <summary>
    /// The service's settings, kept as string values of one HKLM key.
    /// </summary>
    public class IniManagement
    {
        const string SETTINGS_KEY = "SOFTWARE\\Obrevik\\" + Settings.OBREVIK_SERVICES;

        public string HIP_Enabled;
        public string HIP_AllowWithWarning;
        public string HIP_WarningEdit;
        public string HIP_LoopDelay;
        public string DC_CAMERA_DISABLE;
        public string DC_USB_DRIVER_DISABLE;

        /// <summary>
        /// False when the key or one of the values is missing. The key is closed after, so that the next
        /// read sees what the service wrote meanwhile.
        /// </summary>
        public static bool getData(IniManagement ini)
        {
            using (RegistryKey key = RegistryManagement.GetRegistryKey(SETTINGS_KEY, RegistryKeyPermissionCheck.ReadSubTree))
            {
                if (key == null)
                {
                    return false;
                }
                ini.HIP_Enabled = (string)key.GetValue("HIP_Enabled");
                ini.HIP_AllowWithWarning = (string)key.GetValue("HIP_AllowWithWarning");
                ini.HIP_WarningEdit = (string)key.GetValue("HIP_WarningEdit");
                ini.HIP_LoopDelay = (string)key.GetValue("HIP_LoopDelay");
                ini.DC_CAMERA_DISABLE = (string)key.GetValue("DC_CAMERA_DISABLE");
                ini.DC_USB_DRIVER_DISABLE = (string)key.GetValue("DC_USB_DRIVER_DISABLE");
            }
            return ini.HIP_Enabled != null && ini.HIP_AllowWithWarning != null && ini.HIP_WarningEdit != null
                && ini.HIP_LoopDelay != null && ini.DC_CAMERA_DISABLE != null && ini.DC_USB_DRIVER_DISABLE != null;
        }

        /// <summary>
        /// Creates the key when it is missing, writes the values and flushes them for the client to read.
        /// </summary>
        public static bool setData(IniManagement ini)
        {
            if (!RegistryManagement.CreateRegistrykey(SETTINGS_KEY, "", "", 0))
            {
                return false;
            }
            using (RegistryKey key = RegistryManagement.GetRegistryKey(SETTINGS_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue("HIP_Enabled", ini.HIP_Enabled);
                key.SetValue("HIP_AllowWithWarning", ini.HIP_AllowWithWarning);
                key.SetValue("HIP_WarningEdit", ini.HIP_WarningEdit);
                key.SetValue("HIP_LoopDelay", ini.HIP_LoopDelay);
                key.SetValue("DC_CAMERA_DISABLE", ini.DC_CAMERA_DISABLE);
                key.SetValue("DC_USB_DRIVER_DISABLE", ini.DC_USB_DRIVER_DISABLE);
                key.Flush();
            }
            return true;
        }
    }
}
