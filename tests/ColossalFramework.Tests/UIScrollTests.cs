/*
 * Exercises UI controls by building them in code, acting through pointer helpers (MoveTo, Press,
 * Release, Click, Drag, Wheel) or by setting values, then asserting the positions, sizes, values
 * and colours that follow from each control's arithmetic. Some checks run frames and read back the
 * mesh that Frames returns. NewScrollbar builds the bar whose track and thumb the scroll tests
 * click and drag. RunUntil pumps PlayerLoop frames while a background download finishes. Through
 * IClassFixture, xUnit shares one PlayerFixture across the class's tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>Scrolling, the check box drop-down and the colour picker (used by a Person), the URI sprite and the exception panel.</summary>
	public class UIScrollTests : IClassFixture<PlayerFixture>
	{
		/// <summary>
		/// Vectors closer than a distance of 1e-3 count as equal, which absorbs float rounding from
		/// layout and matrix maths.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
		}

		/// <summary>
		/// Sums the absolute differences of all four channels and requires the total under 1e-4, so
		/// colours that come back through the HSB conversion still compare equal.
		/// </summary>
		static void Near(Color expected, Color actual)
		{
			Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 1e-4f, "expected " + expected + ", got " + actual);
		}

		/// <summary>
		/// A 10-wide bar of the given height. A track sprite fills it, and a 10x10 thumb is the
		/// track's child, so the thumb's relativePosition is measured from the track's top.
		/// </summary>
		static UIScrollbar NewScrollbar(ViewScope scope, string name, float height)
		{
			UIScrollbar bar = scope.Add<UIScrollbar>(name);
			bar.size = new Vector2(10, height);
			UISprite track = bar.AddUIComponent<UISprite>();
			track.spriteName = "track";
			track.size = bar.size;
			UISprite thumb = track.AddUIComponent<UISprite>();
			thumb.spriteName = "thumb";
			thumb.size = new Vector2(10, 10);
			bar.trackObject = track;
			bar.thumbObject = thumb;
			return bar;
		}

		[Fact]
		public void CheckboxDropDownOpensItsListBelowOrAboveTicksRowsAndClosesOnAClickOutside()
		{
			using (Person person = new Person("scroll1"))
			{
				UIPanel root = person.Add<UIPanel>("Root", 0, 0, 800, 600);
				UICheckboxDropDown dropDown = root.AddUIComponent<UICheckboxDropDown>();
				dropDown.size = new Vector2(150, 30);
				dropDown.relativePosition = new Vector3(100, 100);
				dropDown.atlas = person.scope.atlas;
				dropDown.listBackground = "bg";
				dropDown.checkedSprite = "on";
				dropDown.uncheckedSprite = "off";
				dropDown.listHeight = 60;
				UIButton trigger = dropDown.AddUIComponent<UIButton>();
				trigger.size = dropDown.size;
				dropDown.triggerButton = trigger;
				UIScrollbar template = NewScrollbar(person.scope, "Template", 40);
				template.relativePosition = new Vector3(700, 0);
				// The bar is handed over as a template: the popup's bar is asserted to be a
				// different object, so the drop-down uses a copy.
				dropDown.listScrollbar = template;

				dropDown.AddItem("a", false);
				dropDown.AddItem("b", true, "data b");
				dropDown.AddItem("c", false);
				dropDown.AddItem("d", false);
				Assert.Equal(new[] { "a", "b", "c", "d" }, dropDown.items);
				Assert.True(dropDown.GetChecked("b"));
				Assert.Equal("data b", dropDown.GetItemUserData(1));
				Assert.Null(dropDown.GetItemUserData(0));
				List<int> changed = new List<int>();
				dropDown.eventCheckedChanged += (c, i) => changed.Add(i);
				// Raises eventCheckedChanged with 0, the first entry in changed; opening the popup
				// later adds 0 and 1 for the ticked rows a and b, giving 0, 0, 1.
				dropDown.SetChecked("a", true);
				dropDown.SetItemUserData(0, 7);
				Assert.True(dropDown.GetChecked(0));
				Assert.Equal(7, dropDown.GetItemUserData(0));

				UIScrollablePanel popup = null;
				// Keeps the opened panel so the assertions can reach it; overridden is left as it
				// is.
				dropDown.eventDropdownOpen += (UICheckboxDropDown d, UIScrollablePanel p, ref bool overridden) => popup = p;
				int closed = 0;
				dropDown.eventAfterDropdownClose += d => closed++;
				person.Frames();
				person.Click(trigger);
				// under the root container, right below the control, cut to listHeight and focused, so it stays open
				Assert.Same(root, popup.parent);
				Assert.True(popup.hasFocus);
				// x is the control's 100, and y is 100 + 30, just under the 30-tall control; the
				// height is cut from the rows' 100 to listHeight 60.
				Near(new Vector3(100, 130), popup.relativePosition);
				Assert.Equal(60f, popup.height);
				UICheckBox[] rows = popup.components.OfType<UICheckBox>().ToArray();
				Assert.Equal(new[] { true, true, false, false }, rows.Select(r => r.isChecked));
				// Rows are 25 tall and stacked, so four need 4 x 25 = 100, more than the 60 shown,
				// which is why a scrollbar follows.
				Assert.Equal(new[] { 0f, 25f, 50f, 75f }, rows.Select(r => r.relativePosition.y));
				// four rows of 25 exceed 60: a copy of the scrollbar stands at the list's right edge, in step with it
				UIScrollbar bar = popup.verticalScrollbar;
				Assert.NotSame(template, bar);
				Assert.Same(root, bar.parent);
				Assert.False(bar.canFocus);
				// The bar is 10 wide, so its x is the popup's right edge minus 10; it shares the
				// popup's top of 130 and height of 60, and its range is the full 100 of rows.
				Near(new Vector3(popup.relativePosition.x + popup.width - 10, 130), bar.relativePosition);
				Assert.Equal(60f, bar.height);
				Assert.Equal(100f, bar.maxValue);
				// (120, 140) lies inside the popup, which starts at (100, 130) and is 60 tall; one
				// notch scrolls 10, moving the first row from 0 to -10.
				person.MoveTo(120, 140);
				person.Wheel(-1);
				Assert.Equal(10f, bar.value);
				Assert.Equal(-10f, rows[0].relativePosition.y);

				// clicking a row (once the pointer rests on it, its lit hover sprite takes it) ticks it and reports its
				// index (opening reported the rows ticked); clicks on the list or its scrollbar keep it, a click
				// elsewhere closes it and its scrollbar
				Assert.Equal(new[] { 0, 0, 1 }, changed);
				changed.Clear();
				person.MoveTo(rows[2]);
				person.Click(rows[2]);
				// A click on the copied bar's track must not count as outside the list, so closed
				// stays 0.
				person.Click(bar.trackObject);
				Assert.True(dropDown.GetChecked(2));
				Assert.Equal(new[] { 2 }, changed);
				Assert.Equal(0, closed);
				// The root lies outside both the popup and its bar, so this click closes the list:
				// closed becomes 1, the popup can no longer be found by name, and no scrollbar is
				// left under root.
				person.Click(root);
				Assert.Equal(1, closed);
				Assert.Null(root.Find<UIScrollablePanel>(popup.cachedName));
				Assert.DoesNotContain(root.components, c => c is UIScrollbar);

				// above the control, without a scrollbar when the list fits
				dropDown.listPosition = UICheckboxDropDown.PopupListPosition.Above;
				// With room for 200, the rows' 100 fit, so the popup is 100 tall and, above the
				// control at y 100, starts at 100 - 100 = 0.
				dropDown.listHeight = 200;
				person.Click(trigger);
				Near(new Vector3(100, 0), popup.relativePosition);
				Assert.Equal(100f, popup.height);
				Assert.Null(popup.verticalScrollbar);
				// Closing in code raises eventAfterDropdownClose too, which takes closed to 2.
				dropDown.ClosePopup();
				Assert.Equal(2, closed);
			}
		}

		[Fact]
		public void ScrollablePanelScrollsByWheelAndScrollbarAndClipsItsChildren()
		{
			using (Person person = new Person("scroll2"))
			{
				person.scope.atlas.AddTextures(ViewScope.Solid("row", 8, 8, Color.white));
				UIScrollablePanel panel = person.Add<UIScrollablePanel>("List", 10, 10, 100, 60);
				panel.clipChildren = true;
				// RectOffset takes left, right, top, bottom: 4 px of scroll room above the first
				// row and below the last, and 2 px to each side of the rows.
				panel.scrollPadding = new RectOffset(0, 0, 4, 4);
				panel.autoLayoutPadding = new RectOffset(2, 2, 0, 0);
				panel.autoLayoutDirection = LayoutDirection.Vertical;
				panel.autoLayout = true;
				UISprite[] rows = new UISprite[5];
				for (int i = 0; i < rows.Length; i++)
				{
					rows[i] = panel.AddUIComponent<UISprite>();
					rows[i].spriteName = "row";
					rows[i].size = new Vector2(96, 20);
				}
				// The fifth row sits at x 2 and y 4 + 4 x 20 = 84; the view is 2 + 96 = 98 wide
				// and 4 + 5 x 20 + 4 = 108 tall.
				Assert.Equal(new Vector3(2, 84), rows[4].relativePosition);
				Assert.Equal(new Vector2(98, 108), panel.CalculateViewSize());
				UIScrollbar bar = NewScrollbar(person.scope, "Bar", 60);
				bar.relativePosition = new Vector3(110, 10);
				panel.verticalScrollbar = bar;
				UIComponent thumb = bar.thumbObject;
				// The range is the 108 px of content and the scroll size is the 60 px panel, so
				// the thumb takes 60 x 60 / 108, about 33.3 px, of the 60 px track.
				Assert.Equal(108f, bar.maxValue);
				Assert.Equal(60f, bar.scrollSize);
				UITests.Near(60f * 60 / 108, thumb.height);

				person.Frames();
				// the wheel, on the panel (right of the rows) or bubbling up from a row, scrolls by 10 px a notch, up to the end
				person.MoveTo(109, 30);
				// x 109 is inside the panel (10 to 110) but right of the rows, which end at 10 + 2
				// + 96 = 108. One notch scrolls 10: the first row goes from 4 to -6 and the thumb
				// to 10 / 108 x 60, about 5.6.
				person.Wheel(-1);
				Assert.Equal(new Vector2(0, 10), panel.scrollPosition);
				Assert.Equal(new Vector3(2, -6), rows[0].relativePosition);
				Assert.Equal(10f, bar.value);
				UITests.Near(10f / 108 * 60, thumb.relativePosition.y);
				person.MoveTo(rows[1]);
				// Ten notches would make 100, but scrolling stops at 108 - 60 = 48.
				person.Wheel(-10);
				Assert.Equal(48f, panel.scrollPosition.y);
				Assert.Equal(48f, bar.value);
				person.MoveTo(109, 30);
				// Ten notches back would go below 0 and stop there, which returns the first row to
				// y 4.
				person.Wheel(10);
				Assert.Equal(Vector2.zero, panel.scrollPosition);
				Assert.Equal(new Vector3(2, 4), rows[0].relativePosition);

				// dragging the thumb 20 px down of the 60 px track scrolls 20/60 of 108
				person.MoveTo(115, 15);
				// (115, 15) is 5 px into the bar, which sits at (110, 10), so the press lands on
				// the thumb at the top of the track.
				person.Press();
				person.MoveTo(115, 35);
				// Moving 20 px of the 60 px track gives 20 / 60 x 108 = 36; the first row moves to
				// 4 - 36 = -32 and the thumb follows the pointer to 20.
				Assert.Equal(36f, bar.value);
				Assert.Equal(36f, panel.scrollPosition.y);
				Assert.Equal(new Vector3(2, -32), rows[0].relativePosition);
				UITests.Near(20f, thumb.relativePosition.y);
				// far past the end it stops; after the button is up, a drag from the track above the thumb does nothing
				person.MoveTo(115, 300);
				Assert.Equal(48f, panel.scrollPosition.y);
				person.Release();
				// At value 48 the thumb starts 48 / 108 x 60, about 26.7 px, into the track, so y
				// 15 is on the track above the thumb.
				person.Drag(115, 15, 115, 35);
				Assert.Equal(48f, panel.scrollPosition.y);

				// setting the scrollbar scrolls the panel; rows cut at the panel's edges, the first one wholly gone
				bar.value = 36;
				Mesh mesh = person.scope.Frames();
				// Following the bounds used below (x as pixel minus 400, y as 300 minus pixel,
				// both times kUnit), this keeps the vertices left of pixel 110, the panel's right
				// edge, which leaves out the scrollbar. Their y must stay between the panel's top
				// at 10 and its bottom at 70.
				Vector3[] inside = mesh.vertices.Where(v => v.x < (-400 + 110) * UITests.kUnit - 1e-4f).ToArray();
				UITests.Near((300 - 10) * UITests.kUnit, inside.Max(v => v.y));
				UITests.Near((300 - 70) * UITests.kUnit, inside.Min(v => v.y));
				Assert.DoesNotContain(inside, v => v.y > (300 - 10) * UITests.kUnit + 1e-4f);

				// a hidden row leaves the layout and shortens what there is to scroll, which pulls the rows back
				rows[0].Hide();
				// Without the first row the content is 108 - 20 = 88 and the end is 88 - 60 = 28,
				// so the scroll of 36 is pulled back to 28; the second row, now first at 4, shows
				// at 4 - 28.
				Assert.Equal(88f, bar.maxValue);
				Assert.Equal(28f, panel.scrollPosition.y);
				Assert.Equal(28f, bar.value);
				Assert.Equal(new Vector3(2, 4 - 28), rows[1].relativePosition);
			}
		}

		[Fact]
		public void ColorPickerPlacesItsIndicatorAndPicksFromTheField()
		{
			using (Person person = new Person("scroll3"))
			{
				UIPanel panel = person.Add<UIPanel>("Picker", 0, 0, 300, 200);
				UISlider hue = panel.AddUIComponent<UISlider>();
				hue.size = new Vector2(200, 20);
				hue.relativePosition = new Vector3(0, 150);
				hue.maxValue = 1;
				// A step of 0.125 splits the 0 to 1 hue range into eighths, so the 0.5 set later
				// is one of its steps.
				hue.stepSize = 0.125f;
				UITextureSprite field = panel.AddUIComponent<UITextureSprite>();
				field.size = new Vector2(200, 100);
				field.relativePosition = new Vector3(20, 20);
				field.texture = ViewScope.Solid("hsb", 4, 4, Color.white);
				Material shared = new Material(Shader.Find("UI/Default"));
				field.renderMaterial = shared;
				UISprite indicator = field.AddUIComponent<UISprite>();
				indicator.size = new Vector2(10, 10);
				// The object stays inactive while the picker is added and wired, so it becomes
				// active again only after the slider, field and indicator are assigned.
				panel.gameObject.SetActive(false);
				UIColorPicker picker = panel.gameObject.AddComponent<UIColorPicker>();
				picker.m_HueSlider = hue;
				picker.m_HSBField = field;
				picker.m_Indicator = indicator;
				panel.gameObject.SetActive(true);
				person.scope.Frames();
				// the field draws its texture with its own copy of the material
				Assert.NotSame(shared, field.renderMaterial);
				Assert.Contains(person.scope.view.GetComponent<MeshRenderer>().sharedMaterials, m => m.mainTexture == field.texture);

				List<Color> picked = new List<Color>();
				picker.eventColorUpdated += c => picked.Add(c);
				// red at half saturation and brightness: hue 0, the indicator's centre half across and half down
				picker.color = new Color(0.5f, 0.25f, 0.25f);
				Assert.Equal(0f, hue.value);
				Assert.Equal(new Vector3(95, 45), indicator.relativePosition);
				// The field is tinted with the bare hue at full saturation and brightness.
				Assert.Equal(new Color(1, 0, 0), field.renderMaterial.color);
				Assert.Equal(new Color(0.5f, 0.25f, 0.25f), picker.color);
				Assert.Equal(picker.color, picked.Last());

				// a click three quarters across and a quarter down the field (at 20,20 in the panel)
				picked.Clear();
				// In field coordinates this is (150, 25): saturation 150 / 200 = 0.75 and
				// brightness 1 - 25 / 100 = 0.75. Red is therefore 0.75 and the others 0.75 x (1 -
				// 0.75) = 0.1875; the indicator centres there, at (145, 20) after subtracting 5.
				person.MoveTo(20 + 150, 20 + 25);
				person.Press();
				Assert.Equal(new Vector3(145, 20), indicator.relativePosition);
				Color expected = new Color(0.75f, 0.1875f, 0.1875f);
				Near(expected, picker.color);
				Near(expected, picked.Single());
				// moving without the button picks nothing; the hue slider recolours at the same place
				person.Release();
				person.MoveTo(30, 30);
				Assert.Single(picked);
				// Hue 0.5 is cyan; the same saturation and brightness give (0.1875, 0.75, 0.75).
				hue.value = 0.5f;
				Near(new Color(0.1875f, 0.75f, 0.75f), picker.color);
				Assert.Equal(new Color(0, 1, 1), field.renderMaterial.color);
			}
		}

		/// <summary>
		/// Bitmap rows run top to bottom, so row height - 1 is the bottom-left pixel; the other
		/// pixels stay the new bitmap's transparent black.
		/// </summary>
		static byte[] Png(int width, int height, System.Drawing.Color bottomLeft)
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.SetPixel(0, height - 1, bottomLeft);
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Runs up to 300 frames, 10 ms apart (about 3 s), stopping once done is true. It asserts
		/// nothing itself, so a download that never ends surfaces as a failed assertion afterwards.
		/// </summary>
		static void RunUntil(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void UriSpriteShowsTheLoadingThenTheDownloadedOrTheErrorImage()
		{
			byte[] png = Png(6, 3, System.Drawing.Color.FromArgb(255, 255, 0, 0));
			// Only /img.png has content; this function gives null for any other path.
			using (LocalServer server = new LocalServer(path => path == "/img.png" ? png : null))
			using (ViewScope scope = new ViewScope("scroll4"))
			using (LogCapture log = new LogCapture())
			{
				UIUriSprite sprite = scope.Add<UIUriSprite>("Uri");
				sprite.size = new Vector2(40, 40);
				sprite.renderMaterial = new Material(Shader.Find("UI/Default"));
				Texture2D loading = ViewScope.Solid("loading", 2, 2, new Color(0.5f, 0.5f, 0.5f));
				Texture2D error = ViewScope.Solid("error", 3, 3, Color.black);
				sprite.loadingImage = loading;
				sprite.errorImage = error;
				sprite.autoResize = true;
				scope.Frames(1);
				Assert.Same(loading, sprite.texture);

				// The loading image stays while the download runs off the frame loop, so frames
				// are pumped until the texture changes.
				sprite.url = server.prefix + "img.png";
				Assert.Same(loading, sprite.texture);
				RunUntil(() => sprite.texture != loading);
				Texture2D image = sprite.texture;
				// autoResize gives the sprite the image's own 6 x 3 size.
				Assert.Equal(new Vector2(6, 3), new Vector2(image.width, image.height));
				Assert.Equal(new Vector2(6, 3), sprite.size);
				// Texture rows count from the bottom, so (0, 0) is the red pixel set in the PNG;
				// its neighbour is all zeros, which equals white times 0.
				Assert.Equal(Color.red, image.GetPixel(0, 0));
				Assert.Equal(Color.white * 0, image.GetPixel(1, 0));
				Mesh mesh = scope.Frames(1);
				Assert.Equal(4, mesh.vertices.Length);
				Assert.Same(image, scope.view.GetComponent<MeshRenderer>().sharedMaterials[0].mainTexture);

				// Nothing is served for this path: the error image follows the loading one, the
				// size keeps the earlier 6 x 3, and an error appears in the log with the Log type
				// prefix.
				sprite.url = server.prefix + "missing.png";
				Assert.Same(loading, sprite.texture);
				RunUntil(() => sprite.texture != loading);
				Assert.Same(error, sprite.texture);
				Assert.Equal(new Vector2(6, 3), sprite.size);
				Assert.Contains("Log: Error downloading image", log.text);
			}
		}

		[Fact]
		public void ForwardedExceptionsShowTheLibrarysExceptionPanelOneAfterAnother()
		{
			using (ViewScope scope = new ViewScope("scroll5", "IconWarning", "IconError"))
			{
				GameObject library = new GameObject("Library");
				GameObject panelObject = new GameObject("ExceptionPanel");
				panelObject.transform.parent = library.transform;
				UIPanel panel = panelObject.AddComponent<UIPanel>();
				UILabel title = panel.AddUIComponent<UILabel>();
				UILabel message = panel.AddUIComponent<UILabel>();
				UISprite icon = panel.AddUIComponent<UISprite>();
				// Maps the keys title, message and img to the two labels' text and the icon's
				// spriteName; the assertions read these targets to see what the panel was given.
				BindPropertyByKey bind = panelObject.AddComponent<BindPropertyByKey>();
				foreach (var pair in new[] { Tuple.Create("title", (Component)title, "text"), Tuple.Create("message", (Component)message, "text"), Tuple.Create("img", (Component)icon, "spriteName") })
					bind.bindings.Add(new BindPropertyByKey.BindingInfo { key = pair.Item1, target = new BindingReference { component = pair.Item2, memberName = pair.Item3 } });
				UIPanel effect = scope.Add<UIPanel>("Dim");
				scope.view.panelsLibraryModalEffect = effect;
				scope.view.panelsLibrary = library.AddComponent<UIDynamicPanels>();
				// the library's panels move into the view, hidden, and are found by name
				Assert.Same(panel, UIView.library.Get("ExceptionPanel"));
				Assert.Null(UIView.library.Get("Other"));
				Assert.Same(scope.view.transform, panel.transform.parent);
				Assert.False(panel.isVisible);
				// The effect is hidden now, so its being visible later shows that opening the
				// panel turned it on.
				effect.Hide();

				// Both exceptions are queued; the first has no inner exception, so its details
				// read No details, and it gets the warning icon.
				UIView.ForwardException(new GameHandledException("Disk full"));
				UIView.ForwardException(new InvalidOperationException("Broken", new Exception("root cause")));
				scope.Frames(2);
				Assert.True(panel.isVisible);
				Assert.True(effect.isVisible);
				Assert.Same(panel, UIView.GetModalComponent());
				// The panel is drawn above the dimming effect.
				Assert.True(panel.zOrder > effect.zOrder);
				Assert.Equal(Locale.Get("EXCEPTION_TITLE"), title.text);
				Assert.Equal("Disk full [ColossalFramework.GameHandledException]\n\nDetails:\nNo details", message.text);
				Assert.Equal("IconWarning", icon.spriteName);

				// closing it hides it; the next frame shows the next exception with the error icon
				UIView.PopModal();
				// Closing hides both the panel and the effect; the second exception waits for the
				// next frame.
				Assert.False(panel.isVisible);
				Assert.False(effect.isVisible);
				scope.Frames(1);
				Assert.Same(panel, UIView.GetModalComponent());
				// The second exception's details begin with its inner exception, and it gets the
				// error icon.
				Assert.StartsWith("Broken [System.InvalidOperationException]\n\nDetails:\nSystem.Exception: root cause", message.text);
				Assert.Equal("IconError", icon.spriteName);
				// With nothing left queued, the next frame leaves the panel hidden and no modal
				// component.
				UIView.PopModal();
				scope.Frames(1);
				Assert.False(panel.isVisible);
				Assert.Null(UIView.GetModalComponent());
			}
		}
	}
}
