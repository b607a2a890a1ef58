namespace com.belrovex.email
{

	public class EmailHeader
	{
		public static System.Collections.IEnumerator getSendToUsers(string toLine)
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			
			// The header may either be in the form: To: username@host, othername@otherhost
			// or simply as the e-mail addresses      username@host, otherusername@host
			
			if (toLine.ToLower().StartsWith("to:"))
			{
				// The prefix check ignores case, and the first three characters ("to:") are
				// removed.
				toLine = toLine.Substring(3);
			}
			
			// strip leading & trailing white space, from here on we'll know that
			// we're at the beginning of a username/email address
			
			toLine = toLine.Trim();
			
			// tokenize based on comma's
			
			com.belrovex.util.StringTools.Tokenizer stok = new com.belrovex.util.StringTools.Tokenizer(toLine, ",");
			// Each comma-separated part becomes one address. A comma inside a quoted personal name
			// splits the name as well.
			while (stok.HasMoreTokens())
			{
				// Angle brackets are reduced first, keeping only the text inside, so "Bob (work)
				// <bob@x>" gives "bob@x". Parenthesised and square-bracketed parts are then cut
				// out, so "bob@x (Bob)" gives "bob@x". Each closing bracket is looked for after its
				// opening one, so a stray closing bracket before it stays as it is.
				string name = stok.NextToken();
				
				// remove any extraneous info, like personal name information
				
				while (name.IndexOf("<") != - 1 && name.IndexOf(">", name.IndexOf("<")) != - 1)
					name = name.Substring(name.IndexOf("<") + 1, (name.IndexOf(">", name.IndexOf("<"))) - (name.IndexOf("<") + 1)).Trim();
				
				while (name.IndexOf("(") != - 1 && name.IndexOf(")", name.IndexOf("(")) != - 1)
					name = name.Substring(0, name.IndexOf("(")).Trim() + name.Substring(name.IndexOf(")", name.IndexOf("(")) + 1).Trim();
				
				while (name.IndexOf("[") != - 1 && name.IndexOf("]", name.IndexOf("[")) != - 1)
					name = name.Substring(0, name.IndexOf("[")).Trim() + name.Substring(name.IndexOf("]", name.IndexOf("[")) + 1).Trim();
				
				// we should have an email address now
				
				ret.Add(removeWhiteSpace(name.Trim()));
			}
			// Callers get an enumerator, not the list.
			return ret.GetEnumerator();
		}
		
		/// <summary>
		/// Single-address version: there is no comma splitting, so the whole line is reduced to one
		/// address.
		/// </summary>
		public static string getSendToUser(string toLine)
		{
			// The header may either be in the form: To: username@host, othername@otherhost
			// or simply as the e-mail addresses      username@host, otherusername@host
			
			if (toLine.ToLower().StartsWith("to:"))
			{
				toLine = toLine.Substring(3);
			}
			
			// strip leading & trailing white space, from here on we'll know that
			// we're at the beginning of a username/email address
			
			toLine = toLine.Trim();
			
			string name = toLine;
			
			// remove any extraneous info, like personal name information
				
			while (name.IndexOf("<") != - 1 && name.IndexOf(">", name.IndexOf("<")) != - 1)
				name = name.Substring(name.IndexOf("<") + 1, (name.IndexOf(">", name.IndexOf("<"))) - (name.IndexOf("<") + 1)).Trim();
				
			while (name.IndexOf("(") != - 1 && name.IndexOf(")", name.IndexOf("(")) != - 1)
				name = name.Substring(0, name.IndexOf("(")).Trim() + name.Substring(name.IndexOf(")", name.IndexOf("(")) + 1).Trim();
				
			while (name.IndexOf("[") != - 1 && name.IndexOf("]", name.IndexOf("[")) != - 1)
				name = name.Substring(0, name.IndexOf("[")).Trim() + name.Substring(name.IndexOf("]", name.IndexOf("[")) + 1).Trim();
				
			// remove white space
			name = removeWhiteSpace(name);
				
			// we should have an email address now
			return name;
		}
		
		/// <summary>
		/// Drops every character at or below ' ', which covers space and all control characters
		/// such as tab, CR and LF, including ones inside the address.
		/// </summary>
		public static string removeWhiteSpace(string input)
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			int n = input.Length;
			for (int i = 0; i < n; i++)
				if (input[i] > ' ')
					b.Append(input[i]);
			return b.ToString();
		}
	}
}
