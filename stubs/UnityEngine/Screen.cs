// Stand-ins for the Unity engine's Screen (a size that the example or a test sets) and Time (advanced by
// PlayerLoop.RunFrame by deltaTime each frame, so the clock is the frame loop's).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 800;

		public static int height { get; set; } = 600;
	}

	public static class Time
	{
		public static float deltaTime { get; set; } = 1f / 60f;

		public static float time { get; private set; }

		public static float realtimeSinceStartup { get; private set; }

		internal static void Advance()
		{
			time += deltaTime;
			realtimeSinceStartup += deltaTime;
		}
	}
}
