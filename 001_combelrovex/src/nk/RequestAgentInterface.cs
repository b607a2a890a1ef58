/*
 * Declares one void method that accepts a single AgentRequest.
 */
namespace com.belrovex.nk
{
	public interface RequestAgentInterface
	{
		void handleRequest(AgentRequest request);
	}
}
