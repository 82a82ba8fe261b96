/*
 * Remembers, per sync profile, which items were already handled so a later run can skip them.
 * SaveHistory writes one line per item of the owner's diffgram into a file named after the
 * profile, and LoadHistory parses that file back into HistoryEntry objects. ApplyHistoryFilter
 * then marks as Ignore each diffgram item that some entry matches. A match needs the path and last
 * write time of the side being copied to equal the recorded ones, so a file changed since the last
 * run is copied again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace belravo.Mobile.RAPISync.Core
{
    public class ProfileHistory
    {
        private Profile m_Owner;
        private List<HistoryEntry> m_History = new List<HistoryEntry>();
        private string m_HistoryFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeyondSync");

        public ProfileHistory(Profile i_Owner)
        {
            m_Owner = i_Owner;
        }

        public string HistoryFileLocation
        {
            get { return m_HistoryFileLocation; }
            set { m_HistoryFileLocation = value; }
        }

        public class HistoryEntry
        {
            public enum EntryType { Source, Destination }
            private DateTime m_ItemDate;
            private string m_SourcePath;
            private EntryType m_ItemType;
            private bool m_Ignored = false;
            private bool m_Unchanged = false;

            /// <summary>
            /// Parses one line of the form date, path, S or D, with an optional trailing I
            /// (ignored) or U (unchanged) mark, as written by SaveHistory.
            /// </summary>
            public HistoryEntry(string i_data)
            {
                // Rejects null, lines with no comma and lines starting with a comma; a malformed
                // date later throws from DateTime.Parse, and LoadHistory skips such lines either
                // way.
                if (i_data == null || i_data.IndexOf(",") < 1)
                    throw new ArgumentException("Invalid data " + i_data + " provided to construct a history entry!");

                char[] sep = { ',' };
                string[] tokens = i_data.Split(sep);

                // the path may hold commas: the type and the I or U mark are the last tokens
                int typeIndex = tokens.Length - 1;
                if (typeIndex > 2 && (tokens[typeIndex].Trim() == "I" || tokens[typeIndex].Trim() == "U"))
                    typeIndex--;

                m_ItemDate = DateTime.Parse(tokens[0].Trim());
                // Example: "<date>, C:\a,b.txt, S, I" splits into five tokens; the last is I, so
                // typeIndex drops from 4 to 3 and tokens 1 and 2 are joined back into C:\a,b.txt.
                m_SourcePath = string.Join(",", tokens, 1, typeIndex - 1).Trim();

                // Any type token other than S, including an unknown one, is read as Destination.
                if (tokens[typeIndex].Trim() == "S")
                    m_ItemType = EntryType.Source;
                else
                    m_ItemType = EntryType.Destination;

                if (tokens.Length > typeIndex + 1 && tokens[typeIndex + 1].Trim() == "I")
                    m_Ignored = true;
                
                if (tokens.Length > typeIndex + 1 && tokens[typeIndex + 1].Trim() == "U")
                    m_Unchanged = true;

            }

            public bool Ignored
            {
                get { return m_Ignored; }
            }

            public bool Unchanged
            {
                get { return m_Unchanged; }
            }

            public DateTime ItemDate
            {
                get { return m_ItemDate; }
            }
            public string SourcePath
            {
                get { return m_SourcePath; }
            }
            public EntryType ItemType
            {
                get { return m_ItemType; }
            }

            public bool IsFor(ItemDiffGram i_Item)
            {
                if (i_Item.Action == ItemDiffGram.SyncAction.CopyToDestination)
                {
                    if (ItemType == EntryType.Source || this.Ignored || this.Unchanged)
                    {
                        if (string.Compare(i_Item.Source.ItemPath, m_SourcePath, true) == 0 
                            && Utilities.AreEqual(i_Item.Source.LastWriteTime, ItemDate))
                        {
                            return true;
                        }

                        return false;
                    }
                }

                if (i_Item.Action == ItemDiffGram.SyncAction.CopyToSource)
                {
                    if (ItemType == EntryType.Destination || this.Ignored || this.Unchanged)
                    {
                        if (string.Compare(i_Item.Destination.ItemPath, m_SourcePath, true) == 0
                            && Utilities.AreEqual(i_Item.Destination.LastWriteTime, ItemDate))
                        {
                            return true;
                        }

                        return false;
                    }
                }

                return false;
            }

            public override string ToString()
            {
                return string.Format(
                    "{0}, {1}, {2}",
                    this.ItemType.ToString(),
                    this.SourcePath,
                    this.ItemDate);
            }
        }

        internal void LoadHistory()
        {
            string filePath = GetHistoryFile();

            m_History.Clear();
            TextReader reader;

            if (File.Exists(filePath))
                reader = new StreamReader(GetHistoryFile(), false);
            else
                return;

            try
            {
                string entry;

                do
                {
                    entry = reader.ReadLine();
                    // The header line written by SaveHistory starts with ###; each line that fails
                    // to parse is dropped silently.
                    if (entry != null && !entry.StartsWith("###"))
                    {
                        try
                        {
                            HistoryEntry newEntry = new HistoryEntry(entry);
                            m_History.Add(newEntry);
                        }
                        catch 
                        {
                        }
                    }

                } while (entry != null);

            }
            finally
            {
                reader.Close();
            }
        }

        internal void ApplyHistoryFilter()
        {
            // Reloads from disk first so entries saved by a previous run are seen.
            this.LoadHistory();

            if (m_History.Count > 0)
            {
                Trace.WriteLine("Applying history from " + GetHistoryFile());
                foreach (ItemDiffGram item in m_Owner.Diffgram.Items)
                {
                    // Only matched items change; unmatched items keep the action the diffgram gave
                    // them.
                    if (this.HasItem(item))
                        item.Action = ItemDiffGram.SyncAction.Ignore;
                }
            }
        }

        /// <summary>
        /// Removes the file only; the loaded entries remain until the next LoadHistory.
        /// </summary>
        internal void CleanHistory()
        {
            string filePath = GetHistoryFile();

            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        internal void SaveHistory()
        {
            if (!Directory.Exists(this.HistoryFileLocation))
                Directory.CreateDirectory(this.HistoryFileLocation);

            TextWriter writer = new StreamWriter(GetHistoryFile(), false);
            // The header starts with ### so LoadHistory skips it; the dates on the following lines
            // use the current culture's default format, which DateTime.Parse reads back.
            writer.WriteLine(string.Format("### Profile name: {0},  Last Executed On: {1}", m_Owner.Name, DateTime.Now));

            try
            {
                foreach (ItemDiffGram item in m_Owner.Diffgram.Items)
                {
                    // Only successful copies are recorded, tagged S or D by the side copied from,
                    // so failed or canceled items are offered again on the next run.
                    if (item.Action == ItemDiffGram.SyncAction.CopyToDestination && item.Result.Status == OperationResult.ResultStatus.Success)
                        writer.WriteLine(string.Format("{0}, {1}, S", item.Source.LastWriteTime, item.Source.ItemPath));

                    if (item.Action == ItemDiffGram.SyncAction.CopyToSource && item.Result.Status == OperationResult.ResultStatus.Success)
                        writer.WriteLine(string.Format("{0}, {1}, D", item.Destination.LastWriteTime, item.Destination.ItemPath));

                    if (item.Action == ItemDiffGram.SyncAction.Ignore)
                    {
                        if (item.Source.Exists)
                            writer.WriteLine(string.Format("{0}, {1}, S, I", item.Source.LastWriteTime, item.Source.ItemPath));
                        else
                            writer.WriteLine(string.Format("{0}, {1}, D, I", item.Destination.LastWriteTime, item.Destination.ItemPath));
                    }

                    // Unchanged items are recorded once per side with the U mark; if one side is
                    // later modified its time no longer equals the recorded one, so that copy is
                    // not filtered out.
                    if (item.Action == ItemDiffGram.SyncAction.Unchanged)
                    {
                        writer.WriteLine(string.Format("{0}, {1}, S, U", item.Source.LastWriteTime, item.Source.ItemPath));
                        writer.WriteLine(string.Format("{0}, {1}, D, U", item.Destination.LastWriteTime, item.Destination.ItemPath));
                    }
                }
            }
            finally
            {
                writer.Close();
            }

            // Reloads so the in-memory entries and NumItems match the file just written.
            this.LoadHistory();
        }

        internal bool HasItem(ItemDiffGram i_Item)
        {
            foreach (HistoryEntry entry in m_History)
            {
                if (entry.IsFor(i_Item))
                    return true;
            }

            return false;
        }

        public int NumItems
        {
            get { return m_History.Count; }
        }

        /// <summary>
        /// Builds &lt;folder&gt;\&lt;cleaned profile name&gt;_&lt;ProfileID in N
        /// format&gt;.history, creating the folder if needed; for a profile named Docs the file
        /// name starts with Docs_.
        /// </summary>
        private string GetHistoryFile()
        {
            if (!Directory.Exists(m_HistoryFileLocation))
                Directory.CreateDirectory(m_HistoryFileLocation);

            string fileName = Utilities.CleanFileName(m_Owner.Name);
            fileName += "_" + m_Owner.ProfileID.ToString("N") + ".history";

            return Path.Combine(m_HistoryFileLocation, fileName);
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (HistoryEntry entry in m_History)
            {
                stringBuilder.AppendLine(entry.ToString());
            }

            return stringBuilder.ToString();
        }
    }
}
