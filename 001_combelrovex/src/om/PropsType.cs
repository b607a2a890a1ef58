/*
 * An ObjectType whose name is "props_" plus the given name; for example, "session" becomes
 * "props_session".
 */
using System;

namespace com.belrovex.om
{
	
	public class PropsType : ObjectType
	{
		public const string TYPE_STR = "props";
		
		protected internal PropsType()
		{
		}
		
		public PropsType(string type) : base()
		{
			if (type == null || type.Length == 0)
				throw new System.NullReferenceException("Invalid PropsType: type cannot be null or zero length.");
			this.type = TYPE_STR + '_' + type;
		}
	}
}
