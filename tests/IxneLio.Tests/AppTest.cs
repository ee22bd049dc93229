using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using IxneLio.Host;
using IxneLio.Interfaces;
using Microsoft.AspNetCore.Builder;
using Plugin.Settings;
using WalletApi;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxneLio.Tests
{
	// Each test: a fresh wallet server on one loopback port, a phone with empty storage, the app's
	// own pages driven through the host's Phone as a user would.
	public abstract class AppTest : IDisposable
	{
		public const string Mario = "3331234567", Giulia = "3339876543", Luca = "3471122334";
		protected static readonly Dictionary<string, string> Passwords = new() { [Mario] = "mario1", [Giulia] = "giulia1", [Luca] = "luca1" };
		static readonly StringWriter serverLog = new StringWriter();
		static string url;
		static readonly List<Exception> crashes = new List<Exception>();
		WebApplication server;

		/// <summary>
		/// Runs once before any test. It picks a free loopback port by binding port 0 and releasing
		/// it, so every test's server and the app share one URL.
		/// </summary>
		[ModuleInitializer]
		internal static void Setup()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var dir = Path.Combine(Path.GetTempPath(), "ixnelio-tests-" + Environment.ProcessId);
			Environment.SetEnvironmentVariable("IXNELIO_API_URL", url + "/mobilewallet/");
			Environment.SetEnvironmentVariable("IXNELIO_SETTINGS", Path.Combine(dir, "settings.json"));
			Environment.SetEnvironmentVariable("IXNELIO_LOG", Path.Combine(dir, "app.log"));
			// Synchronized because server request threads write here while tests read it; Sms
			// scans this log for the printed codes.
			Console.SetOut(TextWriter.Synchronized(serverLog));
			MainThread.UnhandledException += e => { lock (crashes) crashes.Add(e); };
		}

		protected AppTest()
		{
			// A new server per test reloads seed.json, so tickets, codes and sessions never carry
			// over between tests.
			StartServer();
			CrossSettings.Current.Clear();
			lock (crashes) crashes.Clear();
		}

		protected void StartServer() => server = WalletServer.Start(url);

		protected void StopServer()
		{
			server.StopAsync().GetAwaiter().GetResult();
			((IDisposable)server).Dispose();
			server = null;
		}

		public void Dispose()
		{
			if (server != null) StopServer();
			// Any unhandled exception the app's main thread reported during the test fails it
			// here.
			lock (crashes) Assert.Empty(crashes);
		}

		protected static Phone LoggedIn(string number = Mario, bool ios = false, IMobileContact contacts = null, TextWriter output = null)
		{
			var phone = Phone.Start(ios, output, contacts);
			phone.Type("phoneNumberEntry", number);
			phone.Type("passwordEntry", Passwords[number]);
			phone.Tap("ACCEDI");
			return phone;
		}

		/// <summary>
		/// Takes the newest code sent to that number; throws when none was sent.
		/// </summary>
		protected static string Sms(string number) =>
			Regex.Matches(serverLog.ToString(), "SMS to " + number + ": (\\w+)").Last().Groups[1].Value;

		protected static string Setting(string key) => CrossSettings.Current.GetValueOrDefault(key, null);

		// Another phone's user, talking to the wallet server directly.
		protected static JsonElement Call(string number, string method, string path, object body = null)
		{
			// Logs in anew on every call, so each call opens one more server session.
			using var http = new HttpClient { BaseAddress = new Uri(url + "/mobilewallet/") };
			var auth = http.PostAsJsonAsync("authenticateuser", new { PhoneNumber = number, Password = Passwords[number] }).Result
				.Content.ReadFromJsonAsync<JsonElement>().Result.GetProperty("Data");
			if (path == null) return auth.GetProperty("ApplicationUser");
			var request = new HttpRequestMessage(new HttpMethod(method), path) { Content = body == null ? null : JsonContent.Create(body) };
			request.Headers.Add("WalletUserToken", auth.GetProperty("SecurityToken").GetString());
			return http.Send(request).Content.ReadFromJsonAsync<JsonElement>().Result;
		}

		protected static JsonElement User(string number) => Call(number, null, null);

		/// <summary>
		/// Gives 0 when the user's list lacks the ticket.
		/// </summary>
		protected static int TransferStatus(string number, int ticketId) =>
			Call(number, "GET", "getticketlist/All").GetProperty("Data").EnumerateArray()
				.Where(t => t.GetProperty("TicketId").GetInt32() == ticketId)
				.Select(t => t.GetProperty("TicketTransferStatusId").GetInt32()).DefaultIfEmpty(0).First();

		protected static int Transfer(string from, int ticketId, string to)
		{
			Assert.True(Call(from, "PUT", "transferticket", new { DestinationPhoneNumber = to, TicketId = ticketId }).GetProperty("Success").GetBoolean());
			// Id of the recipient's newest pending (6) copy; throws if there is none.
			return Call(to, "GET", "getticketlist/OnlyValid").GetProperty("Data").EnumerateArray()
				.Where(t => t.GetProperty("TicketTransferStatusId").GetInt32() == 6).Max(t => t.GetProperty("TicketId").GetInt32());
		}

		protected static void AssertAlert(Phone phone, string text, bool answer = true)
		{
			Assert.True(phone.Alert != null, "no alert on:\n" + phone.Screen);
			Assert.Contains(text, phone.Alert.Title + " " + phone.Alert.Message);
			phone.Answer(answer);
		}
	}
}
