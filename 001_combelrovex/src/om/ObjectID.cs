/*
 * Identifies an object by a type and an id joined with '|', which ToString produces and the
 * one-string constructor parses; equality and hashing both go through that joined form.
 */
using System;

namespace com.belrovex.om
{
    public class ObjectID : ObjectType
	{
		protected internal string id_data;
		
		public virtual string ID
		{
			get
			{
				return id_data;
			}
			
		}
		
		public ObjectID(string type, string id)
		{
			
			if (type == null || type.Length == 0)
			{
				throw new System.NullReferenceException("Invalid ObjectID: type cannot be null or zero length.");
			}
			
			if (id == null || id.Length == 0)
			{
				throw new System.NullReferenceException("Invalid ObjectID: id cannot be null or zero length.");
			}
			
			this.type = type;
			this.id_data = id;
		}
		
		public ObjectID(string objectID)
		{
			if (objectID == null)
			{
				throw new System.NullReferenceException("Invalid objectID: objectID cannot be null.");
			}
			
			int objectIDLength = objectID.Length;
			
			if (objectIDLength == 0)
			{
				throw new System.SystemException("Invalid objectID: objectID is zero length.");
			}
			
			// The first '|' splits the string, so it must have at least one type character before
			// it and at least one id character after it: "props_session|ID7" gives type
			// "props_session" and id "ID7", while "|x" or "a|" throws.
			int separatorChar = objectID.IndexOf('|');
			
			if (separatorChar < 1 || separatorChar > (objectIDLength - 2))
			{
				throw new System.SystemException("Invalid objectID: " + objectID);
			}
			
			this.type = objectID.Substring(0, (separatorChar) - (0));
			this.id_data = objectID.Substring(separatorChar + 1, (objectIDLength) - (separatorChar + 1));
		}
		
		public override int GetHashCode()
		{
			
			return this.ToString().GetHashCode();
		}
		
		/// <summary>
		/// Also equal to a plain string of the same type|id form.
		/// </summary>
		public override bool Equals(object o)
		{
            bool ret = false;
            if (o is ObjectID)
            {
                ret = this.ToString().Equals(((ObjectID)o).ToString());
            }
            else if (o is string)
            {
                ret = this.ToString().Equals((string)o);
            }
			return ret;
		}
		
		public override string ToString()
		{
			return type + '|' + id_data;
		}
	}
}
