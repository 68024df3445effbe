/*
 * Base for power bars: read the current value, or set it with an optional light-up.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractPowerBar : MonoBehaviour {
    public abstract float value { get; }

    public abstract void SetValue(float value, bool lightUp = true);
}
