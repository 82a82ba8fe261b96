using System;
using System.IO;

namespace belravo.Mobile.RAPISync.Core
{
    /// <summary>
    /// Represents a store item on a specific IFileSystemStore 
    /// </summary>
    public class StoreItem
    {
        public enum CompareResult { Same, OlderCopyOfTheSameFile, NewerCopyOfTheSameFile, DifferentFiles, Unknown };
        /// <summary>
        /// A base StoreItem is only a placeholder. It holds a path, never exists, and has no native
        /// item.
        /// </summary>
        protected string m_PlaceHolderPath = null;
        protected IFileStore m_ItemStore;

        public static readonly char[] DIR_SEPS = new Char[] { '/', '\\' };
        /// <summary>
        /// Write times less than 2 seconds apart count as the same copy. This absorbs coarse
        /// timestamp resolution such as FAT's 2-second steps.
        /// </summary>
        private const short TIME_COMPARE_PRECISION = 2;
        /// <summary>
        /// CreatePlaceholder from an item copies that item's kind. The string overload keeps this
        /// default.
        /// </summary>
        private bool m_IsDirectory = true;    //placeholders are always directories

        public StoreItem()
        {
        }

        /// <summary>
        /// With no store the placeholder path is returned unchanged. Otherwise the relative path is
        /// joined to the store root's path.
        /// </summary>
        virtual public string ItemPath
        {
            get
            {
                if (ItemStore == null)
                    return m_PlaceHolderPath;

                return Path.Combine(ItemStore.StoreRoot.ItemPath, ItemRelativePath);
            }
        }
        /// <summary>The store this item belongs to.</summary>
        virtual public IFileStore ItemStore
        {
            get
            {
                return m_ItemStore;
            }
        }

        /// <summary>
        /// Equality ignores the store: items under different roots with the same relative path and
        /// close write times are equal.
        /// </summary>
        public override bool Equals(object i_rhs)
        {
            if (i_rhs == null || !(i_rhs is StoreItem))
                return false;

            return this.CompareTo((StoreItem)i_rhs) == CompareResult.Same;
        }

        /// <summary>System.IO.FileInfo or System.IO.DirectoryInfo</summary>
        virtual public object NativeItem
        {
            get { return null; }
        }
        virtual public string ItemRelativePath
        {
            get
            {
                /* To be overriden by customobjects */
                return m_PlaceHolderPath;
            }
        }
        /// <summary>
        /// Hashes the full path, store root included.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ItemPath.GetHashCode();
        }

        virtual public bool IsPlaceholder
        {
            get
            {
                /* To be overriden by customobjects */
                return true;
            }
        }

        /// <summary>
        /// The order of checks matters. Path and kind are checked first, and relative paths are
        /// compared case-sensitively. A real item is newer than a placeholder and older the other
        /// way round. Directories are never compared by time. Example: 10:00:03 against 10:00:00
        /// gives +3 s, so Newer; 10:00:01 against 10:00:00 gives Same.
        /// </summary>
        virtual public CompareResult CompareTo(StoreItem i_Rhs)
        {
            if (this.ItemRelativePath != i_Rhs.ItemRelativePath)
                return CompareResult.DifferentFiles;

            if (this.IsDirectory != i_Rhs.IsDirectory)
                return CompareResult.DifferentFiles;

            if (this.IsPlaceholder && i_Rhs.IsPlaceholder)
                return CompareResult.Same;

            if (i_Rhs.IsPlaceholder)
                return CompareResult.NewerCopyOfTheSameFile; // We're the newer copy now

            if (!i_Rhs.IsPlaceholder && this.IsPlaceholder)
                return CompareResult.OlderCopyOfTheSameFile;

            if (this.IsDirectory)   //dont bother with more tests
                return CompareResult.Same;

            TimeSpan ts = this.LastWriteTime - i_Rhs.LastWriteTime;

            if (Math.Abs(ts.TotalSeconds) < TIME_COMPARE_PRECISION)
                return CompareResult.Same;

            if (ts.TotalSeconds < 0)
                return CompareResult.OlderCopyOfTheSameFile;

            if (ts.TotalSeconds > 0)
                return CompareResult.NewerCopyOfTheSameFile;

            return CompareResult.Unknown;
        }
        /// <summary>
        /// An empty relative path marks the store root. Placeholders are shown in brackets.
        /// </summary>
        public override string ToString()
        {
            if (this.ItemRelativePath.Length == 0)
                return string.Format("store root ({0})", this.ItemPath);

            if (this.IsPlaceholder)
                return "[" + this.ItemRelativePath + "]";

            return this.ItemRelativePath;
        }

        virtual public DateTime LastWriteTime
        {
            get { return DateTime.MinValue; }
        }
        /// <summary>returns value in Bytes</summary>
        virtual public long Size
        {
            get { return 0; }
        }
        virtual public string SizeAsString
        {
            get
            {
                // KB divides by 1024, but the MB threshold and divisor are 1,024,000. Example:
                // 3,072 bytes gives "3 KB" and 2,048,000 bytes gives "2.0 MB".
                if (Size < 1024)
                    return string.Format("{0} Bytes", this.Size);

                if (Size < 1024000)
                    return string.Format("{0:F0} KB", Size / 1024f);

                return string.Format("{0:F1} MB", Size / 1024000f);
            }
        }


        /// <summary>
        /// Creates a psuedo item from a real object. 
        /// This is usually done to create a temporary object 
        /// to under goin comparisons. 
        /// </summary>       
        static public StoreItem CreatePlaceholder(StoreItem i_Rhs, IFileStore i_Store)
        {
            StoreItem item;
            item = new StoreItem();
            item.m_PlaceHolderPath = i_Rhs.ItemRelativePath;
            item.m_ItemStore = i_Store;
            item.m_IsDirectory = i_Rhs.IsDirectory;
            return item;
        }

        /// <summary>
        /// No store is set, so ItemPath returns the given path unchanged. SyncEndPoint uses this
        /// for roots before a store exists.
        /// </summary>
        static public StoreItem CreatePlaceholder(string i_Rhs)
        {
            StoreItem item = new StoreItem();
            item.m_PlaceHolderPath = i_Rhs;
            return item;
        }

        /// <summary>Indicates whether this item can be written to</summary>
        virtual public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>Requests to delete this file or path from the parent store.</summary>
        virtual internal void Delete()
        {
            // Requires ItemStore to be set. The string overload of CreatePlaceholder leaves it
            // unset.
            this.ItemStore.DeleteItem(this);
        }
        /// <summary>Requests to copy the input file to the apporpriate place in the parent store.</summary>        
        virtual internal void CopyFrom(StoreItem i_storeItem)
        {
            this.ItemStore.CopyItem(i_storeItem, this);
        }

        /// <summary>indicates whether this is a file or directory</summary>
        virtual public bool IsDirectory
        {
            get
            {
                return m_IsDirectory;
            }
        }

        virtual public bool Exists
        {
            get
            {
                return false;
            }
        }
    }
}
