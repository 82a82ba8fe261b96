/*
 * Compares two file stores and pairs their items into ItemDiffGram entries, one per relative path
 * found on either side. The constructor checks both stores and builds the list only when no error
 * was found. Any failure is kept in LastError instead of being thrown, and IsValid reports whether
 * one was recorded. The Get methods filter the built list by action, result or both, and ToString
 * prints one line per pair with its status and direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace belravo.Mobile.RAPISync.Core
{
    /// <summary>
    /// AvaialbleSpaceLeft stays -1 unless a caller sets it after construction.
    /// </summary>
    internal class OutOfStorageSpaceException : Exception
    {
        long m_AvaialbleSpaceLeft = -1;
        public OutOfStorageSpaceException(string message)
            : base(message)
        {
        }

        public long AvaialbleSpaceLeft
        {
            get { return m_AvaialbleSpaceLeft; }
            set { m_AvaialbleSpaceLeft = value; }
        }
    }
    /// <summary>
    /// A base class for a diffgram of IFileStores. This would include the 
    /// Diffgram version that wraps all the particular files.
    /// </summary>
    public class StoreDiffGram
    {
        private IFileStore m_Source;
        private IFileStore m_Dest;
        private SyncRule m_Rule;
        private Exception m_LastError;
        private ItemDiffGramList m_ItemDiffGrams = new ItemDiffGramList();

        public StoreDiffGram()
        {
            Clear();
        }

        /// <summary>
        /// Checks run in order and each one overwrites m_LastError, so when both stores fail only
        /// the destination's connection error is kept.
        /// </summary>
        public StoreDiffGram(IFileStore i_Source, IFileStore i_Dest, SyncRule i_Rule)
        {
            if (!i_Source.Initialized)
                m_LastError = new ApplicationException("Unable to connect to the Source folder!");
            else if (!i_Source.StoreRoot.Exists)
                m_LastError = new FileNotFoundException("Source path: " + i_Source.StoreRoot.ItemPath + " does not exist!");

            if (!i_Dest.Initialized)
                m_LastError = new ApplicationException("Unable to connect to the Destination folder!");

            m_Source = i_Source;
            m_Dest = i_Dest;
            m_Rule = i_Rule;

            // An invalid diffgram keeps an empty item list; an exception while generating leaves
            // whichever pairs were added before it.
            if (!IsValid)
                return;

            try
            {
                GenerateFolderDiffgram(this.m_Source, this.m_Dest);
            }
            catch (Exception e)
            {
                m_LastError = e;
            }
        }

        /// <summary>
        /// Generates the Item difframs
        /// </summary>
        private void GenerateFolderDiffgram(IFileStore i_src, IFileStore i_dest)
        {
            i_src.Refresh();
            i_dest.Refresh();

            ItemDiffGram idg;
            StoreItem.CompareResult cr;

            /* collect everyting from the source folder */
            foreach (StoreItem itemSource in i_src.Items)
            {
                idg = null;

                // A source item is paired with the first destination item whose CompareTo result
                // is anything but DifferentFiles; with StoreItem's CompareTo that means the same
                // relative path and the same file-or-folder kind, whatever the times.
                foreach (StoreItem itemDest in i_dest.Items)
                {
                    cr = itemSource.CompareTo(itemDest);

                    if (cr != StoreItem.CompareResult.DifferentFiles)
                    {
                        /* if its on the dest and on the source, its a one to one diffgram */
                        idg = new ItemDiffGram(itemSource, itemDest, m_Rule);
                        break;
                    }
                }

                if (idg == null)
                {
                    /*  we couldnt find anything on the destination for this file:
                     *  so we create a placeholder   */
                    StoreItem placeHolder;
                    // With no counterpart, the destination side becomes a placeholder in the
                    // destination store with the same relative path and kind, so every source item
                    // gets exactly one entry.
                    placeHolder = StoreItem.CreatePlaceholder(itemSource, i_dest);
                    idg = new ItemDiffGram(itemSource, placeHolder, m_Rule);
                }

                m_ItemDiffGrams.Add(idg);
            }

            /* file/folder existed in folder B, but not in folder A */
            bool foundMatching;
            StoreItem itemPlaceHolder;

            // Second pass: destination items paired in the first pass are skipped, and only
            // unmatched ones get an entry with a placeholder on the source side. Example: source
            // a.txt and b.txt against destination b.txt and c.txt yield a.txt/[a.txt], b.txt/b.txt
            // and [c.txt]/c.txt. Both passes compare every pair, so the cost grows with the
            // product of the two item counts.
            foreach (StoreItem itemDest in i_dest.Items)
            {
                foundMatching = false;

                foreach (StoreItem itemSource in i_src.Items)
                {
                    if (itemDest.CompareTo(itemSource) != StoreItem.CompareResult.DifferentFiles)
                    {
                        foundMatching = true;
                        break;
                    }
                }

                if (!foundMatching)
                {
                    itemPlaceHolder = StoreItem.CreatePlaceholder(itemDest, i_src);
                    m_ItemDiffGrams.Add(new ItemDiffGram(itemPlaceHolder, itemDest, m_Rule));
                }
            }
        }

        /// <summary>
        /// Leaves the diffgram empty and marked invalid until it is rebuilt.
        /// </summary>
        internal void Clear()
        {
            m_ItemDiffGrams.Clear();
            m_LastError = new ApplicationException("Store not initialized");
        }

        public ItemDiffGramList Items
        {
            get { return m_ItemDiffGrams; }
        }

        /// <summary>
        /// Returns a new list of the items with the given action; adding to or removing from it
        /// leaves Items unchanged.
        /// </summary>
        public ItemDiffGramList GetByAction(ItemDiffGram.SyncAction i_Action)
        {
            Predicate<ItemDiffGram> compare = delegate(ItemDiffGram iItem)
            {
                return (iItem.Action == i_Action);
            };

            ItemDiffGramList outList = new ItemDiffGramList();
            outList.AddRange(this.m_ItemDiffGrams.FindAll(compare));
            return outList;
        }

        /// <summary>
        /// Same pattern as GetByAction, matching on the result status instead.
        /// </summary>
        public ItemDiffGramList GetByResult(OperationResult.ResultStatus i_Status)
        {
            Predicate<ItemDiffGram> compare = delegate(ItemDiffGram iItem)
            {
                return (iItem.Result.Status == i_Status);
            };

            ItemDiffGramList outList = new ItemDiffGramList();
            outList.AddRange(this.m_ItemDiffGrams.FindAll(compare));
            return outList;
        }

        /// <summary>
        /// Keeps only items that match both the action and the status.
        /// </summary>
        public ItemDiffGramList GetByActionAndResult(ItemDiffGram.SyncAction i_Action, OperationResult.ResultStatus i_Status)
        {
            Predicate<ItemDiffGram> compare = delegate(ItemDiffGram iItem)
            {
                return (iItem.Result.Status == i_Status && iItem.Action == i_Action);
            };

            ItemDiffGramList outList = new ItemDiffGramList();
            outList.AddRange(this.m_ItemDiffGrams.FindAll(compare));
            return outList;
        }

        public bool IsValid
        {
            get { return m_LastError == null; }
        }
        public Exception LastError
        {
            get { return m_LastError; }
        }

        public override string ToString()
        {
            // An invalid diffgram prints only its error, even if some pairs were built before the
            // failure.
            if (!IsValid)
                return "Invalid Diffgram! " + this.m_LastError.Message;

            if (m_ItemDiffGrams.Count == 0)
                return "Empty Diffgram!";

            StringBuilder outString = new StringBuilder();
            outString.AppendLine("Store Diffgram\n--------------------------");

            foreach (ItemDiffGram item in this.m_ItemDiffGrams)
            {
                switch (item.Result.Status)
                {
                    case OperationResult.ResultStatus.Canceled:
                        outString.Append("CNL ");
                        break;
                    case OperationResult.ResultStatus.Failed:
                        outString.Append("XXX ");
                        break;
                    case OperationResult.ResultStatus.Ignored:
                        outString.Append("IGN ");
                        break;
                    case OperationResult.ResultStatus.NotStarted:
                        outString.Append("... ");
                        break;
                    case OperationResult.ResultStatus.Success:
                        outString.Append("OK  ");
                        break;
                }

                // Each line reads status code, source, arrow, destination, for example "... a.txt
                // ----> [a.txt]" for a pending copy to a placeholder; an action with no case
                // prints no arrow.
                outString.Append(item.Source);

                switch (item.Action)
                {
                    case ItemDiffGram.SyncAction.CopyToDestination:
                        outString.Append(" ----> ");
                        break;
                    case ItemDiffGram.SyncAction.CopyToSource:
                        outString.Append(" <---- ");
                        break;
                    case ItemDiffGram.SyncAction.DeleteFromDestination:
                        outString.Append(" ----X ");
                        break;
                    case ItemDiffGram.SyncAction.Unchanged:
                        outString.Append(" ===== ");
                        break;
                    case ItemDiffGram.SyncAction.Ignore:
                        outString.Append(" =IGN= ");
                        break;
                }

                outString.Append(item.Destination);
                outString.AppendLine();

                // Failed pairs get an extra reason line followed by a blank line.
                if (item.Result.Status == OperationResult.ResultStatus.Failed)
                    outString.AppendFormat("---- Reason to Fail: {0}\n\n", item.Result.ReasonFailed);
            }

            return outString.ToString();
        }
    }
}
