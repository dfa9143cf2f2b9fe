/*
 * Drives an attribute display made of a number label, a signed change label and a two-layer bar.
 * SetBarValues draws the smaller of the old and new values on the main slider and the larger on a
 * tinted delta sprite, so the gap between them shows a gain or a loss.
 */
using cn.com.rhino.isometric;
using UnityEngine;

public class AttributeBarModule : ModuleContext
{
	public Color positiveColour = Color.green;

	public Color negativeColor = Color.red;

	public Color neutralColour = Color.white;

	public AttributeBarModule()
	{
	}

	public void SetActualLabel(int val)
	{
		UILabel actualLabel = GetElement<UILabel>("label_actual_num");
		if (actualLabel != null)
		{
			actualLabel.text = val.ToString();
		}
	}

	/// <summary>
	/// Zero hides the label. A positive value gets a leading "+", a negative one keeps the minus
	/// from ToString, and the colour follows the sign.
	/// </summary>
	public void SetDeltaLabel(int val)
	{
		UILabel deltaLabel = GetElement<UILabel>("label_delta_num");
		if (deltaLabel != null)
		{
			if (val == 0)
			{
				deltaLabel.gameObject.SetActive(false);
			}
			else
			{
				deltaLabel.gameObject.SetActive(true);
				deltaLabel.text = ( val >= 0 ? "+" : string.Empty) + val.ToString();
				if (val > 0)
				{
					deltaLabel.color = this.positiveColour;
				}
				else if (val < 0)
				{
					deltaLabel.color = this.negativeColor;
				}
				else
				{
					deltaLabel.color = this.neutralColour;
				}
			}
		}
	}

	/// <summary>
	/// Values are on a 0–100 scale. New 60 and old 40 give slider 0.4 and a green delta sprite with
	/// x-scale 120. New 30 and old 50 give slider 0.3 and a red sprite with x-scale 100. Equal
	/// values take the red branch.
	/// </summary>
	public void SetBarValues(float newVal, float oldVal)
	{
		// Clamping to 0.001 keeps both the slider value and the sprite scale above zero.
		newVal = Mathf.Max(newVal, 0.001f);
		oldVal = Mathf.Max(oldVal, 0.001f);
		UISlider slider = GetSlider("main_slider");
		if (slider != null)
		{
			if (newVal > oldVal)
			{
				slider.sliderValue = oldVal / 100f;
			}
			else
			{
				slider.sliderValue = newVal / 100f;
			}
			UIWidget foreground = slider.foreground.GetComponent<UIWidget>();
			if (foreground != null)
			{
				foreground.color = this.neutralColour;
			}
		}
		UISlicedSprite deltaSlider = GetElement<UISlicedSprite>("delta_slider");
		if (deltaSlider != null)
		{
			if (newVal > oldVal)
			{
				Vector3 localScale = deltaSlider.transform.localScale;
				localScale.x = newVal * 2f;
				deltaSlider.transform.localScale = localScale;
				deltaSlider.color = this.positiveColour;
			}
			else
			{
				Vector3 localScale = deltaSlider.transform.localScale;
				localScale.x = oldVal * 2f;
				deltaSlider.transform.localScale = localScale;
				deltaSlider.color = this.negativeColor;
			}
		}
	}
}
