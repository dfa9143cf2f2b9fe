/*
 * Builds the screen where the player picks one challenge track and one friend before moving on to
 * the last chance scene. Start poses the inventory player model and fills two scroll lists. The
 * row GameObjects map back to their data through m_trackButtons and m_friendButtons. Start then
 * restores or defaults a selection from the session's friend challenge data. Rows send clicks to
 * the GameObject overloads of TrackSelected and UserSelected, which resolve the row and call the
 * data overloads. Update enables Next only while both a track and a friend are chosen, and
 * NextScreen writes the pair into the session before changing scene.
 */
using UnityEngine;
using System.Collections.Generic;
using TalviNia;
using Rules;

public class CreateChallengeScreenContext : ScreenContext
{
	/// <summary>
	/// Shows the reward of the selected track, taken from the first reward of its loot roll.
	/// </summary>
	public PrizeModule m_prizeModule;
	public ModuleContext m_trackSelectionModule;
	public ModuleContext m_friendSelectionModule;
	/// <summary>
	/// Null until a track is chosen; Update and NextScreen need both this and m_friendSelected set.
	/// </summary>
	private Rules.ChallengeTracks.TrackData m_trackSelected = null;
	private FRSOnlineUser m_friendSelected = null;
	
	public GameObject m_trackListEntryPrefab;
	public GameObject m_friendsListEntryPrefab;
	public Transform m_characterRenderTransform;
	public ModuleContext m_nextButton;

	/// <summary>
	/// Row currently highlighted in the track list, kept so the next selection can switch its
	/// HIGHLIGHT off.
	/// </summary>
	GameObject m_trackSelectedObject = null;
	GameObject m_friendSelectedObject = null;
	
	
	/// <summary>
	/// Maps each friend row to its user; only friends with a positive rating get a row, so a friend
	/// missing here cannot be selected.
	/// </summary>
	private Dictionary<GameObject, FRSOnlineUser> m_friendButtons = new Dictionary<GameObject, FRSOnlineUser>();
	private Dictionary<GameObject, ChallengeTracks.TrackData> m_trackButtons = new Dictionary<GameObject, ChallengeTracks.TrackData>();
	/// <summary>
	/// Friends who hit the invite limit; they keep a row with LOCKED shown, but UserSelected
	/// refuses them.
	/// </summary>
	private List<FRSOnlineUser> m_lockedFriendsList = new List<FRSOnlineUser>();

	public override void Start()
	{
		base.Start();

		GameObject player = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		player.SetActive(true);
		player.transform.position = m_characterRenderTransform.position;
		player.transform.rotation = m_characterRenderTransform.rotation;
		GameLogicFunctions.EquipPlayerObjectFromWargearManager(player, true);
		PlayerPrefs.SetInt("dontUseDisplayGear", 1);
		
		// The friend header shows a localized prompt until a friend is chosen; UserSelected then
		// overwrites TITLE with the friend's name.
		m_friendSelectionModule.GetElement("HEADER").GetComponent<ModuleContext>().GetElement<UILabel>("TITLE").text = TalviNia.LocManager.Instance.GetLocString("select_a_friend_id");

		HideFriendAndTrackModules();
		
		// With no friends neither list is filled and nothing is selected, so Update keeps the Next
		// button locked.
		if (FRSOnlineManager.FRSInstance.Friends.Count == 0)
		{
			Debug.Log("You do not have any friends playing this game");
			return;
		}

		// Both lists must be filled before any selection, since the selection methods look rows up
		// in the button dictionaries.
		PopulateFriendList();
		PopulateTrackList();
		
		// check for previously selected track
		if(m_gameManager.SessionData.friendChallengeData.trackSelected != null)
		{
			// The stored track is matched to its row by GetTrackButton so that row gets the
			// highlight.
			TrackSelected(m_gameManager.SessionData.friendChallengeData.trackSelected,GetTrackButton(m_gameManager.SessionData.friendChallengeData.trackSelected));
		}
		else // select first track item
		{
			// Takes the first key the dictionary enumerates and goes through the GameObject
			// overload, which looks the track back up.
			Dictionary<GameObject, ChallengeTracks.TrackData>.KeyCollection.Enumerator enumerator = m_trackButtons.Keys.GetEnumerator();
			enumerator.MoveNext();
			TrackSelected(enumerator.Current);
		}
		// check for previously selected friend; one who no longer has a row (rating not positive
		// or no longer a friend) falls back to the default friend
		if(m_gameManager.SessionData.friendChallengeData.user2.user != null && GetFriendButton(m_gameManager.SessionData.friendChallengeData.user2.user) != null)
		{
			UserSelected(m_gameManager.SessionData.friendChallengeData.user2.user);
		}
		else
		{
			// GetDefaultFriend returns null when every listed friend is locked or no friend has a
			// row, leaving no friend selected.
			FRSOnlineUser defaultUser = GetDefaultFriend();
			if(defaultUser != null)
			{
				UserSelected(defaultUser);
			}
		}
	}

