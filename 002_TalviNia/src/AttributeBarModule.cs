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
		UILabel element = base.GetElement<UILabel>("label_actual_num");
		if (element != null)
		{
			element.text = val.ToString();
		}
	}

	public void SetDeltaLabel(int val)
	{
		UILabel element = base.GetElement<UILabel>("label_delta_num");
		if (element != null)
		{
			if (val == 0)
			{
				element.gameObject.SetActive(false);
			}
			else
			{
				element.gameObject.SetActive(true);
				// Negative values already carry their own minus sign, so only positives get a
				// prefix.
				element.text = ( val >= 0 ? "+" : string.Empty) + val.ToString();
				if (val > 0)
				{
					element.color = this.positiveColour;
				}
				else if (val < 0)
				{
					element.color = this.negativeColor;
				}
				else
				{
					element.color = this.neutralColour;
				}
			}
		}
	}

	/// <summary>
	/// Values are percentages; the 0.001 floor keeps the bars from collapsing to zero width. The
	/// main slider shows the lower of the two values.
	/// </summary>
	public void SetBarValues(float newVal, float oldVal)
	{
		newVal = Mathf.Max(newVal, 0.001f);
		oldVal = Mathf.Max(oldVal, 0.001f);
		UISlider slider = base.GetSlider("main_slider");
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
			UIWidget component = slider.foreground.GetComponent<UIWidget>();
			if (component != null)
			{
				component.color = this.neutralColour;
			}
		}
		UISlicedSprite element = base.GetElement<UISlicedSprite>("delta_slider");
		if (element != null)
		{
			if (newVal > oldVal)
			{
				Vector3 localScale = element.transform.localScale;
				// The delta sprite is as wide as the higher value; with 100 as the maximum, 50
				// gives a scale of 100.
				localScale.x = newVal * 2f;
				element.transform.localScale = localScale;
				element.color = this.positiveColour;
			}
			else
			{
				Vector3 localScale = element.transform.localScale;
				localScale.x = oldVal * 2f;
				element.transform.localScale = localScale;
				element.color = this.negativeColor;
			}
		}
	}
}
