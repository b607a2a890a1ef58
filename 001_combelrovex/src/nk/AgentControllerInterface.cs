using com.belrovex.props;

namespace com.belrovex.nk {
	/// <summary>Represents a basic interface for interacting with agents.
	/// An agent controller is the central point for starting, stopping, and
	/// destroying agents.  As such, they are naturally tied to the object
	/// manager in that most operations refer to an obj-id.</summary>
	public interface AgentControllerInterface {
		/// <summary>The properties object</summary>
		Props Props {
			// The same Props an agent reads its settings from; start, stop and destroy act on that
			// agent.
			get;
		}

		/// <summary>Starts this agent</summary>
		void start();
		/// <summary>Stops this agent</summary>
		void stop();
		/// <summary>Destroys this agent</summary>
		void destroy();
	} //end interface
} //end package
