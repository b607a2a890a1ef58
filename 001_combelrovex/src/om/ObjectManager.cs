/*
 * Keeps objects in memory, grouped by type: types maps each type string to a Hashtable from id to
 * object. createObject makes a Props for a PropsType under a fresh random id and writes the type
 * and id into it. listObjects answers type, ID and property queries from these tables, and
 * removeObject and changeObjectID drop a type's table once it empties. start builds the empty
 * tables and registers the service, and stop unregisters it and discards every object, so the
 * other methods need a started instance.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using com.belrovex.nk;
using com.belrovex.props;
namespace com.belrovex.om
{
	
	public class ObjectManager : ServiceAgent, IObjectManager
	{
		private static string OM_SERVICE_NAME = "object_manager";
		private static readonly RandomNumberGenerator idGenerator = RandomNumberGenerator.Create();
		
		/// <summary>
		/// Returns "ID" followed by 32 uppercase hex digits, two per random byte, with
		/// BitConverter's dashes removed. The lock serialises use of the one shared generator.
		/// </summary>
		private static string newRandomID()
		{
			byte[] bytes = new byte[16];
			lock (idGenerator)
			{
				idGenerator.GetBytes(bytes);
			}
			return "ID" + BitConverter.ToString(bytes).Replace("-", "");
		}
		
		protected internal Hashtable types;
		protected internal int uniqueID;
		public override void  initProps()
		{
			setDefault("service_name", ObjectManager.OM_SERVICE_NAME);
		}
		
		public override void  start()
		{
			types = new Hashtable();
			register();
		}
		
		public override void  stop()
		{
			unregister();
			types = null;
		}
	
		/// <summary>
		/// Moves the object stored under oldID to newID, across type tables when the types differ.
		/// A Props object also has its "type" and "id" properties rewritten, because listObjects
		/// builds IDs from the "id" property. An unknown type or ID, or any exception, is logged
		/// and returns false.
		/// </summary>
		public virtual bool changeObjectID(ObjectID oldID, ObjectID newID)
		{
			bool success = false;
			try
			{
				Hashtable typesHashTable = (Hashtable)types[oldID.Type];
				if (typesHashTable == null)
				{
					warning("changeObjectID: Unknown type \"" + oldID.Type + "\".");
				}
				else if (typesHashTable[oldID.ID] == null)
				{
					warning("changeObjectID: Unknown ID \"" + oldID.ID + "\".");
				}
				else
				{
					object obj = typesHashTable[oldID.ID];
					if (!oldID.Type.Equals(newID.Type))
					{
						Hashtable newTypesHashTable = (Hashtable)types[newID.Type];
						if (newTypesHashTable == null)
						{
							newTypesHashTable = new Hashtable();
							Props.PutElement(types, newID.Type, newTypesHashTable);
						}
						Props.PutElement(newTypesHashTable, newID.ID, obj);
						typesHashTable.Remove(oldID.ID);
						// As in removeObject, a type whose table is now empty is removed from
						// types.
						if (typesHashTable.Count == 0)
						{
							types.Remove(oldID.Type);
						}
					}
					else
					{
						typesHashTable.Remove(oldID.ID);
						Props.PutElement(typesHashTable, newID.ID, obj);
					}
					
					if (obj is Props)
					{
						Props p = (Props)obj;
						p.setProperty("type", newID.Type);
						p.setProperty("id", newID.ID);
					}
					success = true;
				}
			}
			catch (System.Exception e)
			{
				error("changeObjectID: " + e.ToString());
			}
			return success;
		}

		
		public virtual ObjectID createObject(ObjectType type)
		{
			ObjectID oid = null;
			
			string objectType = type.Type;
			
			Hashtable objectsHashtable = (Hashtable)types[objectType];
			
			// The table for a type is made on first use, even for a type that is not a PropsType
			// and so gets no object and a null result.
			if (objectsHashtable == null)
			{
				objectsHashtable = new Hashtable();
				Props.PutElement(types, objectType, objectsHashtable);
				debug(objectType + " added.");
			}
			
			if (objectsHashtable == null)
			{
				error("Could not create new type: " + type);
			}
			else if (type is PropsType)
			{
				Props p = new Props();
				uniqueID++;
				string uniqueIDStr;
				// A new id is drawn until it is not already a key in this type's table.
				do
				{
					uniqueIDStr = newRandomID();
				}
				while (objectsHashtable.ContainsKey(uniqueIDStr));
				p.setProperty("type", objectType);
				p.setProperty("id", uniqueIDStr);
				
				Props.PutElement(objectsHashtable, uniqueIDStr, p);
				oid = new ObjectID(objectType, uniqueIDStr);
			}
			return oid;
		}
		
		public virtual object getObject(ObjectID id)
		{
			
			object ret = null;
			Hashtable typesHashTable = (Hashtable)types[id.Type];
			if (typesHashTable == null)
				warning("getObject: Unknown type \"" + id.Type + "\"");
			else
			{
				ret = typesHashTable[id.ID];
				if (ret == null)
					warning("getObject: Unknown ObjectID \"" + id + "\"");
			}
			return ret;
		}
		
		
		public virtual System.Collections.ArrayList listObjects(object objectQuery)
		{
			
			ArrayList list = new ArrayList();
			
			// A string query is a command: "LIST_TYPES" gives an ObjectType for each type key, and
			// "LIST_SUPPORTED_TYPES" gives the one supported type name. Any other string, or a
			// query of an unrecognised class, gives an empty list.
			if (objectQuery is string || objectQuery is System.String)
			{
				
				if (((System.String)objectQuery).Equals("LIST_TYPES"))
				{
					System.Collections.IEnumerator e = types.Keys.GetEnumerator();
					while (e.MoveNext())
					{
						list.Add(new ObjectType((System.String) e.Current));
					}
				}
				else if (((System.String)objectQuery).Equals("LIST_SUPPORTED_TYPES"))
				{
					list.Add("com.belrovex.om.PropsType");
				}
			}
			else if (objectQuery is ObjectType)
			{
				// A PropsType reaches this branch too, since it derives from ObjectType; each key
				// of the type's table becomes an ObjectID.
				ObjectType objectType = (ObjectType)objectQuery;
				Hashtable typesHashTable = (Hashtable)types[objectType.Type];
				if (typesHashTable == null)
				{
					warning("listObjects: Unknown type \"" + objectType.Type + "\"");
				}
				else
				{
					System.Collections.IEnumerator e2 = typesHashTable.Keys.GetEnumerator();
					while (e2.MoveNext())
					{
						list.Add(new ObjectID(objectType.Type, ((System.String) e2.Current)));
					}
				}
			}
			else if (objectQuery is PropsQuery)
			{
				PropsQuery propsQuery = (PropsQuery)objectQuery;
				Hashtable typesHashTable = (Hashtable)types[propsQuery.typeName];
				if (typesHashTable == null)
				{
					warning("listObjects: Unknown type \"" + propsQuery.typeName + "\"");
				}
				else
				{
					// Every object in the table is cast to Props. A null val matches any object
					// holding the key; otherwise the stored value must equal val. IDs are built
					// from each object's "id" property.
					System.Collections.IEnumerator e = typesHashTable.Values.GetEnumerator();
					while (e.MoveNext())
					{
						Props obj = (Props)e.Current;
						if (propsQuery.val == null)
						{
							if (obj.hasProperty(propsQuery.key))
								list.Add(new ObjectID(propsQuery.typeName, obj.getString("id")));
						}
						else if (obj.hasProperty(propsQuery.key) && obj.getProperty(propsQuery.key).Equals(propsQuery.val))
							list.Add(new ObjectID(propsQuery.typeName, obj.getString("id")));
					}
				}
			}
			return list;
		}
		
		public virtual bool removeObject(ObjectID id)
		{
			
			bool removed = false;
			Hashtable typesHashTable = (Hashtable)types[id.Type];
			if (typesHashTable == null)
				warning("removeObject: Unknown type \"" + id.Type + "\"");
			else
			{
				// removed reports whether an object was there; Remove itself does nothing for a
				// missing id.
				removed = !(typesHashTable[id.ID] == null);
				typesHashTable.Remove(id.ID);
				if (removed)
				{
					debug("removeObject: " + id + " removed.");
					if (typesHashTable.Count == 0)
					{
						types.Remove(id.Type);
						debug("removeObject: " + id.Type + " removed.");
					}
				}
			}
			return removed;
		}
		
		/// <summary>
		/// Looks up the service under the default name "object_manager", the same as the
		/// parameterless getObjectManager; a service of another type fails the cast.
		/// </summary>
		public static IObjectManager GetDefaultObjectManager()
		{
			return (IObjectManager)ServiceManager.getService(OM_SERVICE_NAME);
		}
		
		public static IObjectManager getObjectManager(string serviceName)
		{
			return (IObjectManager)ServiceManager.getService(serviceName);
		}
		public static IObjectManager getObjectManager()
		{
			return (IObjectManager)ServiceManager.getService(OM_SERVICE_NAME);
		}
	}
}
