using System;
using System.Collections;

namespace com.belrovex.props
{
	/// <summary>
	/// A property bag over an IPropsContainer. Typed reads accept both typed values and their
	/// text, since configured values arrive as strings. Once enableListeners has run, every change
	/// is passed to each IPropsChangeListener.
	/// </summary>
	[Serializable]
	public class Props
	{
		protected internal IPropsContainer container;
		[NonSerialized]
		protected internal ArrayList listeners;

		public Props() : this(new PropsContainer())
		{
		}

		public Props(IPropsContainer container)
		{
			this.container = container;
		}

		public virtual IPropsContainer PropsContainer
		{
			get
			{
				return container;
			}

			set
			{
				container = value;
			}
		}

		/// <summary>
		/// The keys held by the container, as a snapshot.
		/// </summary>
		public virtual ICollection Keys
		{
			get
			{
				ArrayList keys = new ArrayList();
				IEnumerator e = enumerateKeys();
				while (e.MoveNext())
					keys.Add(e.Current);
				return keys;
			}
		}

		public virtual object getProperty(string key)
		{
			return container.getProperty(key);
		}

		public virtual void setProperty(string key, object value_Renamed)
		{
			container.setProperty(key, value_Renamed);
			propsChanged(key);
		}

		public virtual bool removeProperty(string key)
		{
			bool removed = container.removeProperty(key);
			if (removed)
				propsChanged(key);
			return removed;
		}

		public virtual bool hasProperty(string key)
		{
			return getProperty(key) != null;
		}

		public virtual IEnumerator enumerateKeys()
		{
			return container.enumerateProps();
		}

		/// <summary>
		/// "" when the key is missing, else the value's text.
		/// </summary>
		public virtual string getString(string key)
		{
			object o = getProperty(key);
			return o == null ? "" : o.ToString();
		}

		public virtual string getTrimmedString(string key)
		{
			return getString(key).Trim();
		}

		/// <summary>
		/// An int value, or the value's text parsed. 0 when the key is missing or not a number.
		/// </summary>
		public virtual int getInteger(string key)
		{
			object o = getProperty(key);
			if (o is int)
				return (int) o;
			int val_Renamed;
			Int32.TryParse(getTrimmedString(key), out val_Renamed);
			return val_Renamed;
		}

		public virtual void setInteger(string key, int val_Renamed)
		{
			setProperty(key, val_Renamed);
		}

		/// <summary>
		/// True for the bool true or the text "true" in any case.
		/// </summary>
		public virtual bool getBoolean(string key)
		{
			object o = getProperty(key);
			if (o is bool)
				return (bool) o;
			return String.Compare(getTrimmedString(key), "true", true) == 0;
		}

		public virtual void setBoolean(string key, bool val_Renamed)
		{
			setProperty(key, val_Renamed);
		}

		/// <summary>
		/// Sets the value only when the key is missing.
		/// </summary>
		public virtual void setDefault(string key, object value_Renamed)
		{
			if (!hasProperty(key))
				setProperty(key, value_Renamed);
		}

		public virtual void enableListeners()
		{
			if (listeners == null)
				listeners = ArrayList.Synchronized(new ArrayList(2));
		}

		public virtual void addListener(IPropsChangeListener listener)
		{
			if (listeners != null && listener != null && !listeners.Contains(listener))
				listeners.Add(listener);
		}

		public virtual void removeListener(IPropsChangeListener listener)
		{
			if (listeners != null)
				listeners.Remove(listener);
		}

		protected internal virtual void propsChanged(string key)
		{
			if (listeners == null)
				return;
			string[] changedKeys = new string[] { key };
			object[] current = listeners.ToArray();
			for (int i = 0; i < current.Length; i++)
				((IPropsChangeListener) current[i]).propsChanged(this, changedKeys);
		}

		/// <summary>
		/// One "key=value" line per property.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			IEnumerator e = enumerateKeys();
			while (e.MoveNext())
			{
				string key = e.Current.ToString();
				b.Append(key).Append('=').Append(getString(key)).Append('\n');
			}
			return b.ToString();
		}

		/// <summary>
		/// Stores value under key and returns the value it replaced, or null.
		/// </summary>
		public static object PutElement(Hashtable table, object key, object value_Renamed)
		{
			object old = table[key];
			table[key] = value_Renamed;
			return old;
		}

		public static void Sort(ArrayList list, IComparer comparer)
		{
			list.Sort(comparer);
		}
	}
}
