/*
 * Runs the ticket master tutorial with on-screen buttons. In steps 3 and 4 the yes and then the no
 * button become interactable while even and then odd numbers flash in the top item. Steps 6 and 7
 * do the same with rounded and then edgy shapes in the bottom item. Steps 4, 6 and 7 call
 * StopAllCoroutines before starting a new cycle, so only one flashing loop runs at a time. Steps 8
 * and 9 fill the two error overlays with Too Early and then Too Slow, and CleanUp hides them and
 * stops any running cycle.
 */
using UnityEngine;
using System.Collections;
using GameCommon;

public class SCTicketMasterInstrucionActions : InstructionActions {
  public GameObject topItem;
  public GameObject bottomItem;

  public UnityEngine.UI.Button noButton;
  public UnityEngine.UI.Button yesButton;

  public Sprite[] roundedShapes;
  public Sprite[] edgyShapes;

  public GameObject topErrorOverlay;
  public GameObject bottomErrorOverlay;
  
  public float introShapeCycleSpeed = 1.0f;

  /// <summary>
  /// Digits shown in the top item: even ones in step 3, odd ones in step 4.
  /// </summary>
  private int[] evenNumbers = new int[] {0, 2, 4, 6, 8};
  private int[] oddNumbers = new int[] {1, 3, 5, 7, 9};

  public override void Setup () {
    // Nothing to set up before Instructions.
  }
  
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 2:
        instructionBox.FormatText (emphasisColour);
        topItem.SetActive (true);
        break;
      
      case 3:
        instructionBox.FormatText (emphasisColour);
        yesButton.interactable = true;
        // Without includeInactive, GetComponentInChildren searches only active objects, so this
        // depends on step 2 having activated topItem.
        StartCoroutine (CycleNumbers (topItem.GetComponentInChildren <TextWrapper> (), evenNumbers));
        break;
      
      case 4:
        instructionBox.FormatText (emphasisColour);

        StopAllCoroutines ();

        // Yes is switched off as no is switched on, so the two phases are not mixed.
        yesButton.interactable = false;
        noButton.interactable = true;
        StartCoroutine (CycleNumbers (topItem.GetComponentInChildren <TextWrapper> (), oddNumbers));

        break;
      
      case 5:
        instructionBox.FormatText (emphasisColour);
        // Turns off the no button from step 4 while the bottom item is introduced.
        noButton.interactable = false;
        
        topItem.SetActive (false);
        bottomItem.SetActive (true);
        break;
      
      case 6:
        instructionBox.FormatText (emphasisColour);
        StopAllCoroutines();
        yesButton.interactable = true;
        // The shape cycle turns on the Image's object each pass, so the shapes appear without a
        // separate activation here.
        StartCoroutine (CycleShapes (bottomItem.GetComponent <UnityEngine.UI.Image> (), roundedShapes));
        break;
      
      case 7:
        instructionBox.FormatText (emphasisColour);

        StopAllCoroutines ();
        yesButton.interactable = false;
        noButton.interactable = true;
        StartCoroutine (CycleShapes (bottomItem.GetComponent <UnityEngine.UI.Image> (), edgyShapes));

        break;
        
      case 8:
        topItem.SetActive (false);

        // Stopping the coroutines keeps the shape cycle from turning the bottom item's image back
        // on after it is hidden.
        StopAllCoroutines ();

        bottomItem.SetActive (false);

        // Passing true reaches the text while the overlays are still inactive, because they are
        // activated only after this.
        topErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nEarly");
        bottomErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nEarly");

        topErrorOverlay.SetActive (true);
        bottomErrorOverlay.SetActive (true);
        break;
      
      case 9:
        // No includeInactive here, so the text is found only while the overlays are active, as
        // step 8 leaves them.
        topErrorOverlay.GetComponentInChildren <TextWrapper> ().text = I18n._ ("msg", "Too\nSlow");
        bottomErrorOverlay.GetComponentInChildren <TextWrapper> ().text = I18n._ ("msg", "Too\nSlow"); 
        break;
      
      case 10:
        StopAllCoroutines ();
        bottomItem.SetActive (false);
        break;
    }
  }
  
  public override void CleanUp () {
    topErrorOverlay.SetActive (false);
    bottomErrorOverlay.SetActive (false);
    StopAllCoroutines ();
  }

  /// <summary>
  /// Loops until stopped. It shows shapes[i % shapes.Length] at native size for
  /// introShapeCycleSpeed seconds, hides it for half that time, then moves on. With the default
  /// 1.0, each shape is visible for 1 s with a 0.5 s gap. An empty array makes the modulo throw
  /// DivideByZeroException.
  /// </summary>
  private IEnumerator CycleShapes (UnityEngine.UI.Image imgObj, Sprite[] shapes) {
    int i = 0;
    while (true) {
      imgObj.gameObject.SetActive (true);
      imgObj.sprite = shapes [i % shapes.Length];
      imgObj.SetNativeSize ();
      yield return new WaitForSeconds (introShapeCycleSpeed);
      imgObj.gameObject.SetActive (false);
      yield return new WaitForSeconds (introShapeCycleSpeed /2f);
      i++;
    }
  }

  /// <summary>
  /// Hides and shows the text's parent so the whole container blinks. With the default speed, the
  /// five digits repeat every 7.5 s.
  /// </summary>
  private IEnumerator CycleNumbers (TextWrapper textObj, int[] numbers) {
    int i = 0;
    while (true) {
      textObj.transform.parent.gameObject.SetActive (true);
      textObj.text = numbers [i % numbers.Length].ToString ();

      yield return new WaitForSeconds (introShapeCycleSpeed);

      textObj.transform.parent.gameObject.SetActive (false);
      yield return new WaitForSeconds (introShapeCycleSpeed /2f);
      i++;
    }
  }
}
