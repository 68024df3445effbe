// Stand-in for UnityEngine.Time (headless: each frame lasts 1/60 s of game time; see README).
namespace UnityEngine
{
	public static class Time
	{
		public static float time => Headless.ticks / 60f;
		public static float deltaTime => 1f / 60f;
	}
}
