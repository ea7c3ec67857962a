// Helper of the HTTP stand-in servers of this folder (not a vendor API): listens on 127.0.0.1 at
// the port and hands each request to the server's answer; an answer that throws gives a 500.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Servers
{
	internal static class HttpStandIn
	{
		public static HttpListener Start(int port, Action<HttpListenerContext> answer)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(() => Serve(listener, answer));
			return listener;
		}

		private static async Task Serve(HttpListener listener, Action<HttpListenerContext> answer)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					answer(context);
				}
				catch (Exception)
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
			}
		}
	}
}
