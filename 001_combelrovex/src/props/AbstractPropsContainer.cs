/*
 * Declares every IPropsContainer member abstract, so each subclass supplies its own storage; the
 * type is marked Serializable, as is PropsContainer, which derives from it.
 */
using System;
using System.Collections;

namespace com.belrovex.props
{
	/// <seealso cref="PropsContainer">
	/// </seealso>
	/// <seealso cref="Props">
	/// </seealso>
	[Serializable]
	public abstract class AbstractPropsContainer : IPropsContainer
	{
		
		abstract public object getProperty(string param1);
		
		abstract public bool removeProperty(string param1);
		
		abstract public void setProperty(string param1, object param2);
		
		abstract public void copy(IPropsContainer param1);
		
		abstract public IEnumerator enumerateProps();
	
	}
}
