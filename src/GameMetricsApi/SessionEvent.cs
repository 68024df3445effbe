/*
 * Plain data for one logged event. API.Log fills it with a sequential id and an ISO 8601
 * timestamp, and SessionData serialises its fields.
 */
namespace GameMetricsApi
{
	public class SessionEvent : ISessionEvent
	{
		public SessionEvent ()
		{}

		public string eventType
		{ 
			get;
			set; 
		}

		public string level
		{ 
			get;
			set; 
		}

		public int? value
		{ 
			get;
			set; 
		}

		public int id
		{
			get;
			set;
		}

		public string timestamp
		{ 
			get;
			set; 
		}

		public override string ToString()
		{
			return string.Format ("Event [event type={0}, level={1}, value={2}, id={3}, timestamp={4}]", this.eventType, this.level, this.value, this.id, this.timestamp);
		}
	}
}
