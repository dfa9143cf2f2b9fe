using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads assets by name (and folder) from Resources and keeps them until UnloadAll; the unload
/// takes the rest of the frame.
/// </summary>
public class AssetManager : Singleton<AssetManager>
{
	public LanguageFontInfo languageFontInfo;
	private Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
	private bool m_unloading;

	public void Initialize()
	{
		m_assets.Clear();
	}

	public Object GetAsset(string assetName, string folder = "")
	{
		Object asset;
		if (!m_assets.TryGetValue(folder + assetName, out asset) || asset == null)
		{
			asset = Resources.Load(folder + assetName);
			if (asset != null)
			{
				m_assets[folder + assetName] = asset;
			}
		}
		return asset;
	}

	public void UnloadAll()
	{
		m_assets.Clear();
		m_unloading = true;
	}

	public bool IsUnloadingAssets()
	{
		return m_unloading;
	}

	public void LateUpdate()
	{
		m_unloading = false;
	}
}

public class AssetHistory : Singleton<AssetHistory>
{
	public void Initialize()
	{
	}
}

/// <summary>
/// Spawns the effect prefab a rules trigger names on the object (or its named bone); effects of a
/// status last until StopVFX, others for effectLifetime seconds.
/// </summary>
public class VFXManager : Singleton<VFXManager>
{
	public float effectLifetime = 5f;
	private Dictionary<Rules.StatusInstance, List<GameObject>> m_statusEffects = new Dictionary<Rules.StatusInstance, List<GameObject>>();

	public void Initialize()
	{
		m_statusEffects.Clear();
	}

	public void PlayVFX(Rules.VFXTrigger trigger, Transform parent, Rules.StatusInstance status)
	{
		GameObject prefab = Singleton<AssetManager>.Instance.GetAsset(trigger.vfx) as GameObject;
		if (prefab == null)
		{
			return;
		}
		GameObject bone = string.IsNullOrEmpty(trigger.bone) ? null : ModuleContext.FindChild(parent, trigger.bone);
		Transform at = bone != null ? bone.transform : parent;
		GameObject effect = (GameObject)Instantiate(prefab, at.position, at.rotation);
		effect.transform.parent = at;
		if (status == null)
		{
			Destroy(effect, effectLifetime);
			return;
		}
		if (!m_statusEffects.ContainsKey(status))
		{
			m_statusEffects[status] = new List<GameObject>();
		}
		m_statusEffects[status].Add(effect);
	}

	public void StopVFX(Rules.StatusInstance status)
	{
		List<GameObject> effects;
		if (m_statusEffects.TryGetValue(status, out effects))
		{
			foreach (GameObject effect in effects)
			{
				Destroy(effect);
			}
			m_statusEffects.Remove(status);
		}
	}
}

/// <summary>
/// Hands back a user's picture: from the cache folder when saved before, else downloaded (and
/// saved); null when neither works.
/// </summary>
public class UserPictureDownloader : Singleton<UserPictureDownloader>
{
	public void DownloadOrLoadUserPicture(string url, string socialID, Action<Texture> callback)
	{
		StartCoroutine(Fetch(url, socialID, callback));
	}

	private IEnumerator Fetch(string url, string socialID, Action<Texture> callback)
	{
		string file = Path.Combine(Application.temporaryCachePath, socialID + ".png");
		byte[] bytes = File.Exists(file) ? File.ReadAllBytes(file) : null;
		if (bytes == null && !string.IsNullOrEmpty(url))
		{
			WWW www = new WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				bytes = www.bytes;
				File.WriteAllBytes(file, bytes);
			}
		}
		Texture2D picture = null;
		if (bytes != null)
		{
			picture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			picture.LoadImage(bytes);
		}
		callback(picture);
	}
}

/// <summary>
/// Counts screen events per scene and in total, for the EventCount / TotalEventCount conditions.
/// </summary>
public class RulesEventsTracker : Singleton<RulesEventsTracker>
{
	private static Dictionary<string, int> s_counts = new Dictionary<string, int>();

	public void Initialize()
	{
		s_counts.Clear();
	}

	public static void RecordEvent(string eventName)
	{
		Count(Application.loadedLevelName + "/" + eventName);
		Count("/" + eventName);
	}

	private static void Count(string key)
	{
		int count;
		s_counts.TryGetValue(key, out count);
		s_counts[key] = count + 1;
	}

	public static int GetEventCount(string sceneName, string eventName)
	{
		int count;
		s_counts.TryGetValue(sceneName + "/" + eventName, out count);
		return count;
	}

	public static int GetTotalEventCount(string eventName)
	{
		return GetEventCount(string.Empty, eventName);
	}
}

/// <summary>
/// The save file whose failure to load wipes the data folder; it carries only its version.
/// </summary>
public class MasterLocalData : TalviNia.PersistenceManager.IPersistentDataObject
{
	public float versionNumber = DataObjectVersions.MasterLocalDataVersion;

	public void OnLoadPersistentData(object data, int version)
	{
	}
}

public class ReflectionCache
{
	public static readonly ReflectionCache Instance = new ReflectionCache();
	private Dictionary<string, object> m_enums = new Dictionary<string, object>();

	public T StringToEnum<T>(string value)
	{
		object result;
		string key = typeof(T).FullName + "." + value;
		if (!m_enums.TryGetValue(key, out result))
		{
			result = Enum.Parse(typeof(T), value);
			m_enums[key] = result;
		}
		return (T)result;
	}
}
