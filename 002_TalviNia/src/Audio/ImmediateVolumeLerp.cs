/*
 * Applies the alteration to a target at once when the base class accepts it.
 */
using UnityEngine;

namespace Audio
{
	[SoundAlter]
	public class ImmediateVolumeLerp : VolumeLerp 
	{
		public override bool AddTarget(AudioObject instance)
		{
			if (base.AddTarget(instance))
			{
				Alter(instance);
				return true;
			}
			
			return false;
		}
	}
}
