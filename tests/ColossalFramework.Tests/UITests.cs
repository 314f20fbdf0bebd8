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
			GameObject go = new GameObject("View " + tag);
			go.SetActive(false);
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			view = go.AddComponent<UIView>();
			view.uiTag = tag;
			view.uiCamera = camera;
			go.SetActive(true);
			atlas = NewAtlas("Atlas " + tag, sprites);
			view.defaultAtlas = atlas;
		}

		public static UITextureAtlas NewAtlas(string name, params string[] sprites)
		{
			UITextureAtlas atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
			atlas.name = name;
			atlas.material = new Material(Shader.Find("UI/Default")) { name = name, mainTexture = new Texture2D(1, 1) };
			if (sprites.Length > 0)
				atlas.AddTextures(sprites.Select(s => Solid(s, 8, 8, Color.white)).ToArray());
			return atlas;
		}

		public static Texture2D Solid(string name, int width, int height, Color color)
		{
			Texture2D texture = new Texture2D(width, height) { name = name };
			texture.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
			return texture;
		}

		public T Add<T>(string name) where T : UIComponent
		{
			T component = (T)view.AddUIComponent(typeof(T));
			component.name = name;
			return component;
		}

		public Mesh Frames(int count = 3)
		{
			for (int i = 0; i < count; i++)
				PlayerLoop.RunFrame();
			return view.GetComponent<MeshFilter>().sharedMesh;
		}

		public void Dispose()
		{
			UIView.PopAllModal();
			UIView.SetFocus(null);
			UnityEngine.Object.DestroyImmediate(view.gameObject);
		}
	}

	public class UITests
	{
		const float kUnit = 1f / 300f;

		static Rect UVBounds(Mesh mesh, int first, int count)
		{
			Vector2[] uv = mesh.uv.Skip(first).Take(count).ToArray();
			float x = uv.Min(u => u.x), y = uv.Min(u => u.y);
			return new Rect(x, y, uv.Max(u => u.x) - x, uv.Max(u => u.y) - y);
		}

		static void Near(float expected, float actual)
		{
			Assert.InRange(actual, expected - 1e-4f, expected + 1e-4f);
		}

		[Fact]
		public void ViewRegistersFindsAndRendersItsTreeIntoOneMesh()
		{
			using (ViewScope scope = new ViewScope("job1", "bg", "icon"))
			{
				Assert.Same(scope.view, UIView.GetView("job1"));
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
				Assert.Same(icon, UIView.Find<UISprite>("job1", "Icon"));
				Assert.Same(other, scope.view.FindUIComponent("Other"));
				Assert.Null(UIView.Find<UIPanel>("Icon"));

				Mesh mesh = scope.Frames();
				Assert.Equal(3, scope.view.renderedComponentsCount);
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
				Near((-400 + 110) * kUnit, mesh.vertices[2].x);
				Near((300 - 70) * kUnit, mesh.vertices[2].y);
				Assert.Equal(scope.atlas["icon"].region, UVBounds(mesh, 4, 4));

				// a hidden subtree is not drawn; nothing changes until the view is invalidated
				panel.isVisible = false;
				Assert.False(icon.isVisible);
				Assert.True(icon.isVisibleSelf);
				mesh = scope.Frames(1);
				Assert.Equal(4, mesh.vertices.Length);
				Assert.Equal(1, scope.view.totalDrawCalls);
			}
		}

		[Fact]
		public void SpritesFlipAndFillAndPanelsLayOutTheirChildren()
		{
			using (ViewScope scope = new ViewScope("job2", "bg", "s"))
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
				Near(region.xMax - region.width * 0.25f, mesh.uv[1].x);
				sprite.fillDirection = UIFillDirection.Vertical;
				sprite.invertFill = true;
				mesh = scope.Frames(1);
				// vertical, inverted: grows from the top, so the bottom edge rises to 10 px below the top
				Near((300 - 10) * kUnit, mesh.vertices[3].y);

				UIPanel panel = scope.Add<UIPanel>("Layout");
				panel.size = new Vector2(130, 200);
				panel.backgroundSprite = "bg";
				panel.padding = new RectOffset(4, 4, 4, 4);
				panel.autoLayoutPadding = new RectOffset(2, 2, 2, 2);
				panel.wrapLayout = true;
				UIComponent[] children = new UIComponent[3];
				for (int i = 0; i < 3; i++)
				{
					children[i] = panel.AddUIComponent<UIPanel>();
					children[i].size = new Vector2(50, 20);
				}
				panel.autoLayout = true;
				Assert.Equal(new Vector3(6, 6), children[0].relativePosition);
				Assert.Equal(new Vector3(60, 6), children[1].relativePosition);
				Assert.Equal(new Vector3(6, 30), children[2].relativePosition);
				panel.autoLayoutStart = LayoutStart.TopRight;
				Assert.Equal(new Vector3(74, 6), children[2].relativePosition);
				Assert.Equal(new Vector3(74, 30), children[0].relativePosition);
				panel.autoLayoutDirection = LayoutDirection.Vertical;
				panel.autoLayoutStart = LayoutStart.TopLeft;
				Assert.Equal(new Vector3(6, 54), children[2].relativePosition);
				children[1].isVisible = false;
				Assert.Equal(new Vector3(6, 30), children[2].relativePosition);
				panel.autoFitChildrenVertically = true;
				Assert.Equal(50f, panel.height);
				mesh = scope.Frames(1);
				// the sprite and the panel's background; the children have no sprite
				Assert.Equal(8, mesh.vertices.Length);
			}
		}

		[Fact]
		public void ButtonsDrawTheirStateAndCheckBoxesToggle()
		{
			using (ViewScope scope = new ViewScope("job3", "n", "h", "p", "f", "mark"))
			{
				UIButton button = scope.Add<UIButton>("Button");
				button.size = new Vector2(40, 20);
				button.normalBgSprite = "n";
				button.hoveredBgSprite = "h";
				button.pressedBgSprite = "p";
				button.focusedBgSprite = "f";
				Func<Rect> shown = () => UVBounds(scope.Frames(), 0, 4);
				Assert.Equal(scope.atlas["n"].region, shown());
				button.OnMouseEnter(new UIMouseEventParameter(button));
				Assert.Equal(scope.atlas["h"].region, shown());
				button.OnMouseDown(new UIMouseEventParameter(button, UIMouseButton.Left, 0, default(Ray), Vector2.zero, Vector2.zero, 0f));
				Assert.Equal(UIButton.ButtonState.Pressed, button.state);
				Assert.Equal(scope.atlas["p"].region, shown());
				button.OnMouseLeave(new UIMouseEventParameter(button));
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
					boxes[i] = group.AddUIComponent<UICheckBox>();
					boxes[i].size = new Vector2(10, 10);
					UISprite mark = boxes[i].AddUIComponent<UISprite>();
					mark.spriteName = "mark";
					boxes[i].checkedBoxObject = mark;
				}
				List<bool> changes = new List<bool>();
				boxes[0].eventCheckChanged += (c, value) => changes.Add(value);
				boxes[0].OnClick(new UIMouseEventParameter(boxes[0]));
				Assert.True(boxes[0].isChecked);
				Assert.True(boxes[0].checkedBoxObject.isVisible);
				boxes[0].OnClick(new UIMouseEventParameter(boxes[0]));
				Assert.False(boxes[0].checkedBoxObject.isVisible);
				Assert.Equal(new[] { true, false }, changes);
				boxes[1].readOnly = true;
				boxes[1].OnClick(new UIMouseEventParameter(boxes[1]));
				Assert.False(boxes[1].isChecked);
				boxes[1].readOnly = false;

				// a radio group: checking one unchecks the other, checking again keeps it checked
				boxes[0].group = boxes[1].group = group;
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

		[Fact]
		public void ProgressBarsAndSlidersClampStepAndPlaceTheirIndicators()
		{
			using (ViewScope scope = new ViewScope("job4", "bg", "fill", "thumb"))
			{
				UIProgressBar bar = scope.Add<UIProgressBar>("Bar");
				bar.size = new Vector2(100, 10);
				bar.backgroundSprite = "bg";
				bar.progressSprite = "fill";
				List<float> values = new List<float>();
				bar.eventValueChanged += (c, v) => values.Add(v);
				bar.value = 1.5f;
				bar.value = 0.25f;
				bar.value = 0.25f;
				Assert.Equal(new[] { 1f, 0.25f }, values);
				Mesh mesh = scope.Frames();
				// background, then the fill a quarter of the width
				Assert.Equal(8, mesh.vertices.Length);
				Near(mesh.vertices[0].x + 25 * kUnit, mesh.vertices[5].x);

				UISlider slider = scope.Add<UISlider>("Slider");
				slider.size = new Vector2(200, 20);
				slider.relativePosition = new Vector3(0, 100);
				slider.maxValue = 10;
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
				Assert.Equal(new[] { 4f, 10f, 0f, 6f }, values);
				// the thumb's centre sits 60% along the slider; the fill sprite spans it, filled to 60%
				Near(120, thumb.relativePosition.x + thumb.width / 2);
				Near(0.6f, fill.fillAmount);
				Assert.Equal(200f, fill.width);
			}
		}
	}
}
