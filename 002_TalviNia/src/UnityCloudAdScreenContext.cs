/*
 * Shows a Unity Ads interstitial as soon as the screen starts, then moves to the inventory screen.
 * Start registers the success and error callbacks. Update counts elapsed time and finishes once a
 * started ad stops showing, or when no ad has started within m_autoTimeout seconds.
 */
using UnityEngine;
using Unity.Ads;

/// <summary>
/// Context of an ad screen.
/// </summary>
public class UnityCloudAdScreenContext : ScreenContext
{
	private bool m_adEnabled;
	private bool m_playedAd;
	private float m_showCounter = 0.0f;

	public float m_incomingAdETA = 1.0f;
	/// <summary>
	/// With the default of 5.0, an ad that never reports success ends the screen on the first frame
	/// past 5 seconds.
	/// </summary>
	public float m_autoTimeout = 5.0f;

	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{	
		base.Start ();
		
		bool playAd = false;
		Debug.Log("Unity Cloud Ad scene loaded");
        playAd = m_gameManager.SessionData.adScreenSetup.playUnityCloudAd;
        m_adEnabled = playAd;
		
		if(m_adEnabled)
		{
			Interstitial.onShowInterstitialSuccess = OnAdStart;
			Interstitial.onError = OnAdFailed;
			Interstitial.Show();
		}
		else
		{
			GoToNextScene();
		}
	}

	void Update () {

		m_showCounter += Time.deltaTime;
        if ((m_playedAd && !(Interstitial.showing)) || (!m_playedAd && m_showCounter > m_autoTimeout))
        {
            Debug.Log("UnityCloudAd done after " + m_showCounter + " seconds");
            OnAdFinished();
        }
    }


	private void OnAdStart( string adId )
	{
		Debug.Log("UnityCloudAd starting" );
		FireScreenEvent("ad_start");
		m_playedAd = true;
	}
	
	private void OnAdFinished()
	{
		FireScreenEvent("ad_finished");
		GoToNextScene();
	}
	
	private void OnAdFailed(System.Exception exception) {
	
		Debug.Log ("UnityCloudAd error: " + exception.Message);
		GoToNextScene();
	}
	
	private void GoToNextScene()
	{
		Debug.Log("UnityCloudAd exiting" );
		// Leaves once: Update would otherwise finish again every frame and restart the transition.
		enabled = false;
		// The callbacks are cleared and the flag is reset, so a later visit skips the ad and the
		// static callbacks no longer point at this object.
		Interstitial.onShowInterstitialSuccess = null;
		Interstitial.onError = null;
		m_gameManager.SessionData.adScreenSetup.playUnityCloudAd = false;
		m_gameManager.TransitionScene("inventory_screen", false);
	}
}
