/*
 * Writes a fixed page whose title and body come from the agent's own properties, defaulted in
 * initProps, not from request parameters, so a query string leaves the output unchanged.
 */
using com.belrovex.nk;
using com.belrovex.props;


/// <summary>
/// Renders a simple HTML page from the agent's properties.
/// </summary>
public class SimplePage : RequestAgent
{
    public override void initProps()
    {
        setDefault("service_name", "/simple.agent");
        setDefault("title", "SimplePage");
        setDefault("body", "This is output from the SimplePage agent.");
    }

    public override void handleRequest(AgentRequest request)
    {
        string title=getString("title");
        string body=getString("body");

        request.println("<HTML>\n<HEAD>");
        request.println("<TITLE>"+title+"</TITLE>");
        request.println("</HEAD>\n<BODY>");
        // The title property fills both the TITLE element and this heading.
        request.println("<H1>"+title+"</H1>");
        request.println("<P>"+body+"</P>");
        request.println("</BODY>\n</HTML>");
    }
}
