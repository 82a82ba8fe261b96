/*
 * Runs one synchronisation job between a source and a destination endpoint under a SyncRule, and
 * records its state, timing, last exception and the StoreDiffGram it built. Run builds the
 * diffgram, filters it through the copy-once history when CopyOnce is set, subscribes to the copy
 * and delete events of both stores, and hands the work to a DiffGramResolver. The profile raises
 * the stores' copy and delete events again as its own events, so a caller subscribes only once per
 * profile. Cancel sets a flag that Run and the resolver check; Refresh resets state between runs.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace belravo.Mobile.RAPISync.Core
{
    public class Profile
    {
        private SyncEndPoint m_Source;
        private SyncEndPoint m_Destination;
        private SyncRule m_rule;
        private Exception m_LastException = null;
        private State m_State = State.Waiting_To_Start;
        private DateTime m_StartTime = new DateTime();
        private DateTime m_EndTime = DateTime.Now;
        private string m_Name;
        private string m_Description;
        /// <summary>
        /// Replaced with a new diffgram on every Run; Refresh only clears the current one.
        /// </summary>
        private StoreDiffGram m_Diffgram = new StoreDiffGram();
        private ProfileHistory m_History;
        private Guid m_ProfileID=Guid.Empty;
        private bool m_CopyOnce;
        private bool m_Canceled = false;
        /// <summary>
        /// These flags keep SubscribeToStores from attaching the handlers twice across repeated
        /// runs; the endpoint setters reset them so a new endpoint gets subscribed.
        /// </summary>
        private bool m_SubscribedToSource = false;
        private bool m_SubscribedToDestination = false;

        #region Public Delegates

        public event OnBeforeCopy BeforeCopy;
        public event OnAfterCopy AfterCopy;
        public event OnBeforeDelete BeforeDelete;
        public event OnAfterDelete AfterDelete;
        public event OnBeforeExecuteProfile BeforeExecute;
        public event OnAfterExecuteProfile AfterExecute;
        public event OnProfileError OnError;

        #endregion

        #region Public Properties

        public Guid ProfileID
        {
            get
            {
                // The id is created on first read and then kept, so an unsaved profile still has a
                // stable id for its lifetime.
                if (this.m_ProfileID == Guid.Empty)
                {
                    m_ProfileID = Guid.NewGuid();
                }

                return this.m_ProfileID;
            }
            set{ this.m_ProfileID = value;}
        }

        public ProfileHistory History
        {
            get {return m_History;}
    	}

        public bool CopyOnce
        {
            get{ return this.m_CopyOnce; }
            set{ this.m_CopyOnce = value; }
        }

        public SyncEndPoint Source
        {
            get { return this.m_Source; }
            set 
            { 
                this.m_Source =value;
                // A new endpoint has a new store whose events the profile has not yet subscribed
                // to.
                m_SubscribedToSource = false;                
            }
        }

        public SyncEndPoint Destination
        {
            get { return this.m_Destination; }
            set 
            {
                this.m_Destination =value;
                m_SubscribedToDestination = false;
            }
        }

        public SyncRule Rule
        {
            get { return this.m_rule; }
            set { this.m_rule = value; }
        }

        public StoreDiffGram Diffgram
        {
            get { return m_Diffgram; }
        }

        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

	    public bool HasFailedItems
	    {
            // True as soon as at least one diffgram item has a Failed result.
            get 
	        {
	            // check for failed items!
                return Diffgram.GetByResult(OperationResult.ResultStatus.Failed).Count != 0;
	        }
	    }

	    public bool MadeChanges
	    {
            get 
	        {
	            // For example, 3 items with 3 Ignored results count as no change, while 3 items
	            // with 2 Ignored count as a change.
	            if(this.Diffgram.Items.Count == 0)
	                return false;

	            if(this.Diffgram.GetByResult(OperationResult.ResultStatus.Ignored).Count == this.Diffgram.Items.Count)
	                return false;

	            return true;
	        }
	    }

        public State ProfileState
        {
            get { return this.m_State; }
        }

        public Exception LastException
        {
            get { return this.m_LastException; }
        }

        public TimeSpan RunningTime
        {
            get 
            {
                return this.m_EndTime-this.m_StartTime;
            }
        }

        public bool IsCanceled
        {
            get{ return m_Canceled; }
        }

        #endregion

        public Profile()
        {
            m_History = new ProfileHistory(this);
        }
    				
        #region Public Methods_

        /// <summary>
        /// Executes the given profile.
        /// </summary>
        /// <returns>True if the diffgram was resolved.</returns>
        public bool Run()
        {
            Trace.TraceInformation("Starting profile: " + Name + "... \n");

            try
            {
                m_State = State.Running;
                
                // A BeforeExecute handler returning false skips the run; the finally block still
                // sets the end time and raises AfterExecute.
                if (this.BeforeExecute != null && !this.BeforeExecute(this))
                {
                    // the callee decided not to continue!
                    return false;
                }

                this.m_StartTime = DateTime.Now;

                // is it canceled already?
                if (IsCanceled)
                {
                    // The cancel check comes before Refresh because Refresh clears the cancel
                    // flag; a profile cancelled before it starts therefore stops here.
                    m_State = State.Canceled;
                    Trace.TraceInformation("Profile was marked as Canceled!\n");
                    return false;
                }

                Refresh();

                IFileStore srcStore = this.m_Source.GetStore();
                IFileStore destStore = this.m_Destination.GetStore();

                // get the current diffgram
                this.m_Diffgram = new StoreDiffGram(srcStore, destStore, this.Rule);

                Trace.TraceInformation(Diffgram.ToString());

                // clean the copy once items from the list!
                if (this.CopyOnce)
                {
                    // The history filter runs on the freshly built diffgram, before validation and
                    // before anything is resolved.
                    m_History.ApplyHistoryFilter();
                }

                // subscribe to our events
                SubscribeToStores();

                Trace.TraceInformation(Diffgram.ToString());

                if (!Diffgram.IsValid)
                {
                    // The diffgram's stored error is thrown so that the catch below records it as
                    // LastException and marks the profile as Failed.
                    throw Diffgram.LastError;
                }

                // we have nothing to do
                if (Diffgram.Items.Count == 0)
                {
                    // With an empty diffgram, Run returns false and sets no final state.
                    return false;
                }

                // resolve the diffGram
                DiffGramResolver resolver = new DiffGramResolver(this);
                resolver.Resolve();

                if (this.IsCanceled)
                {
                    // A cancellation seen after resolving takes priority over failed items, and
                    // the copy-once history is then not saved.
                    m_State = State.Canceled;
                }
                else 
                {
                    if (HasFailedItems)
                    {
                        m_State = State.Failed;
                    }
                    else
                    {
                        m_State = State.Completed;
                    }

                    if (this.m_CopyOnce == true)
                    {
                        // History is saved after a completed or failed run whenever CopyOnce is
                        // set.
                        this.m_History.SaveHistory();
                    }
                }

                Trace.TraceInformation(Diffgram.ToString());

                // True means the diffgram was resolved, even when some items failed; check
                // ProfileState or HasFailedItems for the outcome.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions do not leave Run; they are stored, the state is set to Failed, and
                // OnError subscribers are notified.
                m_LastException = ex;
                m_State = State.Failed;
                NotifyError();
                return false;
            }
            finally
            {
                // Runs on every exit path, including early returns, so RunningTime and
                // AfterExecute always reflect the last call.
                this.m_EndTime = DateTime.Now;
                
                if(this.AfterExecute != null)
                {
                    this.AfterExecute(this);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Synchronization Profile\n------------------------");
            if (m_Source != null)
            {
                sb.AppendFormat("Source: {0}, Root: {1}\n",
                       m_Source.GetStore().Description,
                       m_Source.GetStore().StoreRoot);
            }
            else
            {
                sb.AppendLine("No Source EndPoint Set!");
            }

            if (m_Destination != null)
            {
                sb.AppendFormat("Destination: {0}, Root: {1}\n",
                           m_Destination.GetStore().Description,
                           m_Destination.GetStore().StoreRoot);
            }
            else
            {
                sb.AppendLine("No Destination EndPoint Set!");
            }

            if (m_rule != null)
            {
                sb.AppendFormat("Rule: {0}\n", Rule);
            }
            else
            {
                sb.AppendLine("No Rule exists yet!\n");
            }

            if (CopyOnce)
            {
                sb.AppendFormat("Copy Once is ON!\n");
            }
            else
            {
                sb.AppendFormat("Copy Once is OFF!\n");
            }

            sb.AppendFormat("Status: {0}", ProfileState);

            if (LastException == null)
            {
                sb.AppendLine("");
            }
            else
            {
                sb.AppendFormat("! Reason: {0}\n", LastException.Message);
            }

            sb.AppendFormat("Execution Time: {0:f1} s.\n", RunningTime.TotalSeconds);
            sb.AppendLine("\n");

            if (Diffgram != null)
            {
                sb.Append(Diffgram.ToString());
            }
            else
            {
                sb.AppendLine("No Diffgram exists yet!");
            }

            return sb.ToString();
        }

        public void CleanHistory()
        {
            m_History.CleanHistory();
        }

        #endregion

        #region Public Enums

        /// <summary>
        /// The profile execution status enum
        /// </summary>
        public enum State
        {
            Waiting_To_Start,
            Running,
            Completed,
            Failed,
            Canceled
        };

        #endregion

        #region Helper Functions
		
        public void Refresh()
	    {
	        this.m_State = State.Waiting_To_Start;
	        this.m_LastException = null;
            // The diffgram is cleared in place rather than replaced.
            this.m_Diffgram.Clear();
	        this.m_Canceled = false;
	    }
 
        public void Cancel()
        {
            // Only sets a flag; the running work checks it, and Refresh or the next asynchronous
            // batch start clears it.
            m_Canceled = true;
        }

        /// <summary>
        /// Subscribes to the direct operations from the stores!
        /// </summary>
        void SubscribeToStores()
        {
            IFileStore srcStore = this.m_Source.GetStore();
            IFileStore destStore =  this.m_Destination.GetStore();

            // A store used as both source and destination would be subscribed twice, once through
            // each flag.
            if (!m_SubscribedToSource)
            {
                // subscribe to demand!
                srcStore.BeforeCopy += new OnBeforeCopy(store_BeforeCopy);
                srcStore.AfterCopy += new OnAfterCopy(store_AfterCopy);
                srcStore.BeforeDelete += new OnBeforeDelete(store_BeforeDelete);
                srcStore.AfterDelete += new OnAfterDelete(store_AfterDelete);

                m_SubscribedToSource = true;
            }

            if (!m_SubscribedToDestination)
            {
                // subscribe to demand!
                destStore.BeforeCopy += new OnBeforeCopy(store_BeforeCopy);
                destStore.AfterCopy += new OnAfterCopy(store_AfterCopy);
                destStore.BeforeDelete += new OnBeforeDelete(store_BeforeDelete);
                destStore.AfterDelete += new OnAfterDelete(store_AfterDelete);
                m_SubscribedToDestination = true;
                
            }

        }

        /// <summary>
        /// Bubble up the store events
        /// </summary>
        void store_AfterDelete(IFileStore i_store, StoreItem i_destination, Exception ex)
        {
            if (this.AfterDelete != null)
            {
                AfterDelete(i_store, i_destination, ex);
            }
        }

        bool store_BeforeDelete(IFileStore i_store, StoreItem i_destination)
        {
            if (this.BeforeDelete != null)
            {
                return BeforeDelete(i_store, i_destination);
            }
            // With no subscriber, deletes go ahead by default; with several, the multicast call
            // returns the last handler's result.
            return true;
        }

        void store_AfterCopy(IFileStore i_store, StoreItem i_source, StoreItem i_destination, Exception ex)
        {
            if (this.AfterCopy != null)
            {
                AfterCopy(i_store, i_source, i_destination, ex);
            }
        }

        bool store_BeforeCopy(IFileStore i_store, StoreItem i_source, StoreItem i_destination)
        {
            if (this.BeforeCopy != null)
            {
                return BeforeCopy(i_store, i_source, i_destination);
            }
            // As with deletes, copies go ahead unless a subscribed handler returns false.
            return true;
        }

        /// <summary>
        /// Notify the outside world for an issue
        /// </summary>
        void NotifyError()
        {
            if (this.OnError != null)
            {
                // Raised from the catch block in Run after LastException and the Failed state are
                // set.
                OnError(this);
            }
        }

        #endregion

    }
}
