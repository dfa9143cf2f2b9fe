/*
 * Abstract base for a map node button: subclasses report a position, show a mission as complete,
 * in progress, selected in either state, collectable, disabled, hidden or on cooldown, and set a
 * description.
 */
using UnityEngine;

public abstract class INodeButton : MonoBehaviour 
{
	public string nodeName = string.Empty;

	public abstract Vector3 GetPosition();

	public abstract void SetComplete(Rules.Mission mission);

	public abstract void SetSelectedComplete(Rules.Mission mission);

	public abstract void SetInProgress(Rules.Mission mission);

	public abstract void SetSelectedInProgress(Rules.Mission mission);

	public abstract void SetCollect(Rules.Mission mission);

	public abstract void SetDisabled(Rules.Mission mission);

	public abstract void SetHidden(Rules.Mission mission);

	public abstract void SetCooldown(Rules.Mission mission);

	public abstract void SetDescription(string desc);
}
