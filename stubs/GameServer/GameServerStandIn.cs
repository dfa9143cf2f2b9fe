// Stand-in for the game's own server (form commands "c=..." and the high-score POST) on 127.0.0.1, from in-memory state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GameServer
{
	public class GameServerStandIn : StandInServers.LocalServer
	{
		public class Player
		{
			public string name = "";
			public int rating;
			public string tutorials = "";
			// TrackID -> {TrackID, Time, Score, Stars, Ghost}
			public Dictionary<int, Dictionary<string, object>> scores = new Dictionary<int, Dictionary<string, object>>();
		}

		public class Challenge
		{
			public int id, gear, raceGear;
			public string from, to, details, ghost;
			public float time, raceTime;
			public bool matchGear, accepted, raced, claimed;
		}

		int m_NextID = 1;

		// Social id -> player; every other player counts as a friend.
		public readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
		public readonly List<Challenge> challenges = new List<Challenge>();
		// {guanka, name, best score} from the high-score POSTs.
		public readonly List<string[]> highScores = new List<string[]>();
		// "c=<command>" for each form command, or the path of another request.
		public readonly List<string> commands = new List<string>();

		protected override void Answer(HttpListenerContext context)
		{
			var form = new Dictionary<string, string>();
			foreach (string pair in new StreamReader(context.Request.InputStream).ReadToEnd().Split('&'))
			{
				string[] kv = pair.Split(new[] { '=' }, 2);
				if (kv.Length == 2)
				{
					form[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv[1]);
				}
			}
			object reply;
			lock (this)
			{
				string path = context.Request.Url.AbsolutePath;
				commands.Add(form.ContainsKey("c") ? "c=" + form["c"] : path);
				reply = path.EndsWith("/game_return.php") ? HighScore(form) : Answer(form);
			}
			byte[] body = Encoding.UTF8.GetBytes(reply == null ? "{\"error\":\"unknown command\"}" : JsonConvert.SerializeObject(reply));
			HttpListenerResponse response = context.Response;
			response.StatusCode = reply == null ? 400 : 200;
			response.ContentType = "application/json";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		object Answer(Dictionary<string, string> f)
		{
			string me = Field(f, "m");
			// Commands of a player who has not logged in work on a throwaway record.
			Player player = players.ContainsKey(me) ? players[me] : new Player();
			int cid = Int(f, "cid"), tid = Int(f, "tid");
			Challenge challenge = challenges.FirstOrDefault(c => c.id == cid);
			switch (Field(f, "c"))
			{
			case "login":
				players[me] = player;
				return new Dictionary<string, object>
				{
					{ "token", m_NextID++ },
					{ "user", new[] { Row("SocialID", me, "PID", "p-" + me, "Shard", "1", "Rating", player.rating) } },
					{ "friends", Friends(me) },
					{ "challenges", Challenges(me) },
					{ "scores", player.scores.Values.Select(s => s.Where(kv => kv.Key != "Ghost").ToDictionary(kv => kv.Key, kv => kv.Value)).ToArray() },
					{ "tutorials", player.tutorials }
				};
			case "checkversion":
				return new[] { new Dictionary<string, object> { { "ClientVersion", 1 } } };
			case "checkpurchase":
				return new Dictionary<string, object> { { "result", 0 } };
			case "checkids2":
				var known = Field(f, "l").Split(',').Where(players.ContainsKey).Select(id => Row("SocialID", id)).ToArray();
				return new Dictionary<string, object> { { "accounts", known }, { "aliases", known } };
			case "getfriends":
				return new Dictionary<string, object> { { "friends", Friends(me) } };
			case "getwinloss":
			case "getfriendprogress":
				return Friends(me);
			case "getchallenges":
				return Challenges(me);
			case "challenge":
				challenges.Add(new Challenge
				{
					id = m_NextID, from = me, to = Field(f, "o"), details = Field(f, "d"), time = Float(f, "t"),
					matchGear = Field(f, "mg") == "1", gear = Int(f, "r"), ghost = Field(f, "g")
				});
				return new Dictionary<string, object> { { "ChallengeID", m_NextID++ } };
			case "acceptchallenge":
				if (challenge == null || challenge.to != me)
				{
					return null;
				}
				challenge.accepted = true;
				return new[] { Row("OtherSocialID", challenge.from, "ChallengeID", cid, "ChallengeGear", challenge.gear, "ChallengeTime", challenge.time,
					"Ghost", challenge.ghost, "ChallengeDetails", challenge.details, "MatchGear", challenge.matchGear ? 1 : 0) };
			case "withdrawchallenge":
			case "rejectchallenge":
			case "clearchallenge":
				challenges.Remove(challenge);
				break;
			case "claimreward":
				if (challenge != null)
				{
					challenge.claimed = true;
				}
				break;
			case "reportscore":
				Dictionary<string, object> best;
				if (!player.scores.TryGetValue(tid, out best) || Float(f, "t") < Convert.ToSingle(best["Time"]))
				{
					player.scores[tid] = Row("TrackID", tid, "Time", Float(f, "t"), "Score", Float(f, "sc"), "Stars", Int(f, "st"), "Ghost", Field(f, "g"));
				}
				if (challenge != null && challenge.to == me && challenge.accepted)
				{
					challenge.raced = true;
					challenge.raceTime = Float(f, "t");
					challenge.raceGear = Int(f, "r");
				}
				break;
			case "getleaderboard":
				// The friends' best times; the client looks each id up among its friends.
				return players.Where(p => p.Key != me && p.Value.scores.ContainsKey(tid)).OrderBy(p => Convert.ToSingle(p.Value.scores[tid]["Time"]))
					.Select(p => Row("SocialID", p.Key, "Time", p.Value.scores[tid]["Time"])).ToArray();
			case "getghost":
				Player owner = Field(f, "gid") != "" && players.ContainsKey(Field(f, "gid")) ? players[Field(f, "gid")] : player;
				var ghost = Row("TrackID", tid);
				if (owner.scores.ContainsKey(tid) && (string)owner.scores[tid]["Ghost"] != "")
				{
					ghost["Ghost"] = owner.scores[tid]["Ghost"];
				}
				return ghost;
			case "setrating":
				player.rating = Int(f, "r");
				break;
			case "getinventory":
				return new Dictionary<string, object> { { "Inventory", "" } };
			case "savetutorials":
				player.tutorials = Field(f, "d");
				break;
			case "resetplayer":
				if (players.ContainsKey(me))
				{
					players[me] = new Player { name = player.name };
				}
				break;
			case "linkaccount":
			case "addfriends":
			case "hidefriends":
				break;
			default:
				return null;
			}
			return new Dictionary<string, object> { { "result", 1 } };
		}

		// Keeps each name's best time (ms; 0 = none) per guanka, ranked lowest first:
		// {"own":[{"num":"<rank>"}] (empty without a time),"data":[{"name","score","username"}, ...]}, values as text.
		object HighScore(Dictionary<string, string> f)
		{
			string guanka = Field(f, "guanka"), name = Field(f, "name");
			int score = Int(f, "score");
			string[] old = highScores.FirstOrDefault(h => h[0] == guanka && h[1] == name);
			if (score > 0 && (old == null || score < int.Parse(old[2])))
			{
				highScores.Remove(old);
				highScores.Add(new[] { guanka, name, score.ToString() });
			}
			var ranked = highScores.Where(h => h[0] == guanka).OrderBy(h => int.Parse(h[2])).ToList();
			int rank = ranked.FindIndex(h => h[1] == name) + 1;
			return new Dictionary<string, object>
			{
				{ "own", rank > 0 ? new[] { new Dictionary<string, string> { { "num", rank.ToString() } } } : new Dictionary<string, string>[0] },
				{ "data", ranked.Take(10).Select(h => new Dictionary<string, string> { { "name", h[1] }, { "score", h[2] }, { "username", h[1] } }).ToArray() }
			};
		}

		// Each other player with this player's record against them: History bit 0 = latest race, 1 = a win.
		Dictionary<string, object>[] Friends(string me)
		{
			return players.Where(p => p.Key != me).Select(p =>
			{
				int wins = 0, losses = 0;
				ulong history = 0;
				foreach (Challenge c in challenges.Where(c => c.raced && (c.from == me && c.to == p.Key || c.to == me && c.from == p.Key)))
				{
					bool won = c.from == me ? c.time < c.raceTime : c.raceTime < c.time;
					wins += won ? 1 : 0;
					losses += won ? 0 : 1;
					history = history << 1 | (won ? 1UL : 0UL);
				}
				return Row("SocialID", p.Key, "Name", p.Value.name, "Rating", p.Value.rating, "Wins", wins, "Losses", losses, "History", history,
					"CampaignLevel", p.Value.scores.Count);
			}).ToArray();
		}

		// Status as ChallengeData.ChallengeState: 0 NewChallengeWaiting, 1 Inbound, 2 Accepted, 3 YouWon, 4 YouLost, 5 YouDrew.
		Dictionary<string, object>[] Challenges(string me)
		{
			return challenges.Where(c => c.from == me || c.to == me).Select(c =>
			{
				bool mine = c.from == me;
				float myTime = mine ? c.time : c.raceTime, theirTime = mine ? c.raceTime : c.time;
				int status = c.raced ? (myTime < theirTime ? 3 : myTime > theirTime ? 4 : 5) : mine ? 0 : c.accepted ? 2 : 1;
				return Row("OtherSocialID", mine ? c.to : c.from, "ChallengeID", c.id, "Status", status, "MadeByMe", mine ? 1 : 0,
					"ChallengeTime", c.time, "RaceTime", c.raceTime, "ChallengeGear", c.gear, "RaceGear", c.raceGear,
					"ChallengeDetails", c.details, "MatchGear", c.matchGear ? 1 : 0, "Claimed", c.claimed ? 1 : 0);
			}).ToArray();
		}

		static Dictionary<string, object> Row(params object[] pairs)
		{
			var row = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				row[(string)pairs[i]] = pairs[i + 1];
			}
			return row;
		}

		static string Field(Dictionary<string, string> f, string name)
		{
			return f.ContainsKey(name) ? f[name] : "";
		}

		static int Int(Dictionary<string, string> f, string name)
		{
			int value;
			return int.TryParse(Field(f, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		static float Float(Dictionary<string, string> f, string name)
		{
			float value;
			return float.TryParse(Field(f, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
		}
	}
}
