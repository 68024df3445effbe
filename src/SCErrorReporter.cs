// Remembers who is playing, so that the errors the game reports can be tagged with it.
public class SCErrorReporter {
    private static SCErrorReporter _instance;

    public static SCErrorReporter instance {
        get { return _instance ?? (_instance = new SCErrorReporter()); }
    }

    private string playerKey;
    private string sessionKeys;

    public void SetSessionInfo(string playerKey, string sessionKeys) {
        this.playerKey = playerKey;
        this.sessionKeys = sessionKeys;
    }
}
