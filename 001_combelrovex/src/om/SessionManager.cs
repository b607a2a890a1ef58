/*
 * Creates, reads and destroys sessions as PropsType objects kept in an IObjectManager. start finds
 * that manager by the configured service name, fixes the session type and registers this service,
 * so it must run before any other call. Callers hold only the id part of an ObjectID, and the
 * other calls rebuild the full ID from the session type. Creation and every successful read set
 * the "timestamp" property that SessionReaper checks.
 */
using com.belrovex.nk;
using com.belrovex.props;
using System;
namespace com.belrovex.om
{
	public class SessionManager : ServiceAgent, SessionManagerInterface
	{
		
		public static SessionManagerInterface DefaultSessionManager
		{
			get
			{
				return (SessionManagerInterface)ServiceManager.getService("session_manager");
			}
			
		}

		protected internal PropsType sessionType;
		protected internal IObjectManager om;
		
		public override void  initProps()
		{
			setDefault("session_type", "session");
			setDefault("service_name", "session_manager");
			setDefault("om_service_name", "object_manager");
		}
		
		public override void start()
		{
			
			string om_service_name = getString("om_service_name");
			// An empty or unknown name leaves om null, and start then throws instead of
			// registering.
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

			sessionType = new PropsType(getString("session_type"));
			
			println("Using " + om.GetType().FullName + " for session storage");
			println("session_type is " + sessionType);
			
			register();
		}
		
		public override void stop()
		{
			unregister();
			om = null;
		}
		
		public virtual string createSession()
		{
			string newSessionID = null;
			ObjectID id = om.createObject(sessionType);
			if (id != null)
			{
                newSessionID = id.ID;
				// Stamped at once, so a session that is never read still times out.
				((Props)om.getObject(id)).setProperty("timestamp", DateTime.Now);
			}
			
			if (id != null)
				println("Created new session: " + newSessionID);
			else
				error("Could not create a new session.");
			
			return newSessionID;
		}
		
		public virtual bool destroySession(string sessionID)
		{
			// A null or empty sessionID makes the ObjectID constructor throw.
			ObjectID id = new ObjectID(sessionType.Type, sessionID);
			bool destroyed = om.removeObject(id);
			
			if (destroyed)
				println("Session " + sessionID + " destroyed.");
			else
				error("Could not destroy session " + sessionID + ".");
			
			return destroyed;
		}
		
		public virtual Props getSessionProps(string sessionID)
		{
			ObjectID id = new ObjectID(sessionType.Type, sessionID);
			
			Props sessionProps = (Props)om.getObject(id);
			if (sessionProps != null)
			{
				println("Getting session props: " + sessionID);
				// Each read renews the timestamp, so a session in use stays inside the reaper's
				// timeout.
				sessionProps.setProperty("timestamp", DateTime.Now);
			}
			else
				warning("Session " + sessionID + " does not exist.");
			return sessionProps;
		}
		
		
		public static SessionManagerInterface getSessionManager(string serviceName)
		{
			return (SessionManagerInterface)ServiceManager.getService(serviceName);
		}
		
		
	}
}
