using GameCommon;

// Beside a Button: shows its pressed or normal look (UIHighlightable's sprites and colours) without changing interactability.
// Before its first Awake (a button under a window not shown yet, as a Modal's options) it has no look to change.
public class UIButton : UIHighlightable {
  private bool awoken;

  public new void Awake() {
    base.Awake();
    awoken = true;
  }

  public void ShowPressDown() {
    if (awoken) highlighted = true;
  }

  public void ShowPressUp() {
    if (awoken) highlighted = false;
  }
}
