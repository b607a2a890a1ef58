namespace com.belrovex.text
{
	/// <summary>
	/// Where an ITextFinder found its text: from Start up to, not including, End.
	/// </summary>
	public class TextFinderResult
	{
		private int start;
		private int end;

		public TextFinderResult(int start, int end)
		{
			this.start = start;
			this.end = end;
		}

		public int Start
		{
			get
			{
				return start;
			}
		}

		public int End
		{
			get
			{
				return end;
			}
		}
	}
}
