using System.Globalization;
using System.IO;
using ColossalFramework.IO;

namespace ColossalFramework.Globalization
{
	/// <summary>
	/// Holds the active locale that the static Locale lookups answer from. A .locale file is named after its
	/// language (en.locale, de.locale, ...), and that name also gives the culture.
	/// </summary>
	public class LocaleManager : SingletonLite<LocaleManager>
	{
		/// <summary>
		/// Makes the target key take the source key's string (see Locale.Substitute).
		/// </summary>
		public struct SubstitutionSetting
		{
			public Locale.Key source;
			public Locale.Key target;
		}

		public delegate void UIComponentLocaleChangedHandler();

		/// <summary>
		/// Raised when a locale of another language than the current one has been loaded.
		/// </summary>
		public static event UIComponentLocaleChangedHandler eventUIComponentLocaleChanged;

		static CultureInfo sCultureInfo = CultureInfo.InvariantCulture;

		public Locale m_Locale = new Locale();

		string m_Language;

		public static CultureInfo cultureInfo
		{
			get { return sCultureInfo; }
		}

		public static void Ensure()
		{
			LocaleManager ensured = instance;
		}

		/// <summary>
		/// Loads a .locale file into m_Locale.
		/// </summary>
		public void LoadLocale(string path)
		{
			using (FileStream fs = File.OpenRead(path))
			{
				m_Locale = DataSerializer.Deserialize<Locale>(fs, DataSerializer.Mode.File);
			}

			string language = Path.GetFileNameWithoutExtension(path);
			if (language == m_Language)
				return;

			m_Language = language;
			try
			{
				sCultureInfo = new CultureInfo(language);
			}
			catch (CultureNotFoundException)
			{
				sCultureInfo = CultureInfo.InvariantCulture;
			}

			UIComponentLocaleChangedHandler handler = eventUIComponentLocaleChanged;
			if (handler != null)
				handler();
		}
	}
}
