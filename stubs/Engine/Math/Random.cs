// Stand-in for UnityEngine's Random (see README).
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static float value => random.NextSingle();

		// The maximum is exclusive for ints, as in Unity.
		public static int Range(int min, int max) => random.Next(min, max);
		public static float Range(float min, float max) => min + (max - min) * random.NextSingle();
	}
}
