/*
 * Exercises the ColossalFramework UI library end to end. Each test builds a view inside a
 * ViewScope, adds components, sets properties or calls mouse handlers directly, then checks either
 * component state or the single mesh the view rebuilds when frames are run. Mesh positions are
 * checked in world units, with the view's centre as origin, x growing right and y growing up, so a
 * pixel offset x, y from the top left becomes (-400 + x, 300 - y) times kUnit. ViewScope owns the
 * view, its camera and a solid-sprite atlas, and its Dispose clears the focus and modal stack that
 * UIView shares between tests. The binding test adds a Receiver model and checks event, property
 * and search bindings against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColossalFramework.DataBinding;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// A UIView with its camera on one GameObject (800x600 screen, fixedHeight 600: one pixel is 1/300 unit),
	/// and an atlas of solid sprites; destroyed at the end with the shared focus and modal state cleared.
	/// </summary>
	public sealed class ViewScope : IDisposable
	{
		public readonly UIView view;
		public readonly UITextureAtlas atlas;

		public ViewScope(string tag, params string[] sprites)
		{
			// the GameObject stays inactive while the camera and UIView are added, so the view's
			// tag and camera are set before activation enables it; the tag is what UIView.GetView
			// and Find look it up by
			GameObject go = new GameObject("View " + tag);
			go.SetActive(false);
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			view = go.AddComponent<UIView>();
			view.uiTag = tag;
			view.uiCamera = camera;
			go.SetActive(true);
			// the atlas becomes the view's default, so components without an atlas of their own
			// draw from it, as the panel and icon in the first test do
			atlas = NewAtlas("Atlas " + tag, sprites);
			view.defaultAtlas = atlas;
		}

		public static UITextureAtlas NewAtlas(string name, params string[] sprites)
		{
			UITextureAtlas atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
			atlas.name = name;
			atlas.material = new Material(Shader.Find("UI/Default")) { name = name, mainTexture = new Texture2D(1, 1) };
			// AddTextures is skipped when no sprite names are given, leaving the atlas with no
			// sprites
			if (sprites.Length > 0)
				atlas.AddTextures(sprites.Select(s => Solid(s, 8, 8, Color.white)).ToArray());
			return atlas;
		}

		public static Texture2D Solid(string name, int width, int height, Color color)
		{
			Texture2D texture = new Texture2D(width, height) { name = name };
			// the colour array has width * height entries, e.g. 16 * 8 = 128 for the red sprite in
			// the template test
			texture.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
			return texture;
		}

		public T Add<T>(string name) where T : UIComponent
		{
			// the component is added at the view's top level, so its transform parent is the
			// view's; children are added with AddUIComponent on the component itself
			T component = (T)view.AddUIComponent(typeof(T));
			component.name = name;
			return component;
		}

		public Mesh Frames(int count = 3)
		{
			// runs PlayerLoop.RunFrame count times and returns the mesh held by the view's
			// MeshFilter; the tests use three frames after building a tree and one after a single
			// change
			for (int i = 0; i < count; i++)
				PlayerLoop.RunFrame();
			return view.GetComponent<MeshFilter>().sharedMesh;
		}

		public void Dispose()
		{
			// UIView's modal stack and focus are static and outlive the view, so they are cleared
			// first; otherwise a later test would start with a modal component or a focused object
			// already destroyed
			UIView.PopAllModal();
			UIView.SetFocus(null);
			UnityEngine.Object.DestroyImmediate(view.gameObject);
		}
	}

	public class UITests
	{
		/// <summary>
		/// one screen pixel in world units; e.g. 10 px right of the left edge is (-400 + 10) / 300
		/// = -1.3
		/// </summary>
		internal const float kUnit = 1f / 300f;

		static Rect UVBounds(Mesh mesh, int first, int count)
		{
			// returns the UV rectangle spanned by count vertices starting at first; with count 4
			// that is one quad's texture region, directly comparable with an atlas sprite's region
			Vector2[] uv = mesh.uv.Skip(first).Take(count).ToArray();
			float x = uv.Min(u => u.x), y = uv.Min(u => u.y);
			return new Rect(x, y, uv.Max(u => u.x) - x, uv.Max(u => u.y) - y);
		}

		internal static void Near(float expected, float actual)
		{
			// an absolute tolerance of 0.0001, far below one pixel of about 0.0033 units
			Assert.InRange(actual, expected - 1e-4f, expected + 1e-4f);
		}

		/// <summary>
		/// the view is found by its tag, components by name anywhere under it, and each drawn
		/// component adds one quad to the mesh
		/// </summary>
		[Fact]
		public void ViewRegistersFindsAndRendersItsTreeIntoOneMesh()
		{
			using (ViewScope scope = new ViewScope("ui1", "bg", "icon"))
			{
				Assert.Same(scope.view, UIView.GetView("ui1"));
				UIPanel panel = scope.Add<UIPanel>("Root");
				panel.size = new Vector2(100, 50);
				panel.relativePosition = new Vector3(10, 20);
				panel.backgroundSprite = "bg";
				UISprite icon = panel.AddUIComponent<UISprite>();
				icon.name = "Icon";
				icon.spriteName = "icon";
				icon.size = new Vector2(16, 16);
				UIPanel other = scope.Add<UIPanel>("Other");
				other.size = new Vector2(30, 30);
				other.atlas = ViewScope.NewAtlas("Second", "bg");
				other.backgroundSprite = "bg";

				Assert.Same(scope.view.transform, panel.transform.parent);
				Assert.Same(panel, icon.parent);
				Assert.Same(icon, UIView.Find("Icon"));
				Assert.Same(icon, UIView.Find<UISprite>("ui1", "Icon"));
				Assert.Same(other, scope.view.FindUIComponent("Other"));
				Assert.Null(UIView.Find<UIPanel>("Icon"));

				Mesh mesh = scope.Frames();
				Assert.Equal(3, scope.view.renderedComponentsCount);
				// three quads at 4 vertices each give 12 vertices; totalTriangles counts 2 per
				// quad, while the first submesh holds 12 indices, 3 for each triangle of the two
				// quads sharing the first atlas
				Assert.Equal(12, mesh.vertices.Length);
				Assert.Equal(6, scope.view.totalTriangles);
				// panel and icon share the first atlas: one draw call; the second atlas opens another
				Assert.Equal(2, scope.view.totalDrawCalls);
				Assert.Equal(2, mesh.subMeshCount);
				Assert.Equal(12, mesh.GetTriangles(0).Length);
				Assert.True(icon.renderOrder > panel.renderOrder && other.renderOrder > icon.renderOrder);
				// the panel's upper left corner: 10 px right of the view's left edge, 20 px below its top
				Near((-400 + 10) * kUnit, mesh.vertices[0].x);
				Near((300 - 20) * kUnit, mesh.vertices[0].y);
				// vertex 2 is the lower right corner, 100 px across and 50 px down from vertex 0;
				// each quad's vertices run upper left, upper right, lower right, lower left
				Near((-400 + 110) * kUnit, mesh.vertices[2].x);
				Near((300 - 70) * kUnit, mesh.vertices[2].y);
				// vertices 4 to 7 are the icon's quad, drawn second, so their UVs cover the icon
				// sprite's region
				Assert.Equal(scope.atlas["icon"].region, UVBounds(mesh, 4, 4));

				// a hidden subtree is not drawn; nothing changes until the view is invalidated
				panel.isVisible = false;
				// isVisible reflects the parents as well, while isVisibleSelf keeps the icon's own
				// flag
				Assert.False(icon.isVisible);
				Assert.True(icon.isVisibleSelf);
				mesh = scope.Frames(1);
				// only the other panel is left: one quad from the second atlas, one draw call
				Assert.Equal(4, mesh.vertices.Length);
				Assert.Equal(1, scope.view.totalDrawCalls);

				// a camera on another object renders the view as well
				Camera elsewhere = new GameObject("Camera ui1").AddComponent<Camera>();
				scope.view.uiCamera = elsewhere;
				// the view's own camera is removed, so the frame below runs with only the assigned
				// camera; with both panels hidden the rebuilt mesh is empty
				UnityEngine.Object.DestroyImmediate(scope.view.GetComponent<Camera>());
				other.isVisible = false;
				Assert.Empty(scope.Frames(1).vertices);
				// the extra camera is on its own GameObject outside ViewScope, so it is destroyed
				// here
				UnityEngine.Object.DestroyImmediate(elsewhere.gameObject);
			}
		}

		/// <summary>
		/// sprites flip their UVs and fill a fraction of their quad; panels with autoLayout place
		/// visible children in rows or columns from a chosen corner
		/// </summary>
		[Fact]
		public void SpritesFlipAndFillAndPanelsLayOutTheirChildren()
		{
			using (ViewScope scope = new ViewScope("ui2", "bg", "s"))
			{
				UISprite sprite = scope.Add<UISprite>("Sprite");
				sprite.spriteName = "s";
				sprite.size = new Vector2(100, 40);
				sprite.flip = UISpriteFlip.FlipHorizontal;
				sprite.fillAmount = 0.25f;
				Mesh mesh = scope.Frames();
				Rect region = scope.atlas["s"].region;
				// flipped: the upper left vertex shows the region's right edge
				Assert.Equal(new Vector2(region.xMax, region.yMax), mesh.uv[0]);
				// a quarter filled from the left: the right edge moved 75 px in, its UVs a quarter of the way
				Near(-400 * kUnit + 25 * kUnit, mesh.vertices[1].x);
				// flipped, the left edge maps to region.xMax, so a quarter of the width ends at
				// xMax - 0.25 * width rather than xMin + 0.25 * width
				Near(region.xMax - region.width * 0.25f, mesh.uv[1].x);
				// a vertical fill of 0.25 keeps a quarter of the 40 px height, 10 px
				sprite.fillDirection = UIFillDirection.Vertical;
				sprite.invertFill = true;
				mesh = scope.Frames(1);
				// vertical, inverted: grows from the top, so the bottom edge rises to 10 px below the top
				Near((300 - 10) * kUnit, mesh.vertices[3].y);

				UIPanel panel = scope.Add<UIPanel>("Layout");
				panel.size = new Vector2(130, 200);
				panel.backgroundSprite = "bg";
				// the first child starts at padding plus layout padding, 4 + 2 = 6 on each axis
				panel.padding = new RectOffset(4, 4, 4, 4);
				panel.autoLayoutPadding = new RectOffset(2, 2, 2, 2);
				panel.wrapLayout = true;
				UIComponent[] children = new UIComponent[3];
				for (int i = 0; i < 3; i++)
				{
					children[i] = panel.AddUIComponent<UIPanel>();
					children[i].size = new Vector2(50, 20);
				}
				// setting autoLayout after the children exist lays them out at once, as the
				// asserts right after show
				panel.autoLayout = true;
				Assert.Equal(new Vector3(6, 6), children[0].relativePosition);
				// the second child follows at 6 + 50 + 2 + 2 = 60
				Assert.Equal(new Vector3(60, 6), children[1].relativePosition);
				// a third in the same row would end at 114 + 50 = 164, past the 126 px inner
				// width, so with wrapLayout it moves to the next row at 6 + 20 + 2 + 2 = 30
				Assert.Equal(new Vector3(6, 30), children[2].relativePosition);
				// from the top right, the first slot is 130 - 4 - 2 - 50 = 74 from the left; the
				// asserts show the last child takes it and the first child wraps to the second row
				panel.autoLayoutStart = LayoutStart.TopRight;
				Assert.Equal(new Vector3(74, 6), children[2].relativePosition);
				Assert.Equal(new Vector3(74, 30), children[0].relativePosition);
				panel.autoLayoutDirection = LayoutDirection.Vertical;
				panel.autoLayoutStart = LayoutStart.TopLeft;
				// vertically the children stack 20 + 2 + 2 = 24 px apart: 6, 30, 54
				Assert.Equal(new Vector3(6, 54), children[2].relativePosition);
				children[1].isVisible = false;
				// a hidden child gets no slot, so the third moves up to the second one's place
				Assert.Equal(new Vector3(6, 30), children[2].relativePosition);
				panel.autoFitChildrenVertically = true;
				// the panel's height becomes 50, the bottom edge of the lowest visible child at 30
				// + 20
				Assert.Equal(50f, panel.height);
				mesh = scope.Frames(1);
				// the sprite and the panel's background; the children have no sprite
				Assert.Equal(8, mesh.vertices.Length);
			}
		}

		/// <summary>
		/// a button draws the sprite of its current state, and check boxes toggle, respect readOnly
		/// and act as a radio group when they share a group
		/// </summary>
		[Fact]
		public void ButtonsDrawTheirStateAndCheckBoxesToggle()
		{
			using (ViewScope scope = new ViewScope("ui3", "n", "h", "p", "f", "mark"))
			{
				UIButton button = scope.Add<UIButton>("Button");
				button.size = new Vector2(40, 20);
				button.normalBgSprite = "n";
				button.hoveredBgSprite = "h";
				button.pressedBgSprite = "p";
				button.focusedBgSprite = "f";
				// each call runs three frames and reads the UV rectangle of the first quad, the
				// button's background
				Func<Rect> shown = () => UVBounds(scope.Frames(), 0, 4);
				Assert.Equal(scope.atlas["n"].region, shown());
				button.OnMouseEnter(new UIMouseEventParameter(button));
				Assert.Equal(scope.atlas["h"].region, shown());
				// the left press turns the hovered state into Pressed and gives the button focus,
				// which the state after leaving shows
				button.OnMouseDown(new UIMouseEventParameter(button, UIMouseButton.Left, 0, default(Ray), Vector2.zero, Vector2.zero, 0f));
				Assert.Equal(UIButton.ButtonState.Pressed, button.state);
				Assert.Equal(scope.atlas["p"].region, shown());
				button.OnMouseLeave(new UIMouseEventParameter(button));
				// with the pointer gone the button is still focused, so the focused sprite
				// replaces the pressed one
				Assert.Equal(scope.atlas["f"].region, shown());
				Assert.True(button.hasFocus);
				button.isEnabled = false;
				Assert.Equal(UIButton.ButtonState.Disabled, button.state);
				Assert.False(button.hasFocus);
				// no disabled sprite: the normal one is drawn
				Assert.Equal(scope.atlas["n"].region, shown());

				UIPanel group = scope.Add<UIPanel>("Group");
				UICheckBox[] boxes = new UICheckBox[2];
				for (int i = 0; i < 2; i++)
				{
					// each box gets a check mark child as its checkedBoxObject, whose visibility
					// follows isChecked
					boxes[i] = group.AddUIComponent<UICheckBox>();
					boxes[i].size = new Vector2(10, 10);
					UISprite mark = boxes[i].AddUIComponent<UISprite>();
					mark.spriteName = "mark";
					boxes[i].checkedBoxObject = mark;
				}
				List<bool> changes = new List<bool>();
				// the handler records each new value, so two clicks give true then false
				boxes[0].eventCheckChanged += (c, value) => changes.Add(value);
				boxes[0].OnClick(new UIMouseEventParameter(boxes[0]));
				Assert.True(boxes[0].isChecked);
				Assert.True(boxes[0].checkedBoxObject.isVisible);
				boxes[0].OnClick(new UIMouseEventParameter(boxes[0]));
				Assert.False(boxes[0].checkedBoxObject.isVisible);
				Assert.Equal(new[] { true, false }, changes);
				// with readOnly set a click leaves the box unchecked; the flag is cleared again
				// before the group part
				boxes[1].readOnly = true;
				boxes[1].OnClick(new UIMouseEventParameter(boxes[1]));
				Assert.False(boxes[1].isChecked);
				boxes[1].readOnly = false;

				// a radio group: checking one unchecks the other, checking again keeps it checked
				boxes[0].group = boxes[1].group = group;
				// box 0 is unchecked after its two earlier clicks, so this click checks it; box
				// 1's first click then unchecks box 0
				boxes[0].OnClick(new UIMouseEventParameter(boxes[0]));
				boxes[1].OnClick(new UIMouseEventParameter(boxes[1]));
				boxes[1].OnClick(new UIMouseEventParameter(boxes[1]));
				Assert.False(boxes[0].isChecked);
				Assert.True(boxes[1].isChecked);
				Mesh mesh = scope.Frames(1);
				// the button and the one visible check mark
				Assert.Equal(8, mesh.vertices.Length);
			}
		}

		/// <summary>
		/// progress bars and sliders clamp values to their range and raise change events only on a
		/// real change; a slider also snaps to its step and positions its thumb and fill
		/// </summary>
		[Fact]
		public void ProgressBarsAndSlidersClampStepAndPlaceTheirIndicators()
		{
			using (ViewScope scope = new ViewScope("ui4", "bg", "fill", "thumb"))
			{
				UIProgressBar bar = scope.Add<UIProgressBar>("Bar");
				bar.size = new Vector2(100, 10);
				bar.backgroundSprite = "bg";
				bar.progressSprite = "fill";
				List<float> values = new List<float>();
				bar.eventValueChanged += (c, v) => values.Add(v);
				// 1.5 is clamped to the bar's range, raising 1; 0.25 set twice raises a single
				// event because the second set is no change
				bar.value = 1.5f;
				bar.value = 0.25f;
				bar.value = 0.25f;
				Assert.Equal(new[] { 1f, 0.25f }, values);
				Mesh mesh = scope.Frames();
				// background, then the fill a quarter of the width
				Assert.Equal(8, mesh.vertices.Length);
				// vertices 4 to 7 are the fill quad; its upper right corner lies a quarter of 100
				// px, 25 px, right of the background's left edge
				Near(mesh.vertices[0].x + 25 * kUnit, mesh.vertices[5].x);

				UISlider slider = scope.Add<UISlider>("Slider");
				slider.size = new Vector2(200, 20);
				slider.relativePosition = new Vector3(0, 100);
				slider.maxValue = 10;
				// the value ranges from 0 to 10 in steps of 2
				slider.stepSize = 2;
				UISprite thumb = slider.AddUIComponent<UISprite>();
				thumb.spriteName = "thumb";
				thumb.size = new Vector2(10, 10);
				slider.thumbObject = thumb;
				UISprite fill = slider.AddUIComponent<UISprite>();
				fill.spriteName = "fill";
				slider.fillIndicatorObject = fill;
				values.Clear();
				slider.eventValueChanged += (c, v) => values.Add(v);
				slider.value = 4.9f;
				slider.value = 25;
				slider.value = -3;
				slider.value = 5.1f;
				// values snap to the nearest step and clamp to the range: 4.9 gives 4, 25 gives
				// 10, -3 gives 0, and 5.1 gives 6 since 2.55 steps rounds to 3
				Assert.Equal(new[] { 4f, 10f, 0f, 6f }, values);
				// the thumb's centre sits 60% along the slider; the fill sprite spans it, filled to 60%
				Near(120, thumb.relativePosition.x + thumb.width / 2);
				Near(0.6f, fill.fillAmount);
				// the fill indicator spans the slider's full 200 px and shows the value through
				// fillAmount instead of its width
				Assert.Equal(200f, fill.width);
				// a maximum off the step is still the top
				slider.maxValue = 11;
				slider.stepSize = 3;
				slider.value = 11;
				Assert.Equal(11f, slider.value);
			}
		}

		/// <summary>
		/// a tabstrip with a page container adds one page per tab, styles later tabs like the first
		/// and shows only the selected page
		/// </summary>
		[Fact]
		public void TabstripAddsTabsFromItsFirstAndShowsTheSelectedPage()
		{
			using (ViewScope scope = new ViewScope("ui5", "n", "f"))
			{
				UITabstrip strip = scope.Add<UITabstrip>("Strip");
				UITabContainer pages = scope.Add<UITabContainer>("Pages");
				// with tabPages set, each AddTab also adds a page, so two tabs give two pages
				strip.tabPages = pages;
				UIButton first = strip.AddTab("First", true);
				first.size = new Vector2(60, 20);
				first.normalBgSprite = "n";
				// the second tab copies the first's size and sprite and is placed right after it
				// at x 60
				UIButton second = strip.AddTab("Second");
				Assert.Equal(2, strip.tabCount);
				Assert.Equal(2, pages.childCount);
				Assert.Equal("n", second.normalBgSprite);
				Assert.Equal(new Vector2(60, 20), second.size);
				Assert.Equal(new Vector3(60, 0), second.relativePosition);
				List<int> selected = new List<int>();
				strip.eventSelectedIndexChanged += (c, index) => selected.Add(index);
				// selecting index 1 shows page 1, hides page 0 and puts tab 1 in the Focused state
				strip.selectedIndex = 1;
				Assert.True(pages.components[1].isVisible);
				Assert.False(pages.components[0].isVisible);
				Assert.Equal(UIButton.ButtonState.Focused, second.state);
				// an index past the last tab raises no event: the list ends up holding only 1 and
				// then 0 from the click
				strip.selectedIndex = 9;
				// a click on a tab bubbles to the strip, which selects it
				first.OnClick(new UIMouseEventParameter(first));
				Assert.Equal(new[] { 1, 0 }, selected);
				Assert.Equal(0, pages.selectedIndex);
				Assert.True(pages.components[0].isVisible);
				// the tab deselected by the click returns to Normal
				Assert.Equal(UIButton.ButtonState.Normal, second.state);
			}
		}

		/// <summary>
		/// anchors decide how children follow a parent's resize, SuspendLayout defers that, and
		/// clipChildren trims children's quads to the parent's rectangle
		/// </summary>
		[Fact]
		public void AnchoredChildrenKeepTheirMarginsAndClippingCutsAtTheEdges()
		{
			using (ViewScope scope = new ViewScope("ui6", "bg"))
			{
				UIPanel parent = scope.Add<UIPanel>("Parent");
				parent.size = new Vector2(200, 100);
				UIPanel corner = parent.AddUIComponent<UIPanel>();
				corner.size = new Vector2(50, 20);
				corner.relativePosition = new Vector3(140, 70);
				// anchored right and bottom, the corner keeps its 10 px margins (200 - 190, 100 -
				// 90), so growing the parent by 100 x 50 moves it from 140,70 to 240,120
				corner.anchor = UIAnchorStyle.Right | UIAnchorStyle.Bottom;
				UIPanel stretch = parent.AddUIComponent<UIPanel>();
				stretch.size = new Vector2(180, 30);
				stretch.relativePosition = new Vector3(10, 10);
				// anchored left and right, the strip keeps both 10 px margins and its width grows
				// with the parent: 180 + 100 = 280
				stretch.anchor = UIAnchorStyle.Left | UIAnchorStyle.Right | UIAnchorStyle.Top;
				UIPanel centred = parent.AddUIComponent<UIPanel>();
				centred.size = new Vector2(40, 10);
				// centred on both axes it lands at (300 - 40) / 2 = 130 and (150 - 10) / 2 = 70
				// after the resize
				centred.anchor = UIAnchorStyle.CenterHorizontal | UIAnchorStyle.CenterVertical;
				UIPanel fixedChild = parent.AddUIComponent<UIPanel>();
				fixedChild.size = new Vector2(10, 10);
				// with no anchor set, this child keeps its position when the parent grows
				fixedChild.relativePosition = new Vector3(5, 50);

				parent.size = new Vector2(300, 150);
				Assert.Equal(new Vector3(240, 120), corner.relativePosition);
				Assert.Equal(new Vector2(280, 30), stretch.size);
				Assert.Equal(new Vector3(130, 70), centred.relativePosition);
				Assert.Equal(new Vector3(5, 50), fixedChild.relativePosition);
				// layout waits while suspended, then catches up
				parent.SuspendLayout();
				parent.size = new Vector2(250, 150);
				Assert.Equal(new Vector3(240, 120), corner.relativePosition);
				parent.ResumeLayout();
				// on resume the pending resize applies: the parent shrank by 50, so the corner
				// moves from 240 to 190
				Assert.Equal(new Vector3(190, 120), corner.relativePosition);

				UIPanel clip = scope.Add<UIPanel>("Clip");
				clip.relativePosition = new Vector3(400, 300);
				clip.size = new Vector2(100, 100);
				// clipping cuts the child's quad to the panel's 100 x 100 rectangle rather than
				// dropping it
				clip.clipChildren = true;
				UISprite overhang = clip.AddUIComponent<UISprite>();
				overhang.spriteName = "bg";
				overhang.size = new Vector2(100, 100);
				overhang.relativePosition = new Vector3(50, -20);
				Mesh mesh = scope.Frames();
				Vector3[] vertices = mesh.vertices;
				Assert.True(vertices.Length >= 4);
				// the view's centre is the panel's corner; the sprite spans x 50..150, y -20..80 from it, kept to 50..100, 0..80
				Near(100 * kUnit, vertices.Max(v => v.x));
				Near(50 * kUnit, vertices.Min(v => v.x));
				Near(0, vertices.Min(v => v.y) + 80 * kUnit);
				Near(0, vertices.Max(v => v.y));
				clip.clipChildren = false;
				mesh = scope.Frames(1);
				// without clipping the sprite's right edge is back at 150 px from the centre
				Near(150 * kUnit, mesh.vertices.Max(v => v.x));
			}
		}

		/// <summary>
		/// focus events travel up the parent chain, zOrder drives render order, and the modal stack
		/// hands values to callbacks and restores focus as it pops
		/// </summary>
		[Fact]
		public void FocusZOrderAndTheModalStack()
		{
			using (ViewScope scope = new ViewScope("ui7"))
			{
				UIPanel outer = scope.Add<UIPanel>("Outer");
				UIPanel a = outer.AddUIComponent<UIPanel>();
				UIPanel b = outer.AddUIComponent<UIPanel>();
				List<string> calls = new List<string>();
				foreach (UIPanel panel in new[] { outer, a, b })
				{
					panel.canFocus = true;
					string name = panel == outer ? "outer" : panel == a ? "a" : "b";
					panel.eventEnterFocus += (c, p) => calls.Add("enter " + name);
					panel.eventLeaveFocus += (c, p) => calls.Add("leave " + name);
					panel.eventGotFocus += (c, p) => calls.Add("got " + name);
					panel.eventLostFocus += (c, p) => calls.Add("lost " + name);
				}
				a.Focus();
				// entering focus is reported from the focused panel up through its parents,
				// followed by each one's got-focus event
				Assert.Equal(new[] { "enter a", "enter outer", "got a", "got outer" }, calls);
				calls.Clear();
				UIView.SetFocus(b);
				// outer still contains focus after the move, so it gets no leave or enter, only
				// lost and got
				Assert.Equal(new[] { "leave a", "lost a", "lost outer", "enter b", "got b", "got outer" }, calls);
				Assert.True(outer.containsFocus && b.hasFocus && !a.containsFocus);
				b.isVisible = false;
				// hiding the focused panel clears the active component
				Assert.Null(UIView.activeComponent);

				UIPanel second = scope.Add<UIPanel>("Second");
				UIPanel third = scope.Add<UIPanel>("Third");
				// each top-level component added later gets a higher zOrder
				Assert.True(outer.zOrder < second.zOrder && second.zOrder < third.zOrder);
				outer.BringToFront();
				third.SendToBack();
				scope.Frames();
				// render order follows zOrder after BringToFront and SendToBack, and the child a
				// draws after its parent
				Assert.True(third.renderOrder < second.renderOrder && second.renderOrder < outer.renderOrder);
				Assert.True(a.renderOrder > outer.renderOrder);
				a.BringToFront();
				// BringToFront on a child reorders its parent's components, putting a last with
				// zOrder 1
				Assert.Equal(new UIComponent[] { b, a }, outer.components.ToArray());
				Assert.Equal(1, a.zOrder);

				List<string> popped = new List<string>();
				second.canFocus = true;
				// the first callback takes only the component, the second also receives the value
				// passed to PopModal
				UIView.PushModal(second, c => popped.Add("second"));
				UIView.PushModal(third, (c, result) => popped.Add("third " + result));
				Assert.Same(third, UIView.GetModalComponent());
				Assert.Equal(2, UIView.ModalInputCount());
				UIView.PopModal(7);
				// popping third with 7 hands 7 to its callback and moves focus to the next modal
				// component, second, which can take focus
				Assert.True(second.hasFocus);
				UIView.PopModal();
				Assert.Equal(new[] { "third 7", "second" }, popped);
				Assert.False(UIView.HasModalInput());
				// popping an empty stack throws
				Assert.Throws<InvalidOperationException>(() => UIView.PopModal());
			}
		}

		/// <summary>
		/// a UITemplate registers and hides its object so copies can be made from it, and adding
		/// textures to an atlas repacks all sprites into one texture
		/// </summary>
		[Fact]
		public void TemplatesAreCopiedAndAtlasesPackNewSpritesBesideOldOnes()
		{
			using (ViewScope scope = new ViewScope("ui8", "dot", "old"))
			{
				GameObject row = new GameObject("Row");
				UIPanel template = row.AddComponent<UIPanel>();
				template.size = new Vector2(40, 10);
				GameObject dot = new GameObject("Dot");
				dot.transform.parent = row.transform;
				dot.AddComponent<UISprite>().spriteName = "dot";
				// adding UITemplate registers the row's UIPanel under the GameObject's name and
				// deactivates the row
				row.AddComponent<UITemplate>();
				Assert.Same(template, UITemplateManager.Peek("Row"));
				Assert.False(row.activeSelf);

				// Get returns a new copy rather than the template; it has to be attached to the
				// view and activated before it draws
				UIPanel copy = UITemplateManager.Get<UIPanel>("Row");
				Assert.NotSame(template, copy);
				scope.view.AttachUIComponent(copy.gameObject);
				copy.gameObject.SetActive(true);
				Assert.Equal(new Vector2(40, 10), copy.size);
				UISprite copiedDot = (UISprite)copy.components.Single();
				Assert.Equal("dot", copiedDot.spriteName);
				Assert.Same(copy, copiedDot.parent);
				// the copied panel has no background, so the only quad is the dot's
				Assert.Equal(1, scope.Frames().vertices.Length / 4);
				UITemplateManager.ClearInstances("Row");
				// ClearInstances destroys the copies made from the template, and Unity's
				// overloaded equality then reports the destroyed copy as null
				Assert.True(copy == null);
				Assert.Empty(scope.Frames(1).vertices);

				UITextureAtlas atlas = scope.atlas;
				atlas["dot"].border = new RectOffset(1, 1, 1, 1);
				// a sprite whose name is already in the atlas is replaced in place, keeping its
				// list position and border, while new names go to the end
				atlas.AddTextures(ViewScope.Solid("red", 16, 8, Color.red), ViewScope.Solid("dot", 8, 8, Color.white));
				Assert.Equal(new[] { "dot", "old", "red" }, atlas.sprites.Select(sprite => sprite.name).ToArray());
				Assert.Equal(1, atlas["dot"].border.left);
				Texture2D texture = atlas.texture;
				foreach (UITextureAtlas.SpriteInfo sprite in atlas.sprites)
				{
					Rect r = sprite.region;
					// each region, scaled by the texture width, gives back the sprite's pixel
					// width: 8 for the white sprites, 16 for red
					Assert.Equal(sprite.width, r.width * texture.width);
					// sampling each region's centre checks that the packed pixels match the
					// sprite's source colour
					Color centre = texture.GetPixel((int)((r.x + r.width / 2) * texture.width), (int)((r.y + r.height / 2) * texture.height));
					Assert.Equal(sprite.name == "red" ? Color.red : Color.white, centre);
				}
				Rect a = atlas["old"].region, b = atlas["red"].region;
				// the two regions are separated on at least one axis, so these packed sprites do
				// not overlap
				Assert.True(a.xMax <= b.x || b.xMax <= a.x || a.yMax <= b.y || b.yMax <= a.y);
			}
		}

		/// <summary>
		/// model object for the binding test: clicks counts handler calls and level is the source
		/// of a property binding
		/// </summary>
		public class Receiver : MonoBehaviour
		{
			public int clicks;
			public float level = 0.5f;

			public void Clicked()
			{
				clicks++;
			}

			public int Counted()
			{
				// returns the incremented count; bound to a click event, its return value is
				// dropped
				return ++clicks;
			}

			/// <summary>
			/// takes a UIButton rather than a component, which keeps it out of the handler list
			/// checked below
			/// </summary>
			public void ButtonClicked(UIButton button, UIMouseEventParameter p)
			{
			}

			void OnClick()
			{
				clicks++;
			}
		}

		/// <summary>
		/// event bindings call methods on a model, property bindings copy values each frame in one
		/// or both directions, and proxy references find components by tag, singleton or library
		/// panel
		/// </summary>
		[Fact]
		public void BindingsCallCopyAndFindTheirComponents()
		{
			using (ViewScope scope = new ViewScope("ui9"))
			{
				UIProgressBar bar = scope.Add<UIProgressBar>("Bar");
				GameObject go = new GameObject("Model");
				go.tag = "Model";
				Receiver receiver = go.AddComponent<Receiver>();
				GameObject binder = new GameObject("Binder");
				// the binder is inactive while its bindings are added, so every source and target
				// is set before SetActive(true) enables them
				binder.SetActive(false);
				BindEvent bindEvent = binder.AddComponent<BindEvent>();
				bindEvent.dataSource = new BindingReference { component = bar, memberName = "eventClick" };
				bindEvent.dataTarget = new BindingReference { component = receiver, memberName = "Clicked" };
				BindProperty bindProperty = binder.AddComponent<BindProperty>();
				bindProperty.dataSource = new BindingReference { component = receiver, memberName = "level" };
				bindProperty.dataTarget = new BindingReference { component = bar, memberName = "value" };
				BindEvent bindCount = binder.AddComponent<BindEvent>();
				bindCount.dataSource = new BindingReference { component = bar, memberName = "eventDoubleClick" };
				bindCount.dataTarget = new BindingReference { component = receiver, memberName = "Counted" };
				binder.SetActive(true);

				bar.OnClick(new UIMouseEventParameter(bar));
				// the bound click calls Clicked once
				Assert.Equal(1, receiver.clicks);
				// a handler's return value is dropped
				bar.OnDoubleClick(new UIMouseEventParameter(bar));
				Assert.Equal(2, receiver.clicks);
				receiver.clicks = 1;
				// a handler that takes a button cannot take any component's click
				Assert.Equal(new[] { "Clicked" }, bindEvent.dataTarget.GetEventHandlers(typeof(MouseEventHandler), true).Select(m => m.Name));
				Assert.Equal("(Reference):level", new BindingReference { memberName = "level" }.ToString());
				// the bar already holds the receiver's 0.5 before any frame is run
				Assert.Equal(0.5f, bar.value);
				receiver.level = 0.75f;
				scope.Frames(1);
				// one frame copies the changed source to the target
				Assert.Equal(0.75f, bar.value);
				bar.value = 0.25f;
				scope.Frames(1);
				// in one direction only, a change on the bar is not copied back
				Assert.Equal(0.75f, receiver.level);
				bindProperty.bidirectional = true;
				scope.Frames(2);
				// once bidirectional, the bar's 0.25 reaches the receiver within two frames
				Assert.Equal(0.25f, receiver.level);
				binder.SetActive(false);
				bar.OnClick(new UIMouseEventParameter(bar));
				// deactivating the binder unhooks the event binding, so the click leaves clicks at
				// 1
				Assert.Equal(1, receiver.clicks);

				BindingReference byTag = new BindingReference { bindingType = BindingReference.BindingType.Proxy, searchMode = BindingReference.SearchMode.FindByTag, searchString = "Model" };
				byTag.type = typeof(Receiver);
				// a proxy reference searched by tag returns the component of the given type on the
				// tagged object
				Assert.Same(receiver, byTag.GetComponent());
				BindingReference bySingleton = new BindingReference { bindingType = BindingReference.BindingType.Proxy, searchMode = BindingReference.SearchMode.FindBySingleton };
				bySingleton.type = typeof(UITemplateManager);
				// searching by singleton returns the type's instance
				Assert.Same(UITemplateManager.instance, bySingleton.GetComponent());

				GameObject library = new GameObject("Library");
				GameObject settings = new GameObject("Settings");
				settings.transform.parent = library.transform;
				UIPanel settingsPanel = settings.AddComponent<UIPanel>();
				scope.view.panelsLibrary = library.AddComponent<UIDynamicPanels>();
				// assigning panelsLibrary moves the library's child panel under the view and hides
				// it
				Assert.False(settingsPanel.isVisible);
				Assert.Same(scope.view.transform, settings.transform.parent);
				BindingReference byPanel = new BindingReference { bindingType = BindingReference.BindingType.Proxy, searchMode = BindingReference.SearchMode.FindByLibraryPanel, searchString = "Settings" };
				byPanel.type = typeof(UIPanel);
				Assert.Same(settingsPanel, byPanel.GetComponent());
				// ShowModal finds the panel by name, shows it and pushes it as the modal
				// component; Dispose pops it
				Assert.Same(settingsPanel, UIView.library.ShowModal("Settings", null));
				Assert.True(settingsPanel.isVisible);
				Assert.Same(settingsPanel, UIView.GetModalComponent());
				UnityEngine.Object.DestroyImmediate(go);
				UnityEngine.Object.DestroyImmediate(binder);
				// these objects sit outside the view, so the scope's Dispose would not remove them
				UnityEngine.Object.DestroyImmediate(library);
			}
		}
	}
}
