/*
 * Component holding inspector-editable tracking settings, each entry tied to a platform and a
 * production flag.
 */
using UnityEngine;

public class MobileAppTrackingSettings : MonoBehaviour
{
	public MobileAppTrackingBinding.MATSettings[] settings;
}
