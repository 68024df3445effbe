/*
 * Shows a long text in a ScrollRect that the player moves through in page steps instead of by
 * dragging. SetPassageContent lays out the text, derives the page count and the scroll step per
 * page from the content and viewport heights, and returns to the top. The page buttons call
 * ChangePage, which starts a ScrollToPage coroutine only when none is running. After each reset or
 * finished scroll, the up/down buttons and the row of indicator images are rebuilt from pageNumber
 * and numPages.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using GameCommon;

public class PaginatedPassage : MonoBehaviour
{
	[Header("Object references")]
	public UIButton upButton;
	public UIButton downButton;
	public ScrollRect scroll;
	public TextWrapper textObject;
	public RectTransform pageIndicatorContainer;
	public Image pageIndicatorTemplate;
	public Sprite pageIndicatorOn;
	public Sprite pageIndicatorOff;

	[Header("Settings")]
	public float maxPageOverlap = 0.1f;
	public float minPageOverlap = 0.05f;
	public float scrollSeconds = 0.3f;

	/// <summary>
	/// This hides Behaviour.enabled. Assigning it through a PaginatedPassage reference only toggles
	/// button interactability and the flag the page handlers check, and the component keeps
	/// running.
	/// </summary>
	public bool enabled
	{
		get { return _enabled; }
		set { SetEnabled(value); }
	}
	private bool _enabled = true;

	public string passageContent
	{
		get { return textObject.text; }
		set { SetPassageContent(value); }
	}

	public int numPages { get; private set; }
	public int pageNumber { get; private set; }

	public float passageFade
	{
		get { return textObject.color.a; }
		set { FadeUtils.SetFade(textObject, value); }
	}

	/// <summary>
	/// One page step as a fraction of the scrollable range (content height minus viewport height),
	/// in the same units as ScrollRect.verticalNormalizedPosition.
	/// </summary>
	private float normalisedPageHeight;

	/// <summary>
	/// Non-null while a page scroll runs. ChangePage refuses new pages until ScrollToPage clears
	/// it.
	/// </summary>
	private Coroutine scrolling;

	public void Awake()
	{
		// With the ScrollRect disabled there is no free dragging, so the position changes only
		// through ScrollToPage and ResetScroll.
		scroll.enabled = false;
		scroll.verticalNormalizedPosition = 0f;
		pageNumber = 0;
		numPages = 1;
	}

	public void Start()
	{
		// Moving the template out of the indicator container keeps it out of the childCount that
		// UpdatePageIndicator reconciles.
		pageIndicatorTemplate.transform.SetParent(transform);
		pageIndicatorTemplate.gameObject.SetActive(false);
	}

	public void OnPageUpPressed()
	{
		if (!enabled) { return; }
		ChangePage(pageNumber - 1);
	}

	public void OnPageDownPressed()
	{
		if (!enabled) { return; }
		ChangePage(pageNumber + 1);
	}

	public void ChangePage(int page)
	{
		// A request outside 0..numPages-1, for the current page, or made during a running scroll
		// is dropped, not queued.
		if (page < 0 || page >= numPages || pageNumber == page || scrolling != null)
		{
			return;
		}
		pageNumber = page;
		scrolling = StartCoroutine(ScrollToPage());
	}

	public void HighlightText(string text, Color colour)
	{
		// Every occurrence of text is wrapped in a rich-text colour tag, and the page count is not
		// recomputed.
		textObject.text = textObject.text.Replace(text, String.Format("<color=#{0}>{1}</color>", ColourUtils.ColourToHex(colour), text));
	}

	private IEnumerator ScrollToPage()
	{
		float startPos = scroll.verticalNormalizedPosition;
		float endPos;
		// The last page snaps to the bottom (0), since the remaining content may be shorter than a
		// full step. Other pages count down from the top (1).
		if (pageNumber == numPages - 1)
		{
			endPos = 0f;
		}
		else
		{
			endPos = Mathf.Clamp01(1f - normalisedPageHeight * pageNumber);
		}
		// The duration scales with distance in pages. With normalisedPageHeight 0.36, going from
		// page 0 (1.0) to page 1 (0.64) takes 0.36 / 0.36 * scrollSeconds, which is one full
		// scrollSeconds.
		float scrollTime = Mathf.Abs(endPos - startPos) / normalisedPageHeight * scrollSeconds;
		foreach (float v in LerpUtils.LerpOverTime(scrollTime))
		{
			scroll.verticalNormalizedPosition = Mathf.Lerp(startPos, endPos, LerpUtils.SmoothStep(v));
			yield return new WaitForFixedUpdate();
		}
		// Buttons and indicators update only after the move finishes. Clearing scrolling last lets
		// ChangePage accept the next page.
		UpdateAvailableButtons();
		UpdatePageIndicator();
		scrolling = null;
	}

	private void ResetScroll()
	{
		// If it were not stopped, a running scroll would keep writing its old target position
		// after the reset.
		if (scrolling != null)
		{
			StopCoroutine(scrolling);
			scrolling = null;
		}
		pageNumber = 0;
		scroll.verticalNormalizedPosition = 1f;
		UpdateAvailableButtons();
		UpdatePageIndicator();
	}

	private void SetEnabled(bool value)
	{
		upButton.GetComponent<Button>().interactable = value;
		downButton.GetComponent<Button>().interactable = value;
		_enabled = value;
	}

	private void UpdateAvailableButtons()
	{
		upButton.gameObject.SetActive(pageNumber > 0);
		downButton.gameObject.SetActive(pageNumber < numPages - 1);
	}

	private void UpdatePageIndicator()
	{
		int numIndicators = pageIndicatorContainer.childCount;
		// Surplus indicators are destroyed from the end. Destroy takes effect later in the frame,
		// but the sprite loop below only touches indices below numPages.
		if (numIndicators > numPages)
		{
			for (int i = numIndicators - 1; i >= numPages; i -= 1)
			{
				Destroy(pageIndicatorContainer.GetChild(i).gameObject);
			}
		}
		else if (numPages > numIndicators)
		{
			for (int i = 0; i < numPages - numIndicators; i += 1)
			{
				Image indicator = Instantiate(pageIndicatorTemplate, pageIndicatorContainer);
				indicator.gameObject.SetActive(true);
			}
		}
		for (int i = 0; i < numPages; i += 1)
		{
			pageIndicatorContainer.GetChild(i).GetComponent<Image>().sprite = i == pageNumber ? pageIndicatorOn : pageIndicatorOff;
		}
	}

	private void SetPassageContent(string passageText)
	{
		// The indicators are reset against the old page count here and refreshed again once the
		// new count is known.
		ResetScroll();
		textObject.text = passageText;
		// set up for page count
		Canvas.ForceUpdateCanvases();
		// get dimensions, including current scroll and overflow scroll viewport
		float contentHeight = scroll.content.rect.height;
		float viewportHeight = scroll.viewport.rect.height;
		// compute paging settings based on content dimensions
		float maxOverlap = viewportHeight * maxPageOverlap;
		float minOverlap = viewportHeight * minPageOverlap;
		// Each page step advances by the viewport less the larger overlap, so consecutive pages
		// share maxOverlap of text. Example: viewport 100, content 350 and settings 0.1/0.05 give
		// maxOverlap 10, minOverlap 5, singleDistance 90, availableContent 340, rawPageCount about
		// 3.78 and roundUpThreshold about 0.056.
		float singleDistance = viewportHeight - maxOverlap;
		float availableContent = Mathf.Max(contentHeight - maxOverlap, 0);
		float overlapRange = maxOverlap - minOverlap;

		float roundUpThreshold = overlapRange / singleDistance;
		float rawPageCount = availableContent / singleDistance;
		// The rounded count is floored at 1, so empty or short text still gives one page.
		numPages = Mathf.Max((int)MathUtils.RoundUpAt(rawPageCount, roundUpThreshold), 1);
		// With the example above this is 90 / (350 - 100) = 0.36 of the scroll range per page.
		normalisedPageHeight = singleDistance / (contentHeight - viewportHeight);

		UpdateAvailableButtons();
		UpdatePageIndicator();
	}
}
