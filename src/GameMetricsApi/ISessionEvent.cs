/*
 * One logged event: its type, optional level and value, id and timestamp.
 */
namespace GameMetricsApi
{
	public interface ISessionEvent
	{
		string eventType { get; set; }
		string level { get; set; }
		int? value { get; set; }
		int id { get; set; }
		string timestamp { get; set; }
	}
}
