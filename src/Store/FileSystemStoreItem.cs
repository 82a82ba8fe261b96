/*
 * Wraps a local file or folder, held as a FileSystemInfo, as a StoreItem. An item counts as a
 * placeholder while nothing exists at its path, and then it falls back to the base class's values
 * for kind, size and existence.
 */
using System;
using System.IO;
using belravo.Mobile.RAPISync.Core;

namespace belravo.Mobile.RAPISync.Store
{
    /// <summary>
    /// Represents an item on a file system store.
    /// </summary>
    public class FileSystemStoreItem : StoreItem
    {
        private FileSystemInfo m_MyInfo = null;
        private DriveInfo m_MyDrive = null;

        public FileSystemStoreItem(string i_path, FileSystemStore i_Store) : this(i_path)
        {
            m_ItemStore = i_Store;
        }
        public FileSystemStoreItem(string i_path)
        {
            // The path is always wrapped as a DirectoryInfo, so this constructor treats it as a
            // folder.
            m_MyInfo = new DirectoryInfo(i_path);
        }
        private FileSystemStoreItem() { }
        public FileSystemStoreItem(FileSystemInfo i_info, FileSystemStore i_Store)
        {
            m_MyInfo = i_info;
            m_ItemStore = i_Store;
        }

        /// <summary>
        /// Returns the DriveInfo object that wraps the disk that this file resides on.
        /// Retrieves the information from the System.IO.DriveInfo class.
        /// </summary>
        public DriveInfo Drive
        {
            get
            {
                // Example: for C:\data\a.txt the root is C:\, compared case-insensitively with
                // each drive's root folder.
                string root = Path.GetPathRoot(this.ItemPath);

                // A found drive is cached; if none matches, the result is null and the drives are
                // scanned again on the next read.
                if (m_MyDrive == null)
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();

                    foreach (DriveInfo drive in drives)
                    {
                        if (string.Compare(drive.RootDirectory.FullName, root, true) == 0)
                        {
                            m_MyDrive = drive;
                            break;
                        }
                    }
                }

                return m_MyDrive;
            }
        }
        public override bool IsPlaceholder
        {
            get
            {
                // FileSystemInfo caches Exists until it is refreshed, so this reflects the disk as
                // of the first check.
                if (m_MyInfo == null || !m_MyInfo.Exists)
                    return true;

                return false;
            }
        }
        public override string ItemPath
        {
            get
            {
                return m_MyInfo.FullName;
            }
        }
        public override object NativeItem
        {
            get
            {
                return this.m_MyInfo;
            }
        }
        public override string ItemRelativePath
        {
            get
            {
                // Relative paths come from the owning FileSystemStore; an item without a store
                // reports its full path.
                if (m_ItemStore != null)
                    return ((FileSystemStore)m_ItemStore).CalculateRelativePath(this);

                return ItemPath;
            }
        }
        public override DateTime LastWriteTime
        {
            get
            {
                if (m_MyInfo != null)
                    return m_MyInfo.LastWriteTime;

                return base.LastWriteTime;
            }
        }
        public override bool IsDirectory
        {
            get
            {
                // A missing item uses the base value, which is true for this class, so it is
                // treated as a folder.
                if (!this.IsPlaceholder)
                    return ((m_MyInfo.Attributes & (FileAttributes.Directory)) > 0);

                return base.IsDirectory;
            }
        }
        public override long Size
        {
            get
            {
                // A missing item counts as a folder, so this returns 0 for it instead of calling
                // FileInfo.Length, which throws for a file that does not exist.
                if (NativeItem == null || IsDirectory)
                    return base.Size;

                return ((FileInfo)this.NativeItem).Length;
            }
        }
        public override bool Exists
        {
            get
            {
                if (!IsPlaceholder)
                    return m_MyInfo.Exists;
                return base.Exists;
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                // An item with no native object reports read-only; folders never do.
                if (this.NativeItem == null)
                {
                    return true;
                }

                if (this.IsDirectory)
                    return false;

                return ((FileInfo)NativeItem).IsReadOnly;
            }
        }
    }
}
