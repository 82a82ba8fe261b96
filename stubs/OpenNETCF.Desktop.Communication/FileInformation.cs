// Stand-in for the ActiveSync RAPI library OpenNETCF.Desktop.Communication:
// a folder of this machine (RAPI_DEVICE_ROOT) plays the Windows CE device.
using System;

namespace OpenNETCF.Desktop.Communication
{
    /// <summary>
    /// One file or folder of the device, as EnumFiles finds it.
    /// </summary>
    public class FileInformation
    {
        #region Private Fields

        private string m_FileName;
        private DateTime m_LastWriteTime;
        private long m_FileSize;
        private int m_FileAttributes;

        #endregion

        #region CTOR

        /// <summary>
        /// CTOR
        /// </summary>
        public FileInformation(string i_FileName, DateTime i_LastWriteTime, long i_FileSize, int i_FileAttributes)
        {
            m_FileName = i_FileName;
            m_LastWriteTime = i_LastWriteTime;
            m_FileSize = i_FileSize;
            m_FileAttributes = i_FileAttributes;
        }

        #endregion

        #region Public Properties

        /// <summary>Name of the file or folder, without its path</summary>
        public string FileName
        {
            get { return m_FileName; }
        }

        /// <summary>Last write time</summary>
        public DateTime LastWriteTime
        {
            get { return m_LastWriteTime; }
        }

        /// <summary>Size in bytes</summary>
        public long FileSize
        {
            get { return m_FileSize; }
        }

        /// <summary>Windows attribute bits: 0x10 folder, 0x01 read-only</summary>
        public int FileAttributes
        {
            get { return m_FileAttributes; }
        }

        #endregion
    }
}
