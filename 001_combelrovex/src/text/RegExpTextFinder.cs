/*
 * Reports the first regular-expression match at or after a start index in a character buffer.
 */
using System.Text.RegularExpressions;

namespace com.belrovex.text
{
	/// <summary>
	/// Finds the first match of a regular expression.
	/// </summary>
	public class RegExpTextFinder : ITextFinder
	{
		private Regex regex;

		public RegExpTextFinder(string pattern)
		{
			regex = new Regex(pattern);
		}

		public TextFinderResult findText(char[] buffer, int bufferLength, int fromIndex)
		{
			Match m = regex.Match(new string(buffer, 0, bufferLength), fromIndex);
			if (!m.Success)
				return null;
			// End is exclusive: a 3-character match at index 5 gives 5 and 8.
			return new TextFinderResult(m.Index, m.Index + m.Length);
		}
	}
}
