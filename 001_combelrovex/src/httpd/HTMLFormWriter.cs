namespace com.belrovex.httpd
{
	using System;
	using System.Net;
	using System.Text;

	using AgentRequest = com.belrovex.nk.AgentRequest;
	using Props = com.belrovex.props.Props;

	/// <summary>
	/// This is a class for constructing HTML forms.
	/// Used in the agent interface.
	/// </summary>

	public class HTMLFormWriter
	{
		private StringBuilder buffer;
		private AgentRequest agentRequest;

		public HTMLFormWriter(AgentRequest agentRequest)
		{
			this.agentRequest = agentRequest;
		}

		public HTMLFormWriter(StringBuilder b)
		{
			buffer = b;
		}

		/// <summary>
		/// Displays an integer in the html agent interface.
		/// </summary>
		/// <param name="i"> Integer to be displayed.
		/// @since 1.0.8 </param>
		public virtual void print(int i)
		{
			print(Convert.ToString(i));
		}
		/// <summary>
		/// Displays a string in the html agent interface.
		/// </summary>
		/// <param name="s"> String to be displayed.
		/// @since 1.0.8 </param>
		public virtual void print(string s)
		{
			// Output goes to the agent request when there is one, otherwise to the buffer. Each
			// constructor sets only one of the two, so a writer built from a null StringBuilder
			// fails on its first write.
			if (agentRequest != null)
			{
				agentRequest.print(s);
			}
			else
			{
				buffer.Append(s);
			}
		}

		/// <summary>
		/// Used to skip a line in the html agent interface.
		/// </summary>
		/// <param name="i"> Integer to be displayed.
		/// @since 1.0.8 </param>
		public virtual void println(int i)
		{
			println(Convert.ToString(i));
		}

		/// <summary>
		/// Displays and string in the html agent interface, then skip the line. 
		/// </summary>
		/// <param name="s"> String to be displayed.
		/// @since 1.0.8 </param>
		public virtual void println(string s)
		{
			if (agentRequest != null)
			{
				agentRequest.println(s);
			}
			else
			{
				// Mirrors println on the agent request by ending the text with a newline.
				buffer.Append(s + "\n");
			}
		}

		/// <summary>
		/// Write a button that the user can push to submit
		/// the form that has been built.
		/// </summary>
		/// <param name="submitURL"> URL to which form is submitted
		/// (usually null) </param>
		/// <param name="title"> Title (label) of the button. </param>
		/// <param name="opcode"> Opcode to be performed when button is pushed.
		/// @since 1.0.8 </param>
		public virtual void writeButton(string submitURL, string title, string opcode, Props userProps)
		{
			// The hash is computed before anything is printed, so a missing password fails without
			// leaving a half-written form.
			string hashString = passwordHash(userProps.getString("password"));

			// This writes a complete form of its own with its own login fields, so it must not be
			// placed inside one opened by writeHeader.
			println("<FORM method=POST action=" + submitURL + ">");
			println("<TABLE WIDTH=100%>");
			println("<INPUT type=HIDDEN name=login_user value=\"" + WebUtility.HtmlEncode(userProps.getString("name")) + "\">");
			// The hash is hex digits only, so it needs no HTML encoding, unlike the name beside
			// it.
			println("<INPUT type=HIDDEN name=login_hash value=\"" + hashString + "\">");
			println("<INPUT TYPE=HIDDEN NAME=opcode VALUE=\"" + WebUtility.HtmlEncode(opcode) + "\">");
			println("<TR>\n<TD ALIGN=CENTER>");
			println("<INPUT type=submit value=\"" + WebUtility.HtmlEncode(title) + "\">");
			println("</TD>\n</TR>\n</TABLE>\n</FORM>");
		}

		/// <summary>
		/// Write a caption (label) in the html form.
		/// </summary>
		/// <param name="caption"> The label. </param>
		/// <seealso cref= writeStaticField(String,String) </seealso>
		public virtual void writeCaption(string caption)
		{
			// Rows like this one belong between writeHeader and writeFooter, which open and close
			// the enclosing table. The caption is written as-is, so it may carry markup.
			println("<TR><TD ALIGN=CENTER COLSPAN=2>" + caption + "</TD></TR>");
		}

		/// <summary>
		/// Write a checkbox in the html form. This could be either checked or unchecked initially.
		/// </summary>
		/// <param name="label"> The checkbox label (or title). </param>
		/// <param name="name"> The name of the checkbox (will be the parameter name in the POST parameters). </param>
		/// <param name="is_checked"> If true, the checkbox will intially be checked. </param>
		public virtual void writeCheckbox(string label, string name, bool is_checked)
		{
			println("<TR><TD ALIGN=RIGHT VALIGN=BOTTOM>" + label + ":</TD>");
			// Browsers leave an unchecked box out of the POST entirely, so only a checked box
			// submits this name.
			if (is_checked)
			{
				println("<TD VALIGN=BOTTOM><INPUT type=CHECKBOX name=\"" + WebUtility.HtmlEncode(name) + "\" CHECKED></TD>\n</TR>");
			}
			else
			{
				println("<TD VALIGN=BOTTOM><INPUT type=CHECKBOX name=\"" + WebUtility.HtmlEncode(name) + "\"></TD>\n</TR>");
			}
		}

		public virtual void writeCheckbox(string label, string name, bool checked_Renamed, string title)
		{
			println("<TR><TD ALIGN=RIGHT VALIGN=BOTTOM>" + label + ":</TD>");
			if (checked_Renamed)
			{
				// The name is escaped through encode, which handles only '&' and '"', rather than
				// HtmlEncode.
				println("<TD VALIGN=BOTTOM><INPUT type=CHECKBOX name=\"" + encode(name) + "\" CHECKED></TD>\n</TR>");
			}
			else
			{
				println("<TD VALIGN=BOTTOM><INPUT type=CHECKBOX name=\"" + encode(name) + "\"></TD>\n</TR>");
			}
		}


		/// <summary>
		/// Write the closing table and form tags in the html hform.
		/// </summary>
		public virtual void writeFooter()
		{
			println("</TABLE>\n</FORM>");
		}

		/// <summary>
		/// Write the opening table and form tags in the html form.
		/// </summary>
		/// <param name="submitURL"> URL to which to post the form (typically null). </param>
		public virtual void writeHeader(string submitURL)
		{
			println("<FORM method=POST action=" + submitURL + ">");
			println("<TABLE WIDTH=100%>");
		}

		/// <summary>
		/// Write the opening table and form tags in the html form.
		/// No need to call writeLoginFields after having done so as this handles that for you.
		/// </summary>
		/// <param name="submitURL"> URL to which to post the form (typically null). </param>
		/// <param name="userProps"> User props containing name and password. </param>
		public virtual void writeHeader(string submitURL, Props userProps)
		{
			// The form must be opened before the hidden login fields are written, so that they are
			// posted with it.
			writeHeader(submitURL);
			writeLoginFields(userProps);
		}

		/// <summary>
		/// Write a blank line in the html form.
		/// </summary>
		public virtual void writeSpace()
		{
			println("<TR><TD COLSPAN=2>&nbsp;</TD></TR>");
		}

		/// <summary>
		/// Write an empty text box in the html form.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="size"> Width of the text box in characters.
		/// @since 2.1 </param>
		public virtual void writeField(string label, string name, int size)
		{
			writeField(label, name, "", size);
		}

		/// <summary>
		/// Write a text box in the html form.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="default_value"> The initial content of the text box. </param>
		/// <param name="size"> Width of the text box in characters. </param>
		public virtual void writeField(string label, string name, string default_value, int size)
		{
			println("<TR>\n<TD ALIGN=RIGHT NOWRAP>" + label + ":</TD>");
			println("<TD><INPUT name=\"" + WebUtility.HtmlEncode(name) + "\" value=\"" + WebUtility.HtmlEncode(default_value) + "\" size=" + size + "></TD>\n</TR>");
		}

		/// <summary>
		/// Write a text box in the html form.  Will default to the value in the given Props.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="p"> Props bag.  Field will default to p.getString(name). </param>
		/// <param name="size"> Width of the text box in characters. </param>
		public virtual void writeField(string label, string name, Props p, int size)
		{
			// The Props key and the field name are the same string, so the posted parameter
			// round-trips to the same key.
			writeField(label, name, p.getString(name), size);
		}

		/// <summary>
		/// Write a hidden field. 
		/// </summary>
		/// <param name="name"> The name of the parameter. </param>
		/// <param name="default_value"> The default value of the field. </param>
		public virtual void writeHiddenField(string name, string default_value)
		{
			println("<INPUT type=HIDDEN name=\"" + WebUtility.HtmlEncode(name) + "\" value=\"" + WebUtility.HtmlEncode(default_value) + "\">");
		}

		/// <summary>
		/// Write a hidden Props field.  Will default to the value in the given Props.
		/// </summary>
		/// <param name="name"> The name of the parameter. </param>
		/// <param name="p"> The Props. </param>
		public virtual void writeHiddenField(string name, Props p)
		{
			writeHiddenField(name, p.getString(name));
		}

		/// <summary>
		/// Write in a user name and a password.  These would then be relayed back to the seeker during a seek.
		/// </summary>
		/// <param name="name"> A username. </param>
		/// <param name="password"> A password; only its SHA-256 hash is written. </param>
		public virtual void writeLoginFields(string name, string password)
		{
			// These field names must match the ones writeButton emits, since both feed the same
			// login check.
			writeHiddenField("login_user", name);
			writeHiddenField("login_hash", passwordHash(password));
		}

		/// <summary>
		/// Write in a name and password from a Props.
		/// The Props should have two values: name, and password.
		/// </summary>
		/// <param name="p"> Login props. </param>
		public virtual void writeLoginFields(Props p)
		{
			writeLoginFields(p.getString("name"), p.getString("password"));
		}

		/// <summary>
		/// Write a text box in the html form.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="columns"> Width of the text box in characters. </param>
		/// <param name="rows"> Height of the text box in characters. </param>
		public virtual void writeMultilineField(string label, string name, int columns, int rows)
		{
			writeMultilineField(label, name, "", columns, rows);
		}

		/// <summary>
		/// Write a text box in the html form.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="default_value"> The initial content of the text box. </param>
		/// <param name="columns"> Width of the text box in characters. </param>
		/// <param name="rows"> Height of the text box in characters. </param>
		public virtual void writeMultilineField(string label, string name, string default_value, int columns, int rows)
		{
			// Fewer than three rows is raised to three, so rows=1 yields a 3-row textarea. Columns
			// are not adjusted.
			if (rows < 3)
			{
				rows = 3;
			}
			println("<TR>\n<TD ALIGN=RIGHT NOWRAP>" + label + ":</TD>");
			// The default text is encoded, so a value containing "</TEXTAREA>" stays inside the
			// box as text.
			println("<TD><TEXTAREA name=\"" + WebUtility.HtmlEncode(name) + "\" cols=" + columns + " rows=" + rows + ">" + WebUtility.HtmlEncode(default_value) + "</TEXTAREA></TD>\n</TR>");
		}

		/// <summary>
		/// Write a text box in the html form.  Will default to the value in the given Props.
		/// </summary>
		/// <param name="label"> The text box label (or title). </param>
		/// <param name="name"> The name of the text box (will be the parameter name in the POST parameters). </param>
		/// <param name="p"> Props bag.  Field will default to p.getString(name). </param>
		/// <param name="columns"> Width of the text box in characters. </param>
		/// <param name="rows"> Height of the text box in characters. </param>
		public virtual void writeMultilineField(string label, string name, Props p, int columns, int rows)
		{
			writeMultilineField(label, name, p.getString(name), columns, rows);
		}


		/// <summary>
		/// Write an empty password field in the html form.
		/// </summary>
		/// <param name="label"> The password label (or title). </param>
		/// <param name="name"> The name of the password (will be the parameter name in the POST parameters). </param>
		/// <param name="size"> The width of the text box in characters.
		/// @since 2.1 </param>
		public virtual void writePassword(string label, string name, int size)
		{
			writePassword(label, name, "", size);
		}

		/// <summary>
		/// Write a password field in the html form.
		/// </summary>
		/// <param name="label"> The password label (or title). </param>
		/// <param name="name"> The name of the password (will be the parameter name in the POST parameters). </param>
		/// <param name="default_value"> The initial content of the password (usually empty). </param>
		/// <param name="size"> The width of the text box in characters. </param>
		public virtual void writePassword(string label, string name, string default_value, int size)
		{
			println("<TR>\n<TD ALIGN=RIGHT NOWRAP>" + label + ":</TD>");
			println("<TD><INPUT type=password name=\"" + WebUtility.HtmlEncode(name) + "\" value=\"" + WebUtility.HtmlEncode(default_value) + "\" size=" + size + "></TD>\n</TR>");
		}

		/// <summary>
		/// Write a Props object as an HTML table.
		/// @since 1.0.7
		/// </summary>
		/// <param name="p"> The Props to write. </param>
		public virtual void writeProps(Props p)
		{
			System.Collections.IEnumerator keys = p.enumerateKeys();

			println("<TABLE BORDER>");
			println("<TR>\n<TH>Key<TH>Value<TH>Class");
			while (keys.MoveNext())
			{
				// Keys are cast to string, so a non-string key throws InvalidCastException partway
				// through the table.
				string s = (string) keys.Current;

				print("<TR><TD>");
				print(WebUtility.HtmlEncode(s));
				print("</TD><TD>");
				print(WebUtility.HtmlEncode(p.getString(s)));
				print("</TD><TD>");
				// The Class column shows the stored value's runtime type, while the Value column
				// shows its string form from getString.
				print(p.getProperty(s).GetType().FullName);

				println("</TD></TR>");
			}
			println("</TABLE>");
		}

		/// <summary>
		/// Write a reset button.
		/// </summary>
		/// <param name="title"> The reset button label (or title). </param>
		/// <param name="description"> A human-readable explanation of what the reset button does. </param>
		public virtual void writeResetButton(string title, string description)
		{
			println("<TR>\n<TD ALIGN=RIGHT><INPUT type=reset value=\"" + WebUtility.HtmlEncode(title) + "\"></TD>");
			println("<TD>" + description + "</TD>\n</TR>");
		}

		/// <summary>
		/// Close off the select box.
		/// This must be called after you are finished appending selection items
		/// to the select box.
		/// </summary>
		public virtual void writeSelectFooter()
		{
			println("</SELECT></TD>\n</TR>");
		}

		/// <summary>
		/// Start a selection box.
		/// Each subsequent call to writeSelectItem(...) will add an item to this selection box.
		/// writeSelectFooter() must be called to end the selection box, before the form is submitted.
		/// </summary>
		/// <param name="label"> The select box label (or title). </param>
		/// <param name="name"> The name of the select box (will be the parameter name in the POST parameters). </param>
		/// <param name="multiple"> Set to true to make the selection box allow users to 
		/// select multiple items. </param>
		public virtual void writeSelectHeader(string label, string name, bool multiple)
		{
			println("<TR>\n<TD ALIGN=RIGHT>" + label + ":</TD>");
			if (multiple)
			{
				// Every header needs a matching writeSelectFooter. Items written in between become
				// this box's options.
				println("<TD><SELECT name=" + name + " multiple>");
			}
			else
			{
				println("<TD><SELECT name=" + name + ">");
			}
		}

		/// <summary>
		/// Append an item to a currently active selection box.
		/// </summary>
		/// <param name="name"> The name of the item to display to the user. </param>
		/// <param name="default_value"> The value to return. </param>
		/// <param name="selected"> The item with this set to true will be the default in the selection box. </param>
		public virtual void writeSelectItem(string name, string default_value, bool selected)
		{
			if (selected)
			{
				// The value is encoded, but the display name is written as-is.
				println("<OPTION value=\"" + WebUtility.HtmlEncode(default_value) + "\" selected>" + name + "</OPTION>");
			}
			else
			{
				println("<OPTION value=\"" + WebUtility.HtmlEncode(default_value) + "\">" + name + "</OPTION>");
			}
		}

		/// <summary>
		/// Append an item to the currently active selection box.
		/// </summary>
		/// <param name="name"> The name of the item to display to the user. </param>
		/// <param name="default_value"> The value to return. </param>
		/// <param name="currentSelection"> The selection that should be highlighted as the default. </param>
		public virtual void writeSelectItem(string name, string default_value, string currentSelection)
		{
			// The comparison is ordinal and case-sensitive. A null currentSelection throws, while
			// a null default_value only leaves the item unselected.
			writeSelectItem(name, default_value, currentSelection.Equals(default_value));
		}

		/// <summary>
		/// Similar to writeCaption(...).
		/// </summary>
		/// <param name="label"> The label. </param>
		/// <param name="default_value"> The text. </param>
		/// <seealso cref= writeCaption(String) </seealso>
		public virtual void writeStaticField(string label, string default_value)
		{
			// Both label and text are written as-is, so either may contain markup.
			println("<TR>\n<TD ALIGN=RIGHT>" + label + ":</TD>");
			println("<TD>" + default_value + "</TD>\n</TR>");
		}

		/// <summary>
		/// Write a submit button. Use for allowing a user to submit the form.
		/// </summary>
		/// <param name="title"> The title or label of the button. </param>
		/// <param name="name"> The name of the button (no one usually sees this). </param>
		/// <param name="description"> A human-readable description of what submitting the form does. </param>
		public virtual void writeSubmitButton(string title, string name, string description)
		{
			// The button name is inserted without quotes or encoding, so it must be a single token
			// without spaces.
			println("<TR>\n<TD ALIGN=RIGHT><INPUT type=submit name=" + name + " value=\"" + WebUtility.HtmlEncode(title) + "\"></TD>");
			println("<TD>" + description + "</TD>\n</TR>");
		}


		/// <summary>
		/// The lowercase hex SHA-256 digest of the password's UTF-8 bytes, sent as login_hash.
		/// </summary>
		protected internal static string passwordHash(string password)
		{
			// BitConverter yields "AB-CD-..." for the 32-byte digest; removing dashes and
			// lowercasing gives 64 hex characters. A null password throws in GetBytes before any
			// hashing.
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
			{
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "").ToLower();
			}
		}

		/// <summary>
		/// Escapes only '&amp;' and '"', in two passes, and other characters pass through
		/// unchanged. Ampersands must go first: if quotes were replaced first, the '&amp;' in each
		/// new "&amp;quot;" would become "&amp;amp;quot;". For example, a&amp;b"c becomes
		/// a&amp;amp;b&amp;quot;c. A null input throws at the first IndexOf.
		/// </summary>
		protected internal virtual string encode(string in_Renamed)
		{
			StringBuilder result = new StringBuilder();
			int substring_start, substring_end, i;

			// replace ampersands
			i = in_Renamed.IndexOf("&");
			substring_start = 0;
			while (i != -1)
			{
				// Step past the '&' so the copied slice keeps it, and appending "amp;" completes
				// "&amp;".
				i++;
				result.Append(in_Renamed.Substring(substring_start, i - substring_start));
				result.Append("amp;");
				substring_start = i;
				// The search restarts just after the '&' already handled, so the same one is never
				// found again and the loop ends.
				i = in_Renamed.IndexOf("&", i);
			}
			result.Append(in_Renamed.Substring(substring_start));
			in_Renamed = result.ToString();
			result = new StringBuilder();
			// replace quotes
			substring_start = 0;
			i = in_Renamed.IndexOf("\"");
			while (i != - 1)
			{
				result.Append(in_Renamed.Substring(substring_start, i - substring_start));
				// Skip the quote itself so it is not copied, only its "&quot;" replacement.
				i++;
				result.Append("&quot;");
				substring_start = i;
				i = in_Renamed.IndexOf("\"", i);
			}
			result.Append(in_Renamed.Substring(substring_start));
			return result.ToString();
		}

	}


}
