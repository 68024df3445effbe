/*
 * A parameterless delegate whose call gives back a coroutine, an IEnumerator that the caller steps
 * through.
 */
using System.Collections;

namespace GameCommon
{
    public delegate IEnumerator TitleScreenReturner();
}
