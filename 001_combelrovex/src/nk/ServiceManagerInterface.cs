/*
 * Declares registering, looking up and unregistering service objects by name, with an
 * authorization object passed on every call.
 */
namespace com.belrovex.nk
{
	public interface ServiceManagerInterface
	{
		bool registerService(string serviceName,
			System.Object serviceImpl, System.Object authorization);

		System.Object getServiceImpl(string serviceName, System.Object authorization);

		bool unregisterService(string serviceName,
			System.Object serviceImpl, System.Object authorization);
	}
}
