/*
 * Contract for returning a notification token code as a string.
 */
namespace IxneLio.Interfaces
{
	public interface INotificationToken
	{
		string GetNotificationCode();
	}
}
