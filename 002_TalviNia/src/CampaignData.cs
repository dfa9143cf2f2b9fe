/*
 * Holds the player's campaign progress, friends' progress and a string key-value progression map,
 * and persists them through PersistenceManager. Each setter marks the object dirty, and
 * AttemptSave writes the game manager's saved campaign data only while it is dirty, then clears
 * the flag. Loading reads a JSON dictionary and then overlays tutorial data fetched from the
 * online manager, so those entries win over saved ones.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JsonFx.Json;
using TalviNia;

public class CampaignData : PersistenceManager.IPersistentDataObject
{
    private int _campaignProgress = 0;
    public int myCampaignProgress
    {
        get { return _campaignProgress; }
        set
        {
            _campaignProgress = value;
            // Any assignment marks the data dirty, even one with an unchanged value, and so does a
            // load that goes through this setter.
            dirty = true;
        }
    }

	public bool dirty = false;

    public float versionNumber = 1.0f;
    /// <summary>
    /// Ordinal comparers make key lookups exact and culture-independent.
    /// </summary>
    public Dictionary<string, int> friendCampaignProgress = new Dictionary<string, int>(StringComparer.Ordinal);
    public Dictionary<string, string> progression = new Dictionary<string, string>(StringComparer.Ordinal);

    public CampaignData()
    {
        this.versionNumber = DataObjectVersions.CampaignDataVersion;
    }

    public void OnLoadPersistentData(object data, int version)
    {
        var jsonDict = data as Dictionary<string, object>;
        if (jsonDict != null)
        {
            if (!jsonDict.ContainsKey("versionNumber"))
            {
                // A save without a versionNumber key is treated as an old version and reported as
                // -1.
                throw new PersistenceManager.OldVersionException(-1.0f, DataObjectVersions.CampaignDataVersion);
            }
            else
            {
                // If there's no myCampaignProgress in save, start off assuming 0
                object storedProgress = jsonDict.ContainsKey("myCampaignProgress") ? jsonDict["myCampaignProgress"] : null;
                // A missing or null stored value starts progress at 0.
                this.myCampaignProgress = (storedProgress != null) ? Convert.ToInt32(storedProgress) : 0;
                var storedFriendData = jsonDict["friendCampaignProgress"] as Dictionary<string, object>;

                foreach (var pair in storedFriendData)
                {
                    var playerSocialID = pair.Key;
                    var campaignProgress = Convert.ToInt32(pair.Value);
                    if (!this.friendCampaignProgress.ContainsKey(playerSocialID))
                    {
                        this.friendCampaignProgress.Add(playerSocialID, 0);
                    }

                    // Loaded entries overwrite existing ones, so saved friends are merged into any
                    // friends already present.
                    this.friendCampaignProgress[playerSocialID] = campaignProgress;
                }

                var storedProgressionData = jsonDict["progression"] as Dictionary<string, object>;
                foreach (var pair in storedProgressionData)
                {
                    var key = pair.Key;
                    this.progression[key] = pair.Value.ToString();
                }
                
                // Check if server has lesson data up to date
                JsonReader reader = new JsonReader(new StringReader(FRSOnlineManager.FRSInstance.GetTutorialsRawData()));
                var tutorialData = reader.Deserialize() as Dictionary<string, object>;
                foreach( var pair in tutorialData )
                {
                    // Tutorial data is applied after the saved progression, so it replaces any
                    // saved value under the same key.
                    this.progression[pair.Key] = pair.Value.ToString();
                }
            }
        }
    }

    public void SetFriendData(string friendSocialID, int campaignProgress)
    {
        if (!friendCampaignProgress.ContainsKey(friendSocialID))
        {
            friendCampaignProgress.Add(friendSocialID, 0);
            // Adding a new friend marks the data dirty even when its progress is 0, because the
            // entry itself is new.
            dirty = true;
        }
        if (friendCampaignProgress[friendSocialID] != campaignProgress)
        {
            friendCampaignProgress[friendSocialID] = campaignProgress;
            dirty = true;
        }
    }

    public void SetProgressionValue(string key, string value)
    {
        this.progression[key] = value;
        dirty = true;
    }

    public string GetProgressionValue(string key)
    {
        if (!this.progression.ContainsKey(key))
        {
            // A missing key yields an empty string instead of throwing.
            return string.Empty;
        }

        return this.progression[key];
    }

	public void AttemptSave()
	{
		if( dirty )
		{
			TalviNia.PersistenceManager.Instance.SaveObject(TalviNia.PersistenceManager.Instance.GetPath() + "CampaignProgress.dat", Singleton<GameManager>.Instance.SavedData.CampaignData);

			var progressionJson = new System.Text.StringBuilder();
			JsonWriter jsonWriter = new JsonWriter(progressionJson);
			jsonWriter.Write(progression);
			// The flag is cleared only after the save call returns, so if that call throws, the
			// data stays dirty.
			dirty = false;
		}
	}
}
