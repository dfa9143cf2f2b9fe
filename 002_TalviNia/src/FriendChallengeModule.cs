/*
 * Drives one friend challenge row through named elements: avatar, name plate, header, a remove
 * button, one visible action button and one status marker. SetName and SetRating each store their
 * part and rebuild the name plate, so they can be called in either order.
 */
using UnityEngine;

public class FriendChallengeModule : ModuleContext
{
	public enum StatusType
	{
		New,
		Waiting,
		Won,
		Lose,
	}

	public enum ActionButtonType
	{
		Accept,
		View,
		Results,
	}
	
	/// <summary>
	/// Null means the name plate shows no rating.
	/// </summary>
	private int? m_rating = null;
	private string m_name = string.Empty;

	public void SetAvatarPicture(OnlineUser user)
	{
		user.GetPicture(GetElement<UITexture>("AVATAR"));
	}

	public void SetAvatarPicture(Texture picture)
	{
		GetElement<UITexture>("AVATAR").mainTexture = picture;
	}
	
	public void SetName(string name)
	{
		m_name = name;
		_SetNamePlate();
	}

	public void SetRating(int? rating)
	{
		m_rating = rating;
		_SetNamePlate();
	}

	/// <summary>
	/// Rebuilds from both stored parts: name "player1" with rating 1500 gives "player1 (1500)", and
	/// with a null rating just "player1".
	/// </summary>
	private void _SetNamePlate()
	{
		string namePlateText = m_name;

		if(m_rating.HasValue == true)
		{
			namePlateText += " (" + m_rating.Value + ")";
		}

		GetElement<UILabel>("NAME").text = namePlateText;
	}

	public void SetHeader(string headerLocID)
	{
		NGUIHelperFunctions.SetLabelLocID(GetElement<UILabel>("HEADER"), headerLocID);
	}

	public void SetUpRemoveButton(string functionName, GameObject functionTarget)
	{
		UIButtonMessage button = GetElement("REMOVE_BUTTON").GetComponent<UIButtonMessage>();
		// Activates the remove button and routes its click by name to functionName on
		// functionTarget.
		button.gameObject.SetActive(true);
		button.target = functionTarget;
		button.functionName = functionName;
	}

	public void SetActionButton(ActionButtonType type)
	{
		// All three action buttons are hidden first so exactly one stays visible for the given
		// type.
		SetElementActive("ACCEPT_BUTTON", false);
		SetElementActive("VIEW_BUTTON", false);
		SetElementActive("RESULTS_BUTTON", false);

		switch(type)
		{
		case ActionButtonType.Accept:
			SetElementActive("ACCEPT_BUTTON", true);
			break;
		case ActionButtonType.Results:
			SetElementActive("RESULTS_BUTTON", true);
			break;
		case ActionButtonType.View:
			SetElementActive("VIEW_BUTTON", true);
			break;
		}
	}

	public void SetStatus(StatusType type)
	{
		// All three status elements are cleared first so at most one stays active.
		SetElementActive("STATUS_NEW", false);
		SetElementActive("STATUS_WAITING", false);
		SetElementActive("STATUS_WON", false);

		switch(type)
		{
		case StatusType.New:
			SetElementActive("STATUS_NEW", true);
			break;
		case StatusType.Waiting:
			SetElementActive("STATUS_WAITING", true);
			break;
		case StatusType.Lose:
			SetElementActive("STATUS_WON", true);
			break;
		case StatusType.Won:
			SetElementActive("STATUS_WON", true);
			break;
		}
	}
}
