/*
 * Contract for letting the user pick a contact, returned asynchronously as text.
 */
using System.Threading.Tasks;

namespace IxneLio.Interfaces
{
	public interface IMobileContact
	{
		Task<string> ChooseContact();
	}
}
