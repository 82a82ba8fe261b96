/*
 * Represents a file or folder on a connected device, read through the RAPI connection held by the
 * RAPIUtils singleton. An item either holds the device's FileInformation or, when none was found,
 * is a placeholder that keeps only a path. Path, size, time, directory and read-only answers come
 * from that FileInformation, with the base StoreItem values used for placeholders. Exists asks the
 * device again on each call.
 */
using System;
using OpenNETCF.Desktop.Communication;
using belravo.Mobile.RAPISync.Core;

namespace belravo.Mobile.RAPISync.Store
{
    public class CEStoreItem : StoreItem
    {
        private FileInformation m_MyInfo;
        private string m_ParentPath;

        /// <summary>
        /// Builds a placeholder with no store; the whole path is stored in m_ParentPath, which
        /// ItemPath then returns as is.
        /// </summary>
        public CEStoreItem(string i_path)
        {
            m_ParentPath = i_path;
        }
        
        public CEStoreItem(string i_path, CEStore i_Store):this(i_path)
        {
            // Only when the device reports the path does the item query file information;
            // otherwise it stays a placeholder tied to the store.
            if (RAPIUtils.Instance.RAPI.DeviceFileExists(i_path))
            {                        
                // get the filename/folder name
                FileList fileList = RAPIUtils.Instance.RAPI.EnumFiles(System.IO.Path.Combine(i_path,"."));

                if (fileList != null)
                {
                    // only looking for the top one!
                    foreach (FileInformation file in fileList)
                    {
                        // Each enumerated entry overwrites the previous one, so the final entry is
                        // kept, and the parent becomes the directory part of the path.
                        m_MyInfo = file;
                        this.m_ItemStore = i_Store;
                        m_ParentPath = System.IO.Path.GetDirectoryName(i_path);
                    }
                }
            }
            else // mark it as a placeholder!
            {
                // The store is set, so ItemRelativePath can still compute a relative path for the
                // missing item.
                this.m_ItemStore = i_Store;
            }
        }

        private CEStoreItem()
        {}
        
        public CEStoreItem( FileInformation i_info, string i_ParentPath, CEStore i_Store)
        {
            m_MyInfo = i_info;
            this.m_ItemStore = i_Store;
            m_ParentPath = i_ParentPath;
        }

        public override string ItemPath
        {
            get
            {
                if (m_MyInfo == null)
                {
                    // A placeholder has no file name, so the stored path is already the full item
                    // path.
                    return m_ParentPath;
                }

                // build the path
                return System.IO.Path.Combine(m_ParentPath, m_MyInfo.FileName);
            }
        }

        public override object NativeItem
        {
            get
            {
                return m_MyInfo;
            }
        }

        public override string ItemRelativePath
        {
            get
            {
                // if we have a store, we should be good to calculate the relative path
                if (m_ItemStore != null)
                {
                    // The relative path is computed by the owning store; without a store, the full
                    // path is returned.
                    return ((CEStore)m_ItemStore).CalculateRelativePath(this);
                }
                return ItemPath;
            }
        }

        public override bool IsPlaceholder
        {
            get
            {
                // An item counts as a placeholder exactly when it has no device file information.
                return (m_MyInfo == null);
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return (m_MyInfo == null) ? base.LastWriteTime : m_MyInfo.LastWriteTime;
            }
        }

        /// <summary>
        /// Unlike IsPlaceholder, this asks the device on every call, so the result can change after
        /// a copy or delete.
        /// </summary>
        public override bool Exists
        {
            get
            {
                // default Exists, IsPlaceholder yield wrong results!
                if (!RAPIUtils.Instance.RAPI.DeviceFileExists(ItemPath))
                {
                    return false;
                }

                return true;
            }
        }

        public override long Size
        {
            get
            {
                // folders don't have size for our purpose!
                if(this.NativeItem == null || IsDirectory)
                {
                    // Placeholders and folders report the base size instead of a device value.
                    return base.Size;
                }

                return ((FileInformation)this.NativeItem).FileSize;
            }
        }

        public override bool IsDirectory
        {
            get
            {
                if (this.IsPlaceholder)
                {
                    return base.IsDirectory;
                }

                if ((m_MyInfo.FileAttributes & 0x10) > 0) // directory
                {
                    return true;
                }
                return false;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                if (this.IsPlaceholder)
                {
                    // Placeholders are reported as read-only.
                    return true;
                }

                if ((m_MyInfo.FileAttributes & 0x40) > 0) // in ROM
                {
                    return true;
                }
                else if((m_MyInfo.FileAttributes & 0x01) > 0) // read only
                {
                    return true;
                }
                return false;
            }
        }
    }
}
