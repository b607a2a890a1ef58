/*
 * Wraps a non-empty type name. Equals compares ToString results, so an ObjectType equals any
 * object with the same string form: ObjectType("props_session") equals PropsType("session"). The
 * hash keeps step by using the name alone.
 */
using System;

namespace com.belrovex.om
{
	public class ObjectType
	{
		internal string type;
		
		public virtual string Type
		{
			get
			{
				return type;
			}
			
		}

		protected internal ObjectType()
		{
		}

        public ObjectType(string type)
        {
            if (type == null || type.Length == 0)
            {
                throw new System.NullReferenceException("Invalid ObjectType: type cannot be null or zero length.");
            }

            this.type = type;
        }

        public override bool Equals(Object ob)
        {
            return ob != null && this.ToString().Equals(ob.ToString());
        }

        public override int GetHashCode()
        {
            return type == null ? 0 : type.GetHashCode();
        }

		
		public override string ToString()
		{
			return type;
		}
	}
}
