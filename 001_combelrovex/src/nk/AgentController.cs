using System;
using com.belrovex.props;
using com.belrovex.states;

namespace com.belrovex.nk
{
	/// <summary>
	/// Creates one agent from its Props and walks it through the agent's own state machine model,
	/// keeping the reached state in the agent's "current_state" property. A command that throws
	/// is reported and leaves the agent in the failed state.
	/// </summary>
	public class AgentController : AgentControllerInterface
	{
		private static int agentCounter;
		protected internal Props props;
		protected internal AgentInterface agent;
		protected internal IStateMachineModelInterface model;

		/// <summary>
		/// Throws when the "class" property names no agent type. The new agent ends in the stopped
		/// state, or in failed when initProps throws.
		/// </summary>
		public AgentController(Props props)
		{
			this.props = props;
			string className = props.getTrimmedString("class");
			Type type = Type.GetType(className, true);
			agent = (AgentInterface) Activator.CreateInstance(type);
			props.setProperty("agent_id", Convert.ToString(System.Threading.Interlocked.Increment(ref agentCounter)));
			agent.Props = props;
			agent.AgentController = this;
			model = agent.StateMachineModel;
			if (enter(Agent.CREATING_STATE))
				moveTo(Agent.STOPPED_STATE);
		}

		public virtual Props Props
		{
			get
			{
				return props;
			}
		}

		public virtual void start()
		{
			moveTo(Agent.RUNNING_STATE);
		}

		public virtual void stop()
		{
			moveTo(Agent.STOPPED_STATE);
		}

		/// <summary>
		/// A running agent is stopped first.
		/// </summary>
		public virtual void destroy()
		{
			if (props.getString("current_state").Equals(Agent.RUNNING_STATE))
				stop();
			if (enter(Agent.DESTROYING_STATE))
				moveTo(Agent.DESTROYED_STATE);
		}

		/// <summary>
		/// Follows the transitions from the current state until target is reached. Returns false
		/// when a state has no way on, as the failed state has none.
		/// </summary>
		protected internal virtual bool moveTo(string target)
		{
			string state = props.getString("current_state");
			while (!state.Equals(target))
			{
				StateModelInterface stateModel = model.getStateModel(state);
				if (stateModel == null || stateModel.Transitions.Length == 0)
					return false;
				state = stateModel.Transitions[0].execute();
				if (!enter(state))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Records the state and runs its commands.
		/// </summary>
		protected internal virtual bool enter(string state)
		{
			props.setProperty("current_state", state);
			StateModelInterface stateModel = model.getStateModel(state);
			if (stateModel == null)
				return true;
			CommandInterface[] commands = stateModel.Commands;
			for (int i = 0; i < commands.Length; i++)
			{
				try
				{
					commands[i].execute();
				}
				catch (Exception e)
				{
					NK.DefaultReporter.error(agent, "Agent failed in " + commands[i].Name + " while " + state, e);
					props.setProperty("current_state", Agent.FAILED_STATE);
					return false;
				}
			}
			return true;
		}
	}
}
