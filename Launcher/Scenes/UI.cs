// Makes the objects a scene holds, as the Unity editor would: plain objects, texts, buttons, fields and dialogs.
// A text of the form "_(text)context" is translated by the game's I18n when the scene is loaded.
using GameCommon;
using GameCommon.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UI {
    public static GameObject Object(string name, Transform parent = null, bool active = true) {
        var gameObject = new GameObject(name);
        gameObject.SetActive(active);
        if (parent != null) gameObject.transform.SetParent(parent);
        return gameObject;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component {
        return Object(name, parent, active).AddComponent<T>();
    }

    public static TextWrapper Text(string name, Transform parent, string text = "") {
        var wrapper = Add<TextWrapper>(name, parent);
        wrapper.text = text;
        return wrapper;
    }

    // A button with its label as a child of the same name.
    public static Button Button(string name, Transform parent, string label, UnityAction onClick = null, bool active = true) {
        var button = Add<Button>(name, parent, active);
        button.gameObject.AddComponent<Image>();
        Text(name, button.transform, label);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static TMP_InputField InputField(string name, Transform parent) {
        return Add<TMP_InputField>(name, parent);
    }

    public static ScreenFade ScreenFade(Transform parent) {
        var fade = Add<ScreenFade>("ScreenFade", parent);
        fade.gameObject.AddComponent<CanvasGroup>().alpha = 1f;
        return fade;
    }

    // The message is the dialog's direct child of its name; the button is "<name>OK".
    public static MessageDialog MessageDialog(string name, Transform parent, string message = "", string buttonLabel = "_(OK)btn", bool active = false) {
        var dialog = Object(name, parent, false);
        Text(name, dialog.transform, message);
        var button = Button(name + "OK", dialog.transform, buttonLabel);
        var messageDialog = dialog.AddComponent<MessageDialog>();
        button.onClick.AddListener(messageDialog.OkPressed);
        dialog.SetActive(active);
        return messageDialog;
    }

    public static YesNoDialog YesNoDialog(string name, Transform parent, string yesName, string yesLabel, string noName, string noLabel) {
        var dialog = Object(name, parent, false);
        var yesNoDialog = dialog.AddComponent<YesNoDialog>();
        yesNoDialog.messageText = Text(name, dialog.transform);
        yesNoDialog.yesButton = Button(yesName, dialog.transform, yesLabel, () => yesNoDialog.ButtonPressed(true));
        yesNoDialog.noButton = Button(noName, dialog.transform, noLabel, () => yesNoDialog.ButtonPressed(false));
        return yesNoDialog;
    }

    public static SimpleAudioManager AudioManager(Transform parent) {
        return Add<SimpleAudioManager>("AudioManager", parent);
    }

    public static AudioClip Clip(string name) {
        return new AudioClip { name = name };
    }
}
