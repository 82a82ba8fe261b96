/*
 * Describes one end of a sync, a store type plus a root path, and opens the matching store on
 * demand.
 */
using System;

namespace belravo.Mobile.RAPISync.Core
{
    public class SyncEndPoint
    {
        private StoreItem m_Root = null;
        private StoreFactory.Store m_Type = StoreFactory.Store.FileSystem;

        private IFileStore m_Store = null;
        public SyncEndPoint(string i_url)
        {
            if (i_url == null || i_url.Length == 0)
                throw new ArgumentException("Invalid Root path was provided for this End Point!");

            i_url = i_url.Trim();

            string Path;
            // SplitUrl separates the store type from the path; the root is a path-only placeholder
            // with no store, so its ItemPath returns that path.
            m_Type = StoreFactory.SplitUrl(i_url, out Path);

            m_Root = StoreItem.CreatePlaceholder(Path);
        }

        public SyncEndPoint(string i_Root, StoreFactory.Store i_Type)
        {
            if (i_Root == null || i_Root.Length == 0)
                throw new ArgumentException("Invalid Root path was provided for this End Point!");

            i_Root = i_Root.Trim();
            m_Root = StoreItem.CreatePlaceholder(i_Root);

            m_Type = i_Type;
        }

        public IFileStore GetStore()
        {
            // The store is created and given the root on first use, and again whenever the cached
            // store reports it is not initialized.
            if (m_Store == null || !m_Store.Initialized)
            {
                m_Store = StoreFactory.CreateStore(m_Type);
                m_Store.InitializeRoot(m_Root);
            }

            return m_Store;
        }

        public StoreItem Root
        {
            get { return m_Root; }
        }

        public string SerializedData
        {
            get
            {
                // Calls GetStore, so reading this may create and initialize a store.
                return GetStore().Protocol + m_Root.ItemPath;
            }
        }
    }
}
