/*
 * Scans a character buffer, start by start, for a fixed text, comparing characters exactly or,
 * when asked, by their lowercase forms.
 */
namespace com.belrovex.text
{
	/// <summary>
	/// Finds the first occurrence of a text, optionally ignoring case.
	/// </summary>
	public class TextFinder : ITextFinder
	{
		private string text;
		private bool ignoreCase;

		public TextFinder(string text, bool ignoreCase)
		{
			this.text = text;
			this.ignoreCase = ignoreCase;
		}

		public TextFinderResult findText(char[] buffer, int bufferLength, int fromIndex)
		{
			// The loop stops once the text no longer fits: in a 10-character buffer a 4-character
			// text is tried at starts up to 6.
			for (int i = fromIndex; i + text.Length <= bufferLength; i++)
			{
				int j = 0;
				while (j < text.Length && same(buffer[i + j], text[j]))
					j++;
				if (j == text.Length)
					return new TextFinderResult(i, i + j);
			}
			return null;
		}

		private bool same(char a, char b)
		{
			return a == b || (ignoreCase && char.ToLower(a) == char.ToLower(b));
		}
	}
}
