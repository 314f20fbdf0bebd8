/*
 * Wraps one HttpWebRequest: the method and URI are fixed at construction, and Send makes the call
 * synchronously, reads the body into memory and logs the status on the HTTP channel.
 */
using System;
using System.IO;
using System.Net;

namespace ColossalFramework.HTTP
{
	/// <summary>
	/// An HTTP request; Send makes it and keeps the response, also for an error status.
	/// </summary>
	public class Request
	{
		private readonly string m_Method;
		private readonly Uri m_Uri;
		private Response m_Response;

		public Request(string method, string uri)
		{
			// new Uri throws on a relative or malformed address.
			m_Method = method.ToUpperInvariant();
			m_Uri = new Uri(uri);
		}

		public Response response
		{
			get { return m_Response; }
		}

		public void Send()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_Uri);
			request.Method = m_Method;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					m_Response = new Response((int)response.StatusCode, ReadAll(response));
			}
			catch (WebException e)
			{
				// Only failures that carry an HTTP response, such as 404 or 500, are recorded; a
				// timeout or name-resolution failure rethrows and leaves response as it was.
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response == null)
					throw;
				using (response)
					m_Response = new Response((int)response.StatusCode, ReadAll(response));
			}
			CODebugBase<InternalLogChannel>.Log(InternalLogChannel.HTTP, m_Method + " " + m_Uri + ": " + m_Response.status);
		}

		private static byte[] ReadAll(WebResponse response)
		{
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
