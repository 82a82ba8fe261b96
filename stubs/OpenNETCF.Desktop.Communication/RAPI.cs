// Stand-in for the ActiveSync RAPI library OpenNETCF.Desktop.Communication:
// a folder of this machine (RAPI_DEVICE_ROOT) plays the Windows CE device.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    /// <summary>
    /// Connection to the device. The device's file system is the folder named by 
    /// the environment variable RAPI_DEVICE_ROOT; device paths map under it.
    /// </summary>
    public class RAPI : IDisposable
    {
        #region Constants

        /// <summary>Environment variable naming the folder that plays the device</summary>
        private const string DEVICE_ROOT_VARIABLE = "RAPI_DEVICE_ROOT";

        /// <summary>Separators of a device path</summary>
        private static readonly char[] DEVICE_PATH_SEPS = new char[] { '\\', '/' };

        #endregion

        #region Private Fields

        private bool m_Connected = false;

        #endregion

        #region Public Properties

        /// <summary>The device is there: its folder exists</summary>
        public bool DevicePresent
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(DEVICE_ROOT_VARIABLE);
                return !string.IsNullOrEmpty(root) && Directory.Exists(root);
            }
        }

        /// <summary>Connected, while the device is there</summary>
        public bool Connected
        {
            get { return m_Connected && DevicePresent; }
        }

        #endregion

        #region Public Methods

        /// <summary>Connects to the device, when it is there</summary>
        public void Connect(bool i_WaitForInit, int i_TimeoutSeconds)
        {
            m_Connected = DevicePresent;
        }

        /// <summary>A file or folder is at the device path</summary>
        public bool DeviceFileExists(string i_DevicePath)
        {
            string path = MapPath(i_DevicePath);
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Lists the entries of a device folder that match a mask ("dir\*.*"), 
        /// or, for "path\.", the entry of path itself. Null when the folder is not there.
        /// </summary>
        public FileList EnumFiles(string i_Pattern)
        {
            int separator = i_Pattern.LastIndexOfAny(DEVICE_PATH_SEPS);
            string folder = MapPath(i_Pattern.Substring(0, separator + 1));
            string mask = i_Pattern.Substring(separator + 1);

            if (!Directory.Exists(folder))
            {
                return null;
            }

            FileList fileList = new FileList();
            FileSystemInfo[] infos = (mask == ".") 
                ? new FileSystemInfo[] { new DirectoryInfo(folder) } 
                : new DirectoryInfo(folder).GetFileSystemInfos(mask);

            foreach (FileSystemInfo info in infos)
            {
                long size = (info is FileInfo) ? ((FileInfo)info).Length : 0;
                fileList.Add(new FileInformation(info.Name, info.LastWriteTime, size, (int)info.Attributes));
            }

            return fileList;
        }

        /// <summary>Copies a file of this PC to the device, keeping its write time</summary>
        public void CopyFileToDevice(string i_LocalFile, string i_DeviceFile, bool i_Overwrite)
        {
            string deviceFile = MapPath(i_DeviceFile);
            long spaceLeft = new DriveInfo(Path.GetDirectoryName(deviceFile)).AvailableFreeSpace;

            if (new FileInfo(i_LocalFile).Length > spaceLeft)
            {
                OutOfRemoteStorageSpaceException ex = new OutOfRemoteStorageSpaceException("Not enough space on the device for " + i_DeviceFile);
                ex.AvaialbleSpaceLeft = spaceLeft;
                throw ex;
            }

            File.Copy(i_LocalFile, deviceFile, i_Overwrite);
        }

        /// <summary>Copies a file of the device to this PC, keeping its write time</summary>
        public void CopyFileFromDevice(string i_LocalFile, string i_DeviceFile, bool i_Overwrite)
        {
            File.Copy(MapPath(i_DeviceFile), i_LocalFile, i_Overwrite);
        }

        /// <summary>Creates a folder on the device</summary>
        public void CreateDeviceDirectory(string i_DevicePath)
        {
            Directory.CreateDirectory(MapPath(i_DevicePath));
        }

        /// <summary>Removes a folder from the device</summary>
        public void RemoveDeviceDirectory(string i_DevicePath, bool i_Recurse)
        {
            Directory.Delete(MapPath(i_DevicePath), i_Recurse);
        }

        /// <summary>Deletes a file from the device</summary>
        public void DeleteDeviceFile(string i_DevicePath)
        {
            File.Delete(MapPath(i_DevicePath));
        }

        /// <summary>Disconnects from the device</summary>
        public void Dispose()
        {
            m_Connected = false;
        }

        #endregion

        #region Helper Functions

        /// <summary>Maps an absolute device path ('\' or '/' separated) under the device folder</summary>
        private string MapPath(string i_DevicePath)
        {
            string path = Environment.GetEnvironmentVariable(DEVICE_ROOT_VARIABLE);

            foreach (string part in i_DevicePath.Split(DEVICE_PATH_SEPS, StringSplitOptions.RemoveEmptyEntries))
            {
                path = Path.Combine(path, part);
            }

            return path;
        }

        #endregion
    }
}
