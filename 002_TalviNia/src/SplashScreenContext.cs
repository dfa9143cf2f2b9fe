using UnityEngine;

/// <summary>
/// Context of a splash screen.
/// </summary>
public class SplashScreenContext : ScreenContext
{
	public bool playVideo = true;

	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{	
		base.Start ();
		
		// The movie blocks until it finishes, and the transition to LandingScreen always follows,
		// with or without video.
		if(playVideo)
			Handheld.PlayFullScreenMovie("intro_placeholder.mp4", Color.black, FullScreenMovieControlMode.Hidden);
		
		Singleton<GameManager>.Instance.TransitionScene("LandingScreen", true);
	}	
}
