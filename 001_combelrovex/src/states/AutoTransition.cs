namespace com.belrovex.states
{
	/// <summary>
	/// A transition that always succeeds: execute returns the name of the state it leads to.
	/// </summary>
	public class AutoTransition : TransitionInterface
	{
		protected internal string fromState;
		protected internal string toState;

		public AutoTransition(string fromState, string toState)
		{
			this.fromState = fromState;
			this.toState = toState;
		}

		public virtual string Name
		{
			get
			{
				return fromState + "->" + toState;
			}
		}

		public virtual string execute()
		{
			return toState;
		}
	}
}
