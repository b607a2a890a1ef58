/*
 * Serves a page whose title, colors, font, heading, body text and alignment come from request
 * parameters, with defaults registered at the start of handleRequest. The same values are written
 * twice: once to style the visible content and once as the current values of a GET form. That
 * form's action is the agent's own service_name, so submitting it reloads this agent with the
 * edited settings. Each request value written into the page passes through WebUtility.HtmlEncode.
 */
using System;
using System.Net;
using com.belrovex.nk;
using com.belrovex.props;


/// <summary>
/// Renders an HTML page styled by the parameters of its own HTML form.
/// </summary>
public class FormDemoPage : RequestAgent
{
    /// <summary>
    /// Only the service path is an agent property here; all styling and text values come from the
    /// request.
    /// </summary>
    public override void initProps()
    {
        setDefault("service_name", "/formdemo.agent");
    }

    public override void handleRequest(AgentRequest request)
    {
        // These defaults are set before every getString read below, which rely on them when a
        // first visit carries no parameters.
        request.setDefault("title", "Belrovex");
        request.setDefault("heading_text", "Belrovex Form Demo");
        request.setDefault("body_text", "The Belrovex's web programming "+
            "model is perfect for creating embedded applications that are "+
            "lightweight, modular, and robust.");
        request.setDefault("bg_color", "FFFFFF");
        request.setDefault("body_align", "LEFT");
        request.setDefault("font_color", "FF0000");
        request.setDefault("font_face", "Helvetica");
        // The default face and size each match an entry in the option lists further down, so the
        // first render has a selected option in both.
        request.setDefault("font_size", "3");

        // Convenient local variables:
        string title=request.getString("title");
        string bg_color=request.getString("bg_color");
        string font_color=request.getString("font_color");
        string font_face=request.getString("font_face");
        string font_size=request.getString("font_size");
        string heading_text=request.getString("heading_text");
        string body_text=request.getString("body_text");
        string body_align=request.getString("body_align");

        request.println("<HTML>\n<HEAD>");
        request.println("<TITLE>"+WebUtility.HtmlEncode(title)+"</TITLE>");
        request.println("</HEAD>");
        // HtmlEncode also turns an apostrophe into an entity, which keeps a value from closing
        // these single-quoted attributes early.
        request.println("<BODY BGCOLOR='"+WebUtility.HtmlEncode(bg_color)+"'>");
        request.println("<FONT COLOR='"+WebUtility.HtmlEncode(font_color)+"' SIZE='"+WebUtility.HtmlEncode(font_size)+"' FACE='"+WebUtility.HtmlEncode(font_face)+"'>");
        request.println("<H1>"+WebUtility.HtmlEncode(heading_text)+"</H1>");
        request.println("<P ALIGN='"+WebUtility.HtmlEncode(body_align)+"'>"+WebUtility.HtmlEncode(body_text)+"</P>");
        request.println("</FONT>");

        request.println("<HR>");
        // The action is the agent's own service_name property, read from the agent rather than the
        // request, so submitting sends the edited fields back here as a query string.
        request.println("<FORM METHOD='GET' ACTION='"+getString("service_name")+"'>");
        request.println("<TABLE>");
        request.println("<TR><TH COLSPAN='2'>This page was rendered using these parameters:</TH></TR>");
        request.println("<TR><TD COLSPAN='2'>&nbsp;</TD></TR>");
        request.println("<TR><TD ALIGN='RIGHT'>Title:</TD><TD><INPUT NAME='title' VALUE='"+WebUtility.HtmlEncode(title)+"'></TD></TR>");
        request.println("<TR><TD ALIGN='RIGHT'>Background Color:</TD><TD><INPUT NAME='bg_color' VALUE='"+WebUtility.HtmlEncode(bg_color)+"'></TD></TR>");
        request.println("<TR><TD ALIGN='RIGHT'>Font Color:</TD><TD><INPUT NAME='font_color' VALUE='"+WebUtility.HtmlEncode(font_color)+"'></TD></TR>");

        // Selection uses exact, case-sensitive equality: a font_face of 'helvetica' or 'Impact'
        // matches no option, nothing is marked SELECTED, and the browser shows Arial, the first
        // entry.
        request.println("<TR><TD ALIGN='RIGHT'>Font Face:</TD><TD><SELECT NAME='font_face'>");
        request.println("<OPTION"+(font_face.Equals("Arial")?" SELECTED":"")+">Arial</OPTION>");
        request.println("<OPTION"+(font_face.Equals("Courier New")?" SELECTED":"")+">Courier New</OPTION>");
        request.println("<OPTION"+(font_face.Equals("Helvetica")?" SELECTED":"")+">Helvetica</OPTION>");
        request.println("<OPTION"+(font_face.Equals("Times")?" SELECTED":"")+">Times</OPTION>");
        request.println("<OPTION"+(font_face.Equals("Verdana")?" SELECTED":"")+">Verdana</OPTION>");
        request.println("</SELECT></TD></TR>");

        // The same rule applies to sizes: a value outside '1' to '5', such as '+1', selects
        // nothing.
        request.println("<TR><TD ALIGN='RIGHT'>Font Size:</TD><TD><SELECT NAME='font_size'>");
        request.println("<OPTION"+(font_size.Equals("1")?" SELECTED":"")+">1</OPTION>");
        request.println("<OPTION"+(font_size.Equals("2")?" SELECTED":"")+">2</OPTION>");
        request.println("<OPTION"+(font_size.Equals("3")?" SELECTED":"")+">3</OPTION>");
        request.println("<OPTION"+(font_size.Equals("4")?" SELECTED":"")+">4</OPTION>");
        request.println("<OPTION"+(font_size.Equals("5")?" SELECTED":"")+">5</OPTION>");
        request.println("</SELECT></TD></TR>");

        request.println("<TR><TD ALIGN='RIGHT'>Heading Text:</TD><TD><INPUT NAME='heading_text' VALUE='"+WebUtility.HtmlEncode(heading_text)+"' SIZE='60'></TD></TR>");
        // The body is encoded as element text, so markup typed into the textarea comes back as
        // literal text.
        request.println("<TR><TD ALIGN='RIGHT'>Body Text:</TD><TD><TEXTAREA NAME='body_text' COLS='60' ROWS='4'>"+WebUtility.HtmlEncode(body_text)+"</TEXTAREA></TD></TR>");
        request.println("<TR><TD ALIGN='RIGHT'>Body Align:</TD><TD>");
        // If body_align is not exactly LEFT, CENTER or RIGHT, no radio is checked, and submitting
        // from that state sends no body_align at all.
        request.println("<INPUT NAME='body_align' TYPE='RADIO' VALUE='LEFT'"+(body_align.Equals("LEFT")?" CHECKED":"")+">Left");
        request.println("<INPUT NAME='body_align' TYPE='RADIO' VALUE='CENTER'"+(body_align.Equals("CENTER")?" CHECKED":"")+">Center");
        request.println("<INPUT NAME='body_align' TYPE='RADIO' VALUE='RIGHT'"+(body_align.Equals("RIGHT")?" CHECKED":"")+">Right");
        request.println("</TD></TR>");
        request.println("<TR><TD COLSPAN='2'>&nbsp;</TD></TR>");
        request.println("<TR><TD ALIGN='CENTER' COLSPAN='2'><INPUT type=submit value='Submit Form'></TD></TR>");
        request.println("</TABLE>");
        request.println("</FORM>");

        request.println("<HR>");
        request.println("<P ALIGN='CENTER'>Powered by <A HREF='http://www.belrovex.com'>Belrovex</A></P>");
        request.println("</BODY>\n</HTML>");
    }
}
