using System.Collections;
using System.Text;

namespace com.belrovex.text
{
	/// <summary>
	/// An ITextBuffer kept in a StringBuilder. Every insert and delete is reported to the
	/// listeners: textMoved for the text after the edit, then textChanged for the edited span.
	/// </summary>
	public class StringTextBuffer : ITextBuffer
	{
		private StringBuilder text;
		private ArrayList listeners = new ArrayList();

		public StringTextBuffer(string text)
		{
			this.text = new StringBuilder(text);
		}

		public string Text
		{
			get
			{
				return text.ToString();
			}

			set
			{
				text = new StringBuilder(value);
				fireTextChanged(0, text.Length);
			}
		}

		public int Length
		{
			get
			{
				return text.Length;
			}
		}

		public void append(string str)
		{
			insertText(str, text.Length);
		}

		public void addTextBufferListener(ITextBufferListener l)
		{
			listeners.Add(l);
		}

		public void removeTextBufferListener(ITextBufferListener l)
		{
			listeners.Remove(l);
		}

		public void delete(int fromIndex, int toIndex)
		{
			text.Remove(fromIndex, toIndex - fromIndex);
			fireTextMoved(toIndex, fromIndex - toIndex);
			fireTextChanged(fromIndex, fromIndex);
		}

		public void insertText(string str, int atIndex)
		{
			text.Insert(atIndex, str);
			fireTextMoved(atIndex, str.Length);
			fireTextChanged(atIndex, atIndex + str.Length);
		}

		/// <summary>
		/// Returns the range the finder reports from fromIndex on, or null when there is none.
		/// </summary>
		public TextRange findText(int fromIndex, ITextFinder textFinder)
		{
			char[] chars = new char[text.Length];
			text.CopyTo(0, chars, 0, chars.Length);
			TextFinderResult r = textFinder.findText(chars, chars.Length, fromIndex);
			if (r == null)
				return null;
			return new TextRange(this, r.Start, r.End);
		}

		public string getText(int fromIndex, int toIndex)
		{
			return text.ToString(fromIndex, toIndex - fromIndex);
		}

		public int indexOf(char ch, int fromIndex)
		{
			for (int i = fromIndex; i < text.Length; i++)
				if (text[i] == ch)
					return i;
			return -1;
		}

		public int prevIndexOf(char ch, int fromIndex)
		{
			for (int i = System.Math.Min(fromIndex, text.Length - 1); i >= 0; i--)
				if (text[i] == ch)
					return i;
			return -1;
		}

		private void fireTextMoved(int start, int offset)
		{
			foreach (ITextBufferListener l in (ArrayList) listeners.Clone())
				l.textMoved(this, start, offset);
		}

		private void fireTextChanged(int start, int end)
		{
			foreach (ITextBufferListener l in (ArrayList) listeners.Clone())
				l.textChanged(this, start, end);
		}
	}
}
