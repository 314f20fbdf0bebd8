// Stand-in for the Unity engine's WWW: a real HTTP GET started on construction, finished when isDone; a coroutine
// that yields it resumes once it is done.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		volatile bool m_Done;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url)
		{
			this.url = url;
			Thread thread = new Thread(Download);
			thread.IsBackground = true;
			thread.Start();
		}

		void Download()
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				using (WebResponse response = request.GetResponse())
				using (Stream stream = response.GetResponseStream())
				using (MemoryStream memory = new MemoryStream())
				{
					stream.CopyTo(memory);
					m_Bytes = memory.ToArray();
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			m_Done = true;
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return m_Done; }
		}

		/// <summary>Null on success, else the reason the request failed.</summary>
		public string error
		{
			get { return m_Done ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		/// <summary>The downloaded image decoded into a new texture.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(m_Bytes);
				return texture;
			}
		}

		public void Dispose()
		{
		}
	}
}
