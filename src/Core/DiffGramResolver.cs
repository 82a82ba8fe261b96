/*
 * DiffGramResolver walks the owning profile's diffgram and records an outcome on each item's
 * Result. In a test run Resolve only marks every item Ignored. Otherwise it runs fixed phases in
 * order: unchanged items are ignored, destination deletions are performed or ignored, copies go to
 * the destination, then to the source, and items whose action is Ignore are marked Ignored. Each
 * working phase stops at the next item once the profile is canceled. Exceptions are stored on the
 * item rather than thrown, and m_maxCopiableFileSize carries an out-of-space limit from one copy
 * to the next.
 */
using System;
using System.Diagnostics;

namespace belravo.Mobile.RAPISync.Core
{
	/// <summary>Resolves a diffgram</summary>
	internal class DiffGramResolver
	{
		#region [Private Members]
		#region Private Members
		/// <summary>Owning profile</summary>
		private Profile m_Owner=null;
		/// <summary>Keeps track of maximum avaialble device space, 
		/// so decision not to copy can be made w/o calling HeapAlloc</summary>
		private Int64 m_maxCopiableFileSize = Int64.MaxValue;
		#endregion

		#endregion

		#region [Constructors]
		#region Constructors

		/// <summary>Initializes Resolver instance</summary>
		/// <param name="i_Owner">Owning profile</param>
		public DiffGramResolver(Profile i_Owner)
		{
			m_Owner=i_Owner;
		}

		#endregion

		#endregion

		#region [Public MEthods]

		/// <summary>Resolves a diffgram per synch rule</summary>
		public bool Resolve()
		{
			// A test run changes nothing on either store, so every item just gets Ignored status.
			if (m_Owner.Rule.IsTestRun==true)
				IgnoreItems(m_Owner.Diffgram.Items);
			else
			{
				ProcessUnchanged();
				if (m_Owner.Rule.Rule==SyncRule.RuleType.SourceContributesToDestination)
				{
					// Under SourceContributesToDestination, items present only in the destination
					// are kept, so their deletions are marked Ignored instead of performed.
					IgnoreItems(m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.DeleteFromDestination));
				}
				else
					ProcessDestinationDeletions();
			
				ProcessAdditionsToDestination();
				ProcessAdditionsToSource();
				IgnoreItems(m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.Ignore));
			}
			// Always returns true; per-item success or failure lives in each item's Result.
			return true;
		}


		#endregion

		#region [Private Methods]
		#region Private Methods


		private void ProcessUnchanged()
		{
		
			IgnoreItems(m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.Unchanged));
		}

		private void IgnoreItems(ItemDiffGramList i_List)
		{
			foreach(ItemDiffGram diff in i_List)
				diff.Result.Status=OperationResult.ResultStatus.Ignored;
		}

		/// <summary>Processes destination deletions</summary>
		private void ProcessDestinationDeletions()
		{
			ItemDiffGramList list = m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.DeleteFromDestination);
			foreach(ItemDiffGram diff in list)
			{
				// Cancel is checked before each item, so items after that point keep whatever
				// status they already had.
				if (m_Owner.IsCanceled)
				{
					Trace.WriteLine("Canceled in Delete Destination task");
					return;
				}
				try
				{
					Trace.Write("   Deleting " + diff.Source.ItemRelativePath + "... ");
					diff.Destination.Delete();
					diff.Result.Status=OperationResult.ResultStatus.Success;	
					Trace.WriteLine(" OK");

				}
				catch(Exception exc)
				{
					// Status is not set on failure here; only the exception is recorded.
					diff.Result.LastException=exc;
					Trace.WriteLine(" Fail! "+ exc.Message);
				}
			}

		}

		private void ProcessAdditionsToDestination()
		{
			ItemDiffGramList list = m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.CopyToDestination);
			foreach(ItemDiffGram diff in list)
			{
				if (m_Owner.IsCanceled)
				{
					Trace.WriteLine("Canceled in Add to Destination task");
					return;
				}
				try
				{
					// If the store reports free space, the file size is compared with it;
					// otherwise it is compared with the last space reported by an out-of-space
					// exception. E.g. after 500 bytes were reported, a 600-byte file fails without
					// a copy attempt while a 400-byte file is tried. The comparison is strict, so
					// a file equal to the limit is refused.
					if ((diff.Destination.ItemStore.CanGetFreeSpace==true && diff.Source.Size < diff.Destination.ItemStore.FreeSpace) ||
						(diff.Destination.ItemStore.CanGetFreeSpace==false && diff.Source.Size < m_maxCopiableFileSize))
					{
						// An empty relative path means the item is the store root.
						Trace.Write(string.Format("   Copying {0}... ",((diff.Source.ItemRelativePath.Length==0)? "root folder":diff.Source.ItemRelativePath)));
						diff.Destination.CopyFrom(diff.Source);
						diff.Result.Status=OperationResult.ResultStatus.Success;
						Trace.WriteLine(" OK");
					}else
					{
						diff.Result.Status=OperationResult.ResultStatus.Failed;
						diff.Result.ReasonFailed="Insufficent disk space in destination";
					}
				}
				catch(OutOfStorageSpaceException ex)
				{
					// Keeps the reported space so later, larger files are refused before any copy
					// is attempted.
					m_maxCopiableFileSize=ex.AvaialbleSpaceLeft;
					diff.Result.LastException=ex;
					Trace.WriteLine(" Fail - Out of disk space");
				}
				catch(Exception exc)
				{
					diff.Result.LastException=exc;
					Trace.WriteLine(" Fail! "+ exc.Message);
				}
			}
		}


		private void ProcessAdditionsToSource()
		{
			ItemDiffGramList list = m_Owner.Diffgram.GetByAction(ItemDiffGram.SyncAction.CopyToSource);
			foreach(ItemDiffGram diff in list)
			{
				if (m_Owner.IsCanceled)
				{
					Trace.WriteLine("Canceled in Add to Source task");
					return;
				}
				try
				{
					// No space check is made in this direction, so every copy is attempted.
					diff.Source.CopyFrom(diff.Destination);
					diff.Result.Status=OperationResult.ResultStatus.Success;
				}
				catch(Exception exc)
				{
					diff.Result.LastException=exc;
				}
			}
		}
		#endregion
		#endregion
	}
}
