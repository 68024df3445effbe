using System;
using GameCommon;
using UnityEngine;

// The game's own setup that no scene holds, run once at start: translations, the objects that live across scenes,
// and the login credentials of the link the game was opened with (e.g. skyrisecity://login?player_key=abc&pin=1234).
public static class GameStartup {
    private const string DEEP_LINK_OBJECT_NAME = "DeepLinkCredentials";

    [RuntimeInitializeOnLoadMethod]
    public static void Initialise() {
        I18n.Initialise("skyrisecity");
        _ = SCConnectivityChecker.instance;
        ReadDeepLink(Application.absoluteURL);
    }

    private static void ReadDeepLink(string url) {
        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) {
            return;
        }

        var deepLinkObject = new GameObject(DEEP_LINK_OBJECT_NAME);
        UnityEngine.Object.DontDestroyOnLoad(deepLinkObject);
        var credentials = deepLinkObject.AddComponent<DeepLinkCredentials>();
        foreach (string pair in uri.Query.TrimStart('?').Split('&')) {
            string[] keyValue = pair.Split(new[] { '=' }, 2);
            string value = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
            if (keyValue[0] == "player_key") {
                credentials.playerKey = value;
            } else if (keyValue[0] == "pin") {
                credentials.passwordHash = value;
            }
        }
    }
}
