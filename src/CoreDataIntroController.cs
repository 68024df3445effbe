/*
 * Plays the scene's opening. Start parks the scene container at startPos and makes the ID card and
 * all its texts fully transparent. DoIntro runs as a coroutine from the level controller. It fades
 * the card in over one second, shows the desktop or touch intro instructions, and then pans the
 * container to its local origin over panTime.
 */
using System;
using System.Collections;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class CoreDataIntroController : MonoBehaviour
{
    public GameObject sceneContainer;
    public Vector3 startPos;
    public float panTime;
    public GameObject idCard;
	public InstructionController introInstructions;
	public InstructionController desktopIntroInstructions;

	public void Start()
	{
		sceneContainer.transform.localPosition = startPos;

		idCard.GetComponent<Image>().color = new Color(1, 1, 1, 0);
		foreach (TextWrapper childText in idCard.GetComponentsInChildren<TextWrapper>())
			childText.CrossFadeAlpha(0, 0, false);
	}

	public virtual IEnumerator DoIntro()
	{
		yield return new WaitForSeconds(0.7f);

		StartCoroutine(FadeUtils.FadeOverTime(1, 1, idCard.GetComponent<Image>()));

		foreach (TextWrapper childText in idCard.GetComponentsInChildren<TextWrapper>())
			childText.CrossFadeAlpha(1, 1, false);
		yield return new WaitForSeconds(2);

		if (DeviceUtils.IsDesktopOS())
		{
			yield return StartCoroutine(desktopIntroInstructions.ShowInstructions(LevelUtils.GetCurrentLevelId(), 0, null, false));
		}
		else
		{
			yield return StartCoroutine(introInstructions.ShowInstructions(LevelUtils.GetCurrentLevelId(), 0, null, false));
		}

		iTween.MoveTo(sceneContainer.gameObject, iTween.Hash(
			"position", Vector3.zero,
			"time", panTime,
			"islocal", true,
			"easetype", iTween.EaseType.easeInOutQuad
		));
		// Waits out the tween so the caller resumes only after the pan has finished.
		yield return new WaitForSeconds(panTime);
	}
}
