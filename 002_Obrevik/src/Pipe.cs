namespace Obrevik
{
    /// <summary>
    /// The messages between the client and the service. A message travels as the name's text.
    /// </summary>
    public class Pipe
    {
        /// <summary>
        /// Sent by the client to "Obrevik_Service_Security_Suite".
        /// </summary>
        public enum pipeMsgFromClient
        {
            DoDummy,
            DoProtect,
            DoUnProtect,
            DoStop,
            DoAccept,
            DoRestore,
            DoWatching,
            DoNoWatching,
            DoAllowEdit,
            DoNoEdit,
            DoUpdateRegistry,
            DoUSBDriveLock,
            DoUSBDriveUnLock,
            DoUSBCameraDisable,
            DoUSBCameraEnable,
            DoNoWatchDriveLock,
            DoNoWatchCameraDisable,
        }

        /// <summary>
        /// Sent by the service to "Obrevik_Client_Security_Suite".
        /// </summary>
        public enum pipeMsgFromService
        {
            RefreshLicense,
            HostFileChanged,
            HostFileDeleted,
            HostFileRenamed,
            HostFileRestored,
            HostFileNotBeRestored,
            HostFileNotFound,
            HostFileNotBeRead,
            HostFileNotBeBackedUp,
            DCUSBDiskChanged,
            DCUSBCameraChanged,
            DCUSBDiskChangedToEnabled,
            DCUSBCameraChangedToEnabled,
        }
    }
}
