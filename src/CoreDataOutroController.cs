/*
 * Plays the closing pan. After a 0.2 second pause it tweens the scene container to endPos in local
 * space over panTime, and returns only once that time has passed, so the level controller waits
 * for it before fading out.
 */
using System.Collections;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class CoreDataOutroController : MonoBehaviour
{
    public float panTime;
    public Vector3 endPos;
    public GameObject sceneContainer;

    public IEnumerator DoOutro()
    {
        yield return new WaitForSeconds(0.2f);
        iTween.MoveTo(sceneContainer, iTween.Hash(
            "position", endPos,
            "islocal", true,
            "easetype", iTween.EaseType.easeInOutQuad,
            "time", panTime
        ));
        yield return new WaitForSeconds(panTime);

    }
}
