using System;
namespace com.belrovex.nk
{
    using AutoTransition = com.belrovex.states.AutoTransition;
    using CommandInterface = com.belrovex.states.CommandInterface;
    using HasStateMachineModel = com.belrovex.states.HasStateMachineModel;
    using IStateMachineModelInterface = com.belrovex.states.IStateMachineModelInterface;
    using StateModel = com.belrovex.states.StateModel;
    using StateModelInterface = com.belrovex.states.StateModelInterface;
    using StateMachineModel = com.belrovex.states.StateMachineModel;
    using TransitionInterface = com.belrovex.states.TransitionInterface;
    using Props = com.belrovex.props.Props;
    using IReporterInterface = com.belrovex.util.IReporterInterface;
    /// <summary>
    /// Base for agents. The agent is itself a Props holding its configuration, and it exposes its
    /// lifecycle as a state machine model.
    /// </summary>
    public abstract class Agent : Props, AgentInterface, HasStateMachineModel
    {
        virtual public Props Props
        {
            // Makes this agent its own props and takes over value's container. Errors always go to
            // NK.DefaultReporter. println, debug and warning output go there too unless
            // hide_println, hide_debug or hide_warning is true, and are otherwise dropped.
            set
            {
                this.props = this;
                PropsContainer = value.PropsContainer;
                errorReporter = NK.DefaultReporter;
                if (!value.getBoolean("hide_println"))
                    printlnReporter = errorReporter;
                if (!value.getBoolean("hide_debug"))
                    debugReporter = errorReporter;
                if (!value.getBoolean("hide_warning"))
                    warningReporter = errorReporter;
            }

            // Null until the setter has run.
            get
            {
                return props;
            }

        }
        /// <summary> Property returns the AgentController for this agent.</summary>
        /// <value> the AgentController
        ///
        /// </value>
        virtual public AgentControllerInterface AgentController
        {
            get
            {
                return agentControllerObj;
            }

            set
            {
                this.agentControllerObj = value;
            }

        }
        /// <summary> Property returns a BelroVex StateMachineModel of this agent.</summary>
        /// <value> BelroVex StateMachineModel
        ///
        /// </value>
        virtual public IStateMachineModelInterface StateMachineModel
        {
            // A new model, named by ToString(), is built on each get. Creating carries the
            // "initProps" command and moves to stopped, then starting carries "start" and moves to
            // running. Stopping carries "stop" and returns to stopped. Destroying carries
            // "destroy" and moves to destroyed. Nothing here leads into destroying, and
            // FAILED_STATE is unused by this model.
            get
            {
                // create a master state machine model for agent
                StateMachineModel stateMachineModel = new StateMachineModel(ToString());

                // add creating state
                CommandInterface command = new AgentCommand(this, "initProps");
                TransitionInterface transition = new AutoTransition(CREATING_STATE, STOPPED_STATE);
                StateModelInterface state = new StateModel(CREATING_STATE, command, transition);
                stateMachineModel.addStateModel(state);

                // add stopped state
                transition = new AutoTransition(STOPPED_STATE, STARTING_STATE);
                state = new StateModel(STOPPED_STATE, null, transition);
                stateMachineModel.addStateModel(state);

                // add agent starting state
                command = new AgentCommand(this, "start");
                transition = new AutoTransition(STARTING_STATE, RUNNING_STATE);
                state = new StateModel(STARTING_STATE, command, transition);
                stateMachineModel.addStateModel(state);

                // add running state
                transition = new AutoTransition(RUNNING_STATE, STOPPING_STATE);
                state = new StateModel(RUNNING_STATE, null, transition);
                stateMachineModel.addStateModel(state);

                // add agent stopping state
                command = new AgentCommand(this, "stop");
                transition = new AutoTransition(STOPPING_STATE, STOPPED_STATE);
                state = new StateModel(STOPPING_STATE, command, transition);
                stateMachineModel.addStateModel(state);

                // add agent destroying state
                command = new AgentCommand(this, "destroy");
                transition = new AutoTransition(DESTROYING_STATE, DESTROYED_STATE);
                state = new StateModel(DESTROYING_STATE, command, transition);
                stateMachineModel.addStateModel(state);

                //add destroyed state
                state = new StateModel(DESTROYED_STATE);
                stateMachineModel.addStateModel(state);

                return stateMachineModel;
            }

        }

        public static string DateTimeStr
        {
            get
            {
                // Local time. "z" gives the hour offset without minutes, such as "+1".
                return System.DateTime.Now.ToString(DATE_FORMAT);
            }
        }


        public const string CREATING_STATE = "creating";
        public const string STOPPED_STATE = "stopped";
        public const string STARTING_STATE = "starting";
        public const string RUNNING_STATE = "running";
        public const string STOPPING_STATE = "stopping";
        public const string FAILED_STATE = "failed";
        public const string DESTROYING_STATE = "destroying";
        public const string DESTROYED_STATE = "destroyed";
        public const string DATE_FORMAT = "yyyy/MM/dd HH:mm:ss z";
        internal Props props;
        protected internal AgentControllerInterface agentControllerObj;
        protected internal string agent_id;
        protected internal IReporterInterface printlnReporter;
        protected internal IReporterInterface debugReporter;
        protected internal IReporterInterface warningReporter;
        protected internal IReporterInterface errorReporter;

