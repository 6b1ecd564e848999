using System;
using Microsoft.Win32;

namespace Obrevik
{
    /// <summary>
    /// The USB mass-storage driver, switched by USBSTOR's Start value.
    /// </summary>
    public class USB_Storage
    {
        const string USBSTOR_KEY = "SYSTEM\\CurrentControlSet\\Services\\USBSTOR";

        public enum USBSTORStatus
        {
            /// <summary>
            /// These are Windows service start types: 3 loads on demand, 4 is disabled.
            /// </summary>
            UsbEnabled = 3,
            UsbDisabled = 4,
        }

        /// <summary>
        /// Start as getUSBSTOR last read it; -1 when it could not be read.
        /// </summary>
        public static int USBSTORValue = -1;

        public static void getUSBSTOR()
        {
            try
            {
                using (RegistryKey key = RegistryManagement.GetRegistryKey(USBSTOR_KEY, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // A missing key or value gives -1; a non-numeric value throws, and the catch
                    // also gives -1.
                    USBSTORValue = key == null ? -1 : Convert.ToInt32(key.GetValue("Start", -1));
                }
            }
            catch (Exception ex)
            {
                Utility.debugWrite("getUSBSTOR: " + ex.Message, Utility.logType.error);
                USBSTORValue = -1;
            }
        }

        /// <summary>
        /// Writes Start = 4 (lock) or 3 (unlock); false when it could not.
        /// </summary>
        public static bool lockUSB(bool lockDisk)
        {
            try
            {
                using (RegistryKey key = RegistryManagement.GetRegistryKey(USBSTOR_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (key == null)
                    {
                        Utility.debugWrite("lockUSB: USBSTOR key not found", Utility.logType.error);
                        return false;
                    }
                    // Does not update USBSTORValue; call getUSBSTOR again to read the new state.
                    // Written as DWord, the type of a service's Start value.
                    key.SetValue("Start", lockDisk ? (int)USBSTORStatus.UsbDisabled : (int)USBSTORStatus.UsbEnabled, RegistryValueKind.DWord);
                    key.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("lockUSB: " + ex.Message, Utility.logType.error);
                return false;
            }
        }
    }
}
