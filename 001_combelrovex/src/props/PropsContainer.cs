using System;
using System.Collections;

namespace com.belrovex.props
{
	/// <seealso cref="Props">
	/// </seealso>
	/// <seealso cref="com.belrovex.props.PropsList">
	/// </seealso>
	[Serializable]
    public class PropsContainer : AbstractPropsContainer
	{
		
		/// <summary>
		/// Synchronized wrapper, so single get, set and remove calls from several threads do not
		/// corrupt the table.
		/// </summary>
		private Hashtable props = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable(5));
		
		/// <summary>
		/// A key "a:b" reads "b" from the container stored under "a". Only the first colon splits
		/// here, and the nested container handles the rest. When "a" holds no container, "a:b" is
		/// looked up as a plain key.
		/// </summary>
		public override object getProperty(string key)
		{
			object o = null;
			int separatorIdx = key.IndexOf(':');
			
			if (separatorIdx >= 0)
			{
				o = props[key.Substring(0, (separatorIdx) - (0))];
				if (o is IPropsContainer)
				{
					IPropsContainer pc = (IPropsContainer) o;
					o = pc.getProperty(key.Substring(separatorIdx + 1));
				}
				else
				{
					o = props[key];
				}
			}
			else
			{
				o = props[key];
			}
			return o;
		}
		
		public override bool removeProperty(string key)
		{
			bool ret = false;
			int separatorIdx = key.IndexOf(':');
			
			if (separatorIdx >= 0)
			{
				object o = props[key.Substring(0, (separatorIdx) - (0))];
				if (o is IPropsContainer)
				{
					IPropsContainer pc = (IPropsContainer) o;
					ret = pc.removeProperty(key.Substring(separatorIdx + 1));
				}
				else
				{
					object o2 = props[key];
					props.Remove(key);
					ret = !(o2 == null);
				}
			}
			else
			{
				object o2 = props[key];
                props.Remove(key);
				ret = !(o2 == null);
			}
			return ret;
		}
		
		/// <summary>
		/// Setting null removes the key instead of storing null. With a colon, the value goes to
		/// the nested container under the prefix, or is stored under the full key when the prefix
		/// holds no container.
		/// </summary>
		public override void setProperty(string key, object value_Renamed)
		{
			int separatorIdx = key.IndexOf(':');
			
			if (separatorIdx >= 0)
			{
				object o = props[key.Substring(0, (separatorIdx) - (0))];
				if (o is IPropsContainer)
				{
					IPropsContainer pc = (IPropsContainer) o;
					pc.setProperty(key.Substring(separatorIdx + 1), value_Renamed);
				}
				else
				{
					if (value_Renamed == null)
					{
						removeProperty(key);
					}
					else
					{
						props[key] = value_Renamed;
					}
				}
			}
			else
			{
				if (value_Renamed == null) 
				{
					removeProperty(key); 
					return;
				}

				props[key] = value_Renamed;
			}
		}
		
		/// <summary>
		/// Copies the top-level entries of ipc into this container; a nested container is taken
		/// as the same object.
		/// </summary>
		public override void copy(IPropsContainer ipc)
		{
			string name;
			System.Collections.IEnumerator e;
			e = ipc.enumerateProps();
			while (e.MoveNext())
			{
				name = e.Current.ToString();
				setProperty(name, ipc.getProperty(name));
			}
		}
		
		public override IEnumerator enumerateProps()
		{
			return props.Keys.GetEnumerator();
		}
	}
}
