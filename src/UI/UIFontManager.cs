using System.Collections.Generic;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Keeps the dynamic fonts whose text changed; each frame UIView has the text components of those fonts
	/// request their characters again.
	/// </summary>
	public static class UIFontManager
	{
		private static readonly HashSet<UIFont> sDirty = new HashSet<UIFont>();

		public static void Invalidate(UIFont font)
		{
			if (font != null && font.isDynamic)
				sDirty.Add(font);
		}

		public static bool IsDirty(UIFont font)
		{
			return font != null && sDirty.Contains(font);
		}

		public static void RebuildDynamicFonts()
		{
			if (sDirty.Count == 0)
				return;
			foreach (UITextComponent component in UITextComponent.sInstances.ToArray())
			{
				if (component != null && IsDirty(component.font))
					component.UpdateFontInfo();
			}
			sDirty.Clear();
		}
	}
}
