namespace GameMetricsApi
{
	/// <summary>
	/// A proxy for <see cref="API"/>'s requests. Nothing in the game sets one, so it has no settings yet.
	/// </summary>
	public class ProxyInfo
	{
	}
}
