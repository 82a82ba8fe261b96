/*
 * Decides, for one pair of items from a source and a destination store, which single action brings
 * them in line under a SyncRule. The constructor makes the choice from whether each side is a
 * placeholder and, for two-way sync, which copy is newer. It keeps the pair, the chosen action and
 * an OperationResult that can be replaced later.
 */
using System;

namespace belravo.Mobile.RAPISync.Core
{
    /// <summary>
    /// ItemDiffGram defines what action should be taken to 
    /// manipulate one item to make it the same as another item!
    /// </summary>
    public class ItemDiffGram
    {
        #region Private Fileds

        private StoreItem m_Source;
        private StoreItem m_Destination;
        private SyncAction m_Action;
        /// <summary>
        /// Starts as a fresh object, so Result is not null before any action is carried out.
        /// </summary>
        private OperationResult m_Result = new OperationResult();

        #endregion

        #region CTOR

        /// <summary>
        /// CTOR
        /// </summary>
        public ItemDiffGram(StoreItem i_Source, StoreItem i_Dest, SyncRule i_Rule)
        {
            m_Source = i_Source;
            m_Destination = i_Dest;


            // if they are the same file!
            if (m_Source.Equals(m_Destination))
            {
                // Items that compare as equal need no action under any rule.
                m_Action = SyncAction.Unchanged;
                return;
            }

            // check for the rule !
            if (i_Rule.Rule == SyncRule.RuleType.SourceOverridesDestination 
                || i_Rule.Rule == SyncRule.RuleType.SourceContributesToDestination)
            {
                // check if we have a source
                if (!m_Source.IsPlaceholder)
                {
                    // Under both one-way rules, an existing source item is copied to the
                    // destination.
                    m_Action = SyncAction.CopyToDestination;

                    // the source only contributes: an existing destination is not overwritten
                    if (i_Rule.Rule == SyncRule.RuleType.SourceContributesToDestination && !m_Destination.IsPlaceholder)
                    {
                        // Contribute mode never overwrites: when the destination item already
                        // exists, the pair is skipped.
                        m_Action = SyncAction.Ignore;
                    }
                }
                else if (m_Source.IsPlaceholder && !m_Destination.IsPlaceholder)
                {
                    // A missing source with an existing destination deletes the destination item
                    // under both one-way rules, including contribute mode.
                    m_Action = SyncAction.DeleteFromDestination;
                }
                else
                {
                    // A pair where both sides are placeholders cannot be resolved, so the
                    // constructor throws.
                    throw new ApplicationException(" Both Items can't be placeholders! ");
                }
            }
            else
            {
                // both items exist
                if (!m_Source.IsPlaceholder && !m_Destination.IsPlaceholder)
                {
                    // In two-way sync, the source wins only when it compares as a newer copy of
                    // the same file.
                    if (m_Source.CompareTo(m_Destination) == StoreItem.CompareResult.NewerCopyOfTheSameFile)
                    {
                        m_Action = SyncAction.CopyToDestination;
                    }
                    else
                    {
                        // Every other comparison result sends the destination copy back to the
                        // source.
                        m_Action = SyncAction.CopyToSource;
                    }
                }
                else if (m_Source.IsPlaceholder && !m_Destination.IsPlaceholder)
                {
                    // source doesn't exists
                    m_Action = SyncAction.CopyToSource;
                }
                else if (!m_Source.IsPlaceholder && m_Destination.IsPlaceholder)
                {
                    // destination doesn't exists
                    m_Action = SyncAction.CopyToDestination;
                }
                else
                {
                    throw new ApplicationException(" Both Items can't be placeholders! ");
                }
            }
        }
        #endregion

        #region ToString()

        public override string ToString()
        {
            // The action comes first, for example "(CopyToDestination) a.txt <###> a.txt - Result:
            // ...".
            return string.Format("({2}) {0} <###> {1} - Result: {3}",m_Source,m_Destination,m_Action, m_Result);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Synchronization Action to take!
        /// </summary>
        public SyncAction Action
        {
            get { return m_Action; }
            // Only code in this assembly can change the chosen action after construction.
            internal set { m_Action = value; }
        }

        /// <summary>
        /// Source Item
        /// </summary>
        public StoreItem Source
        {
            get { return m_Source; }
        }

        /// <summary>
        /// Destination Item
        /// </summary>
        public StoreItem Destination
        {
            get { return m_Destination; }
        }

        public OperationResult Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }
        #endregion

        public enum SyncAction
        { 
            CopyToSource,
            CopyToDestination,
            DeleteFromDestination,
            Unchanged,
            Ignore
        };
    }
}
