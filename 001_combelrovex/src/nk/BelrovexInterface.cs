namespace com.belrovex.nk
{
	/// <summary>Viable agents share a single common interface.
	/// The kernel, likewise, supports a number of basic operations.</summary>
	public interface BelrovexInterface
	{
		/// <summary>Creates an agent controller from agentInfo</summary>
		AgentControllerInterface createAgent(System.Object agentInfo);
	}
}
