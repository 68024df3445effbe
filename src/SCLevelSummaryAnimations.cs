/*
 * Shows the level summary as a lift. Setup creates one pip for each level and lights those for
 * levels already finished. After the fade-in, it lights the newest pip with a ping and opens the
 * doors. Before the fade-out, it closes the doors back to the positions recorded in setup, so
 * LevelSummarySetup must run first.
 */
using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

public class SCLevelSummaryAnimations : MonoBehaviour, ILevelSummaryAnimations
{
	[Header("Object references")]
	public GameObject leftDoor;
	public GameObject rightDoor;
	public GameObject progressionPipHolder;
	public GameObject pipPrefab;

	[Header("Configuration")]
	public Sprite pipOnSprite;

	[Header("Sounds")]
	public AudioClip liftPing;
	public AudioClip liftDoors;

	Vector3 leftDoorClosedPos;
	Vector3 rightDoorClosedPos;
	int lastLightPos;
	SimpleAudioManager audioManager;

	public void LevelSummarySetup()
	{
		audioManager = GameObject.FindObjectOfType<SimpleAudioManager>();

		// The closed positions are stored so that BeforeFadeOutAnimation can return the doors to
		// them.
		leftDoorClosedPos = leftDoor.transform.localPosition;
		rightDoorClosedPos = rightDoor.transform.localPosition;
		// This is the index of the most recently completed level. With 3 levels done it is 2, so
		// setup lights pips 0 and 1 and AfterFadeInAnimation lights pip 2. With none done it is
		// -1, and no pip is lit.
		lastLightPos = SessionInfo.instance.numCompletedLevels - 1;

		if (SessionInfo.instance.levels != null)
		{
			for (int i = 0; i < SessionInfo.instance.levels.Count; ++i)
			{
				// Pips are created in level order, so a child index below matches the level index.
				var pip = Instantiate(pipPrefab, progressionPipHolder.transform);
				pip.transform.localScale = new Vector3(1f, 1f, 1f);
				if (i < lastLightPos)
                {
					pip.GetComponent<Image>().sprite = pipOnSprite;
                }
			}
		}
	}

	public IEnumerator AfterFadeInAnimation()
	{
		// Light progression pip
		if (lastLightPos >= 0)
		{
			// Looks up the pip by child position, which relies on the holder's children being the
			// pips created in setup.
			progressionPipHolder.transform.GetChild(lastLightPos).GetComponent<Image>().sprite = pipOnSprite;

			audioManager.Play(liftPing);
			yield return new WaitForSeconds(1);
		}

		// Open doors
		iTween.MoveTo(leftDoor, iTween.Hash("x", -850, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 1.5f));
		iTween.MoveTo(rightDoor, iTween.Hash("x", 916, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 1.5f));

		audioManager.Play(liftDoors);

		// Waits 2 s, which is longer than the 1.5 s door tweens.
		yield return new WaitForSeconds(2);
	}

	public IEnumerator BeforeFadeOutAnimation()
	{
		// Close doors
		iTween.MoveTo(leftDoor, iTween.Hash("position", leftDoorClosedPos, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 1.5f));
		iTween.MoveTo(rightDoor, iTween.Hash("position", rightDoorClosedPos, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad, "time", 1.5f));
		audioManager.Play(liftDoors);

		// Returns after 0.5 s while the doors are still closing.
		yield return new WaitForSeconds(0.5f);
	}
}
