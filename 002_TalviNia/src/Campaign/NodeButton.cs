using System.Collections.Generic;
using Rules;
using UnityEngine;

/// <summary>
/// A node on the campaign map: shows its mission state with one of three sprites and its related
/// objects, registers with the CampaignManager and reports clicks to it.
/// </summary>
public class NodeButton : INodeButton
{
	public List<GameObject> relatedGameObjects = new List<GameObject>();

	public UISprite disabledSprite;

	public UISprite inprogressSprite;

	public UISprite completeSprite;

	public UILabel descriptionLabel;

	public virtual void Start()
	{
		CampaignManager.Instance.RegisterNodeButton(this);
	}

	public void OnClick()
	{
		CampaignManager.Instance.NodeButtonPressed(gameObject);
	}

	public override Vector3 GetPosition()
	{
		return transform.position;
	}

	public virtual void SetMissionsCompleted(List<Mission> missions, List<Mission> missionsCompleted)
	{
	}

	public override void SetDisabled(Mission mission)
	{
		ShowState(disabledSprite, true);
	}

	public override void SetInProgress(Mission mission)
	{
		ShowState(inprogressSprite);
	}

	public override void SetSelectedInProgress(Mission mission)
	{
		ShowState(inprogressSprite);
	}

	public override void SetComplete(Mission mission)
	{
		ShowState(completeSprite);
	}

	public override void SetSelectedComplete(Mission mission)
	{
		ShowState(completeSprite);
	}

	public override void SetCollect(Mission mission)
	{
		ShowState(completeSprite);
	}

	public override void SetCooldown(Mission mission)
	{
		ShowState(disabledSprite);
	}

	public override void SetHidden(Mission mission)
	{
		gameObject.SetActive(false);
	}

	public override void SetDescription(string desc)
	{
		if (descriptionLabel != null)
		{
			descriptionLabel.text = desc;
		}
	}

	public void RelatedObjectsSetEnabled(bool enable)
	{
		foreach (GameObject related in relatedGameObjects)
		{
			related.SetActive(enable);
		}
	}

	/// <summary>
	/// Shows the node with only the given state sprite; every state but locked shows the related objects.
	/// </summary>
	private void ShowState(UISprite shown, bool locked = false)
	{
		gameObject.SetActive(true);
		disabledSprite.gameObject.SetActive(shown == disabledSprite);
		inprogressSprite.gameObject.SetActive(shown == inprogressSprite);
		completeSprite.gameObject.SetActive(shown == completeSprite);
		if (!locked)
		{
			RelatedObjectsSetEnabled(true);
		}
	}
}
