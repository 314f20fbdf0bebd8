/*
 * Abstract font asset for the UI: subclasses supply the material, texture, size, line height,
 * validity flag and a renderer. baseFont reads null and ignores assignment unless overridden.
 */
using ColossalFramework;
using UnityEngine;

namespace ColossalFramework.UI
{
	public abstract class UIFont : ScriptableObject
	{
		public virtual Font baseFont
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public abstract Material material
		{
			get;
			set;
		}

		public abstract Texture texture
		{
			get;
		}

		public abstract bool isValid
		{
			get;
		}

		public abstract int size
		{
			get;
			set;
		}

		public abstract int lineHeight
		{
			get;
			set;
		}

		public abstract bool isDynamic
		{
			get;
		}

		public abstract UIFontRenderer ObtainRenderer();
	}
}
