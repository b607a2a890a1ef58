/*
 * Wraps two TextPointers registered on the buffer, so Start, End and Text follow the span through
 * later inserts and deletes.
 */
namespace com.belrovex.text
{
	/// <summary>
	/// The text of a buffer between a start and an end pointer.
	/// </summary>
	public class TextRange
	{
		private ITextBuffer buffer;
		private TextPointer start;
		private TextPointer end;

		public TextRange(ITextBuffer buffer, int start, int end)
		{
			this.buffer = buffer;
			this.start = new TextPointer(buffer, start);
			this.end = new TextPointer(buffer, end);
		}

		public ITextBuffer TextBuffer
		{
			get
			{
				return buffer;
			}
		}

		public TextPointer StartPointer
		{
			get
			{
				return start;
			}
		}

		public int Start
		{
			get
			{
				return start.Position;
			}
		}

		public int End
		{
			get
			{
				return end.Position;
			}
		}

		public string Text
		{
			get
			{
				return buffer.getText(Start, End);
			}
		}

		public void delete()
		{
			// After the delete the end pointer moves back to the old start and the start pointer
			// stays, so the range becomes empty there: deleting 3 to 7 leaves Start and End at 3.
			buffer.delete(Start, End);
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
