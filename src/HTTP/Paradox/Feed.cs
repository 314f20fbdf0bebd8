/*
 * Turns a decoded JSON feed response, a Hashtable with a "result" string and an "entries" list,
 * into a list of Entry objects. The Request constructor passes the response object, or null, to
 * the Hashtable constructor, which builds entries only when result is "OK". Any exception while
 * parsing is logged and leaves result empty, so ready becomes false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ColossalFramework.HTTP.Paradox {
	public class Feed : IEnumerable {
		private const string kResult = "result";
		private const string kEntries = "entries";

		private const string kTitle = "title";
		private const string kURL = "url";
		private const string kImage = "img";
		private const string kSteamAppID = "steam-appid";
		private const string kIngameStoreOffer = "in-game-store-offer";
		private const string kTimestamp = "timestamp";

		private string m_Result;
		private List<Entry> m_Entries;

		/// <summary>
		/// "s" matches yyyy-MM-ddTHH:mm:ss, "u" is the same with a space and trailing Z, and the
		/// last pattern accepts minute precision; a timestamp must match one of them.
		/// </summary>
		private static readonly string[] kTimeFormats = new string[] { "s", "u", "yyyy-MM-ddTHH:mm" };

		/// <summary>
		/// A null request or response yields a null table, whose indexing throws and is caught
		/// below, giving an empty result.
		/// </summary>
		public Feed(Request request) : this(request != null && request.response != null ? request.response.Object : null) { }

		public Feed(Hashtable jsonObject) {
			try {
				// A missing "result" key converts to an empty string, which is not ready.
				this.m_Result = Convert.ToString(jsonObject[Feed.kResult]);
				if(this.ready) {
					ArrayList jsonEntries = (ArrayList)jsonObject[Feed.kEntries];
					this.m_Entries = new List<Entry>(jsonEntries.Count);
					for(int i = 0; i < jsonEntries.Count; i++) {
						Hashtable jsonEntry = (Hashtable)jsonEntries[i];
						// Missing numeric fields become 0, but a missing or malformed timestamp,
						// or a negative steam-appid, throws and fails the whole feed.
						Entry entry = new Entry {
							title = Convert.ToString(jsonEntry[Feed.kTitle]),
							url = Convert.ToString(jsonEntry[Feed.kURL]),
							imageURL = Convert.ToString(jsonEntry[Feed.kImage]),
							steamAppID = Convert.ToUInt32(jsonEntry[Feed.kSteamAppID]),
							ingameStoreOffer = Convert.ToInt32(jsonEntry[Feed.kIngameStoreOffer]),
							timestamp = DateTime.ParseExact(Convert.ToString(jsonEntry[Feed.kTimestamp]), kTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
						};
						this.m_Entries.Add(entry);
					}
				}
			}
			catch(Exception e) {
				CODebugBase<InternalLogChannel>.Error(InternalLogChannel.HTTP, "Reading feed failed because of " + e.GetType() + ": " + e.Message); 
				// Clearing the result makes ready false even if some entries were already added.
				this.m_Result = string.Empty;
			}
		}

		public bool ready {
			get { return (this.m_Result == "OK"); }
		}

		public string result {
			get { return this.m_Result; }
		}

		public Entry this[int id] {
			get { return this.m_Entries[id]; }
		}

		public int Count {
			get { return this.m_Entries.Count; }
		}

		public IEnumerator GetEnumerator() {
			return this.m_Entries.GetEnumerator();
		}

		public override string ToString() {
			string s = string.Empty;
			// Each entry is followed by a newline, including the last.
			foreach(Entry entry in this) s += entry.ToString() + "\n";
			return s;
		}

		/// <summary>
		/// Setters are internal, so only code in this assembly fills an entry.
		/// </summary>
		public class Entry {
			private string m_Title;
			private string m_URL;
			private string m_ImageURL;
			private uint m_SteamAppid;
			private int m_IngameStoreOffer;
			private DateTime m_Timestamp;

			public string title {
				get { return this.m_Title; }
				internal set { this.m_Title = value; }
			}

			public string url {
				get { return this.m_URL; }
				internal set { this.m_URL = value; }
			}

			public string imageURL {
				get { return this.m_ImageURL; }
				internal set { this.m_ImageURL = value; }
			}

			public uint steamAppID {
				get { return this.m_SteamAppid; }
				internal set { this.m_SteamAppid = value; }
			}

			public int ingameStoreOffer {
				get { return this.m_IngameStoreOffer; }
				internal set { this.m_IngameStoreOffer = value; }
			}

			public DateTime timestamp {
				get { return this.m_Timestamp; }
				internal set { this.m_Timestamp = value; }
			}

			public override string ToString() {
				return this.title + " " + this.url + " " + this.steamAppID + " " + this.ingameStoreOffer + " " + this.timestamp;
			}
		}
	}
}
