/*
 * SendEmailAgent implements this by adding the message to the queue that its background sender
 * thread drains.
 */
namespace com.belrovex.email
{
	public interface SendEmailInterface
	{
		void  sendEmailMessage(IMessage m);
	}
}
