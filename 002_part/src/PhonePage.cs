/*
 * Serves a phone directory lookup. initProps stores each entry as an agent property keyed by the
 * name prefixed with '+'. handleRequest looks up the submitted name under that key, then writes a
 * GET form through HTMLFormWriter that posts back to service_name.
 */
using System.IO;
using System.Net;
using com.belrovex.nk;
using com.belrovex.httpd;
using com.belrovex.props;


/// <summary>
/// Renders a phone directory lookup page with an HTML form.
/// </summary>
public class PhonePage : RequestAgent
{
    public override void initProps()
    {
        setDefault("service_name", "/phone.agent");
        // The '+' prefix keeps directory keys apart from settings such as service_name; a lookup
        // for Pizza reads '+Pizza' and gets 555.010.0101.
        setDefault("+Support", "555.010.0100");
        setDefault("+Pizza", "555.010.0101");
        setDefault("+Car Service", "555.010.0102");
    }

    public override void handleRequest(AgentRequest request)
    {
        request.println("<HTML>\n<HEAD>");
        request.println("<TITLE>Phone</TITLE>");
        request.println("</HEAD>\n<BODY>");
        request.println("<H1>Phone</H1>");

        string name=request.getString("name");
        // An empty name, as on a first visit, skips the lookup and shows only the form.
        if (name.Length>0)
        {
            request.println("<P>");
            string number=getString("+"+name);
            // An empty result counts as no entry, so a name such as 'Taxi' prints the not-found
            // message.
            if (number.Length==0)
                request.println("There was no phone number for "+WebUtility.HtmlEncode(name)+".");
            else
                request.println("The phone number for "+WebUtility.HtmlEncode(name)+" is: "+number);
            request.println("</P>");
        }

        try
        {
            HTMLFormWriter hfw=new HTMLFormWriter(request);
            hfw.writeHeader(getString("service_name"));
            hfw.writeField("Name", "name", 40);
            hfw.writeSubmitButton("Find", "opcode", "Find a number in the phone directory.");
            hfw.writeSpace();
            hfw.writeCaption("<I>Try Support, Pizza, or Car Service</I>");
            hfw.writeFooter();
        }
        catch (IOException ioe)
        {
            // The message goes to the page, error records the exception, and the footer below is
            // still written.
            request.println("Sorry, there was a problem processing your request.");
            error("Writing form", ioe);
        }

        request.println("<P ALIGN='CENTER'>Powered by <A HREF='http://www.belrovex.com'>Belrovex</A></P>");
        request.println("</BODY>\n</HTML>");
    }
}
