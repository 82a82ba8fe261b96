/*
 * Provides one process-wide holder of the RAPI device connection, created on first use of the
 * class, with helpers to check for and create paths on the device. A failed connection setup
 * leaves the RAPI object null, which ActiveSyncPresent reports as false. Each read of Instance
 * tries to reconnect under a lock when a device is present but not connected.
 */
using System;
using System.Runtime.CompilerServices;
using OpenNETCF.Desktop.Communication;
using belravo.Mobile.RAPISync.Core;

namespace belravo.Mobile.RAPISync.Store
{
    public class RAPIUtils : IDisposable
    {
        #region Private Fields

        private static object m_SyncRoot = new object();
        /// <summary>
        /// Created once by the static initializer; every caller shares this single instance and its
        /// connection.
        /// </summary>
        private static readonly RAPIUtils m_instance = new RAPIUtils();
        private RAPI m_RAPI = null;        
        private RAPIUtils()
        {
            try
            {
                m_RAPI = new RAPI();
            }
            catch
            {
                // Any failure to create the RAPI object is swallowed, leaving it null for the rest
                // of the process.
                m_RAPI = null;
            }
        }
        #endregion

        #region Public Properties

        public static RAPIUtils Instance
        {
            get
            {
                lock (m_SyncRoot)
                {
                    // try to reattach the connection
                    if (m_instance.m_RAPI != null)
                    {
                        // The reconnect runs inside the lock so that concurrent callers do not
                        // connect at the same time.
                        if (m_instance.m_RAPI.DevicePresent && !m_instance.m_RAPI.Connected)
                        {
                            m_instance.m_RAPI.Connect(true, 5);
                        }
                    }
                }
                return m_instance;
            }
        }

        public static bool ActiveSyncPresent
        {
            get
            {
                // False means the RAPI object could not be created at start-up, not that no device
                // is attached.
                return (RAPIUtils.Instance.RAPI != null);
            }
        }

        public RAPI RAPI
        {
            get { return this.m_RAPI; }
        }

        #endregion

        #region Public methods

        public static bool DeviceConnected
        {
            get
            {
                try
                {
                    if (ActiveSyncPresent)
                    {
                        // A device counts as connected if it is either present or already
                        // connected; any exception while checking yields false.
                        if (RAPIUtils.Instance.RAPI.DevicePresent)
                        {
                            return true;
                        }
                        else if (RAPIUtils.Instance.RAPI.Connected)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                return false;
            }
        }

        public static void CreateRAPIFolder(StoreItem i_Directory)
        {
            if (!RAPIUtils.Instance.RAPI.DeviceFileExists(i_Directory.ItemPath))
            {
                RAPIUtils.Instance.RAPI.CreateDeviceDirectory(i_Directory.ItemPath);
            }

            // The path is checked again after creation, so a failed create is reported by an
            // ApplicationException rather than passing silently.
            if (!RAPIUtils.Instance.RAPI.DeviceFileExists(i_Directory.ItemPath))
            {
                throw new ApplicationException("Unable to create folder " + i_Directory.ItemPath + " on the remote Device");
            }
        }


        public static bool ItemExists(StoreItem i_Directory)
        {
            return (RAPIUtils.Instance.RAPI.DeviceFileExists(i_Directory.ItemPath));
        } 
        
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (this.m_RAPI != null)
            {
                // Disposes the connection owned by the singleton; this instance is the only one,
                // so it affects every later caller.
                this.m_RAPI.Dispose();
            }
        }

        #endregion
    }
}
