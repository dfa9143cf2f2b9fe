/*
 * Applies timed audio effects to AudioObject targets through SoundAlterInstance subclasses: a
 * low-pass cutoff ramp, a one-time volume scale, a per-call volume scale, a volume ramp, a pitch
 * ramp and a pause. Each subclass keeps a dictionary keyed by the target's GetInstanceID, filled
 * on the first successful AddTarget, so a target added twice is captured only once. Alter
 * overrides read that stored state together with m_activeTimer and the definition to set the
 * target's value. RemoveTarget and ResetInstance write the stored values back when the
 * definition's restoreAudio is set, clear their own state, and then call the base method.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Audio
{
    [SoundAlterAttribute]
    public class LowPassFilter : SoundAlterInstance
    {
        /// <summary>
        /// Caches the AudioLowPassFilter found on each target, keyed by the AudioObject's instance
        /// ID, so Alter can set its cutoff without calling GetComponent on every update.
        /// </summary>
        Dictionary<int, AudioLowPassFilter> m_filtersByAudioObjectID = new Dictionary<int, AudioLowPassFilter>();
        /// <summary>
        /// Low pass filter needs to be able to override the ability to remove all for mandatory removal of the sound effect.
        /// </summary>
        List<AudioLowPassFilter> m_lowPassFilters = new List<AudioLowPassFilter>();

        public LowPassFilter()
            : base() { }

        /// <summary>
        /// The base call comes first so that m_definition already holds the new definition when it
        /// is checked. A percentage-based cutoff is only logged and the instance is still used;
        /// Alter reads the control's from and to as absolute cutoff values.
        /// </summary>
        public override void ReuseInstance(Rules.SoundAlter definition) 
        {
            base.ReuseInstance(definition);
            if (m_definition.cutoffFrequencyControl.percentageBased)
            {
                Debug.LogError("Cutoff frequency control cannot be percentaged base");
            }
        }
        /// <summary>
        /// A target is registered only when the base accepts it, and its filter is looked up and
        /// enabled only on the first add of that instance ID.
        /// </summary>
        public override bool AddTarget(AudioObject instance)
        {
            if (base.AddTarget(instance))
            {
                int id = instance.GetInstanceID();
                if (!m_filtersByAudioObjectID.ContainsKey(id))
                {
                    //just in case they re-added a target
                    AudioLowPassFilter filter = instance.gameObject.GetComponent<AudioLowPassFilter>();
                    // The target's GameObject must already carry an AudioLowPassFilter, because
                    // nothing here adds one. The filter is enabled again on each first add because
                    // RemoveTarget and ResetInstance may have disabled it.
                    filter.enabled = true;
                    m_filtersByAudioObjectID.Add(id, filter);
                    m_lowPassFilters.Add(filter);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns the filter off only when restoreAudio is set. Otherwise the filter stays enabled
        /// at its last cutoff after the target leaves. Both collections drop the entry either way,
        /// so a later AddTarget caches the filter again.
        /// </summary>
        public override void RemoveTarget(AudioObject instance)
        {
            int id = instance.GetInstanceID();
            if (m_filtersByAudioObjectID.ContainsKey(id))
            {
                //we have this instance as a target
                if (m_definition.restoreAudio)
                {
                    m_filtersByAudioObjectID[id].enabled = false;
                }
                m_lowPassFilters.Remove(m_filtersByAudioObjectID[id]);
                m_filtersByAudioObjectID.Remove(id);
            }
            base.RemoveTarget(instance);
        }

        /// <summary>
        /// Alter sets the cutoff only when base.Alter returns true. It indexes the cache directly,
        /// so AddTarget must have succeeded for this instance first.
        /// </summary>
        protected override bool Alter(AudioObject soundEffectInstance)
        {
            if(base.Alter(soundEffectInstance))
            {
                float from = m_definition.cutoffFrequencyControl.from;
                float to = m_definition.cutoffFrequencyControl.to;
                // Ratio runs from 0 at activation to 1 once m_activeTimer reaches lerpTime, then
                // holds; with lerpTime 2 and timer 0.5 the cutoff is a quarter of the way from
                // "from" to "to". A zero lerpTime jumps straight to "to".
                float lerpRatio = m_definition.cutoffFrequencyControl.lerpTime == 0 ? 1f : Mathf.Clamp01(m_activeTimer/m_definition.cutoffFrequencyControl.lerpTime);
                m_filtersByAudioObjectID[soundEffectInstance.GetInstanceID()].cutoffFrequency = Mathf.Lerp(from,to,lerpRatio);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The null check skips filters whose components were destroyed, which compare equal to
        /// null in Unity. Both collections are emptied before the base reset, so a reused instance
        /// starts with no filters.
        /// </summary>
        public override void ResetInstance()
        {
            if (m_definition.restoreAudio)
            {
                foreach (AudioLowPassFilter filter in m_lowPassFilters)
                {
                    if (filter != null)
                    {
                        filter.enabled = false;
                    }
                }
            }
            m_lowPassFilters.Clear();
            m_filtersByAudioObjectID.Clear();
            base.ResetInstance();
        }

    }


    [SoundAlterAttribute]
    public class VolumeTransform : SoundAlterInstance
    {
        /// <summary>
        /// Records each target's volume before it was scaled. Within this class it is only checked
        /// for the key, to stop a second AddTarget from scaling the volume again.
        /// </summary>
        Dictionary<int, float> m_targetVolumesByAudioObjectID = new Dictionary<int, float>();
        public VolumeTransform()
            : base() { }

        /// <summary>
        /// if we already have this target we don't want to multiply the volume by the percentage again.
        /// </summary>
        public override bool AddTarget(AudioObject instance)
        {
            if (base.AddTarget(instance))
            {
                // Scales the volume on the first add only, keeping the volume it had; e.g. volume 0.8
                // with percentage 0.5 becomes 0.4. Nothing here undoes it on removal.
                if (!m_targetVolumesByAudioObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    m_targetVolumesByAudioObjectID.Add(instance.GetInstanceID(), instance.volume);
                    instance.volume *= m_definition.percentage;
                }
                return true;
            }
            
            return false;
            
                
        }

        /// <summary>
        /// Clearing the map means that the next AddTarget of the same object scales its volume once
        /// more.
        /// </summary>
        public override void ResetInstance()
        {
            m_targetVolumesByAudioObjectID.Clear();
            base.ResetInstance();
        }

        public override void ReuseInstance(Rules.SoundAlter definition)
        {
            base.ReuseInstance(definition);
            // A zero percentage is only logged; the instance is still used, and any target it is
            // added to has its volume multiplied by 0.
            if (m_definition.percentage == 0)
            {
                Debug.LogError("There is a VolumeTransform with a percentage of 0, this will have no affect");
            }
        }
    }


    [SoundAlterAttribute]
    /// <summary>
    /// If we are updating the volume anyway, we don't need to apply the volume change anywhere.
    /// </summary>
    public class VolumeTransformUpdate : SoundAlterInstance
    {
        Dictionary<int, float> m_targetVolumesByAudioObjectID = new Dictionary<int, float>();
        public VolumeTransformUpdate()
            : base() { }

        public override void ReuseInstance(Rules.SoundAlter definition)
        {
            base.ReuseInstance(definition);
            if (m_definition.percentage == 0)
            {
                Debug.LogError("There is a VolumeTransform with a percentage of 0, this will have no affect");
            }
        }

        /// <summary>
        /// Each successful call multiplies whatever volume the object has at that moment. With
        /// percentage 0.5 and nothing else writing the volume in between, two calls take 1.0 to 0.5
        /// and then to 0.25.
        /// </summary>
        protected override bool Alter(AudioObject soundEffectInstance)
        {
            if (base.Alter(soundEffectInstance))
            {
                soundEffectInstance.volume *= m_definition.percentage;
                return true;
            }
            return false;
        }

    }


    [SoundAlterAttribute]
    public class VolumeLerp : SoundAlterInstance
    {
        /// <summary>
        /// Holds each target's volume from its first add. Alter always derives its start and end
        /// values from this stored number, not from the volume it changed on the previous update.
        /// </summary>
        Dictionary<int, float> m_originalVolumeByAudioObjectID = new Dictionary<int, float>();
        public VolumeLerp()
            : base() { }

        /// <summary>
        /// A missing volumeControl is only logged. AddTarget and Alter still read it, so this
        /// definition must supply one.
        /// </summary>
        public override void ReuseInstance(Rules.SoundAlter definition)
        {
            base.ReuseInstance(definition);
            if (m_definition.volumeControl == null)
            {
                Debug.LogError("Can not have a VolumeLerp without volume control");
            }
        }

        /// <summary>
        /// For a percentage-based control, a target whose volume is at or below zero is rejected
        /// before base.AddTarget, so it is never registered or altered.
        /// </summary>
        public override bool AddTarget(AudioObject instance)
        {
            if (m_definition.volumeControl.percentageBased)
            {
                if (instance.volume <= 0)
                {
                    return false;//just ignore this sound effect if it is zero and we are using percentage based.
                }
            }
            if (base.AddTarget(instance))
            {
                if (!m_originalVolumeByAudioObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    m_originalVolumeByAudioObjectID.Add(instance.GetInstanceID(), instance.volume);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The stored volume is written back only when restoreAudio is set, but the entry is
        /// dropped either way. A missing key makes Remove a no-op.
        /// </summary>
        public override void RemoveTarget(AudioObject instance)
        {
            if (m_definition.restoreAudio)
            {
                if(m_originalVolumeByAudioObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    instance.volume = m_originalVolumeByAudioObjectID[instance.GetInstanceID()];
                }
            }
            m_originalVolumeByAudioObjectID.Remove(instance.GetInstanceID());
            base.RemoveTarget(instance);
        }

        protected override bool Alter(AudioObject soundEffectInstance)
        {
            if (base.Alter(soundEffectInstance))
            {
                float from = m_originalVolumeByAudioObjectID[soundEffectInstance.GetInstanceID()];
                float to = 0f;
                float target = 0f;
                // TransformValue takes the stored original volume and returns through its out
                // parameters the start value and the end value that Alter interpolates between.
                m_definition.volumeControl.TransformValue(from,out to, out target);
                
                // Equal endpoints or a zero lerpTime set the end value at once, which also avoids
                // dividing by zero below.
                if (to == target || m_definition.volumeControl.lerpTime == 0)
                {
                    soundEffectInstance.volume = target; 
                }
                else
                {
                    
                    // With lerpTime 2 and m_activeTimer 1, the ratio is 0.5 and the volume sits
                    // halfway between the two values. Once the timer passes lerpTime it stays at
                    // the end value.
                    float lerpRatio = Mathf.Clamp01(m_activeTimer / m_definition.volumeControl.lerpTime);
                    soundEffectInstance.volume = Mathf.Lerp(to, target, lerpRatio);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes back every registered target's stored volume, skipping targets that have been
        /// destroyed. It indexes the map by each key of m_targetsByID, so every registered target
        /// must have an entry, which each successful AddTarget provides.
        /// </summary>
        public override void ResetInstance()
        {
            if (m_definition.restoreAudio)
            {
                foreach (var pair in m_targetsByID)
                {
                    if (pair.Value != null)
                    {
                        pair.Value.volume = m_originalVolumeByAudioObjectID[pair.Key];
                    }
                }
            }
            m_originalVolumeByAudioObjectID.Clear();
            base.ResetInstance();
        }
    }   
    
    [SoundAlterAttribute]
    public class PitchShift : SoundAlterInstance
    {
        /// <summary>
        /// Stores each target's AudioSource pitch from the first add, as the input to
        /// TransformValue and as the value written back on restore.
        /// </summary>
        Dictionary<int, float> m_originalPitchByAudioObjectID = new Dictionary<int, float>();
        public PitchShift()
            : base() { }
        public override bool AddTarget(AudioObject instance)
        {
            if (base.AddTarget(instance))
            {
                if (!m_originalPitchByAudioObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    // The raw pitch is stored and written back as it is on restore; only Alter's
                    // semitone values go through TransformPitch.
                    m_originalPitchByAudioObjectID.Add(instance.GetInstanceID(), instance.audio.pitch);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The write-back happens only with restoreAudio, but the stored pitch is dropped in every
        /// case, so a later AddTarget captures whatever pitch the target then has.
        /// </summary>
        public override void RemoveTarget(AudioObject instance)
        {
            if (m_definition.restoreAudio)
            {
                if (m_originalPitchByAudioObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    instance.audio.pitch = m_originalPitchByAudioObjectID[instance.GetInstanceID()];
                }
            }
            m_originalPitchByAudioObjectID.Remove(instance.GetInstanceID());
            base.RemoveTarget(instance);
        }

        protected override bool Alter(AudioObject soundEffectInstance)
        {
            if (base.Alter(soundEffectInstance))
            {
                float from = m_originalPitchByAudioObjectID[soundEffectInstance.GetInstanceID()];
                float to = 0f;
                float target = 0f;
                m_definition.pitchControl.TransformValue(from, out to, out target);
                // Pitch moves from start to end over pitchControl.lerpTime, clamped at the end
                // value once the timer passes it; a zero lerpTime jumps straight to the end.
                float lerpRatio = m_definition.pitchControl.lerpTime == 0 ? 1f : Mathf.Clamp01(m_activeTimer / m_definition.pitchControl.lerpTime);
                // The interpolation runs on the values returned by TransformValue, and only the
                // interpolated result is passed through TransformPitch before it is assigned.
                soundEffectInstance.audio.pitch = AudioObject.TransformPitch(Mathf.Lerp(to, target, lerpRatio));

                return true;
            }
            return false;
        }

        /// <summary>
        /// Like the VolumeLerp reset, this walks m_targetsByID and expects a stored pitch for every
        /// key. Destroyed targets are skipped.
        /// </summary>
        public override void ResetInstance()
        {
            if (m_definition.restoreAudio)
            {
                foreach (var pair in m_targetsByID)
                {
                    if (pair.Value != null)
                    {
                        pair.Value.audio.pitch = m_originalPitchByAudioObjectID[pair.Key];
                    }
                }
            }
            m_originalPitchByAudioObjectID.Clear();
            base.ResetInstance();
        }
    }

    [SoundAlterAttribute]
    public class Pause : SoundAlterInstance
    {
        /// <summary>
        /// Records whether each target was already paused when it was first added, so that removal
        /// can return it to that state instead of always resuming it.
        /// </summary>
        Dictionary<int, bool> m_cachedPausedStatebyObjectID = new Dictionary<int, bool>();
        public Pause()
            : base() { }

        public override bool AddTarget(AudioObject instance)
        {
            if (base.AddTarget(instance))
            {
                if (!m_cachedPausedStatebyObjectID.ContainsKey(instance.GetInstanceID()))
                {
                    m_cachedPausedStatebyObjectID.Add(instance.GetInstanceID(), instance.IsPaused());
                }
                // The target is paused on every successful add, but the paused state is recorded
                // only on the first add.
                instance.Pause();
                return true;
            }
            return false;
        }

        /// <summary>
        /// With restoreAudio set, a target that was paused before the effect stays paused and any
        /// other target is played. A target with no cached state skips straight to the base
        /// removal.
        /// </summary>
        public override void RemoveTarget(AudioObject instance)
        {
            if (m_cachedPausedStatebyObjectID.ContainsKey(instance.GetInstanceID()))
            {
                if (m_definition.restoreAudio)
                {
                    if (m_cachedPausedStatebyObjectID[instance.GetInstanceID()])
                    {
                        instance.Pause();
                    }
                    else
                    {
                        instance.Play();
                    }
                }
                m_cachedPausedStatebyObjectID.Remove(instance.GetInstanceID());
            }
            base.RemoveTarget(instance);
        }

        /// <summary>
        /// Does not call base.Alter and changes nothing; pausing and resuming happen only in
        /// AddTarget, RemoveTarget and ResetInstance.
        /// </summary>
        protected override bool Alter(AudioObject soundEffectInstance)
        {
            
            return true;
        }

        public override void ResetInstance()
        {
            if (m_definition.restoreAudio)
            {
                // Walks the first m_targetCount entries of m_targets and indexes the cache by
                // their IDs, so every one of them must have been added through AddTarget.
                for(int i =0; i < m_targetCount; i++)
                {
                    if (m_cachedPausedStatebyObjectID[m_targets[i].GetInstanceID()])
                    {
                        m_targets[i].Pause();
                    }
                    else
                    {
                        m_targets[i].Play();
                    }
                }
            }
            m_cachedPausedStatebyObjectID.Clear();
            base.ResetInstance();
        }
    }
}
