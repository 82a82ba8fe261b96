using System;
using belravo.Mobile.RAPISync.Core;
using System.IO;
using System.Collections.Generic;

namespace belravo.Mobile.RAPISync.Store
{
    /// <summary>A concrete Implementation of an IFileStore</summary>
    public class FileSystemStore : IFileStore
    {
        #region IFileStore Members
        private StoreItem m_Root;
        private StoreItemList m_ItemList = null;
        private bool m_Initialized = false;

        public event OnBeforeCopy BeforeCopy;
        public event OnAfterCopy AfterCopy;
        public event OnBeforeDelete BeforeDelete;
        public event OnAfterDelete AfterDelete;

        public string Description
        {
            get { return "NTFS/FAT File system"; }
        }
        public bool CanGetFreeSpace
        {
            get { return true; }
        }
        public long FreeSpace
        {
            get
            {
                // Returns -1 before a successful InitializeRoot, since the root is still unset.
                if (m_Root is FileSystemStoreItem)
                    return ((FileSystemStoreItem)m_Root).Drive.AvailableFreeSpace;

                return -1;
            }
        }

        /// <summary>
        /// Built on first read and cached until Refresh. The root is appended last, after all of
        /// its descendants.
        /// </summary>
        public StoreItemList Items
        {
            get
            {
                if (m_ItemList == null)
                {
                    m_ItemList = GetFolderStructure(m_Root);
                    m_ItemList.Add(m_Root);
                }

                return m_ItemList;
            }
        }

        /// <summary>
        /// Depth first: each directory is followed directly by its contents. A missing item yields
        /// an empty list, and an existing file throws.
        /// </summary>
        private StoreItemList GetFolderStructure(StoreItem i_Item)
        {
            StoreItemList outputList = new StoreItemList();

            if (i_Item.Exists)
            {
                FileSystemInfo nativeInfo = (FileSystemInfo)i_Item.NativeItem;

                if ((nativeInfo.Attributes & FileAttributes.Directory) == 0)
                    throw new ArgumentException("This item is not a directory!");

                FileSystemInfo[] fileInfos = ((DirectoryInfo)nativeInfo).GetFileSystemInfos();
                FileSystemStoreItem tmpItem;

                foreach (FileSystemInfo fileInfo in fileInfos)
                {
                    tmpItem = new FileSystemStoreItem(fileInfo, this);
                    outputList.Add(tmpItem);

                    if (tmpItem.IsDirectory)
                        outputList.AddRange(GetFolderStructure(tmpItem));
                }
            }

            return outputList;
        }
        /// <summary>
        /// BeforeCopy returning false skips the copy with no error. AfterCopy still runs, as the
        /// return passes through finally. AfterCopy always receives the caught exception, or null,
        /// before that exception is rethrown.
        /// </summary>
        public void CopyItem(StoreItem i_source, StoreItem i_destination)
        {
            Exception ex = null;

            if (i_source.IsDirectory != i_destination.IsDirectory)
                throw new ArgumentException(string.Format("Attempting to copy file into directory or vice versa!\n{0} -> {1}", i_source, i_destination));

            try
            {
                if (BeforeCopy != null)
                {
                    if (!BeforeCopy(this, i_source, i_destination))
                        return;
                }

                // For a file the parent folder is created. For a directory the directory itself is
                // created, which is the whole copy.
                if (i_destination.IsPlaceholder)
                    MakePathTo(i_destination);

                // Device items are pulled over RAPI. Everything else uses File.Copy with
                // overwrite. An existing destination directory gets no action.
                if (!i_destination.IsDirectory && i_source is CEStoreItem)
                    RAPIUtils.Instance.RAPI.CopyFileFromDevice(i_destination.ItemPath, i_source.ItemPath, true);
                else if (!i_destination.IsDirectory)
                    System.IO.File.Copy(i_source.ItemPath, i_destination.ItemPath, true);
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                if (AfterCopy != null)
                {
                    AfterCopy(this, i_source, i_destination, ex);
                }
            }

            if (ex != null)
                throw ex;
        }

        private void MakePathTo(StoreItem i_destination)
        {
            string path = i_destination.ItemPath;

            if (!i_destination.IsDirectory)
                path = Path.GetDirectoryName(path);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Needs an item whose native item is a FileSystemInfo. Refresh updates the cached
        /// existence flag, so an item already gone returns without raising any event. Directories
        /// are deleted together with their contents.
        /// </summary>
        public void DeleteItem(StoreItem i_destination)
        {
            Exception ex = null;
            FileSystemInfo nativeObject = (FileSystemInfo)i_destination.NativeItem;
            nativeObject.Refresh();

            if (!nativeObject.Exists)
                return;

            try
            {
                if (BeforeDelete != null)
                {
                    if (!BeforeDelete(this, i_destination))
                        return;
                }

                if (i_destination.IsDirectory)
                    ((DirectoryInfo)nativeObject).Delete(true);
                else
                    nativeObject.Delete();

            }
            catch (UnauthorizedAccessException e)
            {
                ex = e;
                // A read-only item gets a note appended to the access error message.
                if (i_destination.IsReadOnly)
                {
                    // re-throw a custom exception with a readable error message
                    ex = new UnauthorizedAccessException(e.Message + " The item is marked as READ ONLY!");
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                if (AfterDelete != null)
                {
                    AfterDelete(this, i_destination, ex);
                }
            }

            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Any exception leaves Initialized false without being passed on, including a root that is
        /// not a directory. Refresh drops the old item cache before the new root is stored.
        /// </summary>
        public void InitializeRoot(StoreItem i_Root)
        {
            try
            {
                FileSystemStoreItem root = new FileSystemStoreItem(i_Root.ItemPath, this);
                FileSystemInfo nativeInfo = (FileSystemInfo)root.NativeItem;
                if ((nativeInfo.Attributes & FileAttributes.Directory) == 0)
                    throw new ArgumentException("Store Root must be a directory!");

                this.Refresh();
                m_Root = root;
                m_Initialized = true;
            }
            catch
            {
                m_Initialized = false;
            }
        }

        public StoreItem StoreRoot
        {
            get { return m_Root; }
        }

        /// <summary>
        /// The prefix match ignores case and treats / and \ alike. The result is cut from the
        /// original item path, so it keeps that path's casing and separators. Example: root C:\Sync
        /// and item C:\Sync\a\b.txt give a\b.txt. The root itself, or an item outside it, gives an
        /// empty string.
        /// </summary>
        internal string CalculateRelativePath(FileSystemStoreItem i_Item)
        {
            string rootPath = m_Root.ItemPath.ToLower().Replace(@"\", @"/");
            string itemPath = i_Item.ItemPath.ToLower().Replace(@"\", @"/");

            if (itemPath.IndexOf(rootPath) != 0)
            {
                return string.Empty;
            }

            string retPath = i_Item.ItemPath.Substring(rootPath.Length);

            return retPath.Trim(StoreItem.DIR_SEPS);
        }

        /// <summary>
        /// Only clears the cache; the next Items read rescans the disk.
        /// </summary>
        public void Refresh()
        {
            m_ItemList = null;
        }
        #endregion

        #region IFileStore Members


        public bool Initialized
        {
            get { return m_Initialized; }
        }

        public string Protocol
        {
            get { return string.Empty; }
        }

        #endregion
    }
}
