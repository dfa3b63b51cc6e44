// Stand-in for UnityEngine.WWW: fetches for real with HttpClient. The UNITY_WWW_BASE setting replaces
// the scheme and host of each URL with a base URL on this machine, so downloads come from loopback
// (unset, it is http://127.0.0.1:8765: nothing leaves this machine), fetched directly, not through http_proxy.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task m_Task;
		public string url { get; }
		public string text { get; private set; } = "";
		public byte[] bytes { get; private set; } = new byte[0];
		public string error { get; private set; }
		public bool isDone => m_Task.IsCompleted;
		public float progress => isDone ? 1f : 0f;

		public WWW(string url)
		{
			this.url = url;
			m_Task = Fetch(Redirect(url));
		}

		/// <summary>The address actually fetched: the setting's base in place of the URL's scheme and host.</summary>
		public static string Redirect(string url)
		{
			string baseUrl = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
			if (string.IsNullOrEmpty(baseUrl)) baseUrl = "http://127.0.0.1:8765";
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u)) return url;
			return baseUrl.TrimEnd('/') + u.PathAndQuery;
		}

		async Task Fetch(string address)
		{
			try
			{
				HttpResponseMessage response = await s_Client.GetAsync(address);
				bytes = await response.Content.ReadAsByteArrayAsync();
				text = System.Text.Encoding.UTF8.GetString(bytes);
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception ex) { error = ex.Message; }
		}

		public void Dispose() { }
	}
}
