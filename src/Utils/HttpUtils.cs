/*
 * Sends HTTP requests to the wallet API and turns every outcome into a typed IResponse instead of
 * throwing. A new HttpClient is built and disposed for each call, with a 15 second timeout, the
 * base URL and the application token header. Per-call headers are added to that client only. On a
 * 2xx status the JSON body replaces the prefilled response. On a 401 only Unauthorized is set. Any
 * exception is stored in InnerException, with Success left false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;

using Xamarin.Forms;
using Newtonsoft.Json;

using IxneLio.Models;

namespace IxneLio.Utils
{
	static class HttpUtils
	{
		/// <summary>
		/// The environment variable overrides the built-in base address. Paths passed by callers
		/// are relative to it.
		/// </summary>
		public static readonly string BaseUrl = Environment.GetEnvironmentVariable("IXNELIO_API_URL") ?? "https://api.wallet.example/mobilewallet/";
		public const string ApplicationToken = "YOUR_APPLICATION_TOKEN";

		private static HttpClient BuildHttpClient ()
		{
			HttpClient client = new HttpClient ();
			client.Timeout = TimeSpan.FromMilliseconds (15000);
			client.BaseAddress = new Uri (BaseUrl);
			client.DefaultRequestHeaders.Add ("SecurityToken", ApplicationToken);
			return client;
		}

		/// <summary>
		/// The type argument selects the verb: exactly "PUT" sends a PUT, and any other value sends
		/// a POST.
		/// </summary>
		public static async Task<T> PostJson<T> (string path, object body = null, Dictionary<string, string> headers = null, string type = "POST") where T : IResponse, new()
		{
			var jsonRequest = new StringContent (JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			using (var httpClient = BuildHttpClient ()) 
			{
				if (headers != null && headers.Count > 0) 
				{
					// aggiungo gli headers che mi servono
					foreach (var kvp in headers) 
					{
						httpClient.DefaultRequestHeaders.Add (kvp.Key, kvp.Value);
					}
				}
				
				// Prefilled failure values are what callers get when the status is not 2xx or the
				// request throws.
				T response = new T();
				response.Success = false;
				response.TotalItems = 0;
				response.ResultDescription = null;

				try 
				{
					HttpResponseMessage restResponse = null;
					if(type == "PUT")
					{
						restResponse = await httpClient.PutAsync (path, jsonRequest);
					}
					else
					{
						restResponse = await httpClient.PostAsync (path, jsonRequest);
					}

					if (restResponse.IsSuccessStatusCode) 
					{
						var jsonResponse = await restResponse.Content.ReadAsStringAsync ();
						// Deserialization replaces the whole object, so Success and the other
						// fields come from the server's JSON.
						response = JsonConvert.DeserializeObject<T> (jsonResponse);
					} 
					else 
					{
						// Other error statuses, such as 404 or 500, leave both Unauthorized and
						// Success false.
						response.Unauthorized = restResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized;
					}
				} 
				catch (Exception e) 
				{
					response.InnerException = e;
				}

				return response;
			}
		}

		/// <summary>
		/// Same flow as PostJson, but for a GET without a body.
		/// </summary>
		public static async Task<T> GetRequest<T>(string path, Dictionary<string, string> headers = null) where T: IResponse, new()
		{
			using (var httpClient = BuildHttpClient ()) 
			{
				if (headers != null && headers.Count > 0) 
				{
					// aggiungo gli headers che mi servono
					foreach (var kvp in headers) 
					{
						httpClient.DefaultRequestHeaders.Add (kvp.Key, kvp.Value);
					}
				}

				T response = new T();
				response.Success = false;
				response.TotalItems = 0;
				response.ResultDescription = null;

				try 
				{
					HttpResponseMessage restResponse = await httpClient.GetAsync (path);
					if (restResponse.IsSuccessStatusCode) 
					{
						var jsonResponse = await restResponse.Content.ReadAsStringAsync ();
						response = JsonConvert.DeserializeObject<T> (jsonResponse);
					} 
					else 
					{
						response.Unauthorized = restResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized;
					}
				} 
				catch (Exception e) 
				{
					response.InnerException = e;
				}

				return response;
			}
		}
	}
}
