// Stand-in for the Unity engine's Mathf: float maths on System.Math, only the members the project calls.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}
	}
}
