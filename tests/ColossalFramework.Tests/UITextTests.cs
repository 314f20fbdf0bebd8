using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// Text through UIView frames, with a 16-pixel dynamic font on 20-pixel lines (the stand-in's glyphs: 8 pixels
	/// wide, 12 above the baseline and 4 below). Positions are checked in view pixels from the upper left corner.
	/// The player fixture registers the internal calls that UITextField reaches through PlatformService.
	/// </summary>
	public class UITextTests : IClassFixture<PlayerFixture>
	{
		static readonly Color32 kWhite = new Color32(255, 255, 255, 255), kRed = new Color32(255, 0, 0, 255), kBlue = new Color32(0, 0, 255, 255);

		internal static UIDynamicFont NewFont(ViewScope scope)
		{
			UIDynamicFont font = ScriptableObject.CreateInstance<UIDynamicFont>();
			font.baseFont = new Font("Test");
			font.size = 16;
			font.lineHeight = 20;
			scope.view.defaultFont = font;
			return font;
		}

		// The vertices (in drawing order) that the view's mesh draws with the material.
		static Vector3[] Drawn(ViewScope scope, Mesh mesh, Material material, out Color32[] colors, out Vector2[] uvs)
		{
			int submesh = Array.IndexOf(scope.view.GetComponent<MeshRenderer>().sharedMaterials, material);
			int[] used = submesh < 0 ? new int[0] : mesh.GetTriangles(submesh).Distinct().OrderBy(i => i).ToArray();
			colors = used.Select(i => mesh.colors32[i]).ToArray();
			uvs = used.Select(i => mesh.uv[i]).ToArray();
			return used.Select(i => mesh.vertices[i]).ToArray();
		}

		static Vector3[] Drawn(ViewScope scope, Material material, out Color32[] colors)
		{
			Vector2[] uvs;
			return Drawn(scope, scope.Frames(), material, out colors, out uvs);
		}

		static Vector3[] Drawn(ViewScope scope, Material material)
		{
			Color32[] colors;
			return Drawn(scope, material, out colors);
		}

		// A vertex at (x, y) pixels from the view's upper left corner (800x600, 300 pixels a unit).
		static void At(float x, float y, Vector3 vertex)
		{
			Assert.InRange(vertex.x * 300f + 400f, x - 0.01f, x + 0.01f);
			Assert.InRange(300f - vertex.y * 300f, y - 0.01f, y + 0.01f);
		}

		[Fact]
		public void LabelRendersPrefixTextAndSuffixAlignedPaddedAndSized()
		{
			using (ViewScope scope = new ViewScope("text1"))
			{
				UIDynamicFont font = NewFont(scope);
				UILabel label = scope.Add<UILabel>("Label");
				List<string> changes = new List<string>();
				label.eventTextChanged += (c, t) => changes.Add(t);
				label.padding = new RectOffset(4, 6, 2, 4);
				label.prefix = "$";
				label.suffix = "!";
				label.text = "12 ab";
				Assert.Equal(new[] { "$", "$!", "$12 ab!" }, changes);
				Vector3[] v = Drawn(scope, font.material);
				// autoSize: seven characters of 8 pixels on one line of 20, plus the padding; the space draws nothing
				Assert.Equal(new Vector2(66, 26), label.size);
				Assert.Equal(6 * 4, v.Length);
				At(4, 2, v[0]);
				At(12, 18, v[2]);
				At(4 + 6 * 8, 2, v[20]);

				// a fixed size: right-aligned and vertically centred inside the padding
				label.autoSize = false;
				label.size = new Vector2(100, 40);
				label.textAlignment = UIHorizontalAlignment.Right;
				label.verticalAlignment = UIVerticalAlignment.Middle;
				v = Drawn(scope, font.material);
				At(94 - 56, 2 + 7, v[0]);

				// autoHeight wraps at the width ("$12 " | "ab!"), aligns each line and grows to the two lines
				label.verticalAlignment = UIVerticalAlignment.Top;
				label.wordWrap = true;
				label.autoHeight = true;
				label.width = 50;
				v = Drawn(scope, font.material);
				Assert.Equal(new Vector2(50, 46), label.size);
				At(4 + 16, 2, v[0]);
				At(4 + 16, 22, v[12]);
			}
		}

		[Fact]
		public void ButtonDrawsItsTextInTheColourOfItsStateOverItsSprite()
		{
			using (ViewScope scope = new ViewScope("text2", "n"))
			{
				UIDynamicFont font = NewFont(scope);
				UIButton button = scope.Add<UIButton>("Button");
				button.size = new Vector2(100, 40);
				button.normalBgSprite = "n";
				button.textPadding = new RectOffset(5, 5, 4, 4);
				button.textColor = kBlue;
				button.hoveredTextColor = kRed;
				button.text = "OK";
				Color32[] colors;
				Vector3[] v = Drawn(scope, font.material, out colors);
				// the sprite's draw call comes first, the text's over it
				Assert.Equal(new Material[] { scope.atlas.material, font.material }, scope.view.GetComponent<MeshRenderer>().sharedMaterials);
				Assert.Equal(8, v.Length);
				// centred in 90 x 32 pixels: (90 - 16) / 2 and (32 - 20) / 2 after the padding
				At(5 + 37, 4 + 6, v[0]);
				Assert.All(colors, c => Assert.Equal(kBlue, c));

				button.OnMouseEnter(new UIMouseEventParameter(button));
				Drawn(scope, font.material, out colors);
				Assert.All(colors, c => Assert.Equal(kRed, c));
				button.textHorizontalAlignment = UIHorizontalAlignment.Right;
				v = Drawn(scope, font.material);
				At(95 - 16, 4 + 6, v[0]);
			}
		}

		[Fact]
		public void TextFieldDrawsTextCursorAndSelectionMasksPasswordsAndLimitsInput()
		{
			using (ViewScope scope = new ViewScope("text3", "bg", "sel"))
			{
				scope.view.gameObject.AddComponent<UIInput>();
				UIDynamicFont font = NewFont(scope);
				UITextField field = scope.Add<UITextField>("Field");
				field.size = new Vector2(100, 24);
				field.padding = new RectOffset(2, 2, 2, 2);
				field.normalBgSprite = "bg";
				field.selectionSprite = "sel";
				field.horizontalAlignment = UIHorizontalAlignment.Left;
				field.maxLength = 5;
				field.numericalOnly = true;
				field.text = "1234567";
				Assert.Equal("12345", field.text);
				field.text = "12";
				scope.Frames();
				field.Focus();
				field.MoveToEnd();
				// typed keys reach the focused field; the mouse stays off the screen
				Input.mousePosition = new Vector3(-1, -1);
				Input.inputString = "3x45";
				scope.Frames(1);
				Input.inputString = "6";
				scope.Frames(1);
				Assert.Equal("12345", field.text);
				Input.mousePosition = Vector3.zero;

				Color32[] colors;
				Vector2[] uvs;
				Mesh mesh = scope.Frames();
				Vector3[] glyphs = Drawn(scope, mesh, font.material, out colors, out uvs);
				Assert.Equal(5 * 4, glyphs.Length);
				At(2, 2, glyphs[0]);
				At(2 + 4 * 8, 2, glyphs[16]);
				Assert.Equal(5, uvs.Where((uv, i) => i % 4 == 0).Distinct().Count());
				// the background, then the cursor after the last character
				Vector3[] quads = Drawn(scope, mesh, scope.atlas.material, out colors, out uvs);
				Assert.Equal(8, quads.Length);
				At(2 + 5 * 8, 2, quads[4]);

				// a selection hides the cursor and covers characters 1 and 2
				field.selectionStart = 1;
				field.selectionEnd = 3;
				quads = Drawn(scope, scope.atlas.material);
				Assert.Equal(8, quads.Length);
				At(2 + 8, 2, quads[4]);
				At(2 + 24, 22, quads[6]);

				// a password shows five of the same mask glyph
				field.isPasswordField = true;
				mesh = scope.Frames();
				Drawn(scope, mesh, font.material, out colors, out uvs);
				Assert.Single(uvs.Where((uv, i) => i % 4 == 0).Distinct());
				Assert.Equal(5 * 4, uvs.Length);
			}
		}

		[Fact]
		public void MarkupColoursTheGlyphsItWrapsAndDrawsSpritesInline()
		{
			using (ViewScope scope = new ViewScope("text4", "icon"))
			{
				UIDynamicFont font = NewFont(scope);
				UILabel label = scope.Add<UILabel>("Label");
				label.processMarkup = true;
				label.disabledTextColor = kBlue;
				label.text = "a[color #ff0000]bc[/color]d [sprite icon]";
				Color32[] colors;
				Vector3[] v = Drawn(scope, font.material, out colors);
				Assert.Equal(4 * 4, v.Length);
				Assert.Equal(new[] { kWhite, kRed, kRed, kWhite }, colors.Where((c, i) => i % 4 == 0));
				At(24, 0, v[12]);
				// the sprite follows "d ", a square of the line height in the label's own buffer
				Mesh mesh = scope.Frames(1);
				Vector2[] uvs;
				Vector3[] sprite = Drawn(scope, mesh, scope.atlas.material, out colors, out uvs);
				Assert.Equal(4, sprite.Length);
				At(40, 0, sprite[0]);
				At(60, 20, sprite[2]);
				Assert.Equal(scope.atlas["icon"].region, new Rect(uvs[3].x, uvs[3].y, uvs[1].x - uvs[3].x, uvs[1].y - uvs[3].y));
				Assert.Equal(new Vector2(60, 20), label.size);

				// a disabled label overrides the markup colour; without markup the tags are text
				label.isEnabled = false;
				Drawn(scope, font.material, out colors);
				Assert.All(colors, c => Assert.Equal(kBlue, c));
				label.processMarkup = false;
				Assert.Equal(label.text.Length - 3, Drawn(scope, font.material).Length / 4);
			}
		}

		[Fact]
		public void GraphDrawsCurvesAxesGridAndNumberLabels()
		{
			using (ViewScope scope = new ViewScope("text5", "bg"))
			{
				UIDynamicFont font = NewFont(scope);
				UIGraph graph = scope.Add<UIGraph>("Graph");
				graph.size = new Vector2(200, 100);
				graph.spriteName = "bg";
				graph.MaxLabels = 3;
				graph.TextColor = kRed;
				graph.AddCurve("c", "CURVE", new float[] { 0, 40, 100 }, 1f, kBlue);
				Color32[] colors;
				Vector3[] glyphs = Drawn(scope, font.material, out colors);
				// a step of 10 gives 10 intervals, more than MaxLabels - 1, so it grows to 50: "0", "50", "100"
				Assert.Equal(6 * 4, glyphs.Length);
				Assert.All(colors, c => Assert.Equal(kRed, c));
				// each label sits 8 pixels above its value's height, the graph band being 10..90 pixels from the top
				At(0, 82, glyphs[0]);
				At(0, 42, glyphs[4]);
				At(8, 2, glyphs[16]);
				// two axes, three grid lines, and per curve segment a quad and a joint square
				Assert.Equal((2 + 3 + 2 * 2) * 4, Drawn(scope, scope.atlas.material, out colors).Length);
				Assert.Equal(4 * 4, colors.Count(c => c.Equals(kBlue)));
			}
		}

		[Fact]
		public void ChangingTheLanguageRetextsTheComponentsThatHaveALocaleID()
		{
			using (TempDir dir = new TempDir())
			using (ViewScope scope = new ViewScope("text6"))
			{
				foreach (string language in new[] { "it", "es" })
				{
					Locale locale = new Locale();
					locale.AddLocalizedString(new Locale.Key("GREETING"), language == "it" ? "Ciao" : "Hola amigos");
					using (FileStream stream = File.Create(dir[language + ".locale"]))
						DataSerializer.Serialize(stream, DataSerializer.Mode.File, Locale.FORMAT_VERSION, locale);
				}
				UIDynamicFont font = NewFont(scope);
				LocaleManager.instance.LoadLocale(dir["it.locale"]);
				UIPanel panel = scope.Add<UIPanel>("Panel");
				UILabel greeting = panel.AddUIComponent<UILabel>();
				greeting.localeID = "GREETING";
				UIButton plain = panel.AddUIComponent<UIButton>();
				plain.size = new Vector2(100, 30);
				plain.text = "Fixed";
				Assert.Equal("Ciao", greeting.text);
				Assert.Equal(4 + 5, Drawn(scope, font.material).Length / 4);

				LocaleManager.instance.LoadLocale(dir["es.locale"]);
				Assert.Equal("Hola amigos", greeting.text);
				Assert.Equal("Fixed", plain.text);
				Assert.Equal(10 + 5, Drawn(scope, font.material).Length / 4);
			}
		}

		[Fact]
		public void RendererClipsWrapsTabsShadesAndFollowsTextureRebuilds()
		{
			using (ViewScope scope = new ViewScope("text8"))
			{
				UIDynamicFont font = NewFont(scope);
				UILabel label = scope.Add<UILabel>("Label");
				label.autoSize = false;
				label.size = new Vector2(40, 30);
				// one line fits the height and five glyphs its width
				label.text = "abcdefgh\nxyz";
				Vector3[] v = Drawn(scope, font.material);
				Assert.Equal(5 * 4, v.Length);

				// a tab goes to the next stop, else to the next multiple of tabSize
				label.size = new Vector2(200, 20);
				label.text = "a\tb\tc";
				label.tabStops.Add(30);
				label.Invalidate();
				v = Drawn(scope, font.material);
				At(30, 0, v[4]);
				At(48, 0, v[8]);

				// gradient: the lower edge takes bottomColor; a shadow and a four-sided outline come before each glyph
				label.text = "a";
				label.useGradient = true;
				label.bottomColor = kBlue;
				label.useDropShadow = true;
				label.dropShadowColor = kRed;
				label.dropShadowOffset = new Vector2(1, -1);
				label.useOutline = true;
				label.outlineSize = 2;
				Color32[] colors;
				v = Drawn(scope, font.material, out colors);
				Assert.Equal(6 * 4, v.Length);
				At(1, 1, v[0]);
				Assert.Equal(kRed, colors[0]);
				At(-2, 0, v[4]);
				At(0, 2, v[16]);
				Assert.Equal(new[] { kWhite, kWhite, kBlue, kBlue }, colors.Skip(20));

				// many large glyphs outgrow the font texture; its rebuild moves the glyphs already drawn, and the
				// label that drew them draws again with their new place
				Vector2[] uvs;
				Mesh mesh = scope.Frames();
				Drawn(scope, mesh, font.material, out colors, out uvs);
				UILabel big = scope.Add<UILabel>("Big");
				big.textScale = 8f;
				big.text = "ABCDEFGHIJ";
				mesh = scope.Frames();
				Vector2[] after;
				Drawn(scope, mesh, font.material, out colors, out after);
				CharacterInfo info;
				Assert.True(font.baseFont.GetCharacterInfo('a', out info, 16, FontStyle.Normal));
				Assert.NotEqual(uvs[20], after[20]);
				Assert.Equal(info.uvTopLeft, after[20]);
			}
		}
	}
}
