/*
 * On start, looks up the PropsList registered under database_name ("database" by default, as in
 * PropsListAgent). Each Props in a snapshot of it is passed to handleRequest, which subclasses
 * override.
 */
using System;
using System.Collections;
using com.belrovex.nk;

namespace com.belrovex.props
{
	
	public class PropsListIteratorAgent : Agent
	{
		public override void  initProps()
		{
			setDefault("database_name", "database");
		}
		
		public override void  start()
		{
			string database_name = getString("database_name");
			
			println("Iterating Props in " + database_name);
			
			iterate(database_name);
		}
		
		public virtual void  iterate(string database_name)
		{
			// Any exception, such as a missing service leaving db null, stops the loop and is
			// logged.
			try
			{
				PropsList db = (PropsList) getServiceImpl(database_name);
				IList props = db.listProps();
				int size = props.Count;
				
				for (int i = 0; (i < size); i = i + 1)
				{
					Props p = (Props) props[i];
					println("Processing item " + (i+1) + " of " + size);
					// Overridable handleRequest that receives the Props on each iteration
					handleRequest(p);
				}
			}
			catch (System.Exception e)
			{
				error("Could not continue", e);
			}
		}
		
		public virtual void  handleRequest(Props p)
		{
			println("====================================\n" + p.ToString());
		}
	}
}