        /// <summary> This is the callback method invoked by the AgentController. At this point the
        /// agent has its Props from the xml configuration file, its AgentController's props and name.
        /// This method allows the Agent to intialize itself based on the config file before reporting itself
        /// to be ready.
        /// </summary>
        public virtual void initProps()
        {
        }


        public bool currentStateEquals(string stateName)
        {
            // "current_state" is read from this agent's props and is not set here.
            return getString("current_state").Equals(stateName);
        }


        /// <summary> This is the callback method invoked by the AgentController. At this point the
        /// agent has its Props from the xml configuration file, its AgentController's props and name.
        /// This method allows the Agent to intialize itself based on the config file before reporting itself
        /// to be ready.
        /// </summary>
        public virtual void start()
        {
        }

        /// <summary> This is the callback method invoked by the AgentController. It is called when
        /// the agent is registered and removed by the AgentController
        /// </summary>
        public virtual void stop()
        {
        }

        /// <summary> This is the callback method invoked by the AgentController whether or not the agent had any configuration or not.
        /// This method should be the sum of all destroying tasks of the agent.
        /// </summary>
        public virtual void destroy()
        {
        }
        /// <summary> Reports debug status of agent.</summary>
        /// <param name="message">debug message
        ///
        /// </param>
        public virtual void debug(System.String message)
        {
            // The reporter methods do nothing when their reporter is null, as after a hide_* flag.
            if (debugReporter != null)
                debugReporter.debug(this, message);
        }
        /// <summary> Reports the warning status of this agent</summary>
        /// <param name="message">the warning messages
        ///
        /// </param>
        public virtual void warning(System.String message)
        {
            if (warningReporter != null)
                warningReporter.warning(this, message);
        }
        /// <summary> Reports the warning status of this agent with an Exception</summary>
        /// <param name="message">the warning messages
        /// </param>
        /// <param name="e">exception</param>
        public virtual void warning(System.String message, System.Exception e)
        {
            if (warningReporter != null)
                warningReporter.warning(this, message, e);
        }
        /// <summary> Reports problems with the agent.
        ///
        /// </summary>
        /// <param name="message">the error messages
        ///
        /// </param>
        public void error(System.String message)
        {
            if (errorReporter != null)
                errorReporter.error(this, message);
        }
        /// <summary> Reports the error status of this agent with an Exception</summary>
        /// <param name="message">the error messages
        /// </param>
        /// <param name="e">exception</param>
        public virtual void error(System.String message, System.Exception e)
        {
            if (errorReporter != null)
                errorReporter.error(this, message, e);
        }

        /// <summary> Reports the println status of this agent</summary>
        /// <param name="message">the error messages
        ///
        /// </param>
        public virtual void println(System.String message)
        {
            if (printlnReporter != null)
                printlnReporter.println(this, message);
        }

        /// <summary> Used to retrieve a service from the service manager.
        ///
        /// </summary>
        /// <param name="service_name">name of the service needed.
        /// </param>
        /// <returns> object providing the service or null if does not exist.
        ///
        /// </returns>
        public virtual object getServiceImpl(string service_name)
        {
            // Returns null, after reporting an error, when no service manager is loaded.
            object serviceImpl = null;
            ServiceManagerInterface sm = NK.DefaultServiceManager;
            if (sm == null)
            {
                error("Service Manager is not loaded");
            }
            else
            {
                serviceImpl = sm.getServiceImpl(service_name, null);
            }
            return serviceImpl;
        }


        /// <summary> Registers this agent as a service provider of the service named by
        /// the property 'service_name'. The service name must be defined in the
        /// configuration file, i.e. the Props agent.
        /// </summary>
        public virtual void register()
        {
            // Uses the "service_name" property. An empty name is reported and nothing is
            // registered.
            registerService(getString("service_name"), this);
        }
        /// <summary> Registers the agent 'serviceImpl' as a Service Provider of the service
        /// named by 'service_name' in the services manager.
        ///
        /// </summary>
        /// <param name="service_name">name of the service being registered.
        /// </param>
        /// <param name="serviceImpl">  The agent implementing the service.
        ///
        /// </param>
        public virtual void registerService(string service_name, object serviceImpl)
        {
            // Empty names are rejected with an error.
            if (service_name.Length > 0)
            {
                ServiceManager.register(service_name, serviceImpl);
            }
            else
            {
                error("attempt to register zero length service_name");
            }
        }
        /// <summary> Unregisters the service named by the property 'service_name' in the
        /// Props.
        /// </summary>
        public virtual void unregister()
        {
            unregisterService(getString("service_name"), this);
        }
        /// <summary> Unregisters the agent 'serviceImpl' from the service named by
        /// 'service_name'.
        ///
        /// </summary>
        /// <param name="service_name">name of the service being unregistered.
        /// </param>
        /// <param name="serviceImpl">  The agent being removed from the service.
        ///
        /// </param>
        public virtual void unregisterService(string service_name, object serviceImpl)
        {
            // An empty name is ignored without a report.
            if (service_name.Length > 0)
            {
                ServiceManager.unregister(service_name, serviceImpl);
            }
        }

        /// <summary> Returns the identifying name of this Agent. This is a concatenation of the agent_id
        /// + the name property of this agent.
        /// </summary>
        public override string ToString()
        {
            // Built once from "agent_id" and "name" and cached, so later property changes don't
            // alter it. Example: agent_id "7" and name "web" give "7_web".
            if (agent_id == null)
                agent_id = getString("agent_id") + "_" + getString("name");
            return agent_id;
        }

    }
}
