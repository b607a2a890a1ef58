using System.Collections;

namespace com.belrovex.nk
{
	/// <summary>
	/// The registry through which agents find each other by service name. The statics work on
	/// NK.DefaultServiceManager. The authorization object is not checked.
	/// </summary>
	public class ServiceManager : ServiceManagerInterface
	{
		protected internal Hashtable services = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// A later registration under the same name replaces the earlier one.
		/// </summary>
		public virtual bool registerService(string serviceName, object serviceImpl, object authorization)
		{
			services[serviceName] = serviceImpl;
			return true;
		}

		public virtual object getServiceImpl(string serviceName, object authorization)
		{
			return services[serviceName];
		}

		/// <summary>
		/// Removes the name only while it is held by serviceImpl.
		/// </summary>
		public virtual bool unregisterService(string serviceName, object serviceImpl, object authorization)
		{
			lock (services.SyncRoot)
			{
				if (services[serviceName] != serviceImpl)
					return false;
				services.Remove(serviceName);
				return true;
			}
		}

		public static bool register(string serviceName, object serviceImpl)
		{
			return NK.DefaultServiceManager.registerService(serviceName, serviceImpl, null);
		}

		public static bool unregister(string serviceName, object serviceImpl)
		{
			return NK.DefaultServiceManager.unregisterService(serviceName, serviceImpl, null);
		}

		public static object getService(string serviceName)
		{
			return NK.DefaultServiceManager.getServiceImpl(serviceName, null);
		}
	}
}