	public void Update()
	{
		// Runs each frame, so the button follows the selection without the selection methods
		// calling it.
		EnableNextButton(m_trackSelected != null && m_friendSelected != null);	
	}

	/// <summary>
	/// Returns the user of the first friend row, in dictionary enumeration order, who is not
	/// locked; with rows A (locked) and B it returns B.
	/// </summary>
	private FRSOnlineUser GetDefaultFriend()
	{
		FRSOnlineUser friend = null;

		foreach(KeyValuePair<GameObject, FRSOnlineUser> user in m_friendButtons)
		{
			if(m_lockedFriendsList.Contains(user.Value) == false)
			{
				friend = user.Value;
				break;
			}
		}

		return friend;
	}

	private void PopulateTrackList()
	{
		// Row numbers shown to the player start at 1 and follow the order of trackDataList.
		int trackIndex = 1;
		ScrollViewModule scrollView = m_trackSelectionModule.GetElement("SCROLL_LIST").GetComponent<ScrollViewModule>();
        scrollView.Reposition();
		List<GameTuningData> gameTuningData = RulesManager.Instance().GetAllOfType<GameTuningData>();
		// Tracks come only from the first GameTuningData entry.
		ChallengeTracks challengeTracks = gameTuningData[0].challengeTracks;
		foreach(ChallengeTracks.TrackData track in challengeTracks.trackDataList)
		{
			GameObject entry = scrollView.AddItem(m_trackListEntryPrefab);
			ModuleContext module = entry.GetComponent<ModuleContext>();
			NGUIHelperFunctions.SetLabelText(module.GetElement<UILabel>("NAME"), LocManager.Instance.GetLocString(track.locNameID));
			NGUIHelperFunctions.SetLabelText(module.GetElement<UILabel>("INDEX"), trackIndex.ToString());
			module.GetElement("HIGHLIGHT").SetActive(false);
			Loot loot = RulesManager.Instance().GetByName<Loot>(track.lootID, true);
			List<string> logMessages;
			List<ComplexLootResult> lootResults;
			// The loot is run with 0 and no context only to read its first reward's key and value
			// for the row's prize icon; TrackSelected repeats this for the main prize module.
			loot.Execute(0, null, out logMessages, out lootResults);
			PrizeModule prize = module.GetElement("PRIZE_MODULE").GetComponent<PrizeModule>();
			prize.ChangeSprite(lootResults[0].rewards[0].key);
			prize.SetValue(lootResults[0].rewards[0].value);
			
			UIButtonMessage button = entry.GetComponent<UIButtonMessage>();
			// Clicks are sent by name to this object, reaching TrackSelected(GameObject) with the
			// row as sender.
			button.target = gameObject;
			button.functionName = "TrackSelected";
			m_trackButtons.Add(entry, track);
			trackIndex++;
		}

		scrollView.Reposition();
		// Toggling the list off and on makes Unity run its OnDisable and OnEnable after the rows
		// were added and repositioned.
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}
	
	private void PopulateFriendList()
	{
		ScrollViewModule scrollView = m_friendSelectionModule.GetElement("SCROLL_LIST").GetComponent<ScrollViewModule>();
        scrollView.Reposition();
		
		int friendIndex = 1;
		foreach(KeyValuePair<string,OnlineUser> user in FRSOnlineManager.FRSInstance.Friends)
		{
			FRSOnlineUser friend = (FRSOnlineUser)user.Value;

			// Friends with a rating of zero or less get no row and so can never be selected or
			// restored.
			if(friend.Rating <= 0)
			{
				continue;
			}

			GameObject entry = scrollView.AddItem(m_friendsListEntryPrefab);
			ModuleContext module = entry.GetComponent<ModuleContext>();
			// For example a friend named player1 with rating 1200 shows as "player1 (1200)".
			NGUIHelperFunctions.SetLabelText(module.GetElement<UILabel>("NAME"), friend.username + " ("+ friend.Rating +")");
			friend.GetPicture(module.GetElement<UITexture>("AVATAR"));

			bool friendHasReachedMax = GameLogicFunctions.HasReachedMaxInvites(friend);
			// Locked friends still get a clickable row; LOCKED marks them and UserSelected turns
			// their clicks into a popup.
			module.GetElement("LOCKED").SetActive(friendHasReachedMax);
			
			if(friendHasReachedMax == true)
			{
				m_lockedFriendsList.Add(friend);
			}

			UIButtonMessage button = entry.GetComponent<UIButtonMessage>();
			button.target = gameObject;
			button.functionName = "UserSelected";
			m_friendButtons.Add(entry, friend);

			friendIndex++;
		}
		
		scrollView.Reposition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}

