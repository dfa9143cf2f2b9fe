// Stand-in for the Audio Toolkit (ClockStone): controller singleton, categories with volumes, audio objects; plays nothing, records calls.
using System.Collections.Generic;
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	private static T s_instance;

	public static T Instance
	{
		get
		{
			if (!DoesInstanceExist()) s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return s_instance;
		}
	}

	public static bool DoesInstanceExist()
	{
		if (s_instance == null) s_instance = (T)FindObjectOfType(typeof(T));
		return s_instance != null;
	}
}

public class AudioCategory
{
	public string Name;
	public float Volume = 1f;
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	// What was asked of the toolkit, "Method(arg)" each, in order.
	public static List<string> Calls = new List<string>();

	private Dictionary<string, AudioCategory> m_categories = new Dictionary<string, AudioCategory>();
	private AudioObject m_music;

	public static AudioObject Play(string audioID)
	{
		return Play(audioID, null);
	}

	public static AudioObject Play(string audioID, Transform parentObj)
	{
		Calls.Add("Play(" + audioID + ")");
		// Unlike the toolkit, which plays the clip, this stub only spawns a silent object, and it
		// does so for any ID.
		return Spawn(audioID, parentObj);
	}

	public static AudioObject PlayMusic(string audioID)
	{
		Calls.Add("PlayMusic(" + audioID + ")");
		StopMusic();
		Instance.m_music = Spawn(audioID, Instance.transform);
		return Instance.m_music;
	}

	public static AudioObject PlayMusicPlaylist()
	{
		Calls.Add("PlayMusicPlaylist()");
		// Plays nothing and gives null, whereas the toolkit starts the music playlist.
		return null;
	}

	public static bool StopMusic()
	{
		Calls.Add("StopMusic()");
		AudioObject music = Instance.m_music;
		Instance.m_music = null;
		if (music == null) return false;
		music.Stop();
		return true;
	}

	public static AudioCategory GetCategory(string name)
	{
		return Instance._GetCategory(name);
	}

	public AudioCategory _GetCategory(string name)
	{
		AudioCategory category;
		// An unknown name gets a new category here, whereas the toolkit gives null.
		if (!m_categories.TryGetValue(name, out category))
		{
			category = new AudioCategory();
			category.Name = name;
			m_categories[name] = category;
		}
		return category;
	}

	static AudioObject Spawn(string audioID, Transform parentObj)
	{
		GameObject go = new GameObject("AudioObject " + audioID);
		if (parentObj != null) go.transform.parent = parentObj;
		go.AddComponent<AudioSource>();
		go.AddComponent<AudioLowPassFilter>().enabled = false;
		AudioObject obj = go.AddComponent<AudioObject>();
		obj.audioID = audioID;
		return obj;
	}
}

public class AudioObject : MonoBehaviour
{
	public string audioID;
	public float volume = 1f;
	private bool m_paused;

	public static float TransformPitch(float semitones)
	{
		return Mathf.Pow(2f, semitones / 12f);
	}

	public bool IsPaused()
	{
		return m_paused;
	}

	public void Pause()
	{
		m_paused = true;
	}

	public void Unpause()
	{
		m_paused = false;
	}

	public void Play()
	{
		m_paused = false;
	}

	// As the toolkit, a stopped audio object goes away.
	public void Stop()
	{
		Destroy(gameObject);
	}
}
