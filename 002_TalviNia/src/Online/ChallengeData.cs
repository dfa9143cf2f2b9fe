/*
 * Turns one challenge row from the server's reply into typed fields, and builds the details text
 * that a new challenge sends. Flags arrive as integers, with 1 meaning true. The track id sits
 * inside ChallengeDetails, a JSON text that is parsed a second time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;

/// <summary>
/// One friend challenge as the server reports it, seen from this player's side.
/// </summary>
public class ChallengeData
{
	public enum ChallengeState
	{
		NewChallengeWaiting,
		Inbound,
		Accepted,
		YouWon,
		YouLost,
		YouDrew
	}

	public ChallengeState status;
	public string otherSocialID;
	public bool madeByMe;
	public int challengeID;
	public float challengeTime;
	public float raceTime;
	public int challengeGear;
	public int raceGear;
	public int challengeTrackID;
	public bool matchedGear;
	public bool claimed;

	public ChallengeData(Dictionary<string, object> row)
	{
		// There is no range check: 3 becomes YouWon, and a value past YouDrew still casts.
		status = (ChallengeState)Convert.ToInt32(row["Status"]);
		otherSocialID = Convert.ToString(row["OtherSocialID"]);
		// Only exactly 1 gives true; 0 or 2 give false.
		madeByMe = Convert.ToInt32(row["MadeByMe"]) == 1;
		challengeID = Convert.ToInt32(row["ChallengeID"]);
		challengeTime = Convert.ToSingle(row["ChallengeTime"]);
		raceTime = Convert.ToSingle(row["RaceTime"]);
		challengeGear = Convert.ToInt32(row["ChallengeGear"]);
		raceGear = Convert.ToInt32(row["RaceGear"]);
		matchedGear = Convert.ToInt32(row["MatchGear"]) == 1;
		claimed = Convert.ToInt32(row["Claimed"]) == 1;
		// The details must parse to an object that holds ChallengeTrackID, or the constructor
		// throws.
		Dictionary<string, object> details = new JsonReader(Convert.ToString(row["ChallengeDetails"])).Deserialize() as Dictionary<string, object>;
		challengeTrackID = Convert.ToInt32(details["ChallengeTrackID"]);
	}

	/// <summary>
	/// The challenge details text the server keeps, e.g. {"ChallengeTrackID":3,"Wax":false,"Boost":false}.
	/// </summary>
	public static string SerializeChallengeDetails(int trackId, bool wax, bool boost)
	{
		// The track id is the only one of these keys that the constructor reads back.
		Dictionary<string, object> details = new Dictionary<string, object>();
		details["ChallengeTrackID"] = trackId;
		details["Wax"] = wax;
		details["Boost"] = boost;
		StringBuilder json = new StringBuilder();
		new JsonWriter(json).Write(details);
		return json.ToString();
	}
}
