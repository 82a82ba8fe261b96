using System;

namespace belravo.Mobile.RAPISync.Core
{
    public class StoreFactory
    {
        public enum Store
        {
            FileSystem,
            CEStore
        }

        /// <summary>
        /// Throws ArgumentException for values outside the enum.
        /// </summary>
        public static IFileStore CreateStore(Store i_Store)
        {
            switch (i_Store)
            { 
                  case Store.CEStore:
                    return new belravo.Mobile.RAPISync.Store.CEStore();
                  case Store.FileSystem:
                    return new belravo.Mobile.RAPISync.Store.FileSystemStore();
                default:
                    throw new ArgumentException("Invalid Store Type Provided!");
            }
        }

        /// <summary>
        /// Extracts the store name and the path part of an store url.
        /// </summary>
        /// <param name="i_Url">URL to Store</param>
        /// <param name="i_path">Path part of the url.</param>
        /// <returns>Type of Store</returns>
        public static Store SplitUrl(string i_Url, out string i_path)
        {
            // The prefix match is case-sensitive, so "CEFILE:/x" is treated as a file system path.
            if(i_Url.StartsWith("cefile:",false,null))
            {
                // For example, "cefile:/Folder" gives the path "/Folder".
                i_path = i_Url.Substring("cefile:".Length);
                return Store.CEStore;
            }

            i_path = i_Url;
            return Store.FileSystem; // default
        }
    }
}
