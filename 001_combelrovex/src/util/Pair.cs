namespace com.belrovex.util
{
	/// <summary>
	/// Two values kept together, such as the address and personal name from
	/// EmailTools.parseEmailAddress.
	/// </summary>
	public class Pair
	{
		private object first;
		private object second;

		public Pair(object first, object second)
		{
			this.first = first;
			this.second = second;
		}

		public object First
		{
			get
			{
				return first;
			}
		}

		public object Second
		{
			get
			{
				return second;
			}
		}
	}
}