	public GameObject GetTrackButton(ChallengeTracks.TrackData track)
	{
		// Linear search comparing with ==; returns null when the track has no row.
		foreach(KeyValuePair<GameObject,ChallengeTracks.TrackData> setTrack in m_trackButtons)
		{
			if(setTrack.Value == track)
			{
				return setTrack.Key;
			}
		}

		return null;
	}

	public void TrackSelected(GameObject sender)
	{
		// The sender must be a row added by PopulateTrackList, otherwise the dictionary indexer
		// throws KeyNotFoundException.
		TrackSelected(m_trackButtons[sender],sender);
	}

	public void TrackSelected(ChallengeTracks.TrackData track,GameObject trackObject)
	{
		// Switches off the previous row's highlight first so only one track row stays highlighted.
		if(m_trackSelectedObject !=null)
		{
			m_trackSelectedObject.GetComponent<ModuleContext>().GetElement("HIGHLIGHT").SetActive(false);
		}
		
		m_trackSelectedObject = trackObject;
		m_trackSelectedObject.GetComponent<ModuleContext>().GetElement("HIGHLIGHT").SetActive(true);

		m_trackSelected = track;

		// The track HEADER is a UILabel element, unlike the friend HEADER, which is a
		// ModuleContext holding TITLE and AVATAR.
		m_trackSelectionModule.GetElement<UILabel>("HEADER").text = LocManager.Instance.GetLocString(track.locNameID);
		// Collapses the open list after a pick, which also shows both headers and buttons again.
		HideFriendAndTrackModules();
		Loot loot = RulesManager.Instance().GetByName<Loot>(track.lootID, true);
		List<string> logMessages;
		List<ComplexLootResult> lootResults;
		// The loot roll is repeated for the selected track to fill the main prize module from its
		// first reward.
		loot.Execute(0, null, out logMessages, out lootResults);
		KeyValue reward = lootResults[0].rewards[0];
		m_prizeModule.ChangeSprite(reward.key);
		m_prizeModule.SetValue(reward.value);
		m_trackSelectionModule.GetElement("HEADER").SetActive(true);
	}

	/// <summary>
	/// Reverse lookup from user to row; null means the user has no row, which Start checks before
	/// restoring a stored friend.
	/// </summary>
	public GameObject GetFriendButton(FRSOnlineUser user)
	{
		foreach(KeyValuePair<GameObject,FRSOnlineUser> fBut in m_friendButtons)
		{
			if(fBut.Value == user)
			{
				return fBut.Key;
			}
		}
		
		return null;
	}

	public void UserSelected(GameObject sender)
	{
		// A null sender is ignored; any other sender must be a friend row key.
		if(sender != null)
		{
			UserSelected(m_friendButtons[sender]);
		}
	}

	public void UserSelected(FRSOnlineUser user)
	{
		// A locked friend leaves the current selection unchanged; the list just closes and the
		// invite limit popup opens.
		if(m_lockedFriendsList.Contains(user) == true)
		{
			HideFriendAndTrackModules();
			ShowMaxInvitesPopup();
			return;
		}
		
		if(m_friendSelectedObject !=null)
		{
			m_friendSelectedObject.GetComponent<ModuleContext>().GetElement("HIGHLIGHT").SetActive(false);
		}

		// The user must have a row here, because that row's HIGHLIGHT is switched on straight
		// away.
		m_friendSelectedObject = GetFriendButton(user);
		m_friendSelectedObject.GetComponent<ModuleContext>().GetElement("HIGHLIGHT").SetActive(true);
		
		m_friendSelected = user;	
		ModuleContext header = m_friendSelectionModule.GetElement("HEADER").GetComponent<ModuleContext>();
		header.GetElement<UILabel>("TITLE").text = m_friendSelected.username + " ("+ m_friendSelected.Rating +")";
		m_friendSelected.GetPicture(header.GetElement<UITexture>("AVATAR"));
		header.gameObject.SetActive(true);

		HideFriendAndTrackModules();
		
	
	}

