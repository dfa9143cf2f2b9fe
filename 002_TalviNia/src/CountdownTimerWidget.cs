/*
 * Counts a number of seconds down by frame time and writes it to the sibling UILabel as mm:ss or
 * hhh:mm:ss, raising onTimerEnd when it reaches zero.
 */
using System;
using UnityEngine;

/// <summary>
/// A utility to control the displaying of a countdown timer. 
/// </summary>
public class CountdownTimerWidget : MonoBehaviour
{
	public delegate void CountdowTimerEvent( CountdownTimerWidget widget );
	public CountdowTimerEvent onTimerEnd;

    private UILabel _label;
    private double _secondsRemaining;

    private void Start()
    {
        this._label = this.GetComponent<UILabel>();
        // Renders any value that was set before Start, when the label was not yet cached.
        this.SetSecondsRemaining( this._secondsRemaining );
    }

    private void Update()
    {
        // Update the timer if it's started...
        if ( this._secondsRemaining > 0d )
        {
			double newSecondsRemaining = this._secondsRemaining - Time.deltaTime;
			this.SetSecondsRemaining( newSecondsRemaining );
			// Fires only once, because the remaining time is clamped to zero and the outer check
			// then stops further updates.
			if ( newSecondsRemaining <= 0d && onTimerEnd != null )
			{
				onTimerEnd( this );
			}	
        }
    }

    public void SetSecondsRemaining( double seconds )
    {
        if ( seconds < 0d )
        {
            seconds = 0;
        }
		this._secondsRemaining = seconds;
		if ( this._label == null )
		{
			// Can't update label (probably because it's playing on the GameScene.)
			return;
		}

        this._label.text = CountdownTimerWidget.FormatTimeString( this._secondsRemaining );
    }

    public static string FormatTimeString(double seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds( seconds );
        int hours = (int)time.TotalHours;
        // 125 s gives "02:05" and 3725 s gives "001:02:05". 90000 s gives "025:00:00", because
        // hours come from TotalHours and are not wrapped at 24.
        if ( hours > 0 )
        {
            return string.Format( "{0:000}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds );
        }
        else
        {
            return string.Format( "{0:00}:{1:00}", time.Minutes, time.Seconds );
        }
    }
}
