// Stand-in for UnityEngine.Assertions and UnityEngine.Networking: the game only imports them (see README).
namespace UnityEngine.Assertions
{
	/// <summary>
	/// Empty here; Unity's Assert has checks such as IsTrue and AreEqual.
	/// </summary>
	public static class Assert { }
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest { }
}
