/*
 * Finds the machine's camera devices through WMI, reports whether any of them is working, and
 * enables or disables them. Each method runs the same Win32_PnPEntity query filtered on PNPClass
 * 'Camera' and walks the results. A device counts as working when its Status property equals "OK".
 * WMI failures are caught as ManagementException and mapped to an empty or partial list, -1 or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Obrevik
{
    public class USB_Camera
    {
        /// <summary>
        /// As getCameraStatus returns it.
        /// </summary>
        public enum cameraStatus
        {
            Disable = 0,
            Enable = 1,
        }

        /// <summary>
        /// Returns the Name of each camera found; an empty list means no cameras or a query that
        /// failed before any device was read.
        /// </summary>
        public static List<string> getCameraList()
        {
            List<string> cameraNameList = new List<string>();

            try
            {
                using (ManagementObjectSearcher myRecordSet = new ManagementObjectSearcher("Select * from Win32_PnPEntity where PNPClass = 'Camera'"))
                {
                    if (myRecordSet != null )
                    {
                        using (ManagementObjectCollection devices = myRecordSet.Get())
                        {
                            foreach (ManagementObject device in devices)
                            {
                                String Status = device.GetPropertyValue("Status").ToString();
                                String DeviceID = (String)device.GetPropertyValue("DeviceID");
                                String DeviceName = device.GetPropertyValue("Name").ToString();
                                String classGuid = device.GetPropertyValue("ClassGuid").ToString();
                                cameraNameList.Add(DeviceName);
                                // DeviceID is read but not printed.
                                Console.WriteLine("deviceID: {0} {1} {2}", DeviceName,  classGuid, Status);
                            }
                        }
                    }
                }
             
            }
            catch (ManagementException)
            {
            }

            return cameraNameList;

        }

        /// <summary>
        /// Returns 1 if at least one camera reports "OK", 0 if none do or none exist, and -1 on a
        /// WMI error, a value the cameraStatus enum does not cover.
        /// </summary>
        public static int getCameraStatus()
        {
            try
            {
                using (ManagementObjectSearcher myRecordSet = new ManagementObjectSearcher("Select * from Win32_PnPEntity where PNPClass = 'Camera'"))
                {
                    if (myRecordSet != null )
                    {
                        using (ManagementObjectCollection devices = myRecordSet.Get())
                        {
                            foreach (ManagementObject device in devices)
                            {
                                String Status = device.GetPropertyValue("Status").ToString();
                                if (Status == "OK")
                                {
                                    // Stops at the first working camera without checking the rest.
                                    return 1;
                                }
                            }
                        }
                    }
                }

                return 0;
            }
            catch (ManagementException)
            {
            }

            return -1;
        }

        /// <summary>
        /// Applies the same change to every matching camera and returns true once the loop ends,
        /// including when no camera matched.
        /// </summary>
        public static bool setCamera(bool enable)
        {

            try
            {
                using (ManagementObjectSearcher myRecordSet = new ManagementObjectSearcher("Select * from Win32_PnPEntity where PNPClass = 'Camera'"))
                {
                    if (myRecordSet != null)
                    {
                        using (ManagementObjectCollection devices = myRecordSet.Get())
                        {
                            foreach (ManagementObject device in devices)
                            {
                                String Status = device.GetPropertyValue("Status").ToString();
                                String DeviceID = (String)device.GetPropertyValue("DeviceID");

                                // Argument array passed to each Enable or Disable call, built from
                                // the device's own DeviceID.
                                object[] devParams = { "Win32_PnPEntity.DeviceID='" + DeviceID + "'", null, null };
                                // Logs every device at error level, even when nothing has failed.
                                Utility.debugWrite("setCamera: " + DeviceID + " " + Status, Utility.logType.error);

                                if (enable)
                                {
                                    //Enable 
                                    if (Status != "OK")
                                    {
                                        device.InvokeMethod("Enable", devParams);
                                    }
                                }
                                else
                                {
                                    //Disable
                                    device.InvokeMethod("Disable", devParams);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (ManagementException e)
            {
                // A WMI error partway through leaves earlier cameras already changed and returns
                // false.
                Utility.debugWrite("setCamera Error: " + e.Message, Utility.logType.error);
            }

            return false;
        }

    }
}
