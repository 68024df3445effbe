/*
 * Runs the start screen as one coroutine: fade in, optionally let the player pick a language,
 * check that the data directory is writable and that the device meets per-platform minimum specs,
 * then fade out and load the next scene asynchronously. The language step shapes Thai and
 * right-to-left labels, preselects the saved or current locale, and saves the final pick in
 * PlayerPrefs. An unwritable data directory shows a message and quits the app. A failed spec check
 * only shows a warning, and the sequence then goes on to the next scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon.Dialogs;
using GameCommon.Plugins.ArabicSupport;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using NGettext;

namespace GameCommon {
  public class StartScreenController : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs key under which the chosen locale is saved and read back on the next start.
    /// </summary>
    const string LOCALE_PLAYER_PREF = "locale";

    /// <summary>
    /// Inspector entry pairing a platform with its minimum device requirements; CheckSpecs turns
    /// the list into a dictionary.
    /// </summary>
    [Serializable]
    public class PlatformRequirements {
      public DeviceUtils.Platform platform;
      public DeviceRequirements requirements;
    }

    [Header("Config")]
    public string nextSceneName;
    public List<PlatformRequirements> minSpecs;
    public bool showLanguageSelect;
    /// <summary>
    /// Each pair's key is the locale code passed to I18n, and its value is the label shown in the
    /// spinner.
    /// </summary>
    [Tooltip("Pairs of { locale, label }")]
    public List<StringStringInspectorPair> languageOptions;

    [Header("Object references")]
    public ScreenFade screenFade;
    public MessageDialog specsDialog;
    public GameObject loadingIndicator;
    public SimpleAudioManager audioManager;
    public OptionSpinnerDialog languageOptionsDialog;
    public TextWrapper loadingText;
    public TextWrapper specsText;

    // Use this for initialization
    public void Start() {
      StartCoroutine(Sequence());
    }

    IEnumerator Sequence() {
      yield return StartCoroutine(screenFade.FadeIn());

      if (showLanguageSelect) {
        yield return StartCoroutine(AudioUtils.FadeAudioIn(0.1f));

        // Build the language selection options.
        var spinnerOptions = new List<KeyValuePair<string, string>>();
        // Used only as a set of the offered locales, so the saved preference can be checked
        // against it; the stored values are always null.
        var validLocaleSet = new Dictionary<string, object>();
        foreach (var option in languageOptions) {
          string label;
          // Labels are shaped for their script before display: Thai text goes through the Thai
          // font adjuster, and right-to-left text goes through RTLFixer.
          if (ThaiFontAdjuster.IsThaiString(option.value)) {
            label = ThaiFontAdjuster.Adjust(option.value);
          } else if (I18n.IsRTLString(option.value)) {
            label = RTLFixer.Fix(option.value, true, false);
          } else {
            label = option.value;
          }
          var localizedOption = new KeyValuePair<string, string>(option.key,
            label);
          spinnerOptions.Add(localizedOption);
          validLocaleSet[option.key] = null;
        }

        // Keeps the untranslated confirm message, so each retranslation below starts from the
        // source text and not from an earlier translation.
        var confirmMessageEn = languageOptionsDialog.confirmMessage;

        var preSelectedLocale = PlayerPrefs.GetString(
            LOCALE_PLAYER_PREF, I18n.currentLocale);
        // A saved locale that is no longer among the options falls back to the current locale.
        if (!validLocaleSet.ContainsKey(preSelectedLocale)) {
          preSelectedLocale = I18n.currentLocale;
        }

        string locale = null;
        // The lambda marked choiceReceiver captures the chosen locale. The last lambda switches
        // the locale and retranslates the dialog's confirm message from the saved untranslated
        // text.
        yield return StartCoroutine(languageOptionsDialog.DisplayChoice(
              (newLocale) => locale = newLocale /* choiceReceiver */,
              spinnerOptions
              , null
              , null
              , preSelectedLocale
              , (newLocale) => {
                  I18n.ChangeLocale(newLocale);
                  languageOptionsDialog.confirmMessage = I18n._("msg",
                      confirmMessageEn);
                }));

        // Applies and saves whatever locale the receiver lambda last set.
        I18n.ChangeLocale(locale);
        PlayerPrefs.SetString(LOCALE_PLAYER_PREF, locale);

        // Readjust font settings (if needed).
        TMP_Settings.defaultFontAsset.fontInfo.LineHeight =
          GlobalConsts.DEFAULT_LINEHEIGHT;

        // The line height was reset to the default just above, so locales without an entry keep
        // it; if several entries match, the last one wins.
        foreach (var pref in GlobalConsts.LINEHEIGHT) {
          if (pref.key == locale) {
            TMP_Settings.defaultFontAsset.fontInfo.LineHeight = pref.value;
          }
        }

        yield return StartCoroutine(AudioUtils.FadeAudioOut(0.1f));
      }

      // Check if we have write access. If we don't fail fast.
      if (!DeviceUtils.IsDataDirectoryWritable()) {
        yield return StartCoroutine(AudioUtils.FadeAudioIn(0.1f));
        yield return StartCoroutine(specsDialog.DisplayMessage(
              I18n._("msg", "This app doesn't have the necessary access permissions " +
                "to save your results. Please use a different device.")
              , buttonLabel: I18n._("btn", "Quit")
              ));
        // Quits once the message is dismissed; yield break ends the sequence so the next scene is
        // never loaded.
        Application.Quit();
        yield break;
      }

      // Unmet specs only warn; after the dialog the sequence carries on to the next scene.
      if (!CheckSpecs()) {
        yield return StartCoroutine(AudioUtils.FadeAudioIn(0.1f));
        yield return StartCoroutine(specsDialog.DisplayMessage(
              I18n._("msg", specsText.text)
              , buttonLabel: I18n._("btn", "OK")
              ));
        yield return StartCoroutine(AudioUtils.FadeAudioOut(0.1f));
      }

      yield return StartCoroutine(screenFade.FadeOut());
      // The loading label's scene text is translated here at run time, so it follows the locale
      // chosen above.
      loadingText.text = I18n._("msg", loadingText.text);
      loadingIndicator.SetActive(true);
      yield return SceneManager.LoadSceneAsync(nextSceneName);
    }

    /// <summary>
    /// Builds a platform-to-requirements map from the inspector list; Dictionary.Add throws if two
    /// entries name the same platform.
    /// </summary>
    private bool CheckSpecs() {
      var requirements = new Dictionary<DeviceUtils.Platform,
          DeviceRequirements>();
      foreach (var platformRequirements in minSpecs) {
        requirements.Add(platformRequirements.platform,
            platformRequirements.requirements);
      }
      return DeviceUtils.MeetsMinSpecs(requirements);
    }
  }
}
