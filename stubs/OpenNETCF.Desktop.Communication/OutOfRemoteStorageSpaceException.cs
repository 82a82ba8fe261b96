// Stand-in for the ActiveSync RAPI library OpenNETCF.Desktop.Communication:
// a folder of this machine (RAPI_DEVICE_ROOT) plays the Windows CE device.
using System;

namespace OpenNETCF.Desktop.Communication
{
    /// <summary>
    /// Thrown when a file does not fit into the space left on the device.
    /// </summary>
    public class OutOfRemoteStorageSpaceException : Exception
    {
        private long m_AvaialbleSpaceLeft = -1;

        public OutOfRemoteStorageSpaceException(string i_Message)
            : base(i_Message)
        {
        }

        /// <summary>Bytes left on the device</summary>
        public long AvaialbleSpaceLeft
        {
            get { return m_AvaialbleSpaceLeft; }
            set { m_AvaialbleSpaceLeft = value; }
        }
    }
}
