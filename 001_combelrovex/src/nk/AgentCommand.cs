using com.belrovex.states;

namespace com.belrovex.nk
{
	/// <summary>
	/// A lifecycle call on one agent, named by the method it runs: initProps, start, stop or
	/// destroy.
	/// </summary>
	public class AgentCommand : CommandInterface
	{
		protected internal AgentInterface agent;
		protected internal string name;

		public AgentCommand(AgentInterface agent, string name)
		{
			this.agent = agent;
			this.name = name;
		}

		public virtual string Name
		{
			get
			{
				return name;
			}
		}

		public virtual void execute()
		{
			switch (name)
			{
				case "initProps":
					agent.initProps();
					break;
				case "start":
					agent.start();
					break;
				case "stop":
					agent.stop();
					break;
				case "destroy":
					agent.destroy();
					break;
				default:
					throw new System.ArgumentException("Unknown agent command: " + name);
			}
		}
	}
}
