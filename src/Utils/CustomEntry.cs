/*
 * An Entry subclass that adds no behaviour beyond the base control.
 */
using Xamarin.Forms;

namespace IxneLio.Utils
{
	public class CustomEntry : Entry
	{
		public CustomEntry ()
		{
		}
	}
}
