using System;
using System.Collections;
using System.Xml;
using com.belrovex.props;
using com.belrovex.util;

namespace com.belrovex.nk
{
	/// <summary>
	/// The kernel: creates agents from their Props and starts them from the XML configuration,
	/// where each agent element's attributes become that agent's string properties.
	/// </summary>
	public class NK : BelrovexInterface
	{
		private static IReporterInterface defaultReporter = new SystemReporter();
		private static readonly ServiceManagerInterface defaultServiceManager = new ServiceManager();

		public static IReporterInterface DefaultReporter
		{
			get
			{
				return defaultReporter;
			}

			set
			{
				defaultReporter = value;
			}
		}

		public static ServiceManagerInterface DefaultServiceManager
		{
			get
			{
				return defaultServiceManager;
			}
		}

		/// <summary>
		/// agentInfo is the agent's Props. Returns null, after reporting why, when the agent
		/// cannot be created.
		/// </summary>
		public virtual AgentControllerInterface createAgent(object agentInfo)
		{
			Props props = (Props) agentInfo;
			try
			{
				return new AgentController(props);
			}
			catch (Exception e)
			{
				DefaultReporter.error(this, "Cannot create agent " + props.getString("name") + " of class " + props.getString("class"), e);
				return null;
			}
		}

		/// <summary>
		/// Creates and starts each agent of the configuration file in file order, and returns
		/// their controllers.
		/// </summary>
		public virtual ArrayList startAgents(string configFile)
		{
			ArrayList controllers = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.Load(configFile);
			foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("agent"))
			{
				Props props = new Props();
				foreach (XmlAttribute attribute in node.Attributes)
					props.setProperty(attribute.Name, attribute.Value);
				AgentControllerInterface controller = createAgent(props);
				if (controller == null)
					continue;
				controller.start();
				if (props.getString("current_state").Equals(Agent.RUNNING_STATE))
					DefaultReporter.println(this, "Started " + props.getString("name") + " (" + props.getString("class") + ")");
				controllers.Add(controller);
			}
			return controllers;
		}

		public override string ToString()
		{
			return "NK";
		}

		public static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Belrovex.exe <configuration.xml>");
				Environment.Exit(2);
			}
			new NK().startAgents(args[0]);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
