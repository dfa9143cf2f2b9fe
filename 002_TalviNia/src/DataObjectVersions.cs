/// <summary>
/// Current format version for each kind of saved data. PlayerData stamps PlayerDataVersion on new
/// records and throws OldVersionException when a loaded record holds any other value.
/// </summary>
public class DataObjectVersions
{
	public	static readonly float	MasterLocalDataVersion		= 6f;
	public	static readonly float	MasterLocalClientVersion	= 1f;
	public	static readonly float	LevelEventDataVersion		= 5f;
	public	static readonly float	LevelResultStatsVersion		= 5f;
	public 	static readonly float	PlayerDataVersion        	= 6f;
	public 	static readonly float	GhostDataVersion         	= 6f;
	public 	static readonly float	CampaignDataVersion         = 1f;
	public 	static readonly float	EventDataVersion         	= 1f;
	public 	static readonly float	AchievementDataVersion     	= 1f;
	public 	static readonly float	TutorialDataVersion     	= 1f;
	public 	static readonly float	UnlockablesDataVersion     	= 1f;
}
