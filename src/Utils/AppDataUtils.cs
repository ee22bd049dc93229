/*
 * Persists app state as key/value strings in the platform settings store through CrossSettings.
 * Objects are stored as JSON under a name and read back by type. The current user is kept as one
 * blob, while the wallet token also has its own key that overrides the blob's copy when the user
 * is read.
 */
using System;
using System.Collections.Generic;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;

using IxneLio.Models;

namespace IxneLio.Utils
{
	static class AppDataUtils
	{
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		/// <summary>
		/// Returns null when no user was saved; App uses that to choose the login page.
		/// </summary>
		public static ApplicationUser GetCurrentApplicationUser ()
		{
			ApplicationUser user = GetAppData<ApplicationUser> ("CurrentApplicationUser");
			// The separate key is overlaid on the blob's token, so the stored token is the one
			// that counts.
			if(AppSettings.Contains("WalletUserToken"))
			{
				user.WalletUserToken = AppSettings.GetValueOrDefault ("WalletUserToken", "");
			}

			return user;
		}

		public static void SaveCurrentApplicationUser (ApplicationUser applicationUser)
		{
			AppSettings.AddOrUpdateValue("WalletUserToken", applicationUser.WalletUserToken);

			SaveAppData ("CurrentApplicationUser", applicationUser);
		}

		/// <summary>
		/// Returns the type's default value, null for classes, when the key is absent.
		/// </summary>
		public static T GetAppData<T> (string name)
		{
			if(AppSettings.Contains(name))
			{
				string jsonBlob = AppSettings.GetValueOrDefault (name, "");
				return JsonConvert.DeserializeObject<T> (jsonBlob);
			}

			return default(T);
		}

		public static void SaveAppData (string key, object data)
		{
			string jsonBlob = JsonConvert.SerializeObject (data);
			AppSettings.AddOrUpdateValue (key, jsonBlob);
		}

		/// <summary>
		/// Clears every key in the store, including the user, the token and cached ticket lists.
		/// </summary>
		public static void DeleteAppData ()
		{
			AppSettings.Clear();
		}
	}
}
