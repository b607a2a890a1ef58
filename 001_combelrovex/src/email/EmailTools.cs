namespace com.belrovex.email
{

	using StringTextBuffer = com.belrovex.text.StringTextBuffer;
	using TextFinder = com.belrovex.text.TextFinder;
	using TextPointer = com.belrovex.text.TextPointer;
	using TextRange = com.belrovex.text.TextRange;
	using Pair = com.belrovex.util.Pair;

	public class EmailTools
	{
		
		public static com.belrovex.text.TextRange change(string find, string replace, com.belrovex.text.TextRange t)
		{
			return change(find, replace, t, false);
		}
		
		/// <summary>
		/// Works on a copy of t's text, so t's buffer is unchanged, and the returned range covers
		/// the whole new buffer. Each search restarts at offset 0, so the replacement must not
		/// contain the search text or it is found again.
		/// </summary>
		public static com.belrovex.text.TextRange change(string find, string replace, com.belrovex.text.TextRange t, bool ignoreCase)
		{
			TextFinder tf = new TextFinder(find, ignoreCase);
			StringTextBuffer s = new StringTextBuffer(t.Text);
			TextRange r = s.findText(0, tf);
			while (r != null)
			{
				TextPointer ptr;
				ptr = r.StartPointer;
				r.delete();
				ptr.insertText(replace);
				r = s.findText(0, tf);
			}
			return new TextRange(s, 0, s.Length);
		}
		
		public static com.belrovex.text.TextRange textBetween(string b, string a, com.belrovex.text.TextRange t)
		{
			return textBetween(b, a, t, true);
		}
		
		public static com.belrovex.text.TextRange textBetween(string b, string a, com.belrovex.text.StringTextBuffer s)
		{
			return textBetween(b, a, new TextRange(s, 0, s.Length), true);
		}
		
		public static com.belrovex.text.TextRange textBetween(string b, string a, com.belrovex.text.TextRange t, bool ignoreCase)
		{
			TextFinder btf = new TextFinder(b, ignoreCase);
			TextFinder atf = new TextFinder(a, ignoreCase);
			
			// t must belong to a StringTextBuffer, or the cast throws.
			StringTextBuffer s = (StringTextBuffer) t.TextBuffer;
			TextRange btr = s.findText(t.Start, btf);
			// Both markers must end inside t. The closing one is searched from the end of the
			// opening one, so they never overlap, and the returned range includes both markers.
			if (btr == null || btr.End > t.End)
			{
				return null;
			}
			TextRange atr = s.findText(btr.End, atf);
			if (atr == null || atr.End > t.End)
			{
				return null;
			}
			
			return new TextRange(s, btr.Start, atr.End);
		}
		
		/// <summary>
		/// When a line reaches width characters, the last space seen on it becomes a newline and
		/// scanning resumes there: formatWrap("aaaa bbbb cccc", 10) gives "aaaa bbbb\ncccc". A word
		/// longer than width stays whole and breaks at the next space.
		/// </summary>
		public static string formatWrap(string s, int width)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder(s);
			int lastSpace = - 1;
			int count = 0;
			int i;
			for (i = 0; i < buf.Length; i++)
			{
				if (buf[i] == '\n')
				{
					lastSpace = - 1;
					count = 0;
					continue;
				}
				if (buf[i] == ' ')
					lastSpace = i;
				if (count >= width && lastSpace != - 1)
				{
					buf[lastSpace] = '\n';
					i = lastSpace;
					lastSpace = - 1;
					count = 0;
					continue;
				}
				count++;
			}
			
			string s2 = new string(buf.ToString().ToCharArray());
			
			return s2;
		}

		
		/// <summary>
		/// Returns a string with the special weird things like &#3C taken out.
		/// </summary>
		public static string stripSpecialChars(string s)
		{
			StringTextBuffer stb = new StringTextBuffer(s);
			com.belrovex.text.RegExpTextFinder tf = new com.belrovex.text.RegExpTextFinder("&#*.*?;");
			while (true)
			{
				// Each pass searches again from the start until no match is left.
				TextRange t = stb.findText(0, tf);
				if (t == null)
					break;
				t.delete();
			}
			return stb.Text;
		}

		public static string formatDouble(double value_Renamed)
		{
			return formatDouble(value_Renamed, 2, false);
		}
		
		public static string formatDouble(double value_Renamed, int places)
		{
			return formatDouble(value_Renamed, places, false);
		}
		
		public static string formatDouble(double value_Renamed, bool fixed_Renamed)
		{
			return formatDouble(value_Renamed, 2, fixed_Renamed);
		}
		
		public static string formatDouble(double value_Renamed, int places, bool fixed_Renamed)
		{
			// Whole values print with no point (5.0 gives "5"), which the fixed branch below
			// handles. Exponent forms such as "1E-05" are returned unchanged. The digits are
			// read in the invariant culture, whose decimal separator is the point looked for.
			string ret = value_Renamed.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (ret.IndexOf("E") != - 1)
				return ret;
			
			int fPoint = ret.IndexOf(".");
			// should have fPoint != -1 allways, but just in case
			if (fPoint != - 1)
			{
				string decimals = ret.Substring(fPoint + 1, (ret.Length) - (fPoint + 1));
				string whole = ret.Substring(0, fPoint);
				
				// Digits are cut, not rounded: formatDouble(2.999, 2) gives "2.99".
				if (decimals.Length > places)
					decimals = decimals.Substring(0, places);
				
				if (!fixed_Renamed)
				{
					// When not fixed, all-zero kept digits are dropped: formatDouble(4.001, 2)
					// keeps "00" and returns "4". When fixed, formatDouble(1.5, 3, true) pads to
					// "1.500".
					if (decimals.Equals("") || double.Parse(decimals) == 0)
					{
						decimals = "";
					}
				}
				else
				{
					while (decimals.Length < places)
						decimals += "0";
				}
				
				
				if (!decimals.Equals(""))
				{
					ret = whole + "." + decimals;
				}
				else
				{
					ret = whole;
				}
			}
			else if (fixed_Renamed)
			{
				ret += ".";
				for (int i = 0; i < places; i++)
					ret += "0";
			}
			return ret;
		}
		
		/// <summary>
		/// Returns a pair with the Person.fullname and the email address, stripped of parenthesis, etc.
		/// </summary>
		public static Pair parseEmailAddress(string email)
		{
			if (email == null)
				return new Pair("No Email", "");
			
			email = stripEnds(email);
			if (email.Equals(""))
				return new Pair("No Email", "");
			
			int at = email.IndexOf("@");
			if (at == - 1)
				return new Pair("No Email", email);
			
			// An "@" at either end returns the whole text as the address with an empty personal
			// part.
			if (at == 0 || at == email.Length - 1)
				return new Pair(email, "");
			
			int end = - 1;
			int last = at;
			
			while (end == - 1)
			{
				last++;
				if (last == email.Length)
					end = last;
				else if (email[last] == ' ')
					end = last;
			}
			
			int start = - 1;
			last = at;
			char endChar = ' ';
			// If the local part ends in a quote, the backward scan looks for the opening quote
			// instead of a space, so a quoted local part may contain spaces.
			if (email[last - 1] == '"')
			{
				endChar = '"';
				last--;
			}
			
			while (start == - 1)
			{
				last--;
				if (last <= 0)
					start = 0;
				else if (email[last] == endChar)
					start = last;
			}
			
			string name = email.Substring(start, end - start);
			name = stripEnds(name);
			string preEmail = "";
			string postEmail = "";
			if (start == 0)
				preEmail = "";
			else
				preEmail = email.Substring(0, start);
			if (end == email.Length)
				postEmail = "";
			else
				postEmail = email.Substring(end);
			preEmail = stripEnds(preEmail);
			postEmail = stripEnds(postEmail);
			string personal = preEmail + postEmail;
			personal = stripEnds(personal);
			
			return new Pair(name, personal);
		}
		
		/// <summary>
		/// Trims, then repeatedly removes a matching outer (), &lt;&gt; or "" pair of two
		/// characters, so a lone quote stays. The scan
		/// restarts after each removal (i = -1), so "&lt;(\"a\")&gt;" gives "a". Null or empty
		/// input gives "".
		/// </summary>
		public static string stripEnds(string s)
		{
			if (s == null)
				return new string("".ToCharArray());
			
			s = s.Trim();
			int length = s.Length;
			if (length == 0)
				return new string("".ToCharArray());
			
			char[][] triples = new char[][]{new char[]{'(', ')'}, new char[]{'<', '>'}, new char[]{'"', '"'}};
			for (int i = 0; i < triples.Length; i++)
			{
				if (length > 1 && s[0] == triples[i][0] && s[length - 1] == triples[i][1])
				{
					s = s.Substring(1, (length - 1) - 1);
					s = s.Trim();
					length = s.Length;
					if (length == 0)
						return new string("".ToCharArray());
					i = - 1;
				}
			}
			
			return s;
		}
		
		/// <summary>
		/// Returns a string with web esc chars.
		/// </summary>
		public static string fixForHTML(string text)
		{
			// "<" and ">" are escaped before newlines become "<BR>". The other order would escape
			// the tag's own brackets.
			StringTextBuffer s = new StringTextBuffer(text);
			
			TextRange t = new TextRange(s, 0, s.Length);
			t = change("<", "&lt;", t);
			t = change(">", "&gt;", t);
			t = change("\n", "<BR>", t);
			
			return t.ToString();
		}
	}
}
