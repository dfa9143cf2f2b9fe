using UnityEngine;

/// <summary>
/// Placeholder component with no behaviour.
/// </summary>
public class HealthBar : MonoBehaviour {
	
	public HealthBar () {
	}
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
