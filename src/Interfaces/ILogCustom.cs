/*
 * Contract for writing a custom text message to a log.
 */
namespace IxneLio.Interfaces
{
	public interface ILogCustom
	{
		void LogCustom(string text);
	}
}
