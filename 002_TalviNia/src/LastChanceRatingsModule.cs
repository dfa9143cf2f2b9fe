/*
 * Tracks whether a friend challenge uses matched gear ratings and shows this as one of four
 * check-mark elements: on or off, locked or unlocked. Every public setter goes through
 * SetMatchRatings or EnableToggle, and both redraw through _UpdateCheckMark. That redraw also
 * copies the current value into the session's friendChallengeData.matchGear, so after any call the
 * session holds the module's value.
 */
using UnityEngine;

public class LastChanceRatingsModule : ModuleContext
{
	public enum Context
	{
		Enabled,
		Disabled,
		EnabledLocked,
		DisabledLocked
	}
	
	private const string MATCH_RATINGS_ON			= "MATCH_RATINGS_ON";
	private const string MATCH_RATINGS_OFF			= "MATCH_RATINGS_OFF";
	private const string MATCH_RATINGS_ON_LOCKED	= "MATCH_RATINGS_ON_LOCKED";
	private const string MATCH_RATINGS_OFF_LOCKED	= "MATCH_RATINGS_OFF_LOCKED";
	
	private bool		m_matchRatings				= false;
	private bool		m_enableToggle				= true;
	
	public LastChanceRatingsModule() : base() {}//Do not remove
	
	public void 		EnableToggle(bool enabled)
	{
		m_enableToggle = enabled;
		_UpdateCheckMark();
	}
	
	public void			SetMatchRatings(bool match)
	{
		// While locked, a request is ignored but the check mark is still redrawn, so a locked
		// module keeps its last value.
		if( m_enableToggle )
		{
			m_matchRatings = match;
		}
		_UpdateCheckMark();
	}
	
	public void			TurnOnMatchRatings()
	{
		SetMatchRatings(true);
	}
	
	public void			TurnOffMatchRatings()
	{
		SetMatchRatings(false);
	}
	
	public void			ToggleMatchRatings()
	{
		SetMatchRatings( !m_matchRatings );
	}
	
	private void		_UpdateCheckMark()
	{
		Singleton< GameManager >.Instance.SessionData.friendChallengeData.matchGear = m_matchRatings;
		SetElementActive(MATCH_RATINGS_ON, false);
		SetElementActive(MATCH_RATINGS_OFF, false);
		SetElementActive(MATCH_RATINGS_ON_LOCKED, false);
		SetElementActive(MATCH_RATINGS_OFF_LOCKED, false);
		
		// Every path below overwrites this; e.g. locked with ratings on picks EnabledLocked and
		// shows only MATCH_RATINGS_ON_LOCKED.
		Context context = Context.DisabledLocked;
		
		if( m_enableToggle )
		{
			context = m_matchRatings == true ? Context.Enabled : Context.Disabled;
		}
		else
		{
			context = m_matchRatings == true ? Context.EnabledLocked : Context.DisabledLocked;
		}
		
		switch( context )
		{
			case Context.Enabled:
				SetElementActive(MATCH_RATINGS_ON, true);
				break;
			
			case Context.Disabled:
				SetElementActive(MATCH_RATINGS_OFF, true);
				break;
			
			case Context.EnabledLocked:
				SetElementActive(MATCH_RATINGS_ON_LOCKED, true);
				break;
			
			case Context.DisabledLocked:
				SetElementActive(MATCH_RATINGS_OFF_LOCKED, true);
				break;
		}
	}
}
