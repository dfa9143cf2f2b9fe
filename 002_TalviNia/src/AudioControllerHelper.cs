using UnityEngine;

/// <summary>
/// Audio controller helper.
/// 
/// Mono behavior to help initialize AudioController states that may need to persist across multiple app usages.
/// 
/// Preserve between app runs:
/// 1) Muted categories
/// </summary>
public class AudioControllerHelper : MonoBehaviour
{
	private AudioController audioController;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake()
	{
		audioController = SingletonMonoBehaviour<AudioController>.Instance;
		
		UpdateSFXCategoryVolume();
		UpdateMusicCategoryVolume();
	}
	
	/// <summary>
	/// Updates the SFX category volume.
	/// </summary>
	private void UpdateSFXCategoryVolume()
	{
		// A missing key leaves sound on; only a stored 0 mutes.
		bool muted = false;
		if (PlayerPrefs.HasKey("Sfx") &&
		    PlayerPrefs.GetInt("Sfx") == 0)
		{
			muted = true;
		}
		
		// The Sfx setting drives both the Ski and Environment categories.
		UpdateCategoryVolume("Ski", muted ? 0 : 1);
		UpdateCategoryVolume("Environment", muted ? 0 : 1);
	}

	
	/// <summary>
	/// Updates the music category volume.
	/// </summary>
	private void UpdateMusicCategoryVolume()
	{
		bool muted = false;
		if (PlayerPrefs.HasKey("Music") &&
		    PlayerPrefs.GetInt("Music") == 0)
		{
			muted = true;
		}

		UpdateCategoryVolume("Music", muted ? 0 : 1);
	}
	
	/// <summary>
	/// Updates the category volume.
	/// </summary>
	/// <param name='categoryID'>
	/// Category ID.
	/// </param>
	/// <param name='volume'>
	/// Volume.
	/// </param>
	private void UpdateCategoryVolume(string categoryID, float volume)
	{
		// Categories not found are skipped without error.
		AudioCategory categoryToUpdate = audioController._GetCategory(categoryID);
		if (categoryToUpdate != null)
		{
			categoryToUpdate.Volume = volume;
		}
	}
}
