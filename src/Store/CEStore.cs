using System;
using belravo.Mobile.RAPISync.Core;
using OpenNETCF.Desktop.Communication;
using System.IO;



namespace belravo.Mobile.RAPISync.Store
{


	/// <summary>
	/// File store on a connected Windows CE device.
	/// </summary>
	public class CEStore:IFileStore
	{
		#region Constants
		/// <summary>Protocol constant</summary>
		public const string STORE_CEFILE   = @"cefile:";
		/// <summary>Maximum allowed path length</summary>
		public const int    MAX_CE_PATH    = 128;
		#endregion

		#region [Events]
		#region Events

		/// <summary>Fired Before Item is Copied to destination</summary>
		public event OnBeforeCopy BeforeCopy;
		/// <summary>Fired After Item is Copied to destination</summary>
		public event OnAfterCopy AfterCopy;
		/// <summary>Fired before Item is Deleted</summary>
		public event OnBeforeDelete BeforeDelete;
		/// <summary>Fired After Item is Deleted</summary>
		public event OnAfterDelete AfterDelete;
		#endregion
		#endregion

		#region [Private Memebers]
		#region Private Members
		/// <summary>root of the file struture</summary>
		private StoreItem m_Root=null;
		/// <summary>Flat list of items in the store</summary>
		private StoreItemList m_ItemList=null;
		/// <summary>Initialized Flag</summary>
		private bool m_Initialized=false;
		#endregion
		#endregion

		#region [Public Properties]
		#region Public Properties

		/// <summary>Description of the store</summary>
		public string Description
		{
			get{return "Window CE/MOBILE/SMARTPHONE File system";}
		}

		/// <summary>Indicates, whether store can give current free space</summary>
		public bool CanGetFreeSpace
		{
			// Always false, so FreeSpace must not be read; the resolver falls back to its learned
			// size cap.
			get{return false;}
		}

		/// <summary>Free space remaining on the disk, if available</summary>
		public long FreeSpace
		{
			// Throws on every read; callers check CanGetFreeSpace first.
			get{throw new Exception("The method or operation is not implemented.");}
		}

		/// <summary>List of items in the store</summary>
		public StoreItemList Items
		{
			get
			{
				// The list is built lazily on first access and rebuilt after Refresh clears it.
				// The root is appended last so the list contains it too.
				if (m_ItemList==null)
				{
					//do the recursive stuff
					m_ItemList = GetFolderStructure(m_Root,RAPIUtils.Instance.RAPI);
					//make sure that we have it all together
					m_ItemList.Add(m_Root);
				}
				return m_ItemList; 
			}
		}

		#endregion
		#endregion

		#region [Private Methods]
		#region Private Methods
		/// <summary>Flaten the folder structure into StoreItemList</summary>
		/// <param name="i_Item">Item to add</param>
		/// <param name="i_Handle">Rapi handle</param>
		/// <returns>List containing all the items in directory and subdirs</returns>
		private StoreItemList GetFolderStructure(StoreItem i_Item,RAPI i_Handle)
		{
			StoreItemList ret = new StoreItemList();
			// Enumeration happens only if the root exists on the device; otherwise the list is
			// empty apart from the root added by Items.
			if (i_Handle.DeviceFileExists(m_Root.ItemPath)==true)
			{

				FileList devFiles = i_Handle.EnumFiles(Path.Combine(i_Item.ItemPath,"*.*"));
				if (devFiles!=null)
				{
					foreach(FileInformation info in devFiles)
					{
						CEStoreItem item = new CEStoreItem(info,i_Item.ItemPath,this);
						ret.Add(item);
						// Depth-first, so a directory's contents follow the directory entry
						// itself.
						if (item.IsDirectory==true)
							ret.AddRange(GetFolderStructure(item,i_Handle));
					}
				}
			}
			return ret;
		}


		#endregion
		#endregion

		#region [Public Methods]

		#region Public Methods

