// Stand-in for the Unity engine's Input and Event: state that the example or a test sets (mouse position and
// buttons, keys, axes, typed text); PlayerLoop clears the per-frame part (pressed/released this frame, axes,
// inputString) after each frame and hands queued key events to OnGUI through Event.current.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97,
		C = 99,
		V = 118,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		KeyUp = 5
	}

	[System.Flags]
	public enum EventModifiers
	{
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		Numeric = 16,
		CapsLock = 32,
		FunctionKey = 64
	}

	public enum IMECompositionMode
	{
		Auto,
		On,
		Off
	}

	public static class Input
	{
		static readonly bool[] s_Held = new bool[7];
		static readonly bool[] s_Down = new bool[7];
		static readonly bool[] s_Up = new bool[7];
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>Text typed this frame.</summary>
		public static string inputString { get; set; } = "";

		public static string compositionString { get; set; } = "";

		public static IMECompositionMode imeCompositionMode { get; set; }

		public static Vector2 compositionCursorPos { get; set; }

		/// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle); a change counts for this frame.</summary>
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !s_Held[button])
				s_Down[button] = true;
			else if (!pressed && s_Held[button])
				s_Up[button] = true;
			s_Held[button] = pressed;
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && s_KeysHeld.Add(key))
				s_KeysDown.Add(key);
			else if (!pressed && s_KeysHeld.Remove(key))
				s_KeysUp.Add(key);
		}

		/// <summary>Sets an axis (such as "Mouse ScrollWheel") for this frame.</summary>
		public static void SetAxis(string axisName, float value)
		{
			s_Axes[axisName] = value;
		}

		public static bool GetMouseButton(int button)
		{
			return s_Held[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_Down[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_Up[button];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		internal static void EndFrame()
		{
			for (int i = 0; i < s_Down.Length; i++)
				s_Down[i] = s_Up[i] = false;
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_Axes.Clear();
			inputString = "";
		}
	}

	/// <summary>A GUI event; Event.current is set while OnGUI runs for a queued event (PlayerLoop.QueueEvent).</summary>
	public class Event
	{
		public static Event current { get; internal set; }

		public EventType type { get; set; }

		public KeyCode keyCode { get; set; }

		public EventModifiers modifiers { get; set; }

		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}
	}

	public enum CursorLockMode
	{
		None,
		Locked,
		Confined
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }

		public static bool visible { get; set; } = true;
	}
}
