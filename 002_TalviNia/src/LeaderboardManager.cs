/*
 * Builds a level's time leaderboard in a scroll view and tracks which row is the selected ghost.
 * Refresh clears the rows and then takes one of two paths: it asks the online service for friend
 * times and lets LeaderboardCallback add them, or it goes straight to the CreatedSortedLeaderboard
 * coroutine. That coroutine may post the local best time to a score server and parse the JSON
 * reply through ReadJsons. It then adds the player's own row, sorts m_items with Comparison,
 * creates one UI row per item with avatar, name, time and rank, and picks a default ghost.
 * FindGhostObject and FindGhostIdentifier later map the selected row back to its item through
 * itemGo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using JsonFx.Json;
using TalviNia;


public class LeaderboardManager : MonoBehaviour
{
	public delegate void LeaderboardEvent();
	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check; it is raised only
	/// when the coroutine runs with announcePopulated true.
	/// </summary>
	public LeaderboardEvent OnLeaderboardPopulated = delegate {};
	
	public delegate void LeaderboardItemEvent(LeaderboardItem item);
	public event LeaderboardItemEvent LeaderboardItemSetup;

	public GameObject m_verticalScrollView;
	public GameObject m_leaderboardItemPrefab;
	public ScrollViewModule m_scrollViewModule;

	private GameObject currentSelectedGhost;
	
	public GameObject m_facebookModule;
	public GameObject m_loadingIndicator;
	public PlayerBarModule m_playerBarModule;
	
	public List<LeaderboardItem> m_items = new List<LeaderboardItem>();
	
	GameObject m_context;
	string m_callbackName;
	
	
	// Use this for initialization
	void Start()
	{
		// Replaces any module assigned in the inspector with the one found on the vertical scroll
		// view.
		m_scrollViewModule = m_verticalScrollView.GetComponent<ScrollViewModule>();
	}

	void OnDestroy()
	{
		if(Singleton<OnlineManager>.Exists)
		{
			// Removes the handlers that FacebookLoginCallback subscribes, but only while the
			// OnlineManager singleton still exists.
			Singleton<OnlineManager>.Instance.socialNetworkLogin -= ReadyToLoad;
			Singleton<OnlineManager>.Instance.FriendListUpdated -= FriendListUpdated;
		}
	}

	/// <summary>
	/// Set true when ReadJsons cannot read the server's rank for the player. While it stays false
	/// after a successful request, the player's row shows outTenNunber as its rank instead of the
	/// running counter.
	/// </summary>
	bool ifScoreIntheList=false;
	int outTenNunber;
	public IEnumerator CreatedSortedLeaderboard(bool announcePopulated = false)
	{
		LevelResultsStats lrs = Singleton<GameManager>.Instance.SavedData.LevelResults[Singleton<GameManager>.Instance.SessionData.currentNode.id];
		bool ifconnectTheNet=false;
		ifScoreIntheList=false;		
		// The score server is contacted only when a UGC_UserName is stored; without one, the
		// player's row is added only if a best time exists.
		if(PlayerPrefs.HasKey("UGC_UserName")){	
				WWWForm queryUrl = new WWWForm();
				queryUrl.AddField("name",PlayerPrefs.GetString("UGC_UserName"));
				queryUrl.AddField("productid", "YOUR_PRODUCT_ID");
				// The best time in seconds is sent as whole milliseconds, e.g. 12.5 s sends 12500;
				// having no best time (float.MaxValue) sends 0.
				if(lrs.bestTime != float.MaxValue)
					queryUrl.AddField("score", (int)(lrs.bestTime * 1000));
				else
					queryUrl.AddField("score", 0);
				queryUrl.AddField("guanka", Singleton<GameManager>.Instance.SessionData.currentNode.locName.id);
				WWW www = new WWW("http://203.0.113.10/High_Score/ice/game_return.php",queryUrl);
				// Polls the request once per frame until it finishes or reports an error; on
				// success the reply is parsed into m_items before the player's row is added.
				while(true){
					if(www.isDone && www.error == null){
						ifconnectTheNet = true;
						ReadJsons(www.text);
						break;
					}
					if(www.error != null){
						ifconnectTheNet = false;
						break;
					}
					yield return null;
				}						
				// A score of 0 stands for no time, and Comparison places it below every real time.
				if(lrs.bestTime == float.MaxValue){
					AddLeaderboardItem("Self", 0f, true, Singleton<OnlineManager>.Instance.User);
				}
				if(lrs.bestTime != float.MaxValue){
					AddLeaderboardItem("Self", lrs.bestTime, true, Singleton<OnlineManager>.Instance.User);
				}				
		}
		else if ((!PlayerPrefs.HasKey("UGC_UserName")) && (lrs.bestTime != float.MaxValue)){
					AddLeaderboardItem("Self", lrs.bestTime, true, Singleton<OnlineManager>.Instance.User);
		}
		if(m_items.Count != 0){
			// Sorting before the rows are built keeps m_items in display order, so GetPlacement
			// and GetLeaderboardItem indices match the visible rows.
			m_items.Sort(Comparison);
			bool foundGhostToUse = false;
			GameObject defaultGhost=null;
			int rank = 1;
			for(int i = 0; i < m_items.Count; i++)
			{
				LeaderboardItem currentItem = m_items[i];
				LeaderboardItem nextItem = null;
				// nextItem stays null for the last row; a friend row uses it to tell whether the
				// player sits directly below it.
				if(i < m_items.Count - 1)
				{
					nextItem = m_items[i + 1];
				}
				string name = "Missing";

				GameObject item = m_scrollViewModule.AddItem(m_leaderboardItemPrefab);
					// Stored so FindGhostIdentifier can map a selected row back to this item.
					currentItem.itemGo = item;

					ModuleContext mc = item.GetComponent<ModuleContext>();
					
					GameObject picGO = mc.GetElement("AVATAR");
					UITexture portraitTexture = picGO.GetComponent<UITexture>();
					picGO.SetActive(true);
					GameObject ghost = mc.GetElement("GHOST");
					ghost.SetActive(false);
					
					// While not connected to the social network, the player's own row always
					// becomes the default ghost. While connected, it does so when ghostID is
					// "Self", or when no ghostID is set and nothing was chosen earlier.
					if(currentItem.self){
						if(Singleton<OnlineManager>.Instance.SocialNetworkConnected()){
							OnlineUser me = Singleton<OnlineManager>.Instance.User;
							
							name = me.username;
							me.GetPicture(portraitTexture);
							
							if(Singleton<GameManager>.Instance.SessionData.raceSetupData.ghostID != null){
								if(Singleton<GameManager>.Instance.SessionData.raceSetupData.ghostID.Equals("Self")){
									defaultGhost = item;
									foundGhostToUse = true;
								}
							} else {
								if(foundGhostToUse == false){
									defaultGhost = item;
									foundGhostToUse = true;
								}
							}
						} else {
							name = LocManager.Instance.GetLocString("personal_best_id");
							
							defaultGhost = item;
							foundGhostToUse = true;
						}
					} else if (!currentItem.identifier.StartsWith("f:")){
						name = currentItem.user.username;					
					}else if(currentItem.identifier.StartsWith("f:")){
						Dictionary<string, OnlineUser> friends = Singleton<OnlineManager>.Instance.Friends;
						OnlineUser user = friends[currentItem.identifier];
						
						name = user.username;
						user.GetPicture(portraitTexture);
						
						// A friend row becomes the default when its socialID equals ghostID, but
						// this does not close the search. With no ghostID set, it is chosen when
						// it is the last row or sits directly above the player's row.
						if(foundGhostToUse == false){
							if(Singleton<GameManager>.Instance.SessionData.raceSetupData.ghostID != null){
								if(Singleton<GameManager>.Instance.SessionData.raceSetupData.ghostID.Equals(user.socialID)){
									defaultGhost = item;
								}
							} else if((nextItem != null && nextItem.self == true) || nextItem == null){
								defaultGhost = item;
								foundGhostToUse = true;
							}
						}
					}
					
					// Rows get button callbacks only if EnableButtonCallbacks ran before this
					// build.
					if(m_context != null)
					{
						GenericButtonCallback gbc = item.GetComponent<GenericButtonCallback>();
						gbc.m_sceneController = m_context;
						gbc.m_callbackName = m_callbackName;
					}
			
					string timeText = string.Empty;
	                int miliseconds = 0;
					int hours, mins, secs;
					
					Utilities.TimeHelper.GetTimeFormat(currentItem.score, out hours, out mins, out secs, out miliseconds, out timeText, new StringBuilder(12));

					mc.GetElement<UILabel>("SCORE").text = timeText;

					// A server-supplied rank is shown on the player's row without advancing the
					// counter, so rows A, Self, B with server rank 40 read 1, 40, 2.
					if((currentItem.self)&&(ifconnectTheNet == true)&&(ifScoreIntheList == false)){
						mc.GetElement<UILabel>("RANK").text = outTenNunber.ToString();
					}else{
						mc.GetElement<UILabel>("RANK").text = rank++.ToString();
					}
			
					mc.GetElement<UILabel>("NAME").text = name;
					
					//Hook for items to be propertly initialized and overcome crappy grid
					if(LeaderboardItemSetup != null)
					{
						LeaderboardItemSetup(currentItem);
					}
			}

			// Only the chosen row gets its toggle enabled and its GHOST marker shown, since every
			// row's marker was hidden while the rows were built.
			if(defaultGhost != null){
				currentSelectedGhost = defaultGhost;
				defaultGhost.GetComponent<UIToggleButton>().SetEnabled(true);
				ModuleContext mc = defaultGhost.GetComponent<ModuleContext>();
				GameObject ghost = mc.GetElement("GHOST");
				ghost.SetActive(true);
			}

			m_scrollViewModule.Reposition();
		}
		
		if(announcePopulated)
			OnLeaderboardPopulated();
	}
	public void Refresh()
	{
		if(m_playerBarModule != null)
		{
			m_playerBarModule.AutoPopulate();
		}
		
		// Items and rows are cleared first so that a repeated refresh, such as one from
		// FriendListUpdated, does not duplicate entries.
		m_items.Clear();
		m_scrollViewModule.RemoveAll();
		m_scrollViewModule.Reposition();
		
		// When the server is connected, the build waits for LeaderboardCallback and the loading
		// indicator is shown; otherwise the build starts at once and OnLeaderboardPopulated is not
		// raised.
		if(Singleton<OnlineManager>.Instance.ServerConnected())	{
			FRSOnlineManager.FRSInstance.GetLeaderboard(Singleton<GameManager>.Instance.SessionData.currentNode.id, LeaderboardCallback);
			
			m_facebookModule.SetActive(false);
			
			if(m_loadingIndicator != null)
				m_loadingIndicator.SetActive(true);
		} else {
			StartCoroutine(CreatedSortedLeaderboard());
		}
	}
	
	void LeaderboardCallback(object response, int error)
	{
		// An error or a null response is treated as an empty list, so the leaderboard is still
		// built with the player's row and the loading indicator is hidden.
		if(response == null || error != 0)
		{
			response = null;
		}
		
		Dictionary<string, object>[] leaderboard = response as Dictionary<string, object>[];
		
		if(leaderboard != null)
		{
			for(int i = 0; i < leaderboard.Length; i++)
			{
				Dictionary<string, object> leaderboardItem = leaderboard[i] as Dictionary<string, object>;
				
				string identifier = leaderboardItem["SocialID"] as string;
				float score       = Convert.ToSingle(leaderboardItem["Time"]);
				
				// Each entry's SocialID becomes the identifier, and its user is looked up by that
				// id in the online service's Friends.
				AddLeaderboardItem(identifier, score, false, FRSOnlineManager.FRSInstance.Friends[identifier]);
			}
		}
		
		StartCoroutine(CreatedSortedLeaderboard(true));
		
		if(m_loadingIndicator != null)
			m_loadingIndicator.SetActive(false);
	}
	
	public void AddLeaderboardItem(string identifier, float score, bool self, OnlineUser user)
	{
		LeaderboardItem item = new LeaderboardItem(identifier, score, self, user);
		
		m_items.Add(item);
	}

	/// <summary>
	/// Unlike AddLeaderboardItem, this does not keep the user argument: the five-argument
	/// constructor builds a fresh OnlineUser that holds only the username.
	/// </summary>
	public void AddLeaderboardItemadd(string identifier, float score, bool self, OnlineUser user,string username)
	{
		LeaderboardItem item = new LeaderboardItem(identifier, score, self, user, username);
		m_items.Add(item);
	}
	
	/// <summary>
	/// Stored only for rows built later; rows that already exist keep their current callback
	/// settings.
	/// </summary>
	public void EnableButtonCallbacks(GameObject context, string callbackName)
	{
		m_context = context;
		m_callbackName = callbackName;
	}
	/// <summary>
	/// Real times sort ascending, fastest first. When either score is 0 the order flips, so a 0
	/// lands after any positive time; e.g. 0 against 12.5 takes the second branch and returns 1.
	/// </summary>
	static int Comparison(LeaderboardItem x, LeaderboardItem y)
	{
		if(x.score != 0f && y.score != 0f)
		{
			if(x.score > y.score)
			{
				return 1;
			}
			else if(x.score < y.score)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
		else
		{
			if(x.score > y.score)
			{
				return -1;
			}
			else if(x.score < y.score)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
	/// <summary>
	/// Parses the score server's reply: "own" gives the player's rank and "data" the list of
	/// entries. Each entry becomes a row unless its name equals the stored UGC_UserName, since the
	/// player's own row is added separately.
	/// </summary>
	public void ReadJsons (string TALNONIXData){
		MJWJSONObject jsonObject = new MJWJSONObject(TALNONIXData);
		string names = "null";
		float bestTimes = 0f;
		if(jsonObject != null)
		{
			/*here read the json for the own one*/
			jsonObject.GetField("own",delegate(MJWJSONObject KeyWord){
				// If reading or parsing own[0].num throws, ifScoreIntheList is set and the
				// player's row falls back to the running rank.
				try{
					KeyWord[0].GetField("num",delegate(MJWJSONObject DataWord){
						Debug.Log(DataWord.str);
						outTenNunber = int.Parse(DataWord.str);
					});
				}
				catch{
					ifScoreIntheList = true;
				}
			});
			
			jsonObject.GetField("data",delegate(MJWJSONObject KeyWord){
			for(int i = 0; i < KeyWord.list.Count; i++)
                {
					KeyWord[i].GetField("name",delegate(MJWJSONObject DataWord){
						UTF8String convertString = new UTF8String(DataWord.str);
						names = convertString.ToString();
					});
					
					KeyWord[i].GetField("score",delegate(MJWJSONObject DataWord){
										string temptime = DataWord.str;
										bestTimes = float.Parse(temptime);
										// The server sends milliseconds, so for example 12345
										// becomes 12.345 seconds.
										bestTimes = bestTimes/1000;//convert second
								});
					
					KeyWord[i].GetField("username",delegate(MJWJSONObject DataWord){
									
								});
					if(string.Compare(PlayerPrefs.GetString("UGC_UserName"), names) == 0)
					continue;
					AddLeaderboardItemadd (
								  "dadadada",//用户框的id,just wasted
				   				   bestTimes,
								   false,//whether or not owned by local palyer
								   Singleton<OnlineManager>.Instance.User,
								   names//用户框name
									);
				}
			});
		}
	}
	
	public void SetCurrentGhost(GameObject ghost)
	{
		UIToggleButton uitb = ghost.GetComponent<UIToggleButton>();
		uitb.SetEnabled(true);
		
		ModuleContext mc = ghost.GetComponent<ModuleContext>();
		GameObject ghostObj = mc.GetElement("GHOST");
		ghostObj.SetActive(true);
		
		currentSelectedGhost = ghost;
	}
	
	public GameObject FindGhostObject()
	{
		if(currentSelectedGhost != null){
			return currentSelectedGhost;
		}else{
			// With no recorded selection, this falls back to the first grid row whose toggle is
			// enabled, and to null when there is none.
			UIGrid grid = m_verticalScrollView.GetComponentInChildren<UIGrid>();
			ModuleContext[] items = grid.gameObject.GetComponentsInChildren<ModuleContext>();
			foreach(ModuleContext item in items)
			{
				GameObject itemGO = item.gameObject;
				if(itemGO.GetComponent<UIToggleButton>().IsEnabled())
				{
					return itemGO;
				}
			}
		}
		
		return null;
	}
	
	public string FindGhostIdentifier()
	{
		GameObject selectedItemGO = FindGhostObject();

		if(selectedItemGO != null)
		{
			foreach(LeaderboardItem item in m_items)
			{
				if(item.itemGo == selectedItemGO)
				{
					return item.identifier;
				}
			}
		}
		
		return null;
	}
	
	//Facebook delegates were taking too long.  Moving into here for loading purposes
	void FacebookLoginCallback()
	{
		// Removing each handler before adding it keeps it subscribed at most once across repeated
		// logins.
		Singleton<OnlineManager>.Instance.socialNetworkLogin -= ReadyToLoad;
		Singleton<OnlineManager>.Instance.socialNetworkLogin += ReadyToLoad;
		Singleton<OnlineManager>.Instance.FriendListUpdated -= FriendListUpdated;
		Singleton<OnlineManager>.Instance.FriendListUpdated += FriendListUpdated;
		
		PlayerPrefs.SetInt("Logout", 0);
		Singleton<OnlineManager>.Instance.Login(typeof(FacebookSN));
	}
	
	void ReadyToLoad(string network, bool success)
	{
		// Unsubscribes itself so it runs once per login attempt, whatever the success flag.
		Singleton<OnlineManager>.Instance.socialNetworkLogin -= ReadyToLoad;
		
		Singleton<GameManager>.Instance.SavedData.OnlineManagerInitialize();
	}
	
	public void FriendListUpdated()
	{
		Refresh();
	}
	
	/// <summary>
	/// Returns null for any index outside 0..Count-1, including negative ones.
	/// </summary>
	public LeaderboardItem GetLeaderboardItem(int index)
	{
		for(int i = 0 ; i < m_items.Count; i++)
		{
			if(i == index){
				
				return m_items[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gives the zero-based position in m_items, which is in sorted order after a build, or -1 when
	/// no identifier matches exactly.
	/// </summary>
	public int GetPlacement(string identifier)
	{
		for(int i = 0; i < m_items.Count; i++)
		{
			if(m_items[i].identifier.Equals(identifier, StringComparison.Ordinal))
			{
				return i;
			}
		}
		
		return -1;
	}
	
	public int GetLeaderboardItemsCount()
	{
		return m_items.Count;
	}
	
	public class LeaderboardItem
	{
		public readonly string identifier;
		public readonly float score;
		public readonly bool self;
		
		public OnlineUser user;
		
		public GameObject itemGo;
		
		public LeaderboardItem(string identifier, float score, bool self, OnlineUser user)
		{
			this.identifier = identifier;
			this.score = score;
			this.self = self;
			itemGo = null;
			this.user=user;
		}
		
		public LeaderboardItem(string identifier, float score, bool self, OnlineUser user, string usernameName)
		{
			this.identifier = identifier;
			this.score = score;
			this.self = self;
			itemGo = null;
			this.user=new OnlineUser();
			this.user.username = usernameName;
		}
	}
}
