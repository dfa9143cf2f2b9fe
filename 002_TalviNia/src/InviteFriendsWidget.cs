/*
 * ModuleContext widget whose InviteFriends method contains no statements.
 */
using UnityEngine;
public class InviteFriendsWidget : ModuleContext
{
	public InviteFriendsWidget()
	{
	}

	public void InviteFriends()
	{

	}

}
