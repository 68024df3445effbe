/*
 * Runs the ticket master tutorial with keyboard keys. In steps 3 and 4, even and then odd numbers
 * flash in the top item while a demo runs on the yes key and then the no key. Steps 6 and 7 flash
 * rounded and then edgy shapes in the bottom item the same way. During those steps screen taps are
 * turned off and a WaitForKeyboardKey coroutine starts for Q or P; steps 5, 8 and 10 turn taps
 * back on. Steps 8 and 9 fill the error overlays with Too Early and then Too Slow. CleanUp turns
 * taps on, stops coroutines and hides the overlays.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GameCommon;

public class SCTicketMasterDesktopInstructionActions : InstructionActions {
  
  public GameObject topItem;
  public GameObject bottomItem;

  public KeyboardKey noButton;
  public KeyboardKey yesButton;

  public Sprite[] roundedShapes;
  public Sprite[] edgyShapes;

  public InstructionController instructionController;
  public GameObject topErrorOverlay;
  public GameObject bottomErrorOverlay;

  public float introShapeCycleSpeed = 1.0f;
  
  /// <summary>
  /// Digits shown in the top item: even ones in step 3, odd ones in step 4.
  /// </summary>
  private int[] evenNumbers = new int[] {0, 2, 4, 6, 8};
  private int[] oddNumbers = new int[] {1, 3, 5, 7, 9};

  
  public override void Setup () {
    // Nothing needs to be set up before instructions.
  }
  
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 2:
        instructionBox.FormatText (emphasisColour);
        topItem.SetActive (true);
        break;
      
      case 3:
        instructionBox.FormatText (emphasisColour);
        // Passing true finds the text even while its parent is hidden, which the number cycle
        // itself does between digits.
        StartCoroutine (CycleNumbers (topItem.GetComponentInChildren <TextWrapper> (true), evenNumbers));
        // Screen taps stay off until step 5, so this step cannot be tapped past.
        instructionController.AllowScreenTap = false;
       
        StartCoroutine (WaitForKeyboardKey (KeyCode.Q));
        // The demo runs as a coroutine on this behaviour, so a later StopAllCoroutines here also
        // ends it.
        StartCoroutine (yesButton.StartDemo (0.4f));
        break;
      
      case 4:
        instructionBox.FormatText (emphasisColour);

        // Ends the even-number cycle, the Q wait and the yes demo together before the odd-number,
        // P-key phase starts.
        StopAllCoroutines ();
        yesButton.StopDemo ();
        StartCoroutine (noButton.StartDemo (0.4f));
        StartCoroutine (WaitForKeyboardKey (KeyCode.P));

        StartCoroutine (CycleNumbers (topItem.GetComponentInChildren <TextWrapper> (true), oddNumbers));
        break;
      
      case 5:
        instructionBox.FormatText (emphasisColour);
         
        noButton.StopDemo ();
        instructionController.AllowScreenTap = true;

        topItem.SetActive (false);
        bottomItem.SetActive (true);
        break;
      
      case 6:
        instructionBox.FormatText (emphasisColour);
        instructionController.AllowScreenTap = false;
        
        // Ends the coroutines still running from step 4 before the shape phase begins.
        StopAllCoroutines();
        topItem.SetActive (false);
        StartCoroutine (yesButton.StartDemo (0.4f));
       
        StartCoroutine (WaitForKeyboardKey (KeyCode.Q));
        // The shape cycle activates the bottom item's Image object itself, so it shows even though
        // step 5 only activated the item.
        StartCoroutine (CycleShapes (bottomItem.GetComponent <Image> (), roundedShapes));
        break;
      
      case 7:
        instructionBox.FormatText (emphasisColour);
        
        StopAllCoroutines ();
        yesButton.StopDemo ();
        StartCoroutine (noButton.StartDemo (0.4f));
        
        StartCoroutine (WaitForKeyboardKey (KeyCode.P));
        StartCoroutine (CycleShapes (bottomItem.GetComponent <Image> (), edgyShapes));
        break;
        
      case 8:
        noButton.StopDemo ();
        instructionController.AllowScreenTap = true;
        // With the coroutines stopped, the bottom item stays hidden instead of being turned back
        // on by the shape cycle.
        StopAllCoroutines ();
        bottomItem.SetActive (false);

        // The "msg" context is passed to I18n._; the newline splits the message over two lines
        // inside each overlay.
        topErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nEarly");
        bottomErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nEarly");

        topErrorOverlay.SetActive (true);
        bottomErrorOverlay.SetActive (true);

        break;
      
      case 9:
        // Only the text changes; the overlays stay visible from step 8 until CleanUp hides them.
        topErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nSlow");
        bottomErrorOverlay.GetComponentInChildren <TextWrapper> (true).text = I18n._ ("msg", "Too\nSlow");
        
        break;
      
      case 10:
        noButton.StopDemo ();
        instructionController.AllowScreenTap = true;
        StopAllCoroutines ();
        bottomItem.SetActive (false);
        break;
    }
  }
  
  public override void CleanUp () {
    instructionController.AllowScreenTap = true;
    StopAllCoroutines ();
    topErrorOverlay.SetActive (false);
    bottomErrorOverlay.SetActive (false);
  }

  /// <summary>
  /// Loops until stopped. It shows shapes[i % shapes.Length] at native size for
  /// introShapeCycleSpeed seconds, hides it for half that time, then moves on. With the default 1.0
  /// and three sprites, the sequence repeats every 4.5 s. An empty array makes the modulo throw
  /// DivideByZeroException.
  /// </summary>
  private IEnumerator CycleShapes (Image imgObj, Sprite[] shapes) {
    imgObj.gameObject.SetActive (true);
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
  /// Hides and shows the text's parent rather than the text, so the whole container blinks. With
  /// the default speed, each digit is visible for 1 s with a 0.5 s gap, and five digits repeat
  /// every 7.5 s.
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
