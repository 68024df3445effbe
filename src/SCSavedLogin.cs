/*
 * Extends SavedLogin with a second session key. The personality key is passed to the base as its
 * session key and is also kept alongside the aptitude key; both are added to the JSON the base
 * writes and are read back from it. Instances are built only by the static methods, through the
 * private constructor, and use the base's FILENAME.
 */
using GameCommon;
using LitJson;

// The saved login of both sessions, personality and aptitude, in SavedLogin's file.
public class SCSavedLogin : SavedLogin {
    private const string PROP_SESSION_KEY_PRS = "session_key_prs";
    private const string PROP_SESSION_KEY_APT = "session_key_apt";

    public string sessionKeyPrs { get; private set; }
    public string sessionKeyApt { get; private set; }

    /// <summary>
    /// Every argument defaults to an empty string, so Load and Delete can make an instance before
    /// any data is read.
    /// </summary>
    private SCSavedLogin(string playerKey = "", string sessionKeyPrs = "", string sessionKeyApt = "", string pin = "")
        : base(playerKey, sessionKeyPrs, pin) {
        this.sessionKeyPrs = sessionKeyPrs;
        this.sessionKeyApt = sessionKeyApt;
    }

    public static void Save(string saveDirectory, string playerKey, string sessionKeyPrs, string sessionKeyApt, string pin) {
        new SCSavedLogin(playerKey, sessionKeyPrs, sessionKeyApt, pin).InstanceSave(saveDirectory, FILENAME);
    }

    /// <summary>
    /// Returns null instead of throwing when the base raises a LoadException, so callers must check
    /// for null before using the result.
    /// </summary>
    public static new SCSavedLogin Load(string saveDirectory) {
        SCSavedLogin instance = new SCSavedLogin();
        try {
            instance.InstanceLoad(saveDirectory, FILENAME);
            return instance;
        } catch (LoadException) {
            return null;
        }
    }

    public static new void Delete(string saveDirectory) {
        new SCSavedLogin().InstanceDelete(saveDirectory, FILENAME);
    }

    protected override void PropertiesToJson(JsonData jsonData) {
        base.PropertiesToJson(jsonData);
        jsonData[PROP_SESSION_KEY_PRS] = sessionKeyPrs;
        jsonData[PROP_SESSION_KEY_APT] = sessionKeyApt;
    }

    protected override void PropertiesFromJson(JsonData jsonData) {
        base.PropertiesFromJson(jsonData);
        sessionKeyPrs = JsonUtils.ExpectStringProperty(jsonData, PROP_SESSION_KEY_PRS, null);
        sessionKeyApt = JsonUtils.ExpectStringProperty(jsonData, PROP_SESSION_KEY_APT, null);
    }
}
