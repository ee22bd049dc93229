/*
 * Checks that a phone number is an optional leading plus followed by three or more digits and
 * nothing else.
 */
using System.Text.RegularExpressions;
using IxneLio.Resx;

namespace IxneLio.Utils
{
	public static class ValidationUtils
	{
		public static bool IsPhoneNumber (string phoneNumber)
		{
			if(string.IsNullOrWhiteSpace(phoneNumber))
			{
				return false;
			}

			// "+391" and "123" match, while "12", "+39 123" (contains a space) and "39-123" do
			// not.
			return Regex.IsMatch(phoneNumber, @"^\+?\d{3,}$");
		}
	}
}
