/*
 * Runs on a schedule and removes sessions whose "timestamp" is older than session_timeout_ms. On
 * each wakeup it finds the object manager and lists the session IDs afresh.
 */
using System;
using com.belrovex.nk;
using com.belrovex.props;

namespace com.belrovex.om
{
	
	public class SessionReaper : ScheduledAgent
	{
		
		public override void  initProps()
		{
			// The default of 300000 ms, five minutes, is written only when no timeout is set.
			if (!hasProperty("session_timeout_ms"))
				setInteger("session_timeout_ms", 300000);
			setDefault("schedule", "between 0:0:0-23:59:59 every 5m");
			setDefault("session_type", "session");
			setDefault("om_service_name", "object_manager");
		}
		
		public override void  wakeup()
		{
			IObjectManager om = null;
			
			int reapedCounter = 0;
			PropsType sessionType = new PropsType(getString("session_type"));
			String om_service_name = getString("om_service_name");
			
			if (om_service_name.Length > 0)
			{
				om = (IObjectManager)getServiceImpl(om_service_name);
				if (om == null)
				{
					error("Cannot locate an IObjectManager named \"" + om_service_name + "\"");
				}
			}
			
			if (om == null)
			{
				throw new System.SystemException("Cannot continue without a valid IObjectManager");
			}
			println("Reaping inactive sessions from " + om_service_name + " (" + sessionType + ")");
			
			// listObjects returns a new list, so removing objects inside the loop does not disturb
			// it.
			System.Collections.ArrayList list = om.listObjects(sessionType);
			
			int size = list.Count;
			for (int i = 0; i < size; i++)
			{
				ObjectID id = (ObjectID)list[i];
				Props p = (Props)om.getObject(id);
				DateTime t2 = (DateTime) p.getProperty("timestamp");
				DateTime t1 = System.DateTime.Now;
				long timeoutMs = getInteger("session_timeout_ms");
				// The same offset is taken from both tick counts and cancels out, leaving ticks
				// divided by 10000, which is milliseconds. A session stamped six minutes ago gives
				// 360000, above the default 300000, and is removed.
				if (((t1.Ticks - 621355968000000000L)/10000) - ((t2.Ticks - 621355968000000000L)/10000) > timeoutMs)
				{
					println("Session " + p.getString("id") + " has expired");
					om.removeObject(id);
					reapedCounter++;
				}
			}
			println("Sessions reaped: " + reapedCounter + " (" + (size - reapedCounter) + " active)");
		}
	}
}
