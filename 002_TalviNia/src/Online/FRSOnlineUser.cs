using System;
using System.Collections.Generic;

/// <summary>
/// A player or friend with gear rating and challenge record; History holds the latest races as
/// bits, bit 0 the latest, 1 a win.
/// </summary>
public class FRSOnlineUser : OnlineUser
{
	public int Rating;
	public int Wins;
	public int Losses;
	public ulong History;

	/// <summary>
	/// Takes the fields the server row has and keeps the others.
	/// </summary>
	public void Fill(Dictionary<string, object> row)
	{
		socialID = Convert.ToString(Get(row, "SocialID", socialID));
		username = Convert.ToString(Get(row, "Name", username));
		Rating = Convert.ToInt32(Get(row, "Rating", Rating));
		Wins = Convert.ToInt32(Get(row, "Wins", Wins));
		Losses = Convert.ToInt32(Get(row, "Losses", Losses));
		History = Convert.ToUInt64(Get(row, "History", History));
		CampaignLevel = Convert.ToInt32(Get(row, "CampaignLevel", CampaignLevel));
	}

	private static object Get(Dictionary<string, object> row, string key, object fallback)
	{
		object value;
		return row.TryGetValue(key, out value) && value != null ? value : fallback;
	}
}
