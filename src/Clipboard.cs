/*
 * Exposes clipboard text and files through runtime-implemented accessors, plus a single-file
 * shortcut.
 */
using System.Runtime.CompilerServices;

namespace ColossalFramework
{
	public sealed class Clipboard
	{
		public static extern string text
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		public static extern string[] files
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		public static string file
		{
			get
			{
				// An empty list gives an empty string rather than an out-of-range index.
				if (files.Length > 0)
				{
					return files[0];
				}
				return string.Empty;
			}
			set
			{
				// Replaces the whole list with just this one path.
				files = new string[]
				{
					value
				};
			}
		}
	}
}
