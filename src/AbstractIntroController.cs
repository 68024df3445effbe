using System.Collections;
using UnityEngine;

// A level's own intro and outro, played by the level after its screen fades in and before it fades out.
public abstract class AbstractIntroController : MonoBehaviour
{
    public abstract IEnumerator PlayIntro();

    public abstract IEnumerator PlayOutro();
}
