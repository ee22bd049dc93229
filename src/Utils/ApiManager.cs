/*
 * Wraps each server endpoint in a typed async call built on HttpUtils. Calls that carry a
 * WalletUserToken header share one recovery path. When the server answers 401 and the call is not
 * already a retry, the method signs in again with the phone number and password saved by
 * AppDataUtils. That stores the new user and token, and the call is repeated once with retried set
 * to true. The ticket list also keeps a copy of its last good response in the settings store and
 * falls back to it when the request throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;

using IxneLio.Interfaces;
using IxneLio.Extensions;
using IxneLio.Models;

namespace IxneLio.Utils
{
	class ApiManager
	{
		public static async Task<VerifyPhoneNumberResponse> VerifyPhoneNumber (string phoneNumber)
		{
			var body = new {
				PhoneNumber = phoneNumber
			};

			var response = await HttpUtils.PostJson<VerifyPhoneNumberResponse> ("verifyphonenumber", body);

			return response;
		}

		public static async Task<AuthorizeUserResponse> AuthorizeUser (int applicationTokenId, string phoneNumber, string token)
		{
			var body = new {
				ApplicationTokenId = applicationTokenId,
				PhoneNumber = phoneNumber,
				Token = token
			};

			var response = await HttpUtils.PostJson<AuthorizeUserResponse> ("authorizeuser", body);

			return response;
		}

		public static async Task<AuthenticateUserResponse> AuthenticateUser (string phoneNumber, string password)
		{
			var body = new {
				PhoneNumber = phoneNumber,
				Password = password
			};

			var response = await HttpUtils.PostJson<AuthenticateUserResponse> ("authenticateuser", body);

			return response;
		}

		/// <summary>
		/// Uses the credentials stored by the last saved user. On success it saves the returned
		/// user, with the new security token copied onto it, so later calls and app starts pick up
		/// the fresh token.
		/// </summary>
		private static async Task<AuthenticateUserResponse> ReauthenticateUser ()
		{
			ApplicationUser user = AppDataUtils.GetCurrentApplicationUser();
			string phoneNumber = user.PhoneNumber;
			string password = user.Password;

			var body = new {
				PhoneNumber = phoneNumber,
				Password = password
			};

			var response = await HttpUtils.PostJson<AuthenticateUserResponse> ("authenticateuser", body);

			// On failure nothing is saved, and the caller receives this response to decide for
			// itself.
			if(response.Success)
			{
				ApplicationUser newUser = response.Data.ApplicationUser;
				newUser.WalletUserToken = response.Data.SecurityToken;
				AppDataUtils.SaveCurrentApplicationUser(newUser);
			}

			return response;
		}

		/// <summary>
		/// The token is sent only as a header, while every other argument goes into the body of a
		/// PUT. The retried flag limits recovery to one reauthentication and one repeat.
		/// </summary>
		public static async Task<UpdateUserResponse> UpdateUser (string walletUserToken, int applicationUserId, int applicationTokenId, string phoneNumber, string password, string name, string lastName, string email, string city, string deviceAddress, int deviceOSTypeId, DateTime lastLogin, bool isEnabled, string address, string zipCode, string country, bool retried = false)
		{
			var body = new {
				ApplicationUserId = applicationUserId,
				ApplicationTokenId = applicationTokenId,
				PhoneNumber = phoneNumber,
				Password = password,
				Name = name,
				LastName = lastName,
				Email = email,
				City = city,
				DeviceAddress = deviceAddress,
				DeviceOSTypeId = deviceOSTypeId,
				LastLogin = lastLogin.ToString ("s"),
				IsEnabled = isEnabled,
				Address = address,
				ZipCode = zipCode,
				Country = country
			};

			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			UpdateUserResponse response = await HttpUtils.PostJson<UpdateUserResponse> ("updateUser", body, headers, "PUT");

			// If reauthentication fails or the repeat does not succeed, the original 401 response
			// is returned, so callers still see Unauthorized set.
			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await UpdateUser(walletUserToken, applicationUserId, applicationTokenId, phoneNumber, password, name, lastName, email, city, deviceAddress, deviceOSTypeId, lastLogin, isEnabled, address, zipCode, country, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}

		/// <summary>
		/// The filter's enum name becomes the last path segment, so OnlyExpired requests
		/// "getticketlist/OnlyExpired".
		/// </summary>
		public static async Task<GetTicketListResponse> GetTicketList (string walletUserToken, TicketFilterEnum filter = TicketFilterEnum.All, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			GetTicketListResponse response = await HttpUtils.GetRequest<GetTicketListResponse> ("getticketlist/"+filter.ToString(), headers);

			// Expired tickets are cached under their own key, "TicketListExpired". Every other
			// filter, All included, shares "TicketList", so each such call overwrites the previous
			// one.
			bool expired = filter == TicketFilterEnum.OnlyExpired;
			string blobname = "TicketList";
			if(expired)
			{
				blobname = "TicketListExpired";
			}

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await GetTicketList(walletUserToken, filter, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			// InnerException is set only when the request threw, for example on a timeout or a
			// network failure. In that case the last saved list for the same key replaces the
			// response and is marked Cached. A 401 or other error status leaves InnerException
			// null and is not served from cache.
			if(response.InnerException != null)
			{
				try
				{
					var cached = AppDataUtils.GetAppData<GetTicketListResponse>(blobname);
					if (cached != null)
					{
						response = cached;
						response.Cached = true;
					}
				}
				catch(KeyNotFoundException e)
				{
					// Lascio la risposta da service
				}
			}
			else if(response.Data != null)
			{
				AppDataUtils.SaveAppData (blobname, response);
			}

			// Runs on fresh and cached data alike, so every ticket carries the flag that matches
			// the filter used for this call.
			if(response.Data != null)
			{
				foreach(Ticket t in response.Data)
				{
					t.TicketExpired = expired;
				}
			}

			return response;
		}

		/// <summary>
		/// Same single-retry pattern as the other token calls, with the ticket id as the last path
		/// segment.
		/// </summary>
		public static async Task<GetTicketDetailResponse> GetTicketDetail(string walletUserToken, int ticketId, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);
			GetTicketDetailResponse response = await HttpUtils.GetRequest<GetTicketDetailResponse>("getticketdetail/"+ticketId.ToString(), headers);

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await GetTicketDetail(walletUserToken, ticketId, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}

		/// <summary>
		/// Sends the destination number and ticket id in the body of a PUT, with the usual single
		/// retry after reauthentication.
		/// </summary>
		public static async Task<TransferTicketResponse> TransferTicket(string walletUserToken, string destinationPhoneNumber, int ticketId, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			var body = new {
				DestinationPhoneNumber = destinationPhoneNumber,
				TicketId = ticketId
			};

			var response = await HttpUtils.PostJson<TransferTicketResponse> ("transferticket", body, headers, "PUT");

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await TransferTicket(walletUserToken, destinationPhoneNumber, ticketId, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}

		/// <summary>
		/// Sends a PUT to "acceptticket/{id}" with a null body, which is serialized as the JSON
		/// literal null. The same applies to RefuseTicket and RecallTicket below.
		/// </summary>
		public static async Task<NullDataResponse> AcceptTicket(string walletUserToken, int ticketId, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			NullDataResponse response = await HttpUtils.PostJson<NullDataResponse> ("acceptticket/"+ticketId, null, headers, "PUT");

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await AcceptTicket(walletUserToken, ticketId, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}

		public static async Task<NullDataResponse> RefuseTicket(string walletUserToken, int ticketId, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			NullDataResponse response = await HttpUtils.PostJson<NullDataResponse> ("refuseticket/"+ticketId, null, headers, "PUT");

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await RefuseTicket(walletUserToken, ticketId, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}

		public static async Task<NullDataResponse> RecallTicket(string walletUserToken, int ticketId, bool retried = false)
		{
			var headers = new Dictionary<string, string> ();
			headers.Add ("WalletUserToken", walletUserToken);

			NullDataResponse response = await HttpUtils.PostJson<NullDataResponse> ("recallticket/"+ticketId, null, headers, "PUT");

			if(response.Unauthorized && !retried)
			{
				AuthenticateUserResponse authenticationResponse = await ReauthenticateUser();
				if (authenticationResponse.Success) 
				{
					walletUserToken = authenticationResponse.Data.SecurityToken;
					var resp = await RecallTicket(walletUserToken, ticketId, true);
					if (resp.Success)
					{
						response = resp;
					}	
				}
			}

			return response;
		}
	}
}