	public void EnterStoreScreen()
	{
	}
	
	public void NextScreen()
	{
		// Does nothing until both a track and a friend are chosen, matching the Next button state
		// set in Update.
		if(m_trackSelected != null && m_friendSelected != null)
		{
			SessionData.FriendChallengeData challengeData = m_gameManager.SessionData.friendChallengeData;

			// Start reads trackSelected and user2.user from this same session data to restore the
			// selection when the screen opens again.
			challengeData.trackSelected = m_trackSelected;
			
			// sender
			challengeData.user1.user = (FRSOnlineUser)Singleton<OnlineManager>.Instance.User;
			challengeData.user1.rating = challengeData.user1.user.Rating;
			// Both players' times are reset to null for the new challenge.
			challengeData.user1.time = null;
			
			// friend/opponent
			challengeData.user2.user = m_friendSelected as FRSOnlineUser;
			challengeData.user2.rating = challengeData.user2.user.Rating;
			challengeData.user2.time = null;

			// Marks the challenge as newly created for the last chance screen.
			challengeData.screenContext = LastChanceScreenContext.Context.Created;

			m_gameManager.TransitionScene("last_chance_screen");
		}
	}
	
	public void ReturnToPreviousScreen()
	{
		m_gameManager.TransitionScene("friend_challenges");
	}

	/// <summary>
	/// Opens the friend list alone, hiding both buttons, both headers and the track list.
	/// </summary>
	public void DisplayFriendsList()
	{
		m_friendSelectionModule.GetElement("SCROLL_LIST").SetActive(true);	
		m_friendSelectionModule.GetElement("BUTTON").SetActive(false);
		m_friendSelectionModule.GetElement("HEADER").SetActive(false);
		
		m_trackSelectionModule.GetElement("SCROLL_LIST").SetActive(false);
		m_trackSelectionModule.GetElement("BUTTON").SetActive(false);
		m_trackSelectionModule.GetElement("HEADER").SetActive(false);
	}
	
	/// <summary>
	/// Mirror of DisplayFriendsList: only the track list is shown.
	/// </summary>
	public void DisplayTrackList()
	{
		m_friendSelectionModule.GetElement("SCROLL_LIST").SetActive(false);	
		m_friendSelectionModule.GetElement("BUTTON").SetActive(false);
		m_friendSelectionModule.GetElement("HEADER").SetActive(false);	
		
		m_trackSelectionModule.GetElement("SCROLL_LIST").SetActive(true);
		m_trackSelectionModule.GetElement("BUTTON").SetActive(false);
		m_trackSelectionModule.GetElement("HEADER").SetActive(false);
	}

	/// <summary>
	/// Resting state with both lists closed and both buttons and headers shown; Start and every
	/// selection return here.
	/// </summary>
	public void HideFriendAndTrackModules()
	{
		m_friendSelectionModule.GetElement("SCROLL_LIST").SetActive(false);	
		m_friendSelectionModule.GetElement("BUTTON").SetActive(true);
		m_friendSelectionModule.GetElement("HEADER").SetActive(true);	
		
		m_trackSelectionModule.GetElement("SCROLL_LIST").SetActive(false);
		m_trackSelectionModule.GetElement("BUTTON").SetActive(true);
		m_trackSelectionModule.GetElement("HEADER").SetActive(true);
	}
	
	private void ShowMaxInvitesPopup()
	{
		// Requests a popup titled by "maxed_challenges" with no description or sprite and only a
		// close button.
		var popup = new PopupManager.PopupInfo
		(
			"maxed_challenges", // Title
			string.Empty, // Description
			string.Empty, // SpriteName
			string.Empty, // AtlasName
			100, // width
			100, // height
			false, // isAlert
			false, // isWorldPopup
			false, // isNative
			-1, // desiredDepth
			-1, // minDepth
			string.Empty, // textType
			"loc_id", // originalTextFormat
			PopupManager.ButtonsEnabled.CLOSE // buttonType
		);
		
		PopupManager.Instance.RequestPopup(popup);
	}

	private void EnableNextButton(bool enable)
	{
		// Swaps the normal image for the locked one and disables the UIButtonMessage, so a locked
		// button sends no click message.
		m_nextButton.GetElement("IMAGE").SetActive(enable);
		m_nextButton.GetElement("LOCKED_IMAGE").SetActive(!enable);
		m_nextButton.GetElement("BUTTON").GetComponent<UIButtonMessage>().enabled = enable;
	}
}
