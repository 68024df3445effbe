/*
 * Chooses which of the two metrics sessions an API instance serves, as SCAPI uses it.
 */
namespace GameMetricsApi
{
	public enum GameType
	{
		PERSONALITY,
		ABILITY
	}
}
