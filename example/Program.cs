// The start: does the engine player's part for the library and no more. It hands its command line to the
// library's start and keeps the frame loop going, with the platform's callbacks once a frame, and quits.
using System.Collections.Generic;
using System.Linq;
using ColossalFramework;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		const int kFrames = 3;

		const uint kAppID = 255710;

		public static int Main(string[] args)
		{
			BootStrapper.Preload();
			PlatformService.desiredAppID = kAppID;
			if (BootStrapper.RunTools(null))
				return 0;
			return Run();
		}

		/// <summary>
		/// The game's part, kept out of Main: the platform's internal calls are bound when a method that makes them
		/// is compiled, so after Preload.
		/// </summary>
		static int Run()
		{
			PlatformService.eventPlatformServiceInit += () => Debug.Log("Platform session started: " + PlatformService.personaName);
			PlatformService.achievements.eventRefresh += () => Debug.Log("Achievements refreshed");
			BootStrapper.Boot();
			var achievements = new Dictionary<string, string> { { "FIRST_STEPS", "First steps" }, { "MAYOR", "Mayor" } };
			PlatformService.achievements.Register(achievements);
			PlatformService.achievements["FIRST_STEPS"].Unlock();
			UIView view = CreateView();
			for (int i = 0; i < kFrames && !Application.quitRequested; i++)
			{
				PlatformService.RunCallbacks();
				PlayerLoop.RunFrame();
			}
			foreach (var entry in achievements)
				Debug.Log(string.Format("Achievement {0}: {1}", entry.Value, PlatformService.achievements[entry.Key].achieved ? "unlocked" : "locked"));
			Debug.Log(string.Format("UIView: {0} draw calls, {1} triangles, {2} components rendered",
				view.totalDrawCalls, view.totalTriangles, view.renderedComponentsCount));
			UIButton button = view.FindUIComponent<UIButton>("Button");
			int fontSubmesh = System.Array.IndexOf(view.GetComponent<MeshRenderer>().sharedMaterials, button.font.material);
			Debug.Log(string.Format("Button label \"{0}\": {1} glyph quads", button.text,
				fontSubmesh < 0 ? 0 : view.GetComponent<MeshFilter>().sharedMesh.GetTriangles(fontSubmesh).Length / 6));
			Application.Quit();
			return 0;
		}

		/// <summary>
		/// The player's UI: a camera, a UIView and a UIInput on one GameObject, with one panel holding a button,
		/// drawn from a small atlas of solid sprites.
		/// </summary>
		static UIView CreateView()
		{
			GameObject go = new GameObject("UIView");
			go.SetActive(false);
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			UIView view = go.AddComponent<UIView>();
			view.uiTag = "Main";
			view.uiCamera = camera;
			go.AddComponent<UIInput>();
			go.SetActive(true);
			UITextureAtlas atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
			atlas.material = new Material(Shader.Find("UI/Default")) { mainTexture = new Texture2D(1, 1) };
			atlas.AddTextures(new[] { "Panel", "Button" }.Select(name => Solid(name)).ToArray());
			view.defaultAtlas = atlas;
			UIPanel panel = (UIPanel)view.AddUIComponent(typeof(UIPanel));
			panel.size = new Vector2(300, 200);
			panel.backgroundSprite = "Panel";
			UIButton button = panel.AddUIComponent<UIButton>();
			button.size = new Vector2(120, 30);
			button.relativePosition = new Vector3(90, 85);
			button.normalBgSprite = "Button";
			button.text = "OK";
			button.name = "Button";
			UIDynamicFont font = ScriptableObject.CreateInstance<UIDynamicFont>();
			font.baseFont = new Font("Sans");
			font.size = 16;
			font.lineHeight = 20;
			button.font = font;
			return view;
		}

		static Texture2D Solid(string name)
		{
			Texture2D texture = new Texture2D(16, 16) { name = name };
			texture.SetPixels(Enumerable.Repeat(Color.white, 256).ToArray());
			return texture;
		}
	}
}
