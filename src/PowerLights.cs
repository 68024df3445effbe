/*
 * Power bar that fills a row of child PowerLights in order, with whole lights on and one partial
 * light, to show a value from 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCommon;

public class PowerLights : AbstractPowerBar
{
    public GameObject lights;

    private List<PowerLight> lightsList;
    private float currentValue;

    public override float value
    {
        get { return currentValue; }
    }

    public void Start()
    {
        lightsList = new List<PowerLight>();
        // Lights are gathered in child order, which is the order they fill in.
        foreach (Transform transform in this.transform)
        {
            lightsList.Add(transform.GetComponent<PowerLight>());
        }
    }

    public override void SetValue(float value, bool lightUp = true)
    {
        currentValue =  Mathf.Clamp01(value);
        // Example: five lights and a value of 0.5 give 2.5, so lights 0 and 1 are on, light 2 is
        // at half brightness and lights 3 and 4 are off.
        float lightIndex = currentValue * lightsList.Count;
        int fullLightIndex = (int)Mathf.Floor(lightIndex);
        for (int i = 0; i < fullLightIndex; i++)
        {
            lightsList[i].On();
        }

        float partialLightBrightness = lightIndex % 1;
        // At a value of 1 the index equals the count, so there is no partial light to set.
        if (fullLightIndex < lightsList.Count)
        {
            lightsList[fullLightIndex].litAmount = partialLightBrightness;
        }

        for (int i = fullLightIndex + 1; i < lightsList.Count; i++)
        {
            lightsList[i].Off();
        }
    }
}
