/*
 * Holds a list of Props in memory and tracks whether it has changed since the last save. Each
 * Props added or created gets the list's one change listener, which marks the list dirty, so edits
 * to a member and additions or removals all set the same flag. needsToSave reads that flag and
 * resetNeedsToSave clears it. Lookups compare the value under a key with Equals, and flush hands
 * saving to whatever FlushInterface has been set.
 */
using System;
using System.Collections;
using com.belrovex.util;

namespace com.belrovex.props
{
	
	public class PropsList : System.Object
	{
	    public virtual com.belrovex.util.FlushInterface FlushHandler
	    {
	        set { flushHandlr = value; }
	    }
	    
	    /// <summary>
	    /// An empty array used only as the lock for addProps, createProps, getProps, the filtered
	    /// listProps and removeProps by key.
	    /// </summary>
	    protected internal Object[] synchObject = new Object[0];
		protected internal IList propsList;
		protected internal bool dirty;
		protected internal IPropsChangeListener listener;
		protected internal  FlushInterface flushHandlr;
		
		public PropsList()
		{
			startPropsChangeListener();
			propsList = ArrayList.Synchronized(new ArrayList(10));
		}
		
		public virtual void  stop()
		{
			stopPropsChangeListener();
			propsList = null;
		}
		
		protected internal virtual void  startPropsChangeListener()
		{
			listener = new PropsChangeListenerImpl(this);
		}
		
		protected internal virtual void  stopPropsChangeListener()
		{
			listener = null;
		}
		
		public virtual void  addProps(Props p)
		{
			System.Threading.Monitor.Enter(synchObject);
			try
			{
				p.enableListeners();
				p.addListener(listener);
				propsList.Add(p);
				dirty = true;
			}
			finally
			{
				System.Threading.Monitor.Exit(synchObject);
			}
		}
		
		public virtual Props createProps()
		{
			Props p;
			System.Threading.Monitor.Enter(synchObject);
			try
			{
				p = new Props();
				p.enableListeners();
				p.addListener(listener);
				propsList.Add(p);
				dirty = true;
			}
			finally
			{
				System.Threading.Monitor.Exit(synchObject);
			}
			return p;
		}
		
		public virtual Props getProps(string key, object value_Renamed)
		{
			Props p = null;
			System.Threading.Monitor.Enter(synchObject);
			try
			{
				int size = propsList.Count;
				for (int i = 0; i < size; i++)
				{
					Props p2 = (Props) propsList[i];
					// The first match in insertion order is returned, or null when none matches.
					if (p2.getProperty(key).Equals(value_Renamed))
					{
						p = p2;
						break;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(synchObject);
			}
			return p;
		}
		
		public virtual void  flush()
		{
			// Without a handler, flush does nothing.
			if (this.flushHandlr != null)
			{
				this.flushHandlr.flush();
			}
		}
		
		public virtual bool needsToSave()
		{
			return dirty;
		}
		
		public virtual void  resetNeedsToSave()
		{
			this.dirty = false;
		}
		
		public virtual ArrayList listProps()
		{
			ArrayList l = ArrayList.Synchronized(new ArrayList(10));
			// The copy is a new list, so callers can change it without touching the held one; the
			// Props in it are the same objects.
			l.AddRange((ICollection)propsList);
			return l;
		}
		
		public virtual ArrayList listProps(string key, object value_Renamed)
		{
			ArrayList l = ArrayList.Synchronized(new ArrayList(10));
			System.Threading.Monitor.Enter(synchObject);
			try
			{
				int size = propsList.Count;
				for (int i = 0; i < size; i++)
				{
					Props p = (Props) propsList[i];
					if (p.getProperty(key).Equals(value_Renamed))
						l.Add(p);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(synchObject);
			}
			return l;
		}
		
		public virtual ArrayList listProps(string key, object value_Renamed, string sortBy)
		{
			ArrayList l = listProps(key, value_Renamed);
			// A null sortBy sorts by the key used to filter.
			Props.Sort(l, new PropsComparator(sortBy != null ? sortBy : key));
			return l;
		}
		
		public virtual bool removeProps(Props p)
		{
			bool retVal = propsList.Contains(p);
			propsList.Remove(p);
			bool ret = retVal;
			if (ret)
			{
				// The listener is detached so that later edits to the removed Props no longer mark
				// this list dirty.
				p.removeListener(listener);
				dirty = true;
			}
			
			return ret;
		}
		
		public virtual bool removeProps(string key, object value_Renamed)
		{
			bool retVal = false;
			System.Threading.Monitor.Enter(synchObject);
			try
			{
				int i = propsList.Count;
				// Walking from the end lets RemoveAt run without shifting entries still to be
				// visited. With A, B, C where A and C match, C goes at index 2, B is kept, and
				// then A goes at index 0.
				while (i > 0)
				{
					//index starts at size()-1 until it's -1
					--i;
					Props p2 = (Props) propsList[i];
					if (p2.getProperty(key).Equals(value_Renamed))
					{
						p2.removeListener(listener);
						propsList.RemoveAt(i);
						dirty = true;
						retVal = true;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(synchObject);
			}
			return retVal;
		}
		
		public static ArrayList sortPropsList(ArrayList propsList, string key)
		{
			Props.Sort(propsList, new PropsComparator(key));
			return propsList;
		}
		
		internal class PropsChangeListenerImpl : IPropsChangeListener
		{
			private void  InitBlock(PropsList enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private PropsList enclosingInstance;
			
			public PropsChangeListenerImpl(PropsList enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			
			/// <summary>
			/// Any change to a member marks the list, whatever keys changed.
			/// </summary>
			public virtual void  propsChanged(Props props, String[] changedKeys)
			{
				Enclosing_Instance.dirty = true;
			}
			
			public PropsList Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
	}
}