		/// <summary>Copies an item to the store</summary>
		/// <remarks>This method deserves some explanation.
		/// 
		/// If either source or destination item is a directory, 
		/// store will create a directory structure necessary to 
		/// store the directory. It'll make sure that the destination path 
		/// exists if source is a directory. If source is a file, store will create 
		/// the directory structure necessary to store the file, as well as copy 
		/// the file on top of the existing one (FAIL_IF_EXISTS is false)
		/// 
		/// There is some assumption that the destination item is named the same way as the source is.
		/// That is, StoreItem instance has the actual path of the file, to which the source will be saved
		/// Both objects should always contain the pathes.
		/// </remarks>
		/// <param name="i_source">Source item</param>
		/// <param name="i_destination">Destination item</param>
		public void CopyItem(StoreItem i_source, StoreItem i_destination)
		{
			//check source nad destination types
			if (i_source.IsDirectory != i_destination.IsDirectory)
				throw new ArgumentException(string.Format("Attempting to copy file into directory or vice versa!\n{0} -> {1}",i_source,i_destination));

			// The 128-character limit is checked before BeforeCopy, so handlers never see an
			// over-long destination.
			if (i_destination.ItemPath.Length>MAX_CE_PATH)
				throw new ArgumentException(string.Format("Destination path is too long. Maximum allowed path is 128 symbols. This path is {0} symbols",i_destination.ItemPath.Length));

			// A handler returning false skips the copy silently: no exception and no AfterCopy.
			// With several subscribers, only the last handler's return value counts.
			if (BeforeCopy==null || BeforeCopy(this,i_source,i_destination)==true)
			{
				//if something fails, I'll set this to the thrown exception type and 
				//let the framework decide what to do.
				Exception caughtExc = null;
			
				try
				{
					//make the directories that we need to make
					if (i_destination.IsPlaceholder==true)
						MakePathTo(i_destination,RAPIUtils.Instance.RAPI);
				
					//Files override, so my life is simple if nit directories
					if (!i_destination.IsDirectory)
						RAPIUtils.Instance.RAPI.CopyFileToDevice(i_source.ItemPath,i_destination.ItemPath,true);
				}
				catch(OutOfRemoteStorageSpaceException ex)
				{
					// The device exception is converted to the core type, carrying the space left
					// so the resolver can lower its size cap.
					caughtExc = new OutOfStorageSpaceException(ex.Message);
					((OutOfStorageSpaceException)caughtExc).AvaialbleSpaceLeft=ex.AvaialbleSpaceLeft;
				}
				catch(Exception exc)
				{
					caughtExc=exc;
				}
				finally
				{
					//I'm destroying all the information about error. 
					//Caller has to figure out that it wrote fine
					if (this.AfterCopy!=null)
						AfterCopy(this,i_source,i_destination,caughtExc);
				}	
				//and see if it should be thrown 
				if (caughtExc!=null)
					throw caughtExc;
			}
	
		}

		/// <summary>Creates the directories in the path necessary to copy the item</summary>
		/// <param name="i_destination">Destination item</param>
		/// <param name="i_handle">Rapi Handle</param>
		private void MakePathTo( StoreItem i_destination,RAPI i_handle)
		{
			//Most cases are in Files volume, and we know that a file has created it, so I can 
			//simply tack on the "last directory" infromation
			string path = i_destination.ItemPath;
			// For a file, only the chain of parent directories is created.
			if (i_destination.IsDirectory==false)
				path=Path.GetDirectoryName(path);
			
			String[] splits = path.Split(StoreItem.DIR_SEPS);
			//Now create the directories, I assume that callee has taken care of all network drives and stuff
			path = string.Empty + Path.DirectorySeparatorChar;
			for(int i=0;i!=splits.Length;++i)
			{
				path = Path.Combine(path,splits[i]);
				if (i_handle.DeviceFileExists(path)==false)
					i_handle.CreateDeviceDirectory(path);
			}
		}

