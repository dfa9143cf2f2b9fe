/*
 * Fills one friend record row with the friend's avatar, wins, losses, streak, lock state and
 * challenge button, each written to a named element of the row. The name plate is built from two
 * stored values, name and optional rating, so setting either one redraws it.
 */
using System;
using UnityEngine;

public class FriendRecordModule : ModuleContext
{
	System.Nullable<int>	m_rating		= null;
	string					m_name			= string.Empty;

	public void SetAvatarPicture(OnlineUser user)
	{
		user.GetPicture( GetElement<UITexture>("AVATAR") );
	}

	public void SetAvatarPicture(Texture picture)
	{
		GetElement<UITexture>("AVATAR").mainTexture=picture;
	}

	public void SetName(string name)
	{
		m_name = name;
		_SetNamePlate();
	}

	public void SetRating(System.Nullable<int> rating)
	{
		m_rating = rating;
		_SetNamePlate();

	}

	/// <summary>
	/// With the name "Rider" and rating 12 this shows "Rider (12)". A null rating shows the name
	/// alone.
	/// </summary>
	private void _SetNamePlate()
	{
		string rStr = m_name;
		if (m_rating!=null) rStr= rStr + " (" + (int)m_rating + ")";
		GetElement<UILabel>("NAME").text = rStr;
	}

	public void SetWins(int win)
	{
		GetElement<UILabel>("WINS").text = win.ToString();
	}

	public void SetLoses(int loses)
	{
		GetElement<UILabel>("LOSES").text = loses.ToString();
	}

	public void SetStreak(bool wins, int count)
	{
		// Puts the localized win or loss text directly before the count, with no space in between.
		SetStreak((wins?TalviNia.LocManager.Instance.GetLocString("w_id"):TalviNia.LocManager.Instance.GetLocString("l_id")) + count);
	}

	public void SetStreak(string streak)
	{
		GetElement<UILabel>("STREAK").text = streak;
	}

	public void SetRaces(int races)
	{
		GetElement<UILabel>("RACES").text = races.ToString();
	}

	/// <summary>
	/// Points the `CHALLENGE_BUTTON` at the given object and sets the function it calls, so one
	/// prefab can start either a rematch or the max-invites popup.
	/// </summary>
	public void SetupChallengeButton(string functionName, GameObject functionTarget)
	{
		UIButtonMessage uiBM 	= GetElement("CHALLENGE_BUTTON").GetComponent<UIButtonMessage>();
		uiBM.target				= functionTarget;
		uiBM.functionName		= functionName;
	}
	
	public void EnableChallengeButton(bool enable)
	{
		UIButtonMessage uiBM 	= GetElement("CHALLENGE_BUTTON").GetComponent<UIButtonMessage>();
		uiBM.enabled			= enable;
	}

	public void SetLocked(bool locked)
	{
		GetElement("LOCKED").SetActive(locked);
	}
}
