/*
 * Each frame, shrinks the object vertically to the fraction given by amount while keeping its top
 * edge fixed, and crops the texture to match. Full size and the top edge are captured at Start, so
 * an amount of 1 shows the original size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
  public class WipeDown : MonoBehaviour {
    public float amount;
    private float fullLocalHeight;
    private float fullGlobalHeight;

    private float topY;

    // Use this for initialization
    public void Start() {
      fullLocalHeight = transform.localScale.y;
      fullGlobalHeight = transform.lossyScale.y;

      // Top edge in world space, taking the position as the vertical center.
      topY = transform.position.y + fullGlobalHeight/2;
    }

    // Update is called once per frame
    public void Update() {
      transform.localScale = new Vector3(transform.localScale.x,
          fullLocalHeight * amount, transform.localScale.z);
      transform.position = new Vector3(transform.position.x,
          topY - fullGlobalHeight/2 * amount, transform.position.z);
      var renderer = GetComponent<Renderer>();
      var material = renderer.material;
      material.mainTextureScale = new Vector2(material.mainTextureScale.x,
          1f * amount);
      // Shows the top part of the texture: with an amount of 0.3, the scale is 0.3 and the offset
      // 0.7, which covers v from 0.7 to 1.
      material.mainTextureOffset = new Vector2(material.mainTextureOffset.x,
          1f - amount);
    }
  }
}
