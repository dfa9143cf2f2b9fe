using UnityEngine;

/// <summary>
/// The screen side of the campaign map that the CampaignManager drives: node registration, the
/// chosen mission (playable, to collect or locked) and the links drawn between nodes.
/// </summary>
public abstract class CampaignCallbacks : ScreenContext
{
	public abstract void OnRegisterNodeButton(NodeButton nodeButton);

	public abstract void SelectMission(CampaignManager.MissionDesc missionDesc);

	public abstract void SelectCollectMission(CampaignManager.MissionDesc missionDesc);

	public abstract void SelectLockedMission(CampaignManager.MissionDesc missionDesc);

	public abstract void SetVisualLink(GameObject node, Vector3 from, Vector3 to);

	/// <summary>
	/// Shows or hides a plain node's sprite with the node texture named in the rules.
	/// </summary>
	public static void SetSprite(UISprite sprite, string texture, bool visible)
	{
		sprite.spriteName = texture;
		sprite.gameObject.SetActive(visible);
	}
}
