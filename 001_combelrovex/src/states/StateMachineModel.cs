using System.Collections;

namespace com.belrovex.states
{
	/// <summary>
	/// A named set of states, looked up by state name.
	/// </summary>
	public class StateMachineModel : IStateMachineModelInterface
	{
		protected internal string name;
		protected internal Hashtable states = new Hashtable();

		public StateMachineModel(string name)
		{
			this.name = name;
		}

		public virtual string Name
		{
			get
			{
				return name;
			}
		}

		public virtual void addStateModel(StateModelInterface state)
		{
			states[state.Name] = state;
		}

		/// <summary>
		/// Null for a state the model does not hold.
		/// </summary>
		public virtual StateModelInterface getStateModel(string stateName)
		{
			return (StateModelInterface) states[stateName];
		}
	}
}
