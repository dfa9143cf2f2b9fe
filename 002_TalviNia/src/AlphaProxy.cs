/*
 * Scales a sibling UIWidget's alpha by baseAlpha, which the first widget lookup overwrites with
 * the widget's current alpha; reading alpha returns the scaled widget value.
 */
using UnityEngine;

public class AlphaProxy : MonoBehaviour 
{
	private UIWidget _cachedWidget;


	public float alpha
	{
		get
		{
			if (_cachedWidget == null)
			{
				GetCachedWidget();
			}
			return  _cachedWidget.alpha;
		}
		set
		{
			if (_cachedWidget == null)
			{
				GetCachedWidget();
			}
			_cachedWidget.alpha= baseAlpha * value;
		}
	}

	public float baseAlpha = 1.0f;

	void GetCachedWidget()
	{
		_cachedWidget = gameObject.GetComponent<UIWidget>();
		baseAlpha = _cachedWidget.alpha;	
	}

}
