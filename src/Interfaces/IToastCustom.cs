/*
 * Contract for showing a short text message as a toast.
 */
namespace IxneLio.Interfaces
{
	public interface IToastCustom
	{
		void ToastCustom(string text);
	}
}
