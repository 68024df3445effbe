/*
 * Switches the sprite and color of the Image found on this object or its children, and the color
 * of the TextWrapper found the same way, between normal and highlighted values. Each of the three
 * updates has its own flag. Setting highlighted applies the change at once, and Awake starts in
 * the normal state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCommon {
  public class UIHighlightable : MonoBehaviour {
    public Sprite normalSprite;
    public Sprite highlightedSprite;
    public bool updateSprite = true;

    public bool updateTextColor;
    public Color normalTextColor;
    public Color highlightedTextColor;

    public bool updateImageColor;
    public Color normalImageColor;
    public Color highlightedImageColor;

    /// <summary>
    /// Backing field; set it through the highlighted property so the visuals are refreshed.
    /// </summary>
    private bool _highlighted;
    Image image;
    TextWrapper text;

    public bool highlighted {
      get { return _highlighted; }
      set {
        _highlighted = value;
        UpdateHighlight();
      }
    }

    public void Awake() {
      image = GetComponentInChildren<Image>();
      text = GetComponentInChildren<TextWrapper>();
      // Applies the normal values at startup so the visuals match the flag from the first frame.
      _highlighted = false;
      UpdateHighlight();
    }

    void UpdateHighlight() {
      if (updateSprite) {
        // image is used when updateSprite or updateImageColor is set, and text is used when
        // updateTextColor is set.
        image.sprite = _highlighted ? highlightedSprite : normalSprite;
      }
      if (updateTextColor) {
        text.color = _highlighted ? highlightedTextColor : normalTextColor;
      }
      if (updateImageColor) {
        image.color = _highlighted ? highlightedImageColor : normalImageColor;
      }
    }
  }
}
