namespace com.belrovex.nk
{
    /// <summary>
    /// start registers this agent under its "service_name" property, and stop unregisters it.
    /// </summary>
    public abstract class ServiceAgent : Agent
    {
        /// <summary>
        /// This method registers this agent as a ServiceAgent.
        /// Requires property service_name in config file agent tag
        /// </summary>
        public override void start()
        {
            register();
        }

        /// <summary>
        /// This method unregisters this RequestAgent instance as a service provider.
        /// Requires property service_name in config file agent tag
        /// </summary>
        public override void stop()
        {
            unregister();
        }
    }
}
