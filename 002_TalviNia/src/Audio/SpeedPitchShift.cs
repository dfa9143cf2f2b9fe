/*
 * Sets the pitch of attached audio objects from the main player's speed, and remembers each
 * object's pitch when it is first added so it can be put back later. Start caches the player's
 * movement controller, which Alter reads, so Start must run before any Alter call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Audio
{
	[SoundAlter]
	public class SpeedPitchShift : SoundAlterInstance
	{
		private MovementController m_targetMovementController = null;
		private Dictionary<int, float> m_originalPitchByAudioObjectID = new Dictionary<int, float>();
		
		public override void Start()
		{
			base.Start();
			
			// Cache off the target movement controller
			m_targetMovementController = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>(); 
		}

		public override bool AddTarget(AudioObject instance)
		{
			if (base.AddTarget(instance))
			{
				if (!m_originalPitchByAudioObjectID.ContainsKey(instance.GetInstanceID()))
				{
					// Only the first pitch seen for an instance ID is stored; RemoveTarget drops
					// the entry, so a later add records a fresh pitch.
					m_originalPitchByAudioObjectID.Add(instance.GetInstanceID(), instance.audio.pitch);
				}

				return true;
			}

			return false;
		}
		
		public override void RemoveTarget(AudioObject instance)
		{
			if (m_definition.restoreAudio && m_originalPitchByAudioObjectID.ContainsKey(instance.GetInstanceID()))
			{
				instance.audio.pitch = m_originalPitchByAudioObjectID[instance.GetInstanceID()];
			}

			m_originalPitchByAudioObjectID.Remove(instance.GetInstanceID());

			base.RemoveTarget(instance);
		}
		
		protected override bool Alter(AudioObject soundEffectInstance)
		{
			if (base.Alter(soundEffectInstance))
			{
				// Example: a speed of 10 becomes 36; at 0.1 semitones per unit that is 3.6
				// semitones, which is clamped to the pitch range before TransformPitch.
				float currentSpeed = m_targetMovementController.SpeedModel.GetCurrentSpeed() * 3.6f;  
				float targetPitch = Mathf.Clamp(m_definition.semitonePerSpeedUnit * currentSpeed, m_definition.pitchControl.min, m_definition.pitchControl.max);
				soundEffectInstance.audio.pitch = AudioObject.TransformPitch(targetPitch);
				
				return true;
			}

			return false;
		}

		public override void ResetInstance()
		{
			// Restore and reset all the instance targets pitch to normal
			if (m_definition.restoreAudio)
			{
				foreach (var idObjPair in m_targetsByID)
				{
					if (idObjPair.Value != null)
					{
						// The stored map is indexed directly, so every current target needs an
						// entry added by AddTarget.
						idObjPair.Value.audio.pitch = m_originalPitchByAudioObjectID[idObjPair.Key];
					}
				}
			}

			m_originalPitchByAudioObjectID.Clear();

			base.ResetInstance();
		}
	}
}
