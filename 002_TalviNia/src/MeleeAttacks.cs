using UnityEngine;

public enum MeleeAttacks
{
	/// <summary>
	/// NONE is 0, so an unset attack field reads as no attack.
	/// </summary>
	NONE,
	MAIN_HAND_SWING,    // attack basic main hand swing attack
	TEST_THRUST
}
