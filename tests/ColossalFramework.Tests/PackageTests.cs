/*
 * Tests the asset package format: building packages that hold every kind of asset, saving them to
 * .crp files, reopening them from a file, from bytes or from cloud storage, and instantiating
 * assets back into engine objects. Further tests cover extraction and deploying, per-content state
 * kept in the settings file, custom serializer hooks, and the rules AddAsset applies. PackageTests
 * gives each test its own TempDir as localApplicationData and deletes it on Dispose.
 * PackageCloudTests points cloud storage at its own folder through an environment variable and
 * boots the player through PlayerFixture. The small sample types supply fields the serializer must
 * store or skip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using UnityEngine;
using Xunit;
using Asset = ColossalFramework.Packaging.Package.Asset;
using AssetType = ColossalFramework.Packaging.Package.AssetType;

namespace ColossalFramework.Tests
{
	// A field of this type is stored only because the type is [Serializable] (PackageSerializer.IsSerializable).
	[Serializable]
	public class PackedSettings : ScriptableObject
	{
		public string title;
		public int[] levels;
	}

	/// <summary>
	/// The fields cover each storage rule: public fields, a private field marked [SerializeField],
	/// a private field without it, a [NonSerialized] public field, and a string left null.
	/// </summary>
	public class PackedBehaviour : MonoBehaviour
	{
		public int count;
		public string label;
		public string missing;
		public Vector3 offset;
		public float[] weights;
		public Fruit fruit;
		public PackedSettings settings;
		[SerializeField] private Color m_Tint;
		private int m_Hidden;
		[NonSerialized] public int skipped;

		public Color tint { get { return m_Tint; } set { m_Tint = value; } }
		public int hidden { get { return m_Hidden; } set { m_Hidden = value; } }
	}

	[Serializable]
	public class Payload
	{
		public string text;
		public int number;
	}

	/// <summary>
	/// after is written after payload, so a custom read that takes the wrong number of bytes would
	/// show up as a wrong value here.
	/// </summary>
	public class PayloadHolder : MonoBehaviour
	{
		public Payload payload;
		public int after;
	}

	public class PackageTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder, which
		/// Dispose deletes.
		/// </summary>
		readonly TempDir m_Dir = new TempDir();

		public PackageTests()
		{
			DataLocation.localApplicationData = m_Dir.path;
		}

		public void Dispose()
		{
			m_Dir.Dispose();
		}

		static readonly Color32[] kPixels =
		{
			new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(255, 255, 255, 255)
		};

		// 8x8, one colour per 4x4 block, so that block compression keeps every pixel.
		static Texture2D MakeTexture(string name)
		{
			var tex = new Texture2D(8, 8);
			tex.name = name;
			var pixels = new Color32[64];
			// i / 8 is the row and i % 8 the column; i / 32 picks the top or bottom four rows and
			// (i % 8) / 4 the left or right four columns. For example, i = 37 is row 4, column 5,
			// so (1) * 2 + 1 = 3, which is white.
			for (int i = 0; i < 64; i++)
				pixels[i] = kPixels[(i / 32) * 2 + (i % 8) / 4];
			tex.SetPixels32(pixels);
			return tex;
		}

		static Mesh MakeMesh(string name)
		{
			var mesh = new Mesh();
			mesh.name = name;
			// Four vertices shared by two submeshes, with one triangle each; the second submesh's
			// 2, 1, 3 is what later tests read back.
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 2) };
			mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.colors = new[] { Color.red, Color.white, Color.black, Color.red };
			mesh.subMeshCount = 2;
			mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
			mesh.SetTriangles(new[] { 2, 1, 3 }, 1);
			return mesh;
		}

		/// <summary>
		/// Returns the asset's bytes from memory if it has them, otherwise from its file on disk,
		/// and otherwise by reading size bytes from its stream.
		/// </summary>
		internal static byte[] Bytes(Asset asset)
		{
			using (var stream = asset.GetStream())
			using (var reader = new BinaryReader(stream))
				return asset.data ?? (asset.pathOnDisk != null ? File.ReadAllBytes(asset.pathOnDisk) : reader.ReadBytes(asset.size));
		}

		// Every kind of asset that AddAsset offers.
		Package MakeFullPackage()
		{
			var p = new Package("Full");
			p.packageAuthor = "Ada Lovelace";
			// Naming the main asset "house" makes that asset, and only that one, report
			// isMainAsset after reopening.
			p.packageMainAsset = "house";
			p.AddAsset("bytes", new byte[] { 1, 2, 3 });
			p.AddAsset("readme", Encoding.UTF8.GetBytes("hello"), AssetType.Text);
			p.AddAsset("blob", new byte[] { 9, 9, 9 }, AssetType.Data);
			File.WriteAllText(m_Dir["notes.txt"], "kept on disk");
			// This asset refers to a file on disk, and the test later checks that saving leaves
			// that file unchanged.
			p.AddFileAsset("notes", m_Dir["notes.txt"], AssetType.Text);

			var locale = new Locale();
			locale.AddLocalizedString(new Locale.Key("GREETING"), "Hello");
			p.AddAsset("locale", locale);

			var inner = new Package("Inner");
			inner.AddAsset("x", new byte[] { 5, 6 });
			inner.AddAsset("innerMesh", MakeMesh("innerMesh"));
			p.AddAsset("inner", inner);

			var tex = MakeTexture("tex");
			p.AddAsset("tex", tex);
			var mat = new Material(Shader.Find("Custom/Props"));
			mat.name = "mat";
			mat.color = new Color(0.25f, 0.5f, 0.75f, 1f);
			mat.SetVector("_TilingOffset", new Vector4(1, 2, 3, 4));
			mat.SetFloat("_Cutoff", 0.5f);
			// The material refers to the texture already added, so saving stores that texture a
			// second time under a unique name.
			mat.mainTexture = tex;
			mat.SetTexture("_BumpMap", null);
			p.AddAsset("mat", mat);
			var mesh = MakeMesh("mesh");
			p.AddAsset("mesh", mesh);

			var settings = ScriptableObject.CreateInstance<PackedSettings>();
			settings.name = "settings";
			settings.title = "Quiet";
			settings.levels = new[] { 3, 1, 2 };
			p.AddAsset("settings", settings);

			var go = new GameObject("house");
			go.tag = "Building";
			go.layer = 9;
			go.transform.localPosition = new Vector3(1, 2, 3);
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterials = new[] { mat };
			var b = go.AddComponent<PackedBehaviour>();
			b.count = 7;
			b.label = "seven";
			b.offset = new Vector3(0.5f, 0, -1);
			b.weights = new[] { 0.25f, 0.75f };
			b.fruit = Fruit.Lime;
			b.settings = settings;
			b.tint = Color.red;
			b.hidden = 11;
			// Set so the test can show that [NonSerialized] values are not stored.
			b.skipped = 12;
			p.AddAsset("house", go);
			return p;
		}

		[Fact]
		public void Package_CreateSaveOpenFindAndInstantiateEveryKind()
		{
			var p = MakeFullPackage();
			p.Save(m_Dir["full.crp"]);
			Assert.Equal(m_Dir["full.crp"], p.packagePath);

			// A null name makes the package take its name from the file.
			var q = new Package(null, m_Dir["full.crp"]);
			Assert.Equal("Full", q.packageName);
			Assert.Equal("Ada Lovelace", q.packageAuthor);
			Assert.True(q.Find("house").isMainAsset);
			Assert.False(q.Find("mesh").isMainAsset);
			Assert.Equal(AssetType.Text, q.Find("readme").type);
			Assert.Equal("hello", Encoding.UTF8.GetString(Bytes(q.Find("readme"))));
			Assert.Equal("kept on disk", File.ReadAllText(m_Dir["notes.txt"]));
			Assert.Equal("kept on disk", Encoding.UTF8.GetString(Bytes(q.Find("notes"))));
			// A checksum taken from the unsaved package finds the same asset in the reopened one,
			// so checksums depend on content and not on the save.
			Assert.Equal("blob", q.FindByChecksum(p.Find("blob").checksum).name);
			var names = q.Cast<Asset>().Select(a => a.name).ToList();
			foreach (var name in new[] { "bytes", "readme", "blob", "notes", "locale", "inner", "tex", "mat", "mesh", "settings", "house" })
				Assert.Contains(name, names);
			// The material's texture and the house's mesh and material were stored once more under unique names.
			var textures = q.FilterAssets(AssetType.Texture).Select(a => a.name).ToList();
			Assert.Equal(2, textures.Count);
			Assert.Contains(textures, n => n.StartsWith("tex - "));
			// Text assets come back in the order they were added.
			Assert.Equal(new[] { "readme", "notes" }, q.FilterAssets(AssetType.Text).Select(a => a.name));

			Assert.Equal("Hello", q.Find("locale").Instantiate<Locale>().Get(new Locale.Key("GREETING")));

			var tex = q.Instantiate<Texture2D>("tex");
			Assert.Equal("tex", tex.name);
			Assert.Equal(MakeTexture("t").GetPixels32(), tex.GetPixels32());

			var mat = q.Instantiate<Material>("mat");
			Assert.Equal("Custom/Props", mat.shader.name);
			Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1f), mat.color);
			// The vectors are compared through ToString, which rounds the components, so tiny
			// float differences do not fail the check.
			Assert.Equal(new Vector4(1, 2, 3, 4).ToString(), mat.GetVector("_TilingOffset").ToString());
			Assert.Equal(0.5f, mat.GetFloat("_Cutoff"));
			Assert.Equal(kPixels[0], ((Texture2D)mat.mainTexture).GetPixels32()[0]);
			Assert.True(mat.HasProperty("_BumpMap"));
			Assert.Null(mat.GetTexture("_BumpMap"));
			// The material has exactly the properties of its shader: _BumpMap exists even though
			// it is set to null, and _EmissionColor does not.
			Assert.False(mat.HasProperty("_EmissionColor"));

			var mesh = q.Instantiate<Mesh>("mesh");
			Assert.Equal(MakeMesh("m").vertices, mesh.vertices);
			Assert.Equal(MakeMesh("m").uv, mesh.uv);
			Assert.Equal(MakeMesh("m").colors, mesh.colors);
			Assert.Equal(2, mesh.subMeshCount);
			Assert.Equal(new[] { 2, 1, 3 }, mesh.GetTriangles(1));

			var settings = q.Instantiate<PackedSettings>("settings");
			Assert.Equal("Quiet", settings.title);
			Assert.Equal(new[] { 3, 1, 2 }, settings.levels);

			var go = q.Instantiate<GameObject>("house");
			Assert.Equal("Building", go.tag);
			Assert.Equal(9, go.layer);
			Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
			Assert.Equal(MakeMesh("m").vertices, go.GetComponent<MeshFilter>().sharedMesh.vertices);
			Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1f), go.GetComponent<MeshRenderer>().sharedMaterials[0].GetColor("_Color"));
			var b = go.GetComponent<PackedBehaviour>();
			Assert.Equal(7, b.count);
			Assert.Equal("seven", b.label);
			Assert.Null(b.missing);
			Assert.Equal(new Vector3(0.5f, 0, -1), b.offset);
			Assert.Equal(new[] { 0.25f, 0.75f }, b.weights);
			Assert.Equal(Fruit.Lime, b.fruit);
			Assert.Equal("Quiet", b.settings.title);
			Assert.Equal(Color.red, b.tint);
			// Private fields without [SerializeField] and [NonSerialized] fields are not stored.
			Assert.Equal(0, b.hidden);
			Assert.Equal(0, b.skipped);
		}

		[Fact]
		public void Resave_AfterAddingKeepsEveryAssetIntact()
		{
			MakeFullPackage().Save(m_Dir["full.crp"]);
			var opened = new Package(null, m_Dir["full.crp"]);
			// Every asset's bytes are captured before the package is saved over its own file.
			var before = opened.Cast<Asset>().ToDictionary(a => a.name, Bytes);
			opened.AddAsset("extra", new byte[] { 42 }, AssetType.Data);
			opened.Save(m_Dir["full.crp"]);

			// Saved over its own file, the opened package still reads its assets.
			Assert.Equal(new[] { 2, 1, 3 }, opened.Instantiate<Mesh>("mesh").GetTriangles(1));
			var again = new Package(null, m_Dir["full.crp"]);
			Assert.Equal(before.Count + 1, again.Cast<Asset>().Count());
			foreach (var pair in before)
				Assert.Equal(pair.Value, Bytes(again.Find(pair.Key)));
			Assert.Equal(new byte[] { 42 }, Bytes(again.Find("extra")));
			Assert.Equal(new[] { 2, 1, 3 }, again.Instantiate<Mesh>("mesh").GetTriangles(1));
			// Saving over the file leaves no .tmp files in the folder.
			Assert.Empty(Directory.GetFiles(m_Dir.path, "*.tmp"));
		}

		[Fact]
		public void Open_FromBytesAndNested()
		{
			MakeFullPackage().Save(m_Dir["full.crp"]);
			// Packages registered before this point are set aside, so that only the ones
			// registered by the two opens below are counted.
			var known = PackageManager.allPackages.ToList();
			var fromBytes = new Package("mem", File.ReadAllBytes(m_Dir["full.crp"]));
			var fromFile = new Package(null, m_Dir["full.crp"]);
			Assert.Equal("mem", fromBytes.packageName);
			Assert.Equal("hello", Encoding.UTF8.GetString(Bytes(fromBytes.Find("readme"))));
			Assert.Equal(new[] { 2, 1, 3 }, fromBytes.Instantiate<Mesh>("mesh").GetTriangles(1));

			// Each opened package registered the package nested in it, read through the outer one.
			var nested = PackageManager.allPackages.Except(known).Where(pk => pk.packageName == "inner").ToList();
			// One nested package comes from the open from bytes and one from the open from the
			// file, and the file-based one carries the outer file's path.
			Assert.Equal(2, nested.Count);
			foreach (var inner in nested)
			{
				Assert.Equal(new byte[] { 5, 6 }, Bytes(inner.Find("x")));
				Assert.Equal(MakeMesh("m").vertices, inner.Instantiate<Mesh>("innerMesh").vertices);
			}
			Assert.Contains(nested, n => n.packagePath == m_Dir["full.crp"]);
		}

		[Fact]
		public void Extract_StaysInsideTheFolderAndDeployRenames()
		{
			var p = new Package("Extractable");
			p.AddAsset("a", new byte[] { 1 });
			// A name containing "../" would land outside the extraction folder, so Extract logs it
			// and does not write that asset.
			p.AddAsset("../escape", new byte[] { 2 }, AssetType.Data);
			p.AddAsset("b", Encoding.UTF8.GetBytes("text"), AssetType.Text);
			p.Save(m_Dir["x.crp"]);
			var opened = new Package(null, m_Dir["x.crp"]);
			using (var log = new LogCapture())
			{
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.Packer);
				opened.Extract();
				Assert.Contains("resolves outside of", log.text);
			}
			// Extraction writes to a folder named after the package file without its extension,
			// naming each file by asset name, "_T" and asset type.
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(m_Dir["x"], "a_TUnknown")));
			Assert.Equal("text", File.ReadAllText(Path.Combine(m_Dir["x"], "b_TText")));
			Assert.False(File.Exists(m_Dir["escape_TData"]));
			opened.Extract();
			// A second extract keeps the earlier file and writes the new one with " (1)" added.
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(m_Dir["x"], "a_TUnknown (1)")));

			opened.Deploy("Deployed", m_Dir["deployed.crp"]);
			var deployed = new Package(null, m_Dir["deployed.crp"]);
			Assert.Equal("Deployed", deployed.packageName);
			// Deploy writes a renamed copy, while the opened package keeps its own name.
			Assert.Equal("Extractable", opened.packageName);
			Assert.Equal("text", Encoding.UTF8.GetString(Bytes(deployed.Find("b"))));
		}

		[Fact]
		public void AssetStateAndSubscription_PersistInTheSettingsFile()
		{
			Singleton<PackageManager>.Ensure();
			var file = PackageManager.assetStateSettingsFile;
			Assert.False(string.IsNullOrEmpty(file));
			var p = new Package("State");
			// Random bytes give this content a new checksum, so no state stored by earlier runs
			// applies to it.
			var asset = p.AddAsset("state-" + Guid.NewGuid(), Guid.NewGuid().ToByteArray());
			Assert.True(asset.isEnabled);
			Assert.Equal(DateTime.MinValue, asset.updateTime);
			var when = new DateTime(2023, 4, 5, 6, 7, 8, DateTimeKind.Utc);
			asset.isEnabled = false;
			asset.authorName = "Ada";
			asset.authorID = 42;
			asset.updateTime = when;
			asset.dataTimestamp = when.AddDays(1);

			// The id is 12345 plus the tick count modulo 1000, so it falls between 12345 and
			// 13344; a new subscription's title is its id as text.
			var sub = new Subscription.Subscription(new PublishedFileId(12345 + (ulong)DateTime.Now.Ticks % 1000));
			Assert.Equal(sub.m_PublishedFileId.AsUInt64.ToString(), sub.title);
			sub.title = "Bridge";
			sub.authorName = "Grace";
			sub.authorID = 7;
			sub.dataTimestamp = when;

			// The next start reads the file again; the state belongs to the content, whatever package holds it.
			var reread = new SettingsFile { systemFileName = file };
			string text = null;
			Assert.True(reread.GetValue(asset.checksum + ".enabled", ref text));
			Assert.Equal("False", text);
			Assert.True(reread.GetValue(sub.checksum + ".title", ref text));
			Assert.Equal("Bridge", text);
			// Another package holding the same bytes has the same checksum, so it reads the same
			// stored state.
			var same = new Package("Other").AddAsset("copy", asset.data);
			Assert.False(same.isEnabled);
			Assert.Equal("Ada", same.authorName);
			Assert.Equal(42UL, same.authorID);
			Assert.Equal(when, same.updateTime.ToUniversalTime());
			Assert.Equal(when.AddDays(1), same.dataTimestamp.ToUniversalTime());
			var sameSub = new Subscription.Subscription(sub.m_PublishedFileId);
			Assert.Equal("Bridge", sameSub.title);
			Assert.Equal("Grace", sameSub.authorName);
			Assert.Equal(7UL, sameSub.authorID);
			Assert.Equal(when, sameSub.dataTimestamp.ToUniversalTime());
		}

		[Fact]
		public void CustomSerializer_IsAskedFirstAndItsDataReadBack()
		{
			var asked = new List<object>();
			// The hook is called for the objects being stored, including plain values such as the
			// int 99. Returning false hands the object back to the normal serializer.
			PackageSerializer.SetCustomSerializer((pk, o, w) =>
			{
				asked.Add(o);
				var payload = o as Payload;
				if (payload == null)
					return false;
				w.Write("custom:" + payload.text);
				w.Write(payload.number);
				return true;
			});
			PackageDeserializer.SetCustomDeserializer((pk, t, r) =>
				t == typeof(Payload) ? new Payload { text = r.ReadString().Substring(7), number = r.ReadInt32() } : null);
			try
			{
				var p = new Package("Custom");
				var go = new GameObject("holder");
				var holder = go.AddComponent<PayloadHolder>();
				holder.payload = new Payload { text = "inside", number = 3 };
				holder.after = 99;
				p.AddAsset("holder", go);
				p.AddAsset("payload", new Payload { text = "alone", number = 4 }, AssetType.User);
				Assert.Contains(holder.payload, asked);
				Assert.Contains(99, asked);
				p.Save(m_Dir["custom.crp"]);

				var q = new Package(null, m_Dir["custom.crp"]);
				var read = q.Instantiate<GameObject>("holder").GetComponent<PayloadHolder>();
				Assert.Equal("inside", read.payload.text);
				Assert.Equal(3, read.payload.number);
				Assert.Equal(99, read.after);
				var alone = q.Find("payload").Instantiate<Payload>();
				Assert.Equal("alone", alone.text);
				Assert.Equal(4, alone.number);
			}
			finally
			{
				// Both hooks are static, so they are cleared in finally to keep them out of other
				// tests.
				PackageSerializer.SetCustomSerializer(null);
				PackageDeserializer.SetCustomDeserializer(null);
			}
		}

		[Fact]
		public void AddAsset_ReplacesByNameAcceptsSharedBytesAndRejectsTransient()
		{
			var p = new Package("Rules");
			var first = p.AddAsset("a", new byte[] { 1 });
			p.AddAsset("a", new byte[] { 2 });
			// Adding under an existing name replaces the asset, so the first bytes' checksum no
			// longer finds anything.
			Assert.Null(p.FindByChecksum(first.checksum));
			Assert.Equal(new byte[] { 2 }, p.Find("a").data);
			// The same bytes under two names: both are kept, the checksum finds one of them.
			p.AddAsset("b", new byte[] { 2 });
			Assert.Equal(2, p.Cast<Asset>().Count());
			// Identical bytes give identical checksums, so both assets share one checksum.
			Assert.Equal(p.Find("a").checksum, p.FindByChecksum(p.Find("b").checksum).checksum);
			Assert.Null(p.AddAsset(new Asset("transient", m_Dir["none"])));
			// The last argument true adds " - " and the checksum to the name.
			var unique = p.AddAsset("u", new byte[] { 3 }, AssetType.Data, true);
			Assert.Equal("u - " + unique.checksum, unique.name);
			Assert.Equal(SecurityHelperChecksum(new byte[] { 3 }), unique.checksum);
			// A package whose files share bytes saves and opens again.
			p.Save(m_Dir["rules.crp"]);
			// Three assets remain: a, b and u.
			Assert.Equal(3, new Package(null, m_Dir["rules.crp"]).Cast<Asset>().Count());
		}

		/// <summary>
		/// Gives the MD5 of the data as 32 lowercase hex digits without dashes, the form expected
		/// for asset checksums.
		/// </summary>
		static string SecurityHelperChecksum(byte[] data)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
		}

		[Fact]
		public void Open_RejectsWhatIsNotAPackageAndChildObjects()
		{
			File.WriteAllText(m_Dir["bad.crp"], "JUNKJUNKJUNK");
			using (var log = new LogCapture())
			{
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.Packer);
				// A bad file only logs a load failure, whereas bad bytes throw
				// BadImageFormatException.
				new Package("bad", m_Dir["bad.crp"]);
				Assert.Contains("failed to load", log.text);
			}
			Assert.Throws<BadImageFormatException>(() => new Package("bad", Encoding.ASCII.GetBytes("JUNKJUNK")));

			var parent = new GameObject("parent");
			var child = new GameObject("child");
			child.transform.parent = parent.transform;
			// A GameObject that has a parent cannot be added as an asset.
			Assert.Throws<NotImplementedException>(() => new Package("Child").AddAsset("child", child));
		}
	}

	/// <summary>
	/// The fixture is shared by the class's tests, while the constructor and Dispose run once per
	/// test. Each test's cloud storage lives in its own temp folder named by an environment
	/// variable.
	/// </summary>
	public class PackageCloudTests : IClassFixture<PlayerFixture>, IDisposable
	{
		readonly TempDir m_Cloud = new TempDir();

		public PackageCloudTests()
		{
			Environment.SetEnvironmentVariable("TELLAREL_CLOUD", m_Cloud.path);
		}

		public void Dispose()
		{
			// Quitting ends the player the test booted, before the cloud folder is deleted.
			Application.Quit();
			Environment.SetEnvironmentVariable("TELLAREL_CLOUD", null);
			m_Cloud.Dispose();
		}

		[Fact]
		public void SaveToCloud_AndOpenFromACloudPath()
		{
			PlayerFixture.Boot(255710);
			PlatformService.cloud.WriteAllBytes("notes.txt", new byte[] { 1, 2, 3 });
			var p = new Package("Clouded");
			p.AddAsset("mesh", new Mesh { name = "m", vertices = new[] { new Vector3(1, 2, 3) } });
			// A 20000-byte zero-filled asset, whose size is checked after reopening.
			p.AddAsset("big", new byte[20000], AssetType.Data);
			p.SaveToCloud("clouded.crp");
			// A package saved to the cloud records its path as the cloud prefix followed by the
			// file name.
			Assert.Equal(PackageManager.kCloudIdentifier + "clouded.crp", p.packagePath);
			// the game saves again
			p.AddAsset("more", new byte[] { 7, 8 }, AssetType.Data);
			p.SaveToCloud("clouded.crp");

			// the next run
			Application.Quit();
			PlayerFixture.Boot(255710);
			Assert.Equal(new byte[] { 1, 2, 3 }, PlatformService.cloud.ReadAllBytes("notes.txt"));

			var q = new Package(null, PackageManager.kCloudIdentifier + "clouded.crp");
			Assert.Equal("Clouded", q.packageName);
			Assert.True(q.Find("mesh").isCloudAsset);
			Assert.Equal(new[] { new Vector3(1, 2, 3) }, q.Instantiate<Mesh>("mesh").vertices);
			Assert.Equal(20000, q.Find("big").size);
			Assert.Equal(new byte[] { 7, 8 }, PackageTests.Bytes(q.Find("more")));
		}
	}
}
