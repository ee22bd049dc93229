/*
 * Contract for reading and setting the current culture used for localization.
 */
using System.Globalization;

namespace IxneLio.Interfaces
{
	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo();

		void SetLocale(CultureInfo ci);
	}
}
