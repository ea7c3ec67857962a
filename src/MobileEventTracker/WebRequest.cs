/*
 * Posts event data to the configured URLs as form-encoded UTF-8 bodies, either blocking or through
 * HttpWebRequest's begin/end callbacks, as Configuration.UseSyncWebRequests chooses. Single events
 * go to SingleUrl as a query string and packets go to PacketUrl as a form. Errors reach the
 * callback as an exception with an empty string, and success reaches it as null with the response
 * body.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using MobileTrackerSimpleJSON;

namespace MobileEventTracker
{
    public class WebRequest : IConfigurable
    {
        public Configuration Configuration { get; set; }
        private HttpWebRequest _webRequest;

        public WebRequest(Configuration configuration = null)
        {
            Configuration = configuration;
        }

        public void PostString(JSONNode jsonObj, Action<Exception, string> callback)
        {
            // With no Configuration nothing is sent and the callback is never called; PostPacket
            // behaves the same way.
            if (Configuration != null)
            {
                PostString(Configuration.SingleUrl, UrlHelpers.ToQueryString(jsonObj, string.Empty, string.Empty), callback);    
            }
		}

        public void PostPacket(JSONNode jsonObj, Action<Exception, string> callback)
        {
            if (Configuration != null)
            {
                PostString(Configuration.PacketUrl, UrlHelpers.PacketObjectToForm(jsonObj), callback);    
            }
        }

        /// <summary>
        /// The async callbacks work on the request handed to them as its state, so posts started
        /// on this instance before the last one completes each end their own request.
        /// </summary>
        void PostString(string url, string request, Action<Exception, string> callback)
        {
            try
			{
                _webRequest = (HttpWebRequest)HttpWebRequest.Create(url);

				// ContentLength below uses this byte count, which exceeds the character count for
				// non-ASCII text.
				byte[] data = Encoding.UTF8.GetBytes(request);

                SetupWebRequestForRequest(_webRequest, data);

                if (Configuration.UseSyncWebRequests)
                {
                    using (var stream = _webRequest.GetRequestStream())
					{
	                    stream.Write(data, 0, data.Length);
					}
                    var response = (HttpWebResponse)_webRequest.GetResponse();
                    ReadFromStream(response, callback);
                }
                else
                {
					var writeResult = _webRequest.BeginGetRequestStream(x => WriteCallback(x, data, callback), _webRequest);

                    // Watches the wait handle of the request-stream step once, for
                    // WebRequestTimeout milliseconds. On timeout, TimeoutCallback aborts the
                    // request, and the pending End call then throws into the callback.
                    ThreadPool.RegisterWaitForSingleObject(writeResult.AsyncWaitHandle, (state, timedOut) => TimeoutCallback(state, timedOut, callback), _webRequest, Configuration.WebRequestTimeout, true);
                }
            }
            catch (Exception ex)
            {
                // Also covers the sync path, so a failed GetResponse reaches the callback too.
                callback(ex, string.Empty);
            }
        }
		
        static void TimeoutCallback(object state, bool timedOut, Action<Exception, string> callback)
        {
            if (timedOut)
            {
                var request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        void WriteCallback(IAsyncResult asyncResult, byte[] data, Action<Exception, string> callback)
        {
            try
			{
                var webRequest = (HttpWebRequest)asyncResult.AsyncState;
                using (var stream = webRequest.EndGetRequestStream(asyncResult))
				{
	                stream.Write(data, 0, data.Length);
				}
                // Chained only after the body is written and its stream closed, because the
                // response cannot be requested while the request stream is still open.
                webRequest.BeginGetResponse(x => ReadCallback(x, callback), webRequest);
            }
            catch (Exception ex)
            {
                callback(ex, string.Empty);
            }
        }

        void ReadCallback(IAsyncResult asyncResult, Action<Exception, string> callback)
        {
			try
			{
	            var response = (HttpWebResponse)((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult);
				ReadFromStream(response, callback);
			}
			catch (Exception ex)
			{
				callback(ex, string.Empty);
			}
        }

        /// <summary>
        /// Reads the whole body into one string before calling back with a null error.
        /// </summary>
        void ReadFromStream(HttpWebResponse response, Action<Exception, string> callback)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var responseString = reader.ReadToEnd();
                callback(null, responseString);
            }
        }
		
        void SetupWebRequestForRequest(System.Net.WebRequest webRequest, byte[] data)
        {
			webRequest.Method = "POST";
            webRequest.ContentLength = data.Length;
            webRequest.ContentType = "application/x-www-form-urlencoded";
            // Timeout is in milliseconds, the same unit the async wait uses.
            webRequest.Timeout = Configuration.WebRequestTimeout;
            // A null proxy sends the request directly and bypasses any system proxy.
            webRequest.Proxy = null;
        }
    }
}
