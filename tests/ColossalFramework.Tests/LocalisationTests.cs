/*
 * Tests locale lookup, serialization and import. Helpers build Locale objects in memory from
 * id/value pairs, write spreadsheet files in two XML-based formats for the importer, and load
 * serialized .locale files back through DataSerializer. Ids follow one grammar throughout: NAME,
 * NAME:index for array entries, NAME[key] for keyed entries, and NAME[key]:index for both. Lookup
 * tests install a locale into the LocaleManager singleton so that the static Locale methods read
 * it.
 */
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ColossalFramework.Tests
{
	public class LocalisationTests
	{
		// A locale from id/value pairs; indexed groups get their count stored as the importer stores it.
		static Locale Make(params string[] pairs)
		{
			var locale = new Locale();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				var key = new Locale.Key(pairs[i]);
				locale.AddLocalizedString(key, pairs[i + 1]);
				// Each indexed id adds one to the count of its base id, so the count is the number
				// of entries and not the highest index plus one: ITEM:0 to ITEM:2 give 3, while
				// SIZE[big]:1 alone gives 1.
				if (pairs[i].Contains(":"))
				{
					int count;
					// TryGetValue leaves count at 0 when the base id has not been seen yet.
					locale.m_LocalizedStringsCount.TryGetValue(key.NonIndexed, out count);
					locale.m_LocalizedStringsCount[key.NonIndexed] = count + 1;
				}
			}
			return locale;
		}

		static string Get(Locale l, string id) { return l.Get(new Locale.Key(id)); }
		static int Count(Locale l, string id) { return l.Count(new Locale.Key(id)); }

		/// <summary>
		/// Each pair becomes one row of two cells. The texts are XML-escaped and passed as format
		/// arguments, not as format strings, so braces in a value such as "{ 0}" reach the file
		/// unchanged.
		/// </summary>
		static string Rows(string[] pairs, string row, string cell)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < pairs.Length; i += 2)
				sb.Append(string.Format(row, string.Format(cell, SecurityElement.Escape(pairs[i])) + string.Format(cell, SecurityElement.Escape(pairs[i + 1]))));
			return sb.ToString();
		}

		// An Excel 2003 XML workbook with one sheet of ID/value rows.
		internal static void WriteXml(string path, params string[] pairs)
		{
			// Internal so that ExampleTests can write the same input for the example program.
			File.WriteAllText(path, "<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Main\"><Table>"
				+ Rows(pairs, "<Row>{0}</Row>", "<Cell><Data ss:Type=\"String\">{0}</Data></Cell>") + "</Table></Worksheet></Workbook>");
		}

		// An OpenDocument spreadsheet: a zip holding content.xml with one table of ID/value rows.
		static void WriteOds(string path, params string[] pairs)
		{
			string content = "<?xml version=\"1.0\"?><office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><office:body><office:spreadsheet><table:table table:name=\"Main\">"
				+ Rows(pairs, "<table:table-row>{0}</table:table-row>", "<table:table-cell><text:p>{0}</text:p></table:table-cell>") + "</table:table></office:spreadsheet></office:body></office:document-content>";
			// The archive holds only content.xml, and disposing the stream finishes the zip and
			// closes the file.
			using (var zip = new ZipOutputStream(File.Create(path)))
			{
				zip.PutNextEntry(new ZipEntry("content.xml"));
				byte[] bytes = Encoding.UTF8.GetBytes(content);
				zip.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// With Mode.Header added, only the locale's header is read.
		/// </summary>
		static Locale Load(string path, DataSerializer.Mode mode = DataSerializer.Mode.File)
		{
			using (var fs = File.OpenRead(path))
				return DataSerializer.Deserialize<Locale>(fs, mode);
		}

		[Fact]
		public void Lookup_PlainIndexedKeyedAndOverrides()
		{
			var locale = Make("TITLE", "Title", "ITEM:0", "a", "ITEM:1", "b", "ITEM:2", "c", "COLOR[red]", "Red", "SIZE[big]:0", "Big", "SIZE[big]:1", "Bigger");
			// Installing the locale on the manager singleton lets the static Locale.Get, Count and
			// Exists calls below read it.
			SingletonLite<LocaleManager>.instance.m_Locale = locale;

			Assert.Equal("Title", Locale.Get("TITLE"));
			Assert.Equal("c", Locale.Get("ITEM", 2));
			Assert.Equal(3u, Locale.Count("ITEM"));
			Assert.Equal("Red", Locale.Get("COLOR", "red"));
			Assert.False(Locale.Exists("COLOR", "blue"));
			Assert.Equal("Bigger", Get(locale, "SIZE[big]:1"));
			Assert.Equal(2, Count(locale, "SIZE[big]"));
			// A missing id yields its own text with index 0 instead of null, and its count is 0.
			Assert.Equal("NOPE:0", Locale.Get("NOPE"));
			Assert.Equal(0u, Locale.Count("NOPE"));

			// Append: the override's entries follow the local ones; existing plain ids stay local.
			var append = Make("TITLE", "Other", "NEW", "New", "ITEM:0", "d", "ITEM:1", "e");
			locale.m_LocaleOverride = append;
			Assert.Equal("Title", Get(locale, "TITLE"));
			Assert.Equal("New", Get(locale, "NEW"));
			// Three local entries plus the override's two give 5, numbered 0 to 4.
			Assert.Equal(5, Count(locale, "ITEM"));
			Assert.Equal("a", Get(locale, "ITEM:0"));
			Assert.Equal("e", Get(locale, "ITEM:4"));
			// An index past the local entries is counted in the override (index 4 is the override's 1).
			Assert.Equal(1, Count(locale, "ITEM:4"));
			// Index 5 is past the 5 appended entries, so it counts 0 and does not exist.
			Assert.Equal(0, Count(locale, "ITEM:5"));
			Assert.False(locale.Exists(new Locale.Key("ITEM:5")));

			// Replace: the override answers alone for every id it knows.
			var replace = Make("TITLE", "Other", "ITEM:0", "x");
			// With appendOverride off, the override's answer replaces the local one even for
			// arrays: ITEM counts only the override's single entry, and ITEM:1 is null instead of
			// falling back to the local "b".
			replace.appendOverride = false;
			locale.m_LocaleOverride = replace;
			Assert.Equal("Other", Get(locale, "TITLE"));
			Assert.Equal(1, Count(locale, "ITEM"));
			Assert.Null(Get(locale, "ITEM:1"));
			// Ids the replacing override does not hold are still answered locally.
			Assert.Equal("Red", Get(locale, "COLOR[red]"));
		}

		[Fact]
		public void SaveAndLoad_RoundTripAndHeaderOnly()
		{
			using (var dir = new TempDir())
			{
				var locale = Make("TITLE", "Title", "ITEM:0", "a", "ITEM:1", "b", "COLOR[red]", "Red", "SIZE[big]:1", "Bigger");
				locale.m_NativeName = "Deutsch";
				locale.m_EnglishName = "German";
				locale.m_SteamAppID = 42;
				locale.appendOverride = false;
				// The locale is written once with the current format version and once as version
				// 2, to files named after the version; the test then reads "v3" as the current
				// version.
				foreach (uint version in new[] { Locale.FORMAT_VERSION, 2u })
					using (var fs = File.Create(dir["v" + version]))
						DataSerializer.Serialize(fs, DataSerializer.Mode.File, version, locale);

				var back = Load(dir["v3"]);
				Assert.Equal(new[] { "Deutsch", "German" }, new[] { back.nativeName, back.englishName });
				Assert.Equal(42u, back.steamAppID);
				Assert.False(back.appendOverride);
				// Both dictionaries are compared in key order, because dictionary order is not
				// part of the result.
				Assert.Equal(locale.m_LocalizedStrings.OrderBy(p => p.Key.ToString()), back.m_LocalizedStrings.OrderBy(p => p.Key.ToString()));
				Assert.Equal(locale.m_LocalizedStringsCount, back.m_LocalizedStringsCount);
				Assert.Equal("Bigger", Get(back, "SIZE[big]:1"));

				// Data written before version 3 has no append flag and always appends.
				Assert.True(Load(dir["v2"]).appendOverride);

				// A header-only read gives the names, the app id and the append flag, but leaves
				// both string tables empty.
				var header = Load(dir["v3"], DataSerializer.Mode.File | DataSerializer.Mode.Header);
				Assert.Equal(new[] { "Deutsch", "German" }, new[] { header.nativeName, header.englishName });
				Assert.Equal(42u, header.steamAppID);
				Assert.Empty(header.m_LocalizedStrings);
				Assert.Empty(header.m_LocalizedStringsCount);
			}
		}

		[Fact]
		public void Import_XmlOdsAndTxtIntoOneLocalePerLanguage()
		{
			using (var dir = new TempDir())
			using (var log = new LogCapture())
			{
				Directory.CreateDirectory(dir["in"]);
				// The English sheet holds the language rows, an array with a gap at index 1, keyed
				// and indexed-keyed entries, ALIAS whose value is another id, BAD with a malformed
				// placeholder, and one value with an empty id; each odd entry produces one of the
				// log lines asserted below.
				WriteXml(dir["in/en.xml"], "LANGUAGE", "English", "LANGUAGE_ENGLISH", "English", "LANGUAGE_APPID", "1234",
					"HELLO", "Hello {0}", "ITEM:0", "one", "ITEM:2", "two", "COLOR[red]", "Red", "SIZE[big]:0", "Big", "SIZE[big]:1", "Bigger",
					"ALIAS", "COLOR[red]", "BAD", "{ 0}", "", "orphan");
				// The German HELLO has no {0} placeholder while the English one has one, which the
				// importer reports as a formatting count error.
				WriteOds(dir["in/de.ods"], "LANGUAGE", "Deutsch", "LANGUAGE_ENGLISH", "German", "HELLO", "Hallo", "COLOR[red]", "Rot");
				// The English credits text file becomes GAME_CREDITS, and like any missing
				// translation it is also given to German.
				File.WriteAllText(dir["in/en-credits.txt"], "Made by us");

				LocaleImporter.RefreshLocaleDataPaths(dir["in"], dir["out"], false);

				// One .locale file is written per language, named after the source file's language
				// part: de.ods gives de.locale.
				Assert.Equal(new[] { "de.locale", "en.locale" }, Directory.GetFiles(dir["out"]).Select(Path.GetFileName).OrderBy(n => n));
				var en = Load(dir["out/en.locale"]);
				var de = Load(dir["out/de.locale"]);
				Assert.Equal(new[] { "English", "English" }, new[] { en.nativeName, en.englishName });
				Assert.Equal(new[] { "Deutsch", "German" }, new[] { de.nativeName, de.englishName });
				Assert.Equal(1234u, en.steamAppID);
				Assert.Equal("Hallo", Get(de, "HELLO"));
				Assert.Equal("Rot", Get(de, "COLOR[red]"));
				// Missing translations take the English text; the gap in ITEM is compacted.
				Assert.Equal("two", Get(de, "ITEM:1"));
				Assert.Equal(2, Count(de, "ITEM"));
				Assert.Equal("Bigger", Get(de, "SIZE[big]:1"));
				Assert.Equal("Made by us", Get(de, "GAME_CREDITS"));
				// A value naming another id takes that id's text in each language.
				Assert.Equal("Red", Get(en, "ALIAS"));
				Assert.Equal("Rot", Get(de, "ALIAS"));

				Assert.Contains("Error in formatting count (expected 1) for ID HELLO in de", log.text);
				Assert.Contains("Error in formatting syntax for ID BAD in en", log.text);
				Assert.Contains("1 total entries found with no IDs but assigned values", log.text);
				Assert.Contains("Index (1) missing in array: ITEM", log.text);
			}
		}

		[Fact]
		public void Import_MissingEnglishValueWritesNothing()
		{
			using (var dir = new TempDir())
			using (var log = new LogCapture())
			{
				WriteXml(dir["en.xml"], "LANGUAGE", "English");
				WriteXml(dir["de.xml"], "LANGUAGE", "Deutsch", "EXTRA", "Nur hier");

				// English lacks EXTRA, which German has, so the import is abandoned and not even
				// the output folder is created.
				LocaleImporter.RefreshLocaleDataPaths(dir.path, dir["out"], false);

				Assert.False(Directory.Exists(dir["out"]));
				Assert.Contains("Missing ID EXTRA for en", log.text);
			}
		}

		[Fact]
		public void BatchImport_OptionsAndHelp()
		{
			using (var dir = new TempDir())
			{
				WriteXml(dir["en.xml"], "LANGUAGE", "English");
				// As BootStrapper's tool mode passes them on: its own -t option comes along.
				LocaleImporter.BatchImport(new[] { "-t", "ColossalFramework.Globalization.LocaleImporter.BatchImport", "-i", dir.path, "-o", dir["out"] });
				Assert.Equal("English", Load(dir["out/en.locale"]).nativeName);

				// Help alone, an output folder without an input, and -i without a value each make
				// the importer print its usage without importing anything.
				foreach (var args in new[] { new[] { "-h" }, new[] { "-o", dir["out2"] }, new[] { "-i" } })
				{
					using (var log = new LogCapture())
					{
						LocaleImporter.BatchImport(args);
						// The usage line names the first element of args as the program.
						Assert.Contains("Usage: " + args[0] + " inputPath [outputPath]", log.text);
						Assert.Contains("-i, --inputPath=PATH", log.text);
						Assert.Contains("Display help", log.text);
					}
				}
				Assert.False(Directory.Exists(dir["out2"]));
			}
		}

		[Fact]
		public void LocaleManager_LoadsLocaleAndRaisesChange()
		{
			using (var dir = new TempDir())
			{
				foreach (var lang in new[] { "de", "fr" })
					using (var fs = File.Create(dir[lang + ".locale"]))
						DataSerializer.Serialize(fs, DataSerializer.Mode.File, Locale.FORMAT_VERSION, Make("HELLO", lang == "de" ? "Hallo" : "Bonjour"));

				int changes = 0;
				// The event is static, so the handler is removed in finally to keep it from
				// counting changes in other tests.
				LocaleManager.UIComponentLocaleChangedHandler onChange = () => changes++;
				LocaleManager.eventUIComponentLocaleChanged += onChange;
				try
				{
					LocaleManager.Ensure();
					LocaleManager.instance.LoadLocale(dir["de.locale"]);
					Assert.Equal("Hallo", Locale.Get("HELLO"));
					Assert.Equal("de", LocaleManager.cultureInfo.Name);
					Assert.Equal(1, changes);

					// The same language again changes nothing; another one is announced.
					LocaleManager.instance.LoadLocale(dir["de.locale"]);
					Assert.Equal(1, changes);
					LocaleManager.instance.LoadLocale(dir["fr.locale"]);
					Assert.Equal("Bonjour", Locale.Get("HELLO"));
					// The French culture uses a comma as its decimal separator, which shows that
					// the culture follows the loaded locale.
					Assert.Equal(",", LocaleManager.cultureInfo.NumberFormat.NumberDecimalSeparator);
					Assert.Equal(2, changes);
				}
				finally
				{
					LocaleManager.eventUIComponentLocaleChanged -= onChange;
				}
			}
		}
	}
}