		/// <summary>Deletes an item from the store</summary>
		/// <param name="i_destination">The Item to be deleted</param>
		public void DeleteItem(StoreItem i_destination)
		{
			//if something fails, I'll set this to the thrown exception type and 
			//let the framework decide what to do.
			Exception caughtExc = null;
			try
			{
				// A missing item returns early without BeforeDelete. The finally block still runs,
				// so AfterDelete fires with a null exception.
				if (RAPIUtils.Instance.RAPI.DeviceFileExists(i_destination.ItemPath)==false)
					return;
				
				if (BeforeDelete==null || BeforeDelete(this,i_destination)==true)
				{
					if (i_destination.IsDirectory==true)
						RAPIUtils.Instance.RAPI.RemoveDeviceDirectory(i_destination.ItemPath,true);
					else
						RAPIUtils.Instance.RAPI.DeleteDeviceFile(i_destination.ItemPath);
				}	
			}
			catch(Exception exc)
			{
				caughtExc=exc;
			}
			finally
			{
				//I'm destroying all the information about error. 
				//Caller has to figure out that it wrote fine
				if (this.AfterDelete!=null)
					AfterDelete(this,i_destination,caughtExc);
			}	
			//and see if it should be thrown 
			if (caughtExc!=null)
				throw caughtExc;
		}

		#endregion
		#endregion

		#region [Internal Methods]
		#region Internal Methods
		/// <summary> Calculates relative path of the item in the store. </summary>
		/// <remarks> 
		///	Will not produce a string starting with "\", because it's so much easier to deal with out of the question ;)
		///	It assumes that GetItems always gets the correct stuff, that is, it'll never
		///	ask for a path not starting with the right stuff?
		/// </remarks>
		/// <param name="i_Item">Item name</param>
		/// <returns> Returns the relative path.</returns>
		internal string CalculateRelativePath(StoreItem i_Item)
		{
			// Matching ignores case and separator style, and items outside the root give an empty
			// string. The substring is cut from the original path, so casing is kept. E.g. root
			// "\My Documents" and item "\My Documents\Notes\a.txt" give "Notes\a.txt", and the
			// root itself also gives "".
			string root = this.m_Root.ItemPath.ToLower().Replace(@"\","/");
			string path = i_Item.ItemPath.ToLower().Replace(@"\","/");
			if (path.IndexOf(root)!= 0)
				return string.Empty;

			String res = i_Item.ItemPath.Substring(root.Length);
			return res.Trim(StoreItem.DIR_SEPS);
		}
		
		#endregion
		#endregion
		#region [IFileStore Members]
		#region IStore Members

		/// <summary>Initialize the root of the store</summary>
		/// <param name="i_Root">Root of the store to initialize</param>
		public void InitializeRoot(StoreItem i_Root)
		{
			if (RAPIUtils.DeviceConnected==true)
			{
				CEStoreItem item = new CEStoreItem(i_Root.ItemPath,this);
				// The cached list is cleared so the next Items access enumerates the new root.
				Refresh();
				this.m_Root=item;
				this.m_Initialized=true;
			}else
			{
				// Without a device the store is marked uninitialized and the previous root is left
				// in place.
				this.m_Initialized=false;
			}
		}

		#endregion

		#region IFileStore Members


	
		/// <summary>Root of the stores structure</summary>
		public StoreItem StoreRoot
		{
			get
			{
				return m_Root;
			}
		}

	
		/// <summary>Refreshes the list of items in the store</summary>
		public void Refresh()
		{
			m_ItemList=null;
		}

		/// <summary>Indicates, whether or not store has been initialized</summary>
		public bool Initialized
		{
			get
			{
				return this.m_Initialized;
			}
		}

		/// <summary>Returns protocol for this type of store</summary>
		public string Protocol
		{
			get
			{
				return CEStore.STORE_CEFILE;
			}	
		}

		#endregion
		#endregion

	}
}
