using System.Collections;

namespace com.belrovex.props
{
	/// <summary>Basic interface for containers holding properties.</summary>
	public interface IPropsContainer
	{
		/// <summary>Gets a property</summary>
		/// <param name="key">The property key</param>
		/// <returns>The property's value</returns>
		object getProperty(string key);
		
		/// <summary>Removes a property key and value from the container</summary>
		/// <param name="key">The property key</param>
		/// <returns>Returns true if the key/value pair existed, false if not</returns>
		bool removeProperty(string key);
		
		/// <summary>Sets a property</summary>
		/// <param name="key">The new key</param>
		/// <param name="val">The new key's value</param>
		void setProperty(string key, System.Object val);
		
		/// <summary>Copies another container into this one</summary>
		/// <param name="ipc">The IPropsContainer to copy </param>
		void copy(IPropsContainer ipc);

		/// <summary>Enumerates over all properties in this container from iterator</summary>
		IEnumerator enumerateProps();
	}
}
