namespace com.belrovex.util
{
	/// <summary>Represents an untyped heap data structure</summary>
	public interface IHeap
	{
		/// <summary>Inserts a new item into the heap</summary>
		/// <param name="newItem">The item to insert</param>
		bool insert(IHeapItem newItem);
		
		/// <summary>Deletes an item from the heap</summary>
		/// <param name="deleteItem">The item to delete; usually this is the root item</param>
		bool delete(IHeapItem deleteItem);
		
		/// <summary>Finds the minimum value of the heap</summary>
		/// <returns>Minimum item or null if none</returns>
		IHeapItem findMin();
		
		/// <summary>Deletes the minimum part of this heap</summary>
		/// <returns>The item removed or null</returns>
		IHeapItem deleteMin();
		
		/// <summary>Determines if this heap is empty</summary>
		/// <returns>True if empty, false if not</returns>
		bool isEmpty();

		/// <summary>Size of this heap</summary>
		/// <returns>An integer size of this heap</returns>
		int size();
	}
}
