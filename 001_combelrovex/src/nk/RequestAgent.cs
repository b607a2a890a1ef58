namespace com.belrovex.nk
{
    /// <summary>
    /// Subclasses answer requests in handleRequest and inherit registration under "service_name"
    /// from ServiceAgent.
    /// </summary>
    public abstract class RequestAgent : ServiceAgent, RequestAgentInterface
    {
        /// <summary> This method is used to react to a Request method. Each Request object passed
        /// contains a Request path that is relative to the mount point of this
        /// RequestAgent.
        ///
        /// </summary>
        /// <param name="Request">
        /// </param>
        public abstract void handleRequest(AgentRequest Request);
    }
}
