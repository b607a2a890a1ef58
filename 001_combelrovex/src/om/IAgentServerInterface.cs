using System;

namespace com.belrovex.om
{
	/// <summary>Provides support for objec which can start, stop, and destroy other
	/// objects or agents</summary>
	public interface IAgentServerInterface
	{
		/// <summary>Creates an agent</summary>
		/// <param name="agentPropsID">Object ID of this agent's properties</param>
		/// <returns>An object ID or null if the agent could not be created</returns>
		String createAgent(ObjectID agentPropsID);
		
		/// <summary>Destroys an agent</summary>
		/// <param name="agentName">Local object ID of the agent to destroy</param>
		/// <returns>True if successful, false if not</returns>
		bool destroyAgent(String agentName);
		
		/// <summary>Starts an agent</summary>
		/// <param name="agentName">Local object ID of the agent to start</param>
		/// <returns>True if successful, false if not</returns>
		bool startAgent(String agentName);
		
		/// <summary>Stops an agent</summary>
		/// <param name="agentName">Local object ID of the agent to stop</param>
		/// <returns>True if successful, false if not</returns>
		bool stopAgent(String agentName);
	} //end interface
} //end package
