using System.Collections;

namespace GameCommon
{
    // Shows the message and returns when the player has dismissed it.
    public delegate IEnumerator ErrorShower(string message);
}
