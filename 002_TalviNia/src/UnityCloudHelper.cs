/*
 * Static helpers start an interstitial ad session and show an interstitial through Unity Ads; the
 * serialized array holds an app ID and signature per platform, which neither method reads.
 */
using UnityEngine;
using Unity.Ads;

[Unity.AppIdentificationAttribute("YOUR_APP_ID", "YOUR_APP_SIGNATURE")]
public class UnityCloudHelper : MonoBehaviour
{
	[System.Serializable]
	public class UnityCloudSetting
	{
		
		public enum SettingsContext
		{
			IOS,
			ANDROID
		}
		
		public SettingsContext platform = SettingsContext.IOS;
		
		public string appID = string.Empty;
		
		public string appSignature = string.Empty;
	}
	
	public UnityCloudSetting[] cloudSettings = new UnityCloudSetting[0];
	
	private UnityCloudSetting currentSetting;
	
	public static void Initialize()
	{
		Interstitial.StartSession();
	}
	
	public static void ShowAd()
	{
		Interstitial.Show();
	}
}
