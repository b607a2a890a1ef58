/*
 * An exception for Props errors that can carry a cause. The cause is kept in its own field and
 * returned by OriginalException; it is not passed to the base exception.
 */
using System;

namespace com.belrovex.props
{
	/// <seealso cref="Props">
	/// </seealso>
	[Serializable]
	public class PropsException : System.Exception
	{
		virtual public System.Exception OriginalException
		{
			get
			{
				return originalException;
			}
			
		}
		private System.Exception originalException;
		
		public PropsException(string message) : base(message)
		{
		}
		
		public PropsException(string message, System.Exception originalException) : base(message)
		{
			this.originalException = originalException;
		}

	}
}
