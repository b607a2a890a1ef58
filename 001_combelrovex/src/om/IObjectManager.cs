using System;
using System.Collections;

namespace com.belrovex.om
{
	/// <summary>
	/// Each constant's value equals its own name.
	/// </summary>
	public struct IObjectManager_Fields
	{
		public const String LIST_TYPES = "LIST_TYPES";
		/// <summary>
		/// listObjects returns null when no IDs could be returned at all and an empty ArrayList
		/// when the query matches nothing, so callers must tell the two apart. createObject
		/// likewise returns null for any outcome other than success.
		/// </summary>
		public const String LIST_SUPPORTED_TYPES = "LIST_SUPPORTED_TYPES";
	}

	/// <summary>Represents a name server or long term storage where resources can be
	/// stored and accessed arbitrary.</summary>
	public interface IObjectManager
	{
		/// <summary>Creates an object</summary>
		/// <param name="type">Type of object to create</param>
		/// <returns>An object ID or null for anything other than success</returns>
		ObjectID createObject(ObjectType type);
		
		
		/// <summary>Gets an object given its name</summary>
		/// <param name="id">ID of the object to get</param>
		/// <returns>A valid object or null if the object does not exist</returns>
		Object getObject(ObjectID id);
		
		/// <summary>Lists object IDs. Double check specific implementations
		/// for specific type handling queries such as *, object:*, and so on.</summary>
		/// <param name="objectQuery">A query, which will be converted to
		/// strings first</param>
		/// <returns>An array of string paths or null if no object IDs could be returned.
		/// This method shall return an empty ArrayList if the query returns no objects.</returns>
		ArrayList listObjects(Object objectQuery);
		
		/// <summary>Removes an object by ID</summary>
		/// <param name="id">ID of the object to remove</param>
		/// <returns>True upon success, false if any error occurs</returns>
		bool removeObject(ObjectID id);
		
		/// <summary>Changes the ID of an object</summary>
		/// <param name="oldID">ID of the object to be renamed</param>
		/// <param name="newID">New ID for the object</param>
		/// <returns>True if successful, false if not</returns>
		bool changeObjectID(ObjectID oldID, ObjectID newID);
	} //end interface
} //end package
