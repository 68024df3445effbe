// Stand-in for UnityEngine.Ping (headless: an ICMP echo through .NET; done only once a reply came, as in Unity; see README).
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class Ping
	{
		readonly System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
		readonly Task<PingReply> reply;

		public Ping(string address) => reply = ping.SendPingAsync(address);

		public bool isDone => reply.IsCompletedSuccessfully && reply.Result.Status == IPStatus.Success;
		public int time => isDone ? (int)reply.Result.RoundtripTime : -1;

		public void DestroyPing() => ping.Dispose();
	}
}
