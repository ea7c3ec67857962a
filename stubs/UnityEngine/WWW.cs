// Stand-in for the Unity engine's WWW and WWWForm: real HTTP through HttpClient. The request starts
// at once; isDone turns true when the answer (or the error) is in, which the frame loop polls for a
// coroutine that yields the WWW.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

		/// <summary>The fields url-encoded, as Unity sends a form without files.</summary>
		internal byte[] Data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var f in _fields)
				{
					if (sb.Length > 0)
					{
						sb.Append('&');
					}
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : IDisposable
	{
		private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Task _task;
		private byte[] _bytes;
		private string _error;
		private Texture2D _texture;

		/// <summary>A GET.</summary>
		public WWW(string url)
		{
			_task = Send(url, null);
		}

		/// <summary>A POST of the form, url-encoded.</summary>
		public WWW(string url, WWWForm form)
		{
			_task = Send(url, form.Data);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

		private async Task Send(string address, byte[] postData)
		{
			try
			{
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				_error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
				_bytes = new byte[0];
			}
		}

		public bool isDone => _task.IsCompleted;

		/// <summary>Null while running and on success, else the error message.</summary>
		public string error => isDone ? _error : null;

		public string text => isDone && _bytes != null ? Encoding.UTF8.GetString(_bytes) : "";

		/// <summary>A blank texture of the downloaded image's size.</summary>
		public Texture2D texture
		{
			get
			{
				if (_texture == null)
				{
					_texture = new Texture2D(2, 2);
					if (isDone && _bytes != null)
					{
						_texture.LoadImage(_bytes);
					}
				}
				return _texture;
			}
		}

		/// <summary>Unity bundle files can't be read here: null, as Unity gives for data that is no bundle.</summary>
		public AssetBundle assetBundle => null;

		public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString((s ?? "").Replace('+', ' '));

		public void Dispose()
		{
		}
	}
}
