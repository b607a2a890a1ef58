/*
 * Declares sending one IMessage, with the outcome reported as a bool.
 */
namespace com.belrovex.email
{
	public interface IMessageSender
	{
		bool sendMessage(IMessage m);
	}
}
