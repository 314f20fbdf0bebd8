/*
 * Shows a texture downloaded from a web address, with a loading image while it downloads and an
 * error image if it fails. Start, or setting url while playing, launches the DownloadTexture
 * coroutine. A finished download is applied only if url still equals the address it requested.
 * Each downloaded texture is kept in m_Downloaded so the previous one can be destroyed when a new
 * one arrives.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

namespace ColossalFramework.UI {

	[UIComponentMenu("Sprites/Uri Sprite")]
	[ExecuteInEditMode]
	public class UIUriSprite : UITextureSprite {
		[SerializeField]
		protected string m_Url = "";
		[SerializeField]
		protected Texture2D m_LoadingTexture;
		[SerializeField]
		protected Texture2D m_ErrorTexture;
		[SerializeField]
		protected bool m_AutoResize;
		private Texture2D m_Downloaded;

		/// <summary>
		/// Only strings containing an http or https address pass this check; any other url leaves
		/// the shown texture as it is.
		/// </summary>
		private static readonly Regex validator = new Regex(@"(http|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?", RegexOptions.Compiled);

		public string url {
			get {
				return m_Url;
			}
			set {
				if (value != m_Url) {
					m_Url = value;
					// Outside play mode only the stored value changes; Start begins the download
					// once playing.
					if (Application.isPlaying && validator.IsMatch(value))
						StartCoroutine(DownloadTexture());
				}
			}
		}

		public Texture2D loadingImage {
			get {
				return m_LoadingTexture;
			}
			set {
				m_LoadingTexture = value;
			}
		}

		public Texture2D errorImage {
			get {
				return m_ErrorTexture;
			}
			set {
				m_ErrorTexture = value;
			}
		}

		public bool autoResize {
			get {
				return m_AutoResize;
			}
			set {
				m_AutoResize = value;
			}
		}

		public override void Start() {
			base.Start();

			// Only fills an empty texture, but if the url passes the check, DownloadTexture puts
			// in the loading image anyway.
			if (texture == null)
				texture = loadingImage;

			if (Application.isPlaying) {
				StartCoroutine(DownloadTexture());
			}
		}

		private IEnumerator DownloadTexture() {
			if (validator.IsMatch(url)) {
				texture = loadingImage;
				string requested = url;

				using (WWW www = new WWW(url)) {
					yield return www;
					// A url set meanwhile has its own download, so this one's result is dropped.
					if (url != requested)
						yield break;

					if (!string.IsNullOrEmpty(www.error)) {
						Debug.Log ("Error downloading image: " + www.error);
						// With no error image set, the loading image stays shown.
						texture = errorImage ?? loadingImage;
					} else {
						// Each download makes a new texture, so the one shown before is freed.
						if (m_Downloaded != null)
							Destroy(m_Downloaded);
						texture = m_Downloaded = www.texture;
						// The sprite takes the image's pixel size, so a 256x128 download sets size
						// to (256, 128).
						if (autoResize)
							size = new Vector2 (texture.width, texture.height);
					}
				}
			}
			yield break;
		}
	}
}
