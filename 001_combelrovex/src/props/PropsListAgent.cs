/*
 * Creates a PropsList on start and registers it as a service under the trimmed service_name,
 * "database" by default; stop unregisters it under the same name.
 */
using com.belrovex.nk;

namespace com.belrovex.props
{
	public class PropsListAgent : ServiceAgent
	{
		protected internal PropsList propsList;
		
		public override void  initProps()
		{
			setDefault("service_name", "database");
		}
		
		public override void  start()
		{
			string service_name = getTrimmedString("service_name");
			propsList = new PropsList();
			registerService(service_name, propsList);
		}
		
		public override void  stop()
		{
			string service_name = getTrimmedString("service_name");
			unregisterService(service_name, propsList);
			propsList = null;
		}
	}
}
