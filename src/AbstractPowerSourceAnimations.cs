/*
 * Base for components that supply level intro and outro animations as coroutines a caller can
 * yield on.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon.Animations;
using UnityEngine;
using GameCommon;

public abstract class AbstractPowerSourceAnimations : MonoBehaviour {
    public abstract IEnumerator LevelIntroAnimation();

    public abstract IEnumerator LevelOutroAnimation();
}
