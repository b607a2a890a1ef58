/*
 * Holds a state's name, with its command and its transition each wrapped in an array of zero or
 * one element; the properties return those stored arrays.
 */
namespace com.belrovex.states
{
	/// <summary>
	/// A named state with at most one command and one outgoing transition.
	/// </summary>
	public class StateModel : StateModelInterface
	{
		protected internal string name;
		protected internal CommandInterface[] commands;
		protected internal TransitionInterface[] transitions;

		public StateModel(string name) : this(name, null, null)
		{
		}

		public StateModel(string name, CommandInterface command, TransitionInterface transition)
		{
			this.name = name;
			// A null command or transition becomes an empty array, not null, so callers can loop
			// over Commands and Transitions without a null check; the one-argument constructor
			// gives two empty arrays.
			commands = command == null ? new CommandInterface[0] : new CommandInterface[] { command };
			transitions = transition == null ? new TransitionInterface[0] : new TransitionInterface[] { transition };
		}

		public virtual CommandInterface[] Commands
		{
			get
			{
				return commands;
			}
		}

		public virtual string Name
		{
			get
			{
				return name;
			}
		}

		public virtual TransitionInterface[] Transitions
		{
			get
			{
				return transitions;
			}
		}
	}
}
