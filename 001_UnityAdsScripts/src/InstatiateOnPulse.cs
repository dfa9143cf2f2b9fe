/*
 * On a pulse, clones thingToInstantiate at targetLocation's position and rotation, or at this
 * object's when targetLocation is unset, then activates the clone and tags it with
 * DestroyOnCloseInterstitial.
 */
using UnityEngine;

namespace Unity.Ads.Scripts
{
    public class InstatiateOnPulse : CanReceivePulse
    {
        public GameObject thingToInstantiate;
        public Transform targetLocation;
 
        protected override void ActOnPulse()
        {
            if (thingToInstantiate == null)
                return;
 
            var location = (targetLocation != null) ? targetLocation : transform;
 
            var instance = (GameObject)Instantiate(thingToInstantiate, location.position, location.rotation);
            // The clone is switched on even when the source object was stored inactive.
            instance.SetActive(true);
            instance.AddComponent<DestroyOnCloseInterstitial>();
        }
    }
}
