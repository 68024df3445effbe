/*
 * Toggles game sound on click by swapping the button icon, setting the global AudioListener
 * volume, saving the choice in PlayerPrefs and logging the change through the scene's metrics
 * logger.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour
{
    public Sprite muteIcon;
    public Sprite soundIcon;

    private bool mute;

    private SCAPI.MetricsLogger Log;
    private string levelId;
    const string PREF_KEY = "mute";
	const int PREF_VAL_MUTED = 1;

	const int PREF_VAL_UNMUTED = 0;

    /// <summary>
    /// Restores the saved state without logging. A missing preference reads as 0, so a first launch
    /// takes the unmuted path, which keeps the current volume instead of forcing it to 1.
    /// </summary>
    public void Awake(){
        Log = SCAPI.GetLoggerForScene();
        levelId = LevelUtils.GetCurrentLevelId();
        if(PlayerPrefs.GetInt(PREF_KEY) == PREF_VAL_MUTED)
		{
			Mute(false, false);
		}
		else
		{
			UnMute(true, false);
		}
    }

    public void OnClick() {
        if(mute) {
            UnMute();
        }
        else {
            Mute();
        }
    }

    /// <summary>
    /// preserveVolume skips the volume change, and log false suppresses the metrics event; Awake
    /// uses both.
    /// </summary>
    public void UnMute(bool preserveVolume = false, bool log = true) {
        PlayerPrefs.SetInt(PREF_KEY, PREF_VAL_UNMUTED);
        if(!preserveVolume){
            AudioListener.volume = 1.0f;
        }
        GetComponent<Image>().sprite = soundIcon;
        if(log){
            Log("sound_unmuted", levelId);
        }
        mute = false;
    }

    public void Mute(bool preserveVolume = false, bool log = true) {
        PlayerPrefs.SetInt(PREF_KEY, PREF_VAL_MUTED);
        if(!preserveVolume){
            AudioListener.volume = 0;
        }
        GetComponent<Image>().sprite = muteIcon;
        if(log){
            Log("sound_muted", levelId);
        }
        mute = true;
    }
}
