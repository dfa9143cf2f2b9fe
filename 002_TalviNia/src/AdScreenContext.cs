/*
 * Plays one AdColony video ad after a short delay, then moves to the inventory screen. Start
 * either subscribes to the helper's start, finish and fail events or leaves at once. Update counts
 * down to a single PlayAD call. A finished or failed ad both end in GoToNextScene.
 */
using UnityEngine;

/// <summary>
/// Context of an ad screen.
/// </summary>
public class AdScreenContext : ScreenContext
{
    private bool m_adEnabled;
	private bool m_playedAd;
    /// <summary>
    /// Seconds Update waits before requesting the ad. With 1.0 at 60 fps the request goes out after
    /// about 60 frames.
    /// </summary>
    public float m_incomingAdETA = 1.0f;
    
	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{	
		base.Start ();
		
        m_adEnabled = m_gameManager.SessionData.adScreenSetup.playVideo;
		
        if(m_adEnabled)
        {
            AdColonyHelper.Instance.OnAdStarted += OnAdStart;
            AdColonyHelper.Instance.OnAdFinished += OnAdFinished;
            AdColonyHelper.Instance.OnAdFailed += OnAdFailed;
        }
        else
        {
            GoToNextScene();
        }
        
	}

    void Update()
    {
        if (m_playedAd == false && m_adEnabled == true)
        {
            m_incomingAdETA -= Time.deltaTime;
            if (m_incomingAdETA <= 0.0f)
            {
                PlayAD();
            }
        }
    }

    public void PlayAD()
    {
        m_playedAd = true;
        AdColonyHelper.Instance.PlayVideoAd(m_gameManager.SessionData.adScreenSetup.zoneKey);
    }

	private void OnAdStart()
	{
		FireScreenEvent("ad_start");
	}
	
	private void OnAdFinished()
	{
		FireScreenEvent("ad_finished");
		GoToNextScene();
	}
	
    private void OnAdFailed(AdColonyHelper.AdFailEvent fail)
    {
        Debug.Log("OnAdFailed " + fail);
		GoToNextScene();
	}
	
	private void GoToNextScene()
	{
        AdColonyHelper.Instance.OnAdStarted -= OnAdStart;
        AdColonyHelper.Instance.OnAdFinished -= OnAdFinished;
        AdColonyHelper.Instance.OnAdFailed -= OnAdFailed;
        // Clearing the flag makes the next visit to this screen skip straight on. Unsubscribing
        // stops the shared helper from calling back into this object.
        m_gameManager.SessionData.adScreenSetup.playVideo = false;
        m_gameManager.TransitionScene("inventory_screen", false); 
	}
}
