/*
 * Stores a player key, session key and pin as one JSON object in the file ".saved_login" inside a
 * given directory, and can read or delete that file. The static Save, Load and Delete each build a
 * temporary instance and run the protected instance methods. Subclasses can add fields through the
 * virtual JSON property methods and use their own file name. Load turns a missing file or bad
 * content into a null result.
 */
using System.IO;
using LitJson;

namespace GameCommon {
public class SavedLogin {
    protected const string FILENAME = ".saved_login";

    private const string PROP_PLAYER_KEY = "player_key";
    private const string PROP_SESSION_KEY = "session_key";
    private const string PROP_PIN = "pin";

    private string _playerKey;
    private string _pin;
    private string _sessionKey;

    protected SavedLogin(string playerKey = "", string sessionKey = "", string pin = "") {
        _playerKey = playerKey;
        _pin = pin;
        _sessionKey = sessionKey;
    }

    /// <summary>
    /// File.Create replaces any earlier file, so only the latest login is kept.
    /// </summary>
    public static void Save(string saveDirectory, string playerKey, string sessionKey, string pin = "") {
        new SavedLogin(playerKey, sessionKey, pin).InstanceSave(saveDirectory, FILENAME);
    }

    /// <summary>
    /// Returns null only for failures wrapped as LoadException. Other I/O errors, such as a denied
    /// read, still propagate.
    /// </summary>
    public static SavedLogin Load(string saveDirectory) {
        SavedLogin instance = new SavedLogin(string.Empty, string.Empty, string.Empty);
        try {
            instance.InstanceLoad(saveDirectory, FILENAME);
            return instance;
        } catch (LoadException) {
            return null;
        }
    }

    /// <summary>
    /// File.Delete does not throw when only the file is absent.
    /// </summary>
    public static void Delete(string saveDirectory) {
        new SavedLogin(string.Empty, string.Empty, string.Empty).InstanceDelete(saveDirectory, FILENAME);
    }

    public string playerKey {
        get { return _playerKey; }
    }

    public string pin {
        get { return _pin; }
    }

    public string sessionKey {
        get { return _sessionKey; }
    }

    protected void InstanceSave(string saveDirectory, string saveFilename) {
        JsonData obj = new JsonData();
        PropertiesToJson(obj);
        string path = Path.Combine(saveDirectory, saveFilename);
        using (var file = File.Create(path))
        using (var streamWriter = new StreamWriter(file)) {
            JsonMapper.ToJson(obj, new JsonWriter(streamWriter));
        }
    }

    /// <summary>
    /// A missing file, unreadable JSON, a top level that is not an object, and any
    /// JsonContentException from reading the properties all become LoadException.
    /// </summary>
    protected void InstanceLoad(string saveDirectory, string saveFilename) {
        string path = Path.Combine(saveDirectory, saveFilename);
        if (!File.Exists(path)) {
            throw new LoadException();
        }

        JsonData jsonData = null;
        try {
            using (var file = File.OpenRead(path))
            using (var streamReader = new StreamReader(file)) {
                jsonData = JsonMapper.ToObject(new JsonReader(streamReader));
            }
        } catch (JsonException) {
            throw new LoadException(); // cannot load invalid json
        }

        try {
            JsonUtils.ExpectDictionary(jsonData, null);
            PropertiesFromJson(jsonData);
        } catch (JsonContentException) {
            throw new LoadException();
        }
    }

    protected void InstanceDelete(string saveDirectory, string saveFilename) {
        File.Delete(Path.Combine(saveDirectory, saveFilename));
    }

    protected virtual void PropertiesToJson(JsonData jsonData) {
        jsonData[PROP_PLAYER_KEY] = _playerKey;
        jsonData[PROP_SESSION_KEY] = _sessionKey;
        jsonData[PROP_PIN] = _pin;
    }

    /// <summary>
    /// player_key and session_key go through the strict string check. pin may be missing, in which
    /// case it becomes an empty string.
    /// </summary>
    protected virtual void PropertiesFromJson(JsonData jsonData) {
        _playerKey = JsonUtils.ExpectStringProperty(jsonData, PROP_PLAYER_KEY, null);
        _pin = jsonData.Keys.Contains(PROP_PIN) ? JsonUtils.ExpectStringProperty(jsonData, PROP_PIN, null) : string.Empty;
        _sessionKey = JsonUtils.ExpectStringProperty(jsonData, PROP_SESSION_KEY, null);
    }

    /// <summary>
    /// Derives from IOException, so callers catching IOException also catch it; Load turns it into
    /// a null result.
    /// </summary>
    protected class LoadException : IOException {
        public LoadException() : base() {
        }
    }
}
}
