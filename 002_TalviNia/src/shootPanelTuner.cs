using UnityEngine;
using TalviNia;

/// <summary>
/// Holds only the two tuning values, and its Start and Update are empty.
/// </summary>
public class ShootPanelTuner : EasyTouchPanelTuner
{	
	public float PanelRange = 150.0f;
	public float MaxAngle = 45.0f;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
		
}
