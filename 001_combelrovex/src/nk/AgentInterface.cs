using System;
using com.belrovex.props;
using com.belrovex.states;

namespace com.belrovex.nk
{
	/// <summary>Represents the minimum interface for agents</summary>
	public interface AgentInterface:HasStateMachineModel
	{
		/// <summary>Agent properties. This should ALWAYS be set before normal
		/// operation by the agent controller.</summary>
		Props Props{get; set;}


		/// <summary>Sets this agent's controller.</summary>
		AgentControllerInterface AgentController
		{
			// Props must be set before initProps runs; SendEmailAgent's initProps calls
			// setDefault, so every key it later reads with getString or getInteger already holds a
			// value when start runs. Each error and warning has an overload taking the exception
			// whose trace is logged. The controller here is write-only.
			set;
		}
		
		/// <summary>Initializes this agent's properties</summary>
		void  initProps();
		/// <summary>Starts this agent</summary>
		void  start();
		/// <summary>Stops this agent</summary>
		void  stop();
		/// <summary>Destroys this agent; functionally prepares this agent
		/// for garbage collection</summary>
		void  destroy();
		
		/// <summary>Like System.Console.println, but for debug messages</summary>
		/// <param name="message">The message to print</param>
		void  debug(String message);
		
		/// <summary>Like System.Console.println, but for error messages</summary>
		/// <param name="message">The message to print</param>
		void  error(String message);
		
		/// <summary>Like System.Console.println, but for error messages</summary>
		/// <param name="message">The message to print</param>
		/// <param name="e">A trace of the exception.</param>
		void  error(String message, System.Exception e);
		
		/// <summary>Like System.Console.println, but it uses an agent's log</summary>
		/// <param name="message">The message to print</param>
		void  println(String message);
		
		/// <summary>Like System.Console.println, but for warning messages</summary>
		/// <param name="message">The message to print </param>
		void  warning(String message);

		/// <summary>Like System.Console.println, but for warning messages</summary>
		/// <param name="message">The message to print</param>
		/// <param name="e">A trace of the exception.</param>
		void  warning(String message, System.Exception e);

		/// <summary>Properly formats this agent to a string</summary>
		/// <returns>This agent as a string</returns>
		String ToString();
	} //end interface
}
