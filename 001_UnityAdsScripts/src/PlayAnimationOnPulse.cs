/*
 * On a pulse, rewinds this object's legacy Animation component and plays the named clip from its
 * start.
 */
namespace Unity.Ads.Scripts
{
    public class PlayAnimationOnPulse : CanReceivePulse
    {
        public string animationName;
 
        protected override void ActOnPulse()
        {
            animation.Rewind();
            animation.Play(animationName);
        }
    }
}
