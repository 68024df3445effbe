/*
 * Draws one maintenance screen by switching its background, wipe, symbol, text, overlay and
 * countdown layers on and off and swapping their sprites. The Show methods turn on the layers they
 * need but mostly leave the others as they were, so callers Clear first when they want a blank
 * screen, and UpdateWipe drives the wipe fill separately.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class SCMaintenanceManagerScreen : AbstractMaintenanceManagerDisplay {
  
  public Sprite lightScreenSprite;
  public Sprite darkScreenSprite;
  public Sprite engineerSprite; 
  public Sprite electrictionSprite;
  public Sprite clockSprite;
  public Sprite tickSprite;
  public Sprite crossSprite;
  public Image backgroundImage;
  public Image wipeImage;
  public Image symbolImage;
  public TextWrapper symbolText;
  public Image overlayImage;

  public TextWrapper countdownText;

  /// <summary>
  /// Fetched once with I18n._x when the component is created, then passed to I18n._ each time they
  /// are shown.
  /// </summary>
  readonly string TEXT_TOO_EARLY = I18n._x("msg", "Too Early");
  readonly string TEXT_TOO_LATE = I18n._x("msg", "Too Late");

  public override void ShowResult(MaintenanceManagerTrial.Result result) {
    switch (result) {

      // Match and Mismatch only set the overlay, so they draw over whatever symbol and background
      // are already shown.
      case MaintenanceManagerTrial.Result.Match: {
        overlayImage.gameObject.SetActive(true);
        overlayImage.sprite = tickSprite;
        break;
      }

      case MaintenanceManagerTrial.Result.Mismatch: {
        overlayImage.gameObject.SetActive(true);
        overlayImage.sprite = crossSprite;
        break;
      }

      // Missed hides the symbol image but leaves symbolText as it was.
      case MaintenanceManagerTrial.Result.Missed: {
        backgroundImage.gameObject.SetActive(true);
        backgroundImage.sprite = darkScreenSprite;

        wipeImage.gameObject.SetActive(true);
        symbolImage.gameObject.SetActive(false);
        overlayImage.gameObject.SetActive(true);
        overlayImage.sprite = crossSprite;
        break;
      }


      case MaintenanceManagerTrial.Result.Early: {
        backgroundImage.gameObject.SetActive(true);
        backgroundImage.sprite = darkScreenSprite;

        wipeImage.gameObject.SetActive(true);
        symbolImage.gameObject.SetActive(true);
        symbolImage.sprite = clockSprite;

        symbolText.gameObject.SetActive(true);
        symbolText.text = I18n._("msg", TEXT_TOO_EARLY, false);

        overlayImage.gameObject.SetActive(false);
        break;
      }

      case MaintenanceManagerTrial.Result.Late: {
        backgroundImage.gameObject.SetActive(true);
        backgroundImage.sprite = darkScreenSprite;

        wipeImage.gameObject.SetActive(true);
        symbolImage.gameObject.SetActive(true);
        symbolImage.sprite = clockSprite;

        symbolText.gameObject.SetActive(true);
        symbolText.text = I18n._("msg", TEXT_TOO_LATE, false);

        overlayImage.gameObject.SetActive(false);
        break;
      }

    }

    // Runs after every result, even when the symbol image is hidden, so its size follows whichever
    // sprite it now holds.
    symbolImage.SetNativeSize();
  }

  public override void ShowSymbol(MaintenanceManagerTrial.Symbol symbol) {
    backgroundImage.gameObject.SetActive(true);
    backgroundImage.sprite = lightScreenSprite;

    wipeImage.gameObject.SetActive(true);

    symbolImage.gameObject.SetActive(true);
    // Any symbol other than Electrician shows the engineer sprite.
    symbolImage.sprite = symbol == MaintenanceManagerTrial.Symbol.Electrician ? electrictionSprite : engineerSprite;
    symbolText.gameObject.SetActive(false);

    overlayImage.gameObject.SetActive(false);

    symbolImage.SetNativeSize();
  }


  /// <summary>
  /// Only the background and countdown text are set; symbol and overlay layers stay as they were.
  /// </summary>
  public override void ShowCountdown(int value) {
    backgroundImage.gameObject.SetActive(true);
    backgroundImage.sprite = darkScreenSprite;

    countdownText.gameObject.SetActive(true);
    countdownText.text = value.ToString();
  }

  public override void Clear() {
    backgroundImage.gameObject.SetActive(false);

    wipeImage.gameObject.SetActive(false);
    // Zero fill so the next wipe starts empty; the overlay scale below is also put back to 1.
    wipeImage.fillAmount = 0;

    symbolImage.gameObject.SetActive(false);
    symbolText.gameObject.SetActive(false);

    overlayImage.gameObject.SetActive(false);
    overlayImage.transform.localScale = new Vector3(1f, 1f, 1f);

    countdownText.gameObject.SetActive(false);
  }

  /// <summary>
  /// Progress is expected in 0..1, as SymbolsAppearAndDisappear clamps it before calling.
  /// </summary>
  public override void UpdateWipe(float progress) {
    wipeImage.fillAmount = progress;
  }

}
