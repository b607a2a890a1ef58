/*
 * Writes a page listing the request's parameters, leaving the table markup to
 * HTMLFormWriter.writeProps, which is given the same request it writes into.
 */
using System.IO;
using com.belrovex.nk;
using com.belrovex.props;
using com.belrovex.httpd;


/// <summary>
/// Renders an HTML page with the request parameters in a table.
/// </summary>
public class SnoopPage : RequestAgent
{
    public override void initProps()
    {
        setDefault("service_name", "/snoop.agent");
    }

    public override void handleRequest(AgentRequest request)
    {
        request.println("<HTML>\n<HEAD>");
        request.println("<TITLE>Snoop</TITLE>");
        request.println("</HEAD>\n<BODY>");
        request.println("<H1>Snoop</H1>");

        request.println("<P>Use the AgentRequest.getProps() method to access parameters:</P>");
        try
        {
            HTMLFormWriter hfw=new HTMLFormWriter(request);
            hfw.writeProps(request);
        }
        catch (IOException ioe)
        {
            // A write failure is only logged, with nothing shown on the page; the footer and
            // closing tags below are still written.
            error("Could not write Props", ioe);
        }

        request.println("<P ALIGN='CENTER'>Powered by <A HREF='http://www.belrovex.com'>Belrovex</A></P>");
        request.println("</BODY>\n</HTML>");
    }
}
