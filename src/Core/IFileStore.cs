using System;

namespace belravo.Mobile.RAPISync.Core
{
	/// <summary>Delegate for after copy happens</summary>
	/// <param name="i_store">Current store</param>
	/// <param name="i_source">Src item</param>
	/// <param name="i_destination">Dest item</param>
	/// <param name="i_copyException">Exception, raised by the last copy</param>
	public delegate void OnAfterCopy(IFileStore i_store,StoreItem i_source, StoreItem i_destination,Exception i_copyException);
	
	/// <summary>Delegate for before copy happens</summary>
	/// <param name="i_store">Current store</param>
	/// <param name="i_source">Src item</param>
	/// <param name="i_destination">Dest item</param>
	/// <returns>True if copy is good to proceed, false if copy should be canceled.</returns>
	public delegate bool OnBeforeCopy(IFileStore i_store,StoreItem i_source,StoreItem i_destination);
	
	/// <summary>Delegate for after delete happens</summary>
	/// <param name="i_source">Current store</param>
	/// <param name="i_destination">Deleted item</param>
	/// <param name="i_deleteException">Exception, raised by the last delete</param>
	public delegate void OnAfterDelete(IFileStore i_source, StoreItem i_destination,Exception i_deleteException);
	
	/// <summary>Delegate for before delete happens</summary>
	/// <param name="i_source">Current store</param>
	/// <param name="i_destination">Item to delete</param>
	/// <returns>True if delete is good to proceed, false if delete should be canceled.</returns>
	public delegate bool OnBeforeDelete(IFileStore i_source,StoreItem i_destination);
	
	/// <summary>Delegate called before the profile has been executed</summary>
	/// <param name="i_source">Executing profile</param>
	/// <returns>True if profile is to proceed with execution</returns>
	public delegate bool OnBeforeExecuteProfile(Profile i_source);


	/// <summary>Delegate called after the profile has been executed</summary>
	/// <param name="i_source">Executing profile</param>
	public delegate void OnAfterExecuteProfile(Profile i_source);

	/// <summary>Called when a profile fails</summary>
	/// <param name="i_source">Profile</param>
	public delegate void OnProfileError(Profile i_source);

	/// <summary>Represents an instance of file store</summary>
	public interface IFileStore
	{

		/// <summary>List of items in the store</summary>
		StoreItemList Items
		{get;}
		
		/// <summary>Root of the stores structure</summary>
		StoreItem StoreRoot
		{get;}

		/// <summary>Description of the store</summary>
		string Description
		{get;}


		/// <summary>Indicates, whether store can give current free space</summary>
		bool CanGetFreeSpace
		{get;}
		
		/// <summary>Free space remaining on the disk, if available</summary>
		long FreeSpace
		{get;}

		/// <summary>Fired Before Item is Copied to destination</summary>
		event OnBeforeCopy BeforeCopy;
		/// <summary>Fired After Item is Copied to destination</summary>
		event OnAfterCopy AfterCopy;
		/// <summary>Fired before Item is Deleted</summary>
		event OnBeforeDelete BeforeDelete;
		/// <summary>Fired After Item is Deleted</summary>
		event OnAfterDelete AfterDelete;

		/// <summary>Initialize the root of the store</summary>
		/// <param name="i_root">Root of the store to initialize</param>
		void InitializeRoot(StoreItem i_root);


		/// <summary>Copies an item to the store</summary>
		/// <param name="i_source">Source item</param>
		/// <param name="i_destination">Destination item</param>
		void CopyItem(StoreItem i_source,StoreItem i_destination);

		/// <summary>Deletes an item from the store</summary>
		/// <param name="i_destination">The Item to be deleted</param>
		void DeleteItem(StoreItem i_destination);

		/// <summary>Refreshes the list of items in the store</summary>
		void Refresh();

		/// <summary>Indicates, whether or not store has been initialized</summary>
		bool Initialized
		{get;}

		/// <summary>Returns protocol for this type of store</summary>
		string Protocol
		{get;}
	}

}
