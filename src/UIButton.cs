using GameCommon;

// Beside a Button: shows its pressed or normal look (UIHighlightable's sprites and colours) without changing interactability.
public class UIButton : UIHighlightable {
  public void ShowPressDown() {
    highlighted = true;
  }

  public void ShowPressUp() {
    highlighted = false;
  }
}
