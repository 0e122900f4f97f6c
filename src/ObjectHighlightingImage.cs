/*
 * Blinks the image by switching its alpha between 0 and 0.8 every DURATION seconds while
 * highlighting is on; setHighlighting(false) freezes it in its current state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Подсвечивает присоединенный на него объект с интервалом в <c>0.5 секунд</c>
/// </summary>
public class ObjectHighlightingImage : Image {

	private const float DURATION = 0.5f;

	private bool isHighlighting;
	private bool isTransparent;

	private float timeLeft = 0;
	private Color colorTransparent;
	private Color colorHighlighted;

	protected override void Start() {
		// Starts transparent with the original RGB; the first FixedUpdate sets transparent again
		// and flips the flag, so the first visible flash comes after 0.5 seconds.
		colorTransparent = new Vector4(color.r, color.g, color.b, 0f);
		color = colorTransparent;
		colorHighlighted = new Vector4(color.r, color.g, color.b, 0.8f);
		isHighlighting = true;
		isTransparent = false;
		timeLeft = 0;
	}

	void FixedUpdate() {
		if (isHighlighting) {
			if (timeLeft > 0) {
				timeLeft -= Time.deltaTime;
			} else {
				timeLeft = DURATION;
				if(isTransparent) {
					color = colorHighlighted;
				} else {
					color = colorTransparent;
				}
				isTransparent = !isTransparent;
			}
		}
	}

	public void setHighlighting(bool isOn) {
		isHighlighting = isOn;
	}
}
