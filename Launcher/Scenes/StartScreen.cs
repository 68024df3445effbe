// The StartScreen scene: the language choice, then the title screen.
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;

public static class StartScreen {
    /// <summary>
    /// Puts the controller on the root, then fills its fields with objects made under that root;
    /// the specs and loading texts sit under objects that start inactive.
    /// </summary>
    public static void Build() {
        var root = UI.Object("StartScreen").transform;
        var controller = root.gameObject.AddComponent<StartScreenController>();
        controller.nextSceneName = "TitleScreen";
        // Only a Linux entry is listed, asking for at least a 1024x768 screen and 2 GB of system
        // RAM.
        controller.minSpecs = new List<StartScreenController.PlatformRequirements> {
            new StartScreenController.PlatformRequirements {
                platform = DeviceUtils.Platform.Linux,
                requirements = new DeviceRequirements { minScreenWidth = 1024, minScreenHeight = 768, minSysRamGb = 2f },
            },
        };
        controller.showLanguageSelect = true;
        // Each pair holds a locale code and the name shown for it, so the spinner offers two
        // languages.
        controller.languageOptions = new List<StringStringInspectorPair> {
            new StringStringInspectorPair("en_GB", "English"),
            new StringStringInspectorPair("cy_GB", "Cymraeg"),
        };
        controller.screenFade = UI.ScreenFade(root);
        controller.audioManager = UI.AudioManager(root);
        controller.specsDialog = UI.MessageDialog("Specs", root);
        // The warning text lives under "SpecsText", which is created inactive, so it stays hidden
        // until that parent is switched on.
        controller.specsText = UI.Text("SpecsWarning", UI.Object("SpecsText", root, false).transform,
            "Your device does not meet the minimum specifications, so the assessment may not run smoothly.");
        controller.loadingIndicator = UI.Object("Loading", root, false);
        controller.loadingText = UI.Text("LoadingText", controller.loadingIndicator.transform, "Loading...");
        controller.languageOptionsDialog = LanguageDialog(root);
    }

    // The spinner of languages: Up/Down (or the arrow keys) turn it, OK asks to confirm.
    static OptionSpinnerDialog LanguageDialog(Transform root) {
        // The dialog object starts inactive, so nothing of the language choice shows until it is
        // activated.
        var dialog = UI.Object("Language", root, false);
        var optionSpinnerDialog = dialog.AddComponent<OptionSpinnerDialog>();
        optionSpinnerDialog.messageText = UI.Text("Language", dialog.transform, "_(Choose your language)lbl");
        optionSpinnerDialog.okButton = UI.Button("LanguageOK", dialog.transform, "_(OK)btn", optionSpinnerDialog.OkPressed);
        // A format string with one placeholder, {0}, filled by whoever formats it before the
        // confirm dialog opens.
        optionSpinnerDialog.confirmMessage = "Use {0}?";
        optionSpinnerDialog.confirmDialog = UI.YesNoDialog("LanguageConfirm", root, "LanguageYes", "_(Yes)btn", "LanguageNo", "_(No)btn");

        var spinner = UI.Add<OptionSpinner>("Spinner", dialog.transform);
        spinner.viewport = (RectTransform)UI.Object("Viewport", spinner.transform).transform;
        spinner.optionContainer = (RectTransform)UI.Object("Options", spinner.viewport).transform;
        spinner.optionTemplate = (RectTransform)UI.Text("LanguageOption", spinner.transform).transform;
        // The template is switched off so the template object itself is never shown among the
        // options.
        spinner.optionTemplate.gameObject.SetActive(false);
        // The spinner and the dialog share one OK button, so confirming from the spinner and
        // pressing OK reach the same object.
        spinner.confirmButton = optionSpinnerDialog.okButton;
        optionSpinnerDialog.spinner = spinner;
        // Up moves the spinner by -1 and Down by +1; the labels are plain characters, not
        // translated keys.
        optionSpinnerDialog.upButton = UI.Button("LanguageUp", dialog.transform, "^", () => spinner.ChangeOption(-1));
        optionSpinnerDialog.downButton = UI.Button("LanguageDown", dialog.transform, "v", () => spinner.ChangeOption(1));
        return optionSpinnerDialog;
    }
}
