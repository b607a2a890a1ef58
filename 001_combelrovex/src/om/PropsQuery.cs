/*
 * Describes a property search for listObjects: a type table name, a key and a value, where a null
 * value asks only that the key be present.
 */
using System;

namespace com.belrovex.om
{
	public class PropsQuery
	{
		public string typeName;
		public string key;
		public object val;
		
		public PropsQuery(string type, string key, object val)
		{
			// Prefixed as PropsType does, so "session" targets the "props_session" table.
			this.typeName = "props_" + type;
			this.key = key;
			this.val = val;
		}
		
		public PropsQuery(PropsType type, string key, object val)
		{
			this.typeName = type.Type;
			this.key = key;
			this.val = val;
		}
		
		public override string ToString()
		{
			return "PropsQuery{" + this.typeName + ", " + this.key + ", " + this.val + "}";
		}
	}
}
