/*
 * Stops the music on every update and restarts the music playlist on reset.
 */
using UnityEngine;

namespace Audio
{
	[SoundAlter]
	public class MusicPause : SoundAlterInstance 
	{
		public override void Update()
		{
			AudioController.StopMusic();
		}

		public override void ResetInstance()
		{
			AudioController.PlayMusicPlaylist();
		}
	}
}
