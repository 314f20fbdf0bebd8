using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Answers the input questions that UIInput asks (mouse, keys, axes); a script on the UIInput's GameObject may
	/// implement it to feed input from elsewhere.
	/// </summary>
	public interface IInputTranslator
	{
		bool GetKeyDown(KeyCode key);

		bool GetKeyUp(KeyCode key);

		float GetAxis(string axisName);

		Vector2 GetMousePosition();

		bool GetMouseButton(int button);

		bool GetMouseButtonDown(int button);

		bool GetMouseButtonUp(int button);
	}

	/// <summary>
	/// Shortcuts for the key events that no focused component used (UIInput hands them over when it finds this
	/// script on its GameObject): a key pressed with exactly the registered Shift, Control, Alt and Command runs
	/// the action.
	/// </summary>
	public class UIKeyShortcuts : MonoBehaviour
	{
		private const EventModifiers kModifiers = EventModifiers.Shift | EventModifiers.Control | EventModifiers.Alt | EventModifiers.Command;

		private readonly Dictionary<KeyValuePair<KeyCode, EventModifiers>, Action> m_Shortcuts = new Dictionary<KeyValuePair<KeyCode, EventModifiers>, Action>();

		/// <summary>Registers the action for the key and modifiers, in place of any before.</summary>
		public void SetShortcut(KeyCode keyCode, EventModifiers modifiers, Action action)
		{
			m_Shortcuts[new KeyValuePair<KeyCode, EventModifiers>(keyCode, modifiers & kModifiers)] = action;
		}

		public virtual void ProcessKeyEvent(EventType eventType, KeyCode keyCode, EventModifiers modifiers)
		{
			Action action;
			if (eventType == EventType.KeyDown && m_Shortcuts.TryGetValue(new KeyValuePair<KeyCode, EventModifiers>(keyCode, modifiers & kModifiers), out action))
				action();
		}
	}

	/// <summary>A colour as hue, saturation and brightness (all 0..1) with alpha.</summary>
	public struct HSBColor
	{
		public float h;
		public float s;
		public float b;
		public float a;

		public HSBColor(float h, float s, float b, float a)
		{
			this.h = h;
			this.s = s;
			this.b = b;
			this.a = a;
		}

		public static HSBColor FromColor(Color color)
		{
			float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
			float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
			return new HSBColor(Hue(color), max > 0f ? (max - min) / max : 0f, max, color.a);
		}

		/// <summary>The colour's hue at full saturation and brightness.</summary>
		public static Color GetHue(Color color)
		{
			return new HSBColor(Hue(color), 1f, 1f, 1f).ToColor();
		}

		private static float Hue(Color color)
		{
			float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
			float delta = max - Mathf.Min(color.r, Mathf.Min(color.g, color.b));
			if (delta <= 0f)
				return 0f;
			float hue;
			if (max == color.r)
				hue = (color.g - color.b) / delta;
			else if (max == color.g)
				hue = 2f + (color.b - color.r) / delta;
			else
				hue = 4f + (color.r - color.g) / delta;
			hue /= 6f;
			return hue < 0f ? hue + 1f : hue;
		}

		public Color ToColor()
		{
			float sector = (h - Mathf.Floor(h)) * 6f;
			int i = Mathf.FloorToInt(sector) % 6;
			float f = sector - Mathf.Floor(sector);
			float p = b * (1f - s);
			float q = b * (1f - s * f);
			float t = b * (1f - s * (1f - f));
			switch (i)
			{
			case 0:
				return new Color(b, t, p, a);
			case 1:
				return new Color(q, b, p, a);
			case 2:
				return new Color(p, b, t, a);
			case 3:
				return new Color(p, q, b, a);
			case 4:
				return new Color(t, p, b, a);
			default:
				return new Color(b, p, q, a);
			}
		}
	}
}
