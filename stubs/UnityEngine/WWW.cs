// Stand-in for the Unity engine's WWW: a real HTTP GET on a background thread; a coroutine that yields it
// resumes once the download is done.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly string m_Url;
		volatile bool m_IsDone;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url)
		{
			m_Url = url;
			ThreadPool.QueueUserWorkItem(state => Download());
		}

		void Download()
		{
			try
			{
				using (WebClient client = new WebClient())
					m_Bytes = client.DownloadData(m_Url);
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_IsDone = true;
			}
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public string error
		{
			get { return m_Error; }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_Bytes); }
		}

		/// <summary>The downloaded image (PNG or JPG) decoded into a new texture.</summary>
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
