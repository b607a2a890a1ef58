namespace com.belrovex.util
{
	/// <summary>Represents an item that can be placed in a heap.</summary>
	public interface IHeapItem {
		/// <summary>Tests if this item is greater than another item</summary>
		/// <param name="item">Another item to compare with this one</param>
		/// <returns>True if greater, false if not</returns>
		bool greaterThan(IHeapItem item);
	}
}
