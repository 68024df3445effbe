/*
 * Animates an indicator image. CYAN_ON shows the cyan sprite steadily, while CYAN_FLASH and
 * RED_FLASH blink the cyan or red sprite by toggling alpha, counted from when the state was set.
 * Assigning state re-runs InitState, so the sprite and flash start change at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoreDataLight : MonoBehaviour
{
	public Sprite cyanSprite;
	public Sprite redSprite;
	public float framesPerSecond = 4;

	public enum State
	{
		CYAN_ON,
		CYAN_FLASH,
		RED_FLASH
	}

	private State _state;
	private Image image;
	private bool visible;
	private float startTime;

	public State state {
		get {
			return _state;
		}
		set {
			_state = value;
			InitState();
		}
	}

	public void Awake()
	{
		image = GetComponent<Image>();
		state = State.CYAN_ON;
	}

	public void Update()
	{
		switch (_state)
		{
			case State.CYAN_FLASH:
			case State.RED_FLASH:
				// Elapsed time times the rate gives a frame count whose parity picks on or off, so
				// at 4 fps, 0.3 s gives frame 1 and the image is hidden.
				SetVisible((int)((Time.time - startTime) * framesPerSecond) % 2 == 0);
				break;
		}
	}

	private void SetVisible(bool visible)
	{
		if (this.visible == visible)
		{
			return;
		}

		image.color = new Color(image.color.r, image.color.g, image.color.b, visible ? 1.0F : 0.0F);
		this.visible = visible;
	}

	private void InitState()
	{
		switch (_state)
		{
			case State.CYAN_ON:
				image.sprite = cyanSprite;
				SetVisible(true);
				break;
			case State.CYAN_FLASH:
				image.sprite = cyanSprite;
				startTime = Time.time;
				break;
			case State.RED_FLASH:
				image.sprite = redSprite;
				startTime = Time.time;
				break;
		}
	}
}
