using System;

namespace belravo.Mobile.RAPISync.Core
{
    public class SyncRule
    {
        #region Public Fields

        public bool IsTestRun = false;
        public bool CopyOnceOnly = false;
        public RuleType Rule;

        #endregion

        #region CTOR

        /// <summary>
        /// CTOR - Default contructor
        /// </summary>
        /// <param name="i_Type">Sync Rule Type</param>
        public SyncRule(RuleType i_Type)
        {
            this.Rule = i_Type;
        }
        #endregion

        #region Public Enums
        /// <summary>
        /// The SyncRule governs the syncronozation results.
        /// For eample:
        /// SourceOverridesDestination - Here the source folder is the source of truth, 
        ///                              every time a sync is performed, it will replace 
        ///                              everything on the destination folder with the source folder
        /// SyncBothWays - Items are copied in both directions, the newer copy of an item wins
        ///                and missing items are copied to the side that lacks them.
        /// SourceContributesToDestination - copies the source items to destination unless destination exists
        ///                and then destination will not be overwritten.
        /// </summary>
        public enum RuleType
        {
            /// <summary>
            /// SaveToFile persists these by integer value, and a missing rule attribute loads as 0,
            /// the first member. Reordering or inserting members changes how saved profiles load.
            /// </summary>
            SourceOverridesDestination,
            SyncBothWays,
            SourceContributesToDestination
        };

        #endregion 

        #region Public Methods

        public override string ToString()
        {
            // This shows both the rule and the test-run flag, for example "SyncBothWays, Test Run:
            // False".
            return string.Format("{0}, Test Run: {1}", Rule.ToString(), IsTestRun);
        }

        #endregion


    }
}
