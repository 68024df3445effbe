/*
 * Shows and hides the ticket master level's symbol, error, correct and incorrect objects for a top
 * or bottom position. Each method is a coroutine that does its work at once and then yields one
 * frame, so a caller can wait on it with yield return. Any position other than TOP is handled as
 * the bottom one.
 */
using UnityEngine;
using System.Collections;
using GameCommon;

public class SCTicketMasterLevelAnimations : MonoBehaviour {

  public GameObject intro;
  public GameObject outro;
  public GameObject topSymbol;
  public GameObject bottomSymbol;
  public GameObject topError;
  public GameObject bottomError;
  public GameObject correct;
  public GameObject incorrect;
  
  /// <summary>
  /// Only activates the symbol and does not touch a visible error object, so HideSymbol is the call
  /// that clears errors.
  /// </summary>
  public IEnumerator ShowSymbol (TicketMasterTrial.Position pos) {
    if (pos == TicketMasterTrial.Position.TOP) {
      topSymbol.SetActive (true);
    }
    else {
      bottomSymbol.SetActive (true);
    }

    yield return null;
  }

  public IEnumerator HideSymbol (TicketMasterTrial.Position pos) {
    if (pos == TicketMasterTrial.Position.TOP) {
      topSymbol.SetActive (false);
      topError.SetActive (false);
    }
    else {
      bottomSymbol.SetActive (false);
      bottomError.SetActive (false);
    }
    // Both result markers are hidden whatever the position, because they are shared objects that
    // ShowCorrect and ShowIncorrect move between positions.
    correct.SetActive (false);
    incorrect.SetActive (false);
    yield return null;
  }

  /// <summary>
  /// The symbol is hidden so the error replaces it in the same spot.
  /// </summary>
  public IEnumerator ShowError (string errorText, TicketMasterTrial.Position pos) {
    if (pos == TicketMasterTrial.Position.TOP) {
      topSymbol.SetActive (false);
      // Passing true finds the text even though the error object may still be inactive at this
      // point.
      topError.GetComponentInChildren <TextWrapper> (true).text = errorText;
      topError.SetActive (true);
    }
    else {
      bottomSymbol.SetActive (false);
      bottomError.GetComponentInChildren <TextWrapper> (true).text = errorText;
      bottomError.SetActive (true);
    }

    yield return null;
  }

  public IEnumerator ShowCorrect (TicketMasterTrial.Position pos) {
    // Moves the shared marker onto the chosen symbol's position before showing it; the symbol's
    // transform can be read even while its object is inactive.
    correct.transform.position = (pos == TicketMasterTrial.Position.TOP) ? topSymbol.transform.position : bottomSymbol.transform.position;
    correct.SetActive (true);
    yield return null;
  }

  public IEnumerator ShowIncorrect (TicketMasterTrial.Position pos) {
    // Positioned the same way as the correct marker, on the chosen symbol.
    incorrect.transform.position = (pos == TicketMasterTrial.Position.TOP) ? topSymbol.transform.position : bottomSymbol.transform.position;
    incorrect.SetActive (true);
    yield return null;
  }
}
