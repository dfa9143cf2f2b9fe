// Stand-in for UnityEngine (engine): Animation, Animator and audio components; values kept, nothing played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Animation and audio components here only keep the values they are given; playing sets a flag
	/// that only AudioSource.Stop clears.
	/// </summary>
	public sealed class AnimationClip : Object
	{
		public float length;
	}

	public sealed class Animation : Behaviour
	{
		// A blank placeholder clip, as the art is.
		public AnimationClip clip = new AnimationClip();
		string m_Playing;

		public bool isPlaying { get { return m_Playing != null; } }

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		/// <summary>
		/// Any name gives true, unlike Unity, which returns false for an animation it cannot play.
		/// </summary>
		public bool Play(string animation)
		{
			m_Playing = animation ?? "";
			return true;
		}

		public void Rewind() { }
	}

	public struct AnimatorStateInfo
	{
		public int nameHash;
	}

	// Parameters are kept by name hash (bools and set triggers as 1, so GetBool reads a trigger);
	// there is one layer and no state machine.
	public sealed class Animator : Behaviour
	{
		public bool layersAffectMassCenter;
		Dictionary<int, float> m_Params = new Dictionary<int, float>();
		Dictionary<int, float> m_Weights = new Dictionary<int, float>();

		public int layerCount { get { return 1; } }

		// CRC-32 of the UTF-8 name, as Unity computes it.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetFloat(int id, float value) { m_Params[id] = value; }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public float GetFloat(int id) { float v; m_Params.TryGetValue(id, out v); return v; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public void SetBool(string name, bool value) { SetFloat(name, value ? 1f : 0f); }
		public bool GetBool(string name) { return GetFloat(name) != 0f; }
		public void SetTrigger(string name) { SetBool(name, true); }
		public void SetInteger(string name, int value) { SetFloat(name, value); }
		public int GetInteger(string name) { return (int)GetFloat(name); }
		public void SetLayerWeight(int layerIndex, float weight) { m_Weights[layerIndex] = weight; }
		public float GetLayerWeight(int layerIndex) { float w; return m_Weights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1f : 0f); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
	}

	public sealed class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float pitch = 1f;
		bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }

		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}
}
