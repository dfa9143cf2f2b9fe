using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Audio
{
	/// <summary>
	/// Marks a SoundAlterInstance class that rules sound alters can name by its class name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SoundAlterAttribute : Attribute
	{
	}

	/// <summary>
	/// A running sound alter: keeps the audio objects it targets and runs Alter on each of them
	/// every frame while active; ResetInstance lets them go.
	/// </summary>
	public class SoundAlterInstance
	{
		public static class SoundAlterTypes
		{
			public static List<string> GetTypeNameList()
			{
				return typeof(SoundAlterInstance).Assembly.GetTypes().Where(t => t.IsDefined(typeof(SoundAlterAttribute), false)).Select(t => t.Name).ToList();
			}
		}

		protected Rules.SoundAlter m_definition;
		protected float m_activeTimer;
		protected Dictionary<int, AudioObject> m_targetsByID = new Dictionary<int, AudioObject>();
		protected List<AudioObject> m_targets = new List<AudioObject>();
		protected int m_targetCount;

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
			m_activeTimer += Time.deltaTime;
			for (int i = 0; i < m_targetCount; i++)
			{
				Alter(m_targets[i]);
			}
		}

		public virtual void ResetInstance()
		{
			m_targetsByID.Clear();
			m_targets.Clear();
			m_targetCount = 0;
			m_activeTimer = 0f;
		}

		public virtual void ReuseInstance(Rules.SoundAlter definition)
		{
			m_definition = definition;
			m_activeTimer = 0f;
		}

		/// <summary>
		/// False for a null or already held target.
		/// </summary>
		public virtual bool AddTarget(AudioObject instance)
		{
			if (instance == null || m_targetsByID.ContainsKey(instance.GetInstanceID()))
			{
				return false;
			}
			m_targetsByID.Add(instance.GetInstanceID(), instance);
			m_targets.Add(instance);
			m_targetCount = m_targets.Count;
			return true;
		}

		public virtual void RemoveTarget(AudioObject instance)
		{
			m_targetsByID.Remove(instance.GetInstanceID());
			m_targets.Remove(instance);
			m_targetCount = m_targets.Count;
		}

		/// <summary>
		/// True while the target still plays (a stopped audio object is gone).
		/// </summary>
		protected virtual bool Alter(AudioObject soundEffectInstance)
		{
			return soundEffectInstance != null;
		}
	}

	/// <summary>
	/// Plays rules-driven sounds and music through the audio toolkit and runs their sound alters;
	/// what a status started ends when it expires, a sound's own alters when it stops. Alters are pooled
	/// per type for reuse.
	/// </summary>
	public class AudioManager : Singleton<AudioManager>
	{
		private bool m_useSoundAlters = true;
		private List<SoundAlterInstance> m_active = new List<SoundAlterInstance>();
		private Dictionary<Rules.StatusInstance, List<SoundAlterInstance>> m_statusAlters = new Dictionary<Rules.StatusInstance, List<SoundAlterInstance>>();
		private Dictionary<Rules.StatusInstance, List<AudioObject>> m_statusSounds = new Dictionary<Rules.StatusInstance, List<AudioObject>>();
		private Dictionary<SoundAlterInstance, AudioObject> m_soundAlters = new Dictionary<SoundAlterInstance, AudioObject>();
		private Dictionary<string, Stack<SoundAlterInstance>> m_pool = new Dictionary<string, Stack<SoundAlterInstance>>();
		private List<Rules.MusicTrigger> m_musicTriggers = new List<Rules.MusicTrigger>();
		private string m_music;

		public void Initialize(bool useSoundAlters, int poolSizePerType)
		{
			m_useSoundAlters = useSoundAlters;
			foreach (string typeName in SoundAlterInstance.SoundAlterTypes.GetTypeNameList())
			{
				m_pool[typeName] = new Stack<SoundAlterInstance>();
				for (int i = 0; i < poolSizePerType; i++)
				{
					m_pool[typeName].Push(NewAlter(typeName));
				}
			}
		}

		public void PlaySFX(Rules.SFXTrigger trigger, Transform parent, Rules.StatusInstance status, List<Rules.SoundAlter> alters)
		{
			AudioObject sound = AudioController.Play(trigger.sfx, parent);
			if (sound == null)
			{
				return;
			}
			foreach (Rules.SoundAlter alter in m_useSoundAlters ? alters : new List<Rules.SoundAlter>())
			{
				SoundAlterInstance instance = StartAlter(alter, status);
				instance.AddTarget(sound);
				if (status == null)
				{
					m_soundAlters[instance] = sound;
				}
			}
			if (status != null)
			{
				ListFor(m_statusSounds, status).Add(sound);
			}
		}

		/// <summary>
		/// The alter takes every sound playing now, for as long as the status lasts (off when alters are).
		/// </summary>
		public void ApplyGlobalSoundAlter(Rules.SoundAlter alter, Rules.StatusInstance status)
		{
			if (!m_useSoundAlters)
			{
				return;
			}
			SoundAlterInstance instance = StartAlter(alter, status);
			foreach (AudioObject sound in FindObjectsOfType<AudioObject>())
			{
				instance.AddTarget(sound);
			}
		}

		public void StatusExpired(Rules.StatusInstance status)
		{
			List<SoundAlterInstance> alters;
			if (m_statusAlters.TryGetValue(status, out alters))
			{
				foreach (SoundAlterInstance alter in alters)
				{
					StopAlter(alter);
				}
				m_statusAlters.Remove(status);
			}
			List<AudioObject> sounds;
			if (m_statusSounds.TryGetValue(status, out sounds))
			{
				foreach (AudioObject sound in sounds)
				{
					if (sound != null)
					{
						sound.Stop();
					}
				}
				m_statusSounds.Remove(status);
			}
		}

		public void AddMusicTrigger(Rules.MusicTrigger trigger)
		{
			m_musicTriggers.Add(trigger);
			UpdateMusic();
		}

		public void RemoveMusicTrigger(Rules.MusicTrigger trigger)
		{
			m_musicTriggers.Remove(trigger);
			UpdateMusic();
		}

		public void Update()
		{
			foreach (SoundAlterInstance alter in m_active.ToArray())
			{
				AudioObject sound;
				if (m_soundAlters.TryGetValue(alter, out sound) && sound == null)
				{
					m_soundAlters.Remove(alter);
					StopAlter(alter);
					continue;
				}
				alter.Update();
			}
		}

		/// <summary>
		/// The highest-priority music trigger plays (the latest on a tie); none left stops the music.
		/// </summary>
		private void UpdateMusic()
		{
			Rules.MusicTrigger top = null;
			foreach (Rules.MusicTrigger trigger in m_musicTriggers)
			{
				if (top == null || trigger.priority >= top.priority)
				{
					top = trigger;
				}
			}
			string music = top != null ? top.music : null;
			if (music != m_music)
			{
				m_music = music;
				if (music != null)
				{
					AudioController.PlayMusic(music);
				}
				else
				{
					AudioController.StopMusic();
				}
			}
		}

		private SoundAlterInstance StartAlter(Rules.SoundAlter definition, Rules.StatusInstance status)
		{
			Stack<SoundAlterInstance> pool;
			SoundAlterInstance instance = m_pool.TryGetValue(definition.type, out pool) && pool.Count > 0 ? pool.Pop() : NewAlter(definition.type);
			instance.ReuseInstance(definition);
			instance.Start();
			m_active.Add(instance);
			if (status != null)
			{
				ListFor(m_statusAlters, status).Add(instance);
			}
			return instance;
		}

		private void StopAlter(SoundAlterInstance instance)
		{
			instance.ResetInstance();
			m_active.Remove(instance);
			Stack<SoundAlterInstance> pool;
			if (m_pool.TryGetValue(instance.GetType().Name, out pool))
			{
				pool.Push(instance);
			}
		}

		private static SoundAlterInstance NewAlter(string typeName)
		{
			return (SoundAlterInstance)Activator.CreateInstance(typeof(SoundAlterInstance).Assembly.GetType("Audio." + typeName));
		}

		private static List<T> ListFor<T>(Dictionary<Rules.StatusInstance, List<T>> lists, Rules.StatusInstance status)
		{
			if (!lists.ContainsKey(status))
			{
				lists[status] = new List<T>();
			}
			return lists[status];
		}
	}
}
