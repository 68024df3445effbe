/*
 * Pages a content rect inside its viewport one viewport-size step at a time, horizontally or
 * vertically, easing each move with smoothstep. It also drives the next and previous buttons.
 * Start measures the page size and page count. ChangePage waits for any scroll in progress, slides
 * the content, and only then commits the new page. The button states are refreshed whenever a
 * scroll starts or ends, or when interactable changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIStaticPaginated : MonoBehaviour {

  public enum Orientation : int {
    Horizontal = 0,
    Vertical = 1
  }

  [Header("Settings")]
  public Orientation orientation = Orientation.Vertical;
  public float transitionSec = 0.5f;
  public bool hideUnavailableButtons;

  [Header("Object references")]
  public Button nextButton;
  public Button previousButton;
  public RectTransform content;
  public RectTransform viewport;

  public int page { get; private set; }
  public int numPages { get; private set; }

  bool scrolling = false;
  Vector2 startPos;
  float pageSize;

  private bool _interactable = true;
  public bool interactable { 
    get {
      return _interactable;
    }
    set {
      SetInteractable(value);
    }
  }

  public void Start() {
    if (content.transform.parent != viewport.transform) {
      throw new ArgumentException("Content must be direct child of viewport");
    }

    startPos = content.transform.localPosition;
    // The orientation values double as Vector2 indices: 0 reads the width and 1 reads the height.
    pageSize = viewport.sizeDelta[(int)orientation];
    // Content 1000 high in a viewport 300 high gives ceil(3.33) = 4 pages.
    numPages = Mathf.CeilToInt(
        content.sizeDelta[(int)orientation] / pageSize
    );
    page = 0;
    scrolling = false;
    UpdateButtonsState();
  }

  public void OnNextPressed() {
    if (!IsNextAllowed()) {
      return;
    }
    StartCoroutine(ChangePage(page + 1));
  }

  public void OnPrevPressed() {
    if (!IsPrevAllowed()) {
      return;
    }
    StartCoroutine(ChangePage(page - 1));
  }

  public IEnumerator ChangePage(int newPage) {
    if (!IsValidPage(newPage)) {
      yield break;
    }

    // Page changes run one at a time: a call made during a scroll waits for it to end, then starts
    // from the page that scroll reached.
    yield return new WaitUntil(() => !scrolling);
    scrolling = true;

    // Disables both buttons for the move, because scrolling is now true.
    UpdateButtonsState();

    var pageUnit = (orientation == Orientation.Horizontal ?
        Vector2.right : Vector2.down);
    // The content moves opposite to the page direction: left for horizontal paging and up for
    // vertical paging.
    var fromPos = startPos + (page * pageSize * -pageUnit);
    var toPos = startPos + (newPage * pageSize * -pageUnit);
    // The duration grows with the pages crossed: a jump of 3 pages at 0.5 s per page takes 1.5 s.
    var seconds = (toPos - fromPos).magnitude / pageSize * transitionSec;

    foreach (var unit in LerpUtils.LerpOverTime(seconds)) {
      content.transform.localPosition = Vector2.Lerp(fromPos, toPos,
        LerpUtils.SmoothStep(unit));
      yield return new WaitForFixedUpdate();
    }

    // The page is committed only after the animation, so page always names the page the content
    // last settled on.
    page = newPage;
    scrolling = false;
    UpdateButtonsState();
  }

  bool IsValidPage(int pageNum) {
    return pageNum >= 0 && pageNum < numPages;
  }

  bool IsNextAvailable() {
    return IsValidPage(page + 1);
  }

  bool IsPrevAvailable() {
    return IsValidPage(page - 1);
  }

  bool IsNextAllowed() {
    return IsNextAvailable() && !scrolling && _interactable;
  }

  bool IsPrevAllowed() {
    return IsPrevAvailable() && !scrolling && _interactable;
  }

  void UpdateButtonsState() {
    nextButton.interactable = IsNextAllowed();
    if (hideUnavailableButtons) {
      nextButton.gameObject.SetActive(IsNextAvailable());
    }
    previousButton.interactable = IsPrevAllowed();
    if (hideUnavailableButtons) {
      previousButton.gameObject.SetActive(IsPrevAvailable());
    }
  }

  void SetInteractable(bool value) {
    _interactable = value;
    UpdateButtonsState();
  }
}
