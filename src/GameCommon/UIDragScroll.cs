using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GameCommon {
// Drag this script onto the UI gameObject you wish to be the scroll handler
public class UIDragScroll : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    // Event raised with the scrolled amount every time the panel is dragged.
	[Serializable]
	public class OnScrollEvent : UnityEvent<Vector3> { }

    // This is the UnityEvent that will execute every time the panel is scrolled by dragging.
	public OnScrollEvent onScroll;
	
    // This is an initial value of where the gameObject that this script is on, was on when the game first started.
	private Vector3 scrollStartPosition;
	
    // This was where the scroll bar was last time we checked the scroll position.
	private Vector3 scrollLastOffset;
	
    // This is where we store the pointer position at which the drag started
	private Vector3 dragStartPosition;
	
    // This is a panel that moves vertically.
	public Vector3 scrollRange = new Vector3(0, 100, 0);

    // This just keeps track of if we are dragging or not.
	private bool dragging = false;

    // This method is to tell us what % of where the user has scrolled from the starting point.
    public Vector3 scrolledAmount {
		get {
			// Normalized per axis: an offset of 50 with range 100 reads 0.5; an axis with zero
			// range always reads 0.
			Vector3 scrollOffset = transform.localPosition - scrollStartPosition;
			return new Vector3(
                // This is a ternary statement.  First we check to see if scrollRange.x is not equal to zero.  It it's equal to zero,
                // set the result of the statement to 0, otherwise continue with the calculation (scrollOffset.x / scrollRange).
				scrollRange.x != 0 ? scrollOffset.x / scrollRange.x : 0,
				scrollRange.y != 0 ? scrollOffset.y / scrollRange.y : 0,
				scrollRange.z != 0 ? scrollOffset.z / scrollRange.z : 0);
		}
		set {
			// Inverse of the getter; it does not clamp, so values outside 0..1 place the object
			// beyond the range.
			transform.localPosition = scrollStartPosition +
				new Vector3(
					scrollRange.x * value.x,
					scrollRange.y * value.y,
					scrollRange.z * value.z);
		}
	}

    // Called when the scene is first started.
	public void Start ()
	{
		// Before we begin our modifactions we want to store a base value just incase something unforseen
        // happens and we need to reset.
        scrollStartPosition = transform.localPosition;
		// Always zero here; OnPointerDown recaptures it at the start of each drag.
		scrollLastOffset = transform.localPosition - scrollStartPosition;
	}
	
	public void OnPointerDown (PointerEventData eventData)
	{
		// Only start a new drag if we are not already dragging.
        if (!dragging) {
			// Screen pixels are added directly to local position, so one pixel of pointer movement
			// moves one local unit.
			dragStartPosition = Input.mousePosition;
			// Start from wherever the panel sits now, so successive drags accumulate.
			scrollLastOffset = transform.localPosition - scrollStartPosition;
			// Always becomes true here, since this branch only runs when not dragging.
			dragging = !dragging;
		}
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		// Here we check to see if we are dragging, and if so stop.
		if (dragging) {
			dragging = false;
		}
	}

    // Update is called once per frame
    public void Update ()
	{
		// Recomputed from the drag start each frame rather than summing frame deltas, so no error
		// builds up. Each axis is clamped to 0..scrollRange, so movement only goes in the range's
		// direction; with the default, up to 100 units up on Y. onScroll fires every frame while
		// dragging, even if the pointer is still.
		if(dragging) {
            // Okay first thing we do is get the amount of pixels that we have dragged the panel from where it starts
            // and also where ever the last place that we stopped dragging was.
			Vector3 scrollOffset = scrollLastOffset + (Input.mousePosition - dragStartPosition);
			// Next we take our previous calculation and make sure that it doesn't go out of the bounds that we have
            // defined in scrollRange.  Mathf.Clamp takes 3 arguments.
            // The first argument is the value we wish to clamp to the "in-between" values, but we still maintain the furthest value.
            // So Mathf.Clamp(50, 0, 100) returns 50, since it's in the middle of 0 and 100.
            // Mathf.Clamp(10, 20, 100) returns 20, since 20 is the lowest value.
            // Mathf.Clamp(50, 20, 25) returns 25 since 50 is higher than 25 and that is the highest value.
			scrollOffset = new Vector3(
				Mathf.Clamp(scrollOffset.x, 0, scrollRange.x),
				Mathf.Clamp(scrollOffset.y, 0, scrollRange.y),
				Mathf.Clamp(scrollOffset.z, 0, scrollRange.z));
			// Next we update the actual UI object in game with the values we have generated.
            transform.localPosition = scrollStartPosition + scrollOffset;
			// Now we call the onScroll UnityEvent with the new scrolled amount.
			onScroll.Invoke(scrolledAmount);
		}
	}
}
}
